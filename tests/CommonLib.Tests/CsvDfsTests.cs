/*
 * Round-trips DataTables and DataSets through DBCSVFile and DFSFile. It checks how header rows,
 * column types, extra or short lines and missing files are handled. It also covers the column
 * helpers and the day-start rule of GetLogDate. File tests run inside a TempFolder scope and use
 * relative paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonLib.IO;
using Xunit;
using static CommonLib.Tests.Tables;

namespace CommonLib.Tests
{
    public class CsvDfsTests
    {
        static DataTable Sample()
        {
            var dt = new DataTable("Sample");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Use", typeof(bool));
            dt.Columns.Add("Value", typeof(int));
            dt.Rows.Add("a", true, 1);
            dt.Rows.Add("b", false, 2);
            return dt;
        }

        [Fact]
        public void TableWithHeaderSavesAndLoadsBack()
        {
            using (new TempFolder())
            {
                DBCSVFile.SaveDataTableToCSVWithHeader(Path.Combine("out", "t.csv"), Sample());
                // Values are written with ToString and no quoting, so booleans appear as True and
                // False.
                Assert.Equal(new[] { "Name,Use,Value", "a,True,1", "b,False,2" }, File.ReadAllLines(Path.Combine("out", "t.csv")));
                var typed = Sample().Clone();
                // Loading into a clone with the same column types gives back the original typed
                // rows.
                DBCSVFile.LoadDataTableFromCSVWithColType(Path.Combine("out", "t.csv"), typed);
                Assert.Equal(Rows(Sample()), Rows(typed));
                // A one-field line and a line using USE for true test how loose input is read.
                File.AppendAllLines(Path.Combine("out", "t.csv"), new[] { "single", "c,USE,3" });

                var loaded = new DataTable();
                loaded.Columns.Add("Name", typeof(string));
                loaded.Columns.Add("Use", typeof(bool));
                loaded.Rows.Add("old", false);
                // This load clears the existing row and keeps the typed Use column. It adds Value
                // as text, drops the one-field line and reads USE as true.
                DBCSVFile.LoadDataTableFromCSVWithHeader(Path.Combine("out", "t.csv"), loaded);
                Assert.Equal(new[] { "Name", "Use", "Value" }, loaded.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { new object[] { "a", true, "1" }, new object[] { "b", false, "2" }, new object[] { "c", true, "3" } }, Rows(loaded));

                var appended = new DataTable();
                appended.Columns.Add("Name");
                appended.Rows.Add("z");
                // The Add variant keeps the z row and appends after it, so the Use and Value
                // columns it adds arrive as strings.
                DBCSVFile.AddDataTableFromCSVWithHeader(Path.Combine("out", "t.csv"), appended);
                Assert.Equal(new[] { "Name", "Use", "Value" }, appended.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(4, appended.Rows.Count);
                Assert.Equal(new object[] { "b", "False", "2" }, appended.Rows[2].ItemArray);

                File.WriteAllLines("comma.csv", new[] { "a,b,", "1,2,3" });
                var commas = new DataTable();
                // The empty header after the trailing comma still yields a third column, which
                // holds the value 3.
                DBCSVFile.LoadDataTableFromCSVWithHeader("comma.csv", commas);
                Assert.Equal(new[] { new object[] { "1", "2", "3" } }, Rows(commas));

                // A missing CSV raises a plain Exception, whereas DFSFile returns false.
                Assert.Throws<Exception>(() => DBCSVFile.LoadDataTableFromCSVWithHeader("missing.csv", new DataTable()));
                Assert.Throws<Exception>(() => DBCSVFile.LoadDataTableFromCSV("missing.csv", new DataTable()));
            }
        }

        [Fact]
        public void TableWithoutHeaderAndDataSetAndLines()
        {
            using (new TempFolder())
            {
                DBCSVFile.SaveDataTableToCSV("plain.csv", Sample());
                Assert.Equal(new[] { "a,True,1", "b,False,2" }, File.ReadAllLines("plain.csv"));
                var plain = new DataTable();
                plain.Columns.Add("Flag", typeof(bool));
                // Without a header, the first field lands in the existing Flag column, where a is
                // not a boolean and becomes false. The extra fields get new text columns named 0
                // and 1.
                DBCSVFile.LoadDataTableFromCSV("plain.csv", plain);
                Assert.Equal(new[] { "Flag", "0", "1" }, plain.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { false, "True", "1" }, plain.Rows[0].ItemArray);

                var ds = new DataSet();
                ds.Tables.Add(Sample());
                var second = new DataTable("Second");
                second.Columns.Add("X");
                second.Rows.Add("x1");
                ds.Tables.Add(second);
                // Each table is written with its header line and followed by two empty lines.
                DBCSVFile.SaveDataSetToCSVWithHeader("set.csv", ds);
                Assert.Equal(new[] { "Name,Use,Value", "a,True,1", "b,False,2", "", "", "X", "x1", "", "" },
                    File.ReadAllLines("set.csv"));

                var fromLines = new DataTable();
                fromLines.Columns.Add("On", typeof(bool));
                // use and no are read as true and false. The empty third header takes the
                // DataTable default name Column1, and an empty trailing field becomes an empty
                // string.
                DBCSVFile.LoadDataTableWithHeaderFromStringArray(new List<string> { "On,Name,", "use,n1,", "no,n2,x" }, fromLines);
                Assert.Equal(new[] { "On", "Name", "Column1" }, fromLines.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { true, "n1", "" }, fromLines.Rows[0].ItemArray);
                Assert.Equal(new object[] { false, "n2", "x" }, fromLines.Rows[1].ItemArray);
            }
        }

        [Fact]
        public void ColumnHelpersAndLogDate()
        {
            var dt = DBCSVFile.MakeEmptyDataTable(new[] { "A", "B" });
            DBCSVFile.AddCol(dt, new[] { "C", "D" }, new[] { typeof(string), typeof(int) });
            Assert.Equal(new[] { "A", "B", "C", "D" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // A column added with type string gets "0" as its default value.
            Assert.Equal("0", dt.Columns["C"].DefaultValue);

            // Only the first two columns are retyped, and a new row then holds 0 in the int
            // column.
            Assert.True(DBCSVFile.DataTableChangeColDataType(dt, new[] { typeof(int), typeof(double) }));
            Assert.Equal(typeof(int), dt.Columns[0].DataType);
            Assert.Equal(typeof(double), dt.Columns[1].DataType);
            dt.Rows.Add();
            Assert.Equal(0, dt.Rows[0][0]);
            // With a row present, the change to string is refused and the column keeps int.
            Assert.False(DBCSVFile.DataTableChangeColDataType(dt, new[] { typeof(string) }));
            Assert.Equal(typeof(int), dt.Columns[0].DataType);
            var flags = DBCSVFile.MakeEmptyDataTable(new[] { "On", "At" });
            Assert.True(DBCSVFile.DataTableChangeColDataType(flags, new[] { typeof(bool), typeof(DateTime) }));
            Assert.Equal(typeof(DateTime), flags.Columns[1].DataType);

            var after = new DateTime(2024, 3, 1, 9, 0, 0);
            // Times from 08:00 onward belong to their own day and earlier times to the previous
            // one. So an early hour on the first of a month yields the previous month and its last
            // day, a leap day here.
            DBCSVFile.GetLogDate(after, "08:00", out string year, out string month, out string date);
            Assert.Equal(new[] { "2024", "2024-03", after.ToLongDateString() }, new[] { year, month, date });
            var before = new DateTime(2024, 3, 1, 7, 30, 0);
            DBCSVFile.GetLogDate(before, "08:00", out year, out month, out date);
            Assert.Equal(new[] { "2024", "2024-02", new DateTime(2024, 2, 29).ToLongDateString() }, new[] { year, month, date });
        }

        [Fact]
        public void DfsSavesAndLoadsBack()
        {
            using (new TempFolder())
            {
                // Loading a DFS into an empty DataSet creates one table named after the segment,
                // with every column as text.
                DFSFile.SaveDataTableToDFS(Path.Combine("dfs", "a.dfs"), Sample(), "Seg");
                var ds = new DataSet();
                Assert.True(DFSFile.LoadDataSetFromDFS(Path.Combine("dfs", "a.dfs"), ds));
                Assert.Equal("Seg", ds.Tables[0].TableName);
                Assert.Equal(new[] { "Name", "Use", "Value" }, ds.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { new object[] { "a", "True", "1" }, new object[] { "b", "False", "2" } }, Rows(ds.Tables[0]));

                var existing = new DataSet();
                var seg = Sample().Clone();
                seg.TableName = "Seg";
                seg.Rows.Add("old", false, 9);
                existing.Tables.Add(seg);
                // When a table of that name already exists, its rows are replaced and its column
                // types kept, and no second table is added.
                Assert.True(DFSFile.LoadDataSetFromDFS(Path.Combine("dfs", "a.dfs"), existing));
                Assert.Single(existing.Tables);
                Assert.Equal(new[] { new object[] { "a", true, 1 }, new object[] { "b", false, 2 } }, Rows(seg));

                // A missing DFS file returns false instead of throwing.
                Assert.False(DFSFile.LoadDataSetFromDFS("missing.dfs", ds));

                var narrow = new DataTable("Seg");
                narrow.Columns.Add("Name");
                // Three values for a one-column table make the load throw.
                File.WriteAllText("long.dfs", "<Seg><![CDATA[Name:a^b^c;]]></Seg>");
                var narrowSet = new DataSet();
                narrowSet.Tables.Add(narrow);
                Assert.Throws<Exception>(() => DFSFile.LoadDataSetFromDFS("long.dfs", narrowSet));

                var times = new DataTable();
                times.Columns.Add("At");
                times.Rows.Add("12:30:00");
                DFSFile.SaveDataTableToDFS("t.dfs", times, "Times");
                // Two files joined end to end load as two tables in file order, and a value
                // containing colons stays whole.
                File.WriteAllText("both.dfs", File.ReadAllText("t.dfs") + File.ReadAllText(Path.Combine("dfs", "a.dfs")));
                var both = new DataSet();
                Assert.True(DFSFile.LoadDataSetFromDFS("both.dfs", both));
                Assert.Equal(new[] { "Times", "Seg" }, both.Tables.Cast<DataTable>().Select(t => t.TableName));
                Assert.Equal(new[] { new object[] { "12:30:00" } }, Rows(both.Tables["Times"]));
                Assert.Equal(2, both.Tables["Seg"].Rows.Count);

                DFSFile.SaveDataTableToV3DFS("v3.dfs", Sample(), "Seg");
                // The V3 form is the header CSV wrapped in opening and closing segment tag lines.
                Assert.Equal(new[] { "<Seg>", "Name,Use,Value", "a,True,1", "b,False,2", "</Seg>" }, File.ReadAllLines("v3.dfs"));
            }
        }
    }
}
