/*
 * Exercises ExcelFileHelper: exporting DataTables to xlsx and xls sheets, reading sheets back as
 * text through ExcelToDataSet and ExcelToDataTable, and CSV export and import with typed columns.
 * Several tests edit the saved workbook directly with NPOI to add a formula, a numeric header or a
 * removed row that the export itself never produces.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CommonLib.IO;
using NPOI.SS.UserModel;
using Xunit;
using static CommonLib.Tests.Tables;

namespace CommonLib.Tests
{
    public class ExcelTests
    {
        static DataTable Sample()
        {
            var dt = new DataTable("Data");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Count", typeof(int));
            dt.Columns.Add("Level", typeof(double));
            dt.Columns.Add("OK", typeof(bool));
            dt.Rows.Add("a", 2, 1.5, true);
            dt.Rows.Add("b", 3, null, false);
            return dt;
        }

        [Theory]
        [InlineData("book.xlsx")]
        [InlineData("book.xls")]
        public void ExportedSheetsReadBack(string file)
        {
            using (new TempFolder())
            {
                Sample().ExportToExcel("First", file);
                IWorkbook workbook;
                using (var stream = File.OpenRead(file))
                {
                    workbook = WorkbookFactory.Create(stream);
                }
                // E2 gets the formula B2*3. B2 holds the Count 2, so the value read back is the
                // evaluated 6.
                workbook.GetSheet("First").GetRow(1).CreateCell(4).SetCellFormula("B2*3");
                using (var stream = File.Create(file))
                {
                    workbook.Write(stream);
                }
                var other = new DataTable();
                other.Columns.Add("X", typeof(string));
                other.Rows.Add("x1");
                // Exporting another sheet to the same file adds it beside First.
                other.ExportToExcel("Second", file);

                DataSet ds = ExcelFileHelper.ExcelToDataSet(file);
                Assert.Equal(new[] { "First", "Second" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
                var first = ds.Tables[0];
                // The formula column has no header cell, so it is named F5 from its position plus
                // one.
                Assert.Equal(new[] { "Name", "Count", "Level", "OK", "F5" }, first.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // The null Level was exported as an empty cell and reads as an empty string. Row b
                // has no fifth cell at all and stays DBNull, because missing cells are left
                // unfilled.
                Assert.Equal(new[] { new object[] { "a", "2", "1.5", "TRUE", "6" }, new object[] { "b", "3", "", "FALSE", DBNull.Value } }, Rows(first));
                Assert.Equal(new[] { new object[] { "x1" } }, Rows(ds.Tables[1]));

                var withHeader = new DataTable();
                Assert.True(ExcelFileHelper.ExcelToDataTable(withHeader, file, "First"));
                Assert.Equal(Rows(first), Rows(withHeader));

                var noHeader = new DataTable();
                // Without a header row, the columns are named F0 to F4 by index and the header
                // text becomes row 0.
                Assert.True(ExcelFileHelper.ExcelToDataTable(noHeader, file, "First", false));
                Assert.Equal(new[] { "F0", "F1", "F2", "F3", "F4" }, noHeader.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "Name", "Count", "Level", "OK", DBNull.Value }, noHeader.Rows[0].ItemArray);
                Assert.Equal("6", noHeader.Rows[1][4]);

                var narrow = new DataTable();
                narrow.Columns.Add("Only");
                // The first value of the data row lands in the existing Only column.
                Assert.True(ExcelFileHelper.ExcelToDataTable(narrow, file, "First", false));
                Assert.Equal(new object[] { "a" }, narrow.Rows[1].ItemArray.Take(1));

                // An unknown sheet or a missing file returns false rather than throwing.
                Assert.False(ExcelFileHelper.ExcelToDataTable(new DataTable(), file, "Missing"));
                Assert.False(ExcelFileHelper.ExcelToDataTable(new DataTable(), "missing" + file, "First"));
            }
        }

        [Fact]
        public void ExportOverALargerWorkbookLeavesOnlyTheNewOne()
        {
            using (new TempFolder())
            {
                var log = new DataTable();
                log.Columns.Add("V", typeof(double));
                for (int i = 1; i <= 200; i++)
                {
                    log.Rows.Add(Math.PI * i);
                }
                log.ExportToExcel("Log", "log.xlsx");
                foreach (DataRow row in log.Rows)
                {
                    row[0] = 1.0;
                }
                // The second export writes a shorter file over the longer first one. Any old bytes
                // left past its end would keep the previous zip index, which the check below would
                // then read.
                log.ExportToExcel("Log", "log.xlsx");

                // ZipArchive finds its index from the end of the file, as spreadsheet programs do.
                using (var zip = new ZipArchive(File.OpenRead("log.xlsx")))
                using (var reader = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()))
                {
                    string sheet = reader.ReadToEnd();
                    Assert.Contains("<v>1</v>", sheet);
                    Assert.DoesNotContain("<v>3.14", sheet);
                }
            }
        }

        [Fact]
        public void ExportRemovesOldRowsAndReadsAnyCaseNamesAndOddHeaders()
        {
            using (new TempFolder())
            {
                var dt = new DataTable();
                dt.Columns.Add("Year", typeof(string));
                dt.Rows.Add("a");
                dt.Rows.Add("b");
                // The export accepts an upper-case extension, and a second export leaves only the
                // remaining row.
                Assert.True(dt.ExportToExcel("S", "BOOK.XLSX"));
                dt.Rows.RemoveAt(1);
                Assert.True(dt.ExportToExcel("S", "BOOK.XLSX"));
                IWorkbook workbook;
                using (var stream = File.OpenRead("BOOK.XLSX"))
                {
                    workbook = WorkbookFactory.Create(stream);
                }
                // A numeric header cell is formatted to text and used as the column name.
                workbook.GetSheet("S").GetRow(0).GetCell(0).SetCellValue(2024);
                using (var stream = File.Create("BOOK.XLSX"))
                {
                    workbook.Write(stream);
                }

                var back = new DataTable();
                Assert.True(ExcelFileHelper.ExcelToDataTable(back, "BOOK.XLSX", "S"));
                Assert.Equal("2024", back.Columns[0].ColumnName);
                Assert.Equal(new[] { new object[] { "a" } }, Rows(back));
                // An extension other than .xls or .xlsx makes the export return false.
                Assert.False(dt.ExportToExcel("S", "book.txt"));

                workbook.GetSheet("S").RemoveRow(workbook.GetSheet("S").GetRow(0));
                using (var stream = File.Create("BOOK.XLSX"))
                {
                    workbook.Write(stream);
                }
                // With the header row removed, ExcelToDataSet names the column F1 and still reads
                // the a row as data.
                var noHeader = ExcelFileHelper.ExcelToDataSet("BOOK.XLSX").Tables[0];
                Assert.Equal("F1", noHeader.Columns[0].ColumnName);
                Assert.Equal(new[] { new object[] { "a" } }, Rows(noHeader));
            }
        }

        [Fact]
        public void CsvQuotesValuesKeepsEmptyDatesAndReportsFailures()
        {
            using (new TempFolder())
            {
                var dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Time", typeof(DateTime));
                // The name holds a comma, quotes and a line break, which must be quoted to read
                // back as one field. The time is null.
                dt.Rows.Add("a, \"b\"\nc", null);
                Assert.True(ExcelFileHelper.ExportToCsv(dt, "q.csv", false));

                var back = dt.Clone();
                Assert.True(ExcelFileHelper.CsvToDataTable("q.csv", back));
                Assert.Equal(Rows(dt), Rows(back));
                var untyped = new DataTable();
                // An untyped table takes its column names from the header line.
                Assert.True(ExcelFileHelper.CsvToDataTable("q.csv", untyped));
                Assert.Equal(new[] { "Name", "Time" }, untyped.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

                File.WriteAllText("bad.csv", "Count\nx\n");
                var counts = new DataTable();
                counts.Columns.Add("Count", typeof(int));
                // A value that does not parse into an int column makes the import return false,
                // and so does exporting into a folder that does not exist.
                Assert.False(ExcelFileHelper.CsvToDataTable("bad.csv", counts));
                Assert.False(ExcelFileHelper.ExportToCsv(dt, Path.Combine("missing", "q.csv"), false));
            }
        }

        [Fact]
        public void CsvExportAndImportKeepTypes()
        {
            using (new TempFolder())
            {
                var dt = new DataTable();
                dt.Columns.Add("平台编号", typeof(string));
                dt.Columns.Add("Count", typeof(int));
                dt.Columns.Add("Time", typeof(DateTime));
                dt.Columns.Add("OK", typeof(bool));
                dt.Rows.Add("P1", 1, new DateTime(2024, 5, 6, 7, 8, 9), true);

                ExcelFileHelper.ExportToCsv(dt, "data.csv", false);
                dt.Rows.Add("P2", 2, new DateTime(2024, 5, 6, 23, 0, 1), false);
                // With the flag true, only the last row is written and appended to an existing
                // file. The header is written only when the file is new.
                ExcelFileHelper.ExportToCsv(dt, "data.csv", true);
                ExcelFileHelper.ExportToCsv(dt, "new.csv", true);

                // Values in the 平台编号 column are written in brackets, and times as
                // yyyy-MM-dd-HH:mm:ss. The import strips the brackets and parses the times, so the
                // rows compare equal.
                Assert.Equal(new[] { "平台编号,Count,Time,OK", "[P1],1,2024-05-06-07:08:09,True", "[P2],2,2024-05-06-23:00:01,False" }, File.ReadAllLines("data.csv"));
                Assert.Equal(new[] { "平台编号,Count,Time,OK", "[P2],2,2024-05-06-23:00:01,False" }, File.ReadAllLines("new.csv"));

                var back = dt.Clone();
                ExcelFileHelper.CsvToDataTable("data.csv", back);
                Assert.Equal(Rows(dt), Rows(back));
            }
        }
    }
}
