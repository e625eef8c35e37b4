/*
 * Moves data between DataTables and Excel or CSV files, using NPOI for workbooks and plain text
 * for CSV. Reading opens a workbook, picks a formula evaluator, and fills a table per sheet,
 * either with row 0 as column names or with every row as data. Both reading paths size the columns
 * with GetCellCount and convert each sheet row through FillDataRowByRow. ExportToExcel writes a
 * table into one named sheet of a new or existing .xls or .xlsx file. ExportToCsv and
 * CsvToDataTable form a pair: CsvField quotes values, dates use one fixed pattern, and the 平台编号
 * column is bracketed on write and unbracketed on read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

 
using System.Windows.Forms;

using CommonLib.LOG;

namespace CommonLib.IO
{
    /// <summary>
    /// Excel文件读写操作
    /// </summary>
    public static partial class ExcelFileHelper
    {
        /// <summary>
        /// 将Excel文件中第一个sheet的内容读出、是DataSet中Table的名称与Excelsheet名称一致
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DataSet ExcelToDataSet(string fileName, bool firstRowAsHeader = true)
        {
            // The sheet count is discarded.
            int sheetCount = 0;
            return ExcelToDataSet(fileName, firstRowAsHeader, out sheetCount);
        }

        /// <summary>
        /// 将Excel文件中第一个sheet的内容读出、是DataSet中Table的名称与Excelsheet名称一致
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DataSet ExcelToDataSet(string fileName, bool firstRowAsHeader, out int sheetCount)
        {
            // Reads every sheet, in workbook order, into its own table named after the sheet;
            // WorkbookFactory detects .xls or .xlsx from the content. Nothing is caught here, so
            // an absent or unreadable file throws to the caller.
            using (DataSet ds = new DataSet())
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    IWorkbook workbook = WorkbookFactory.Create(stream);
                    // One evaluator is shared by all sheets of the workbook.
                    IFormulaEvaluator evaluator = WorkbookFactory.CreateFormulaEvaluator(workbook);
                    
                    sheetCount = workbook.NumberOfSheets;
                    for (int i = 0; i < sheetCount; i++)
                    {
                        ISheet sheet = workbook.GetSheetAt(i);
                        DataTable dt = new DataTable();
                        ExcelToDataTable(dt, sheet,evaluator, firstRowAsHeader);

                        ds.Tables.Add(dt);
                    }

                    return ds;
                }

            }
        }

        /// <summary>
        /// 从Excel文件读取指定Sheet的内容、第一行数据作为DataTable的Header行
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="fileName"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static bool ExcelToDataTable(System.Data.DataTable dt, string fileName, string sheetName)
        {
            // Row 0 is taken as the header.
            return ExcelToDataTable(dt, fileName, sheetName,true);
        }

        /// <summary>
        /// 从Excel文件读取指定Sheet的内容
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="fileName"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static bool ExcelToDataTable(DataTable dt, string fileName, string sheetName, bool firstRowAsHeader)
        {
            // Returns false for an absent file, an unknown extension, an absent sheet or any
            // exception, and logs all of these except the absent file. dt is not cleared, so rows
            // are appended to any it already holds.
            bool bResult = false;
            try
            {
                if (!File.Exists(fileName))
                    return bResult;
                using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    IWorkbook workbook = WorkbookFactory.Create(stream);
                    // After Create the whole workbook is in memory, so the file can be closed
                    // before the sheet is read.
                    stream.Close();

                    IFormulaEvaluator evaluator=null;
                    // The formula evaluator is picked from the file name, in any case, so "a.xlsx"
                    // gets XSSF and "a.xls" gets HSSF; any other name throws and is logged.
                    if (fileName.IndexOf(".xlsx", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        evaluator = new XSSFFormulaEvaluator(workbook);
                    }
                    else if (fileName.IndexOf(".xls", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        // Reached only when ".xlsx" was not found; every .xlsx name also contains
                        // ".xls", so the two tests must stay in this order.
                        evaluator = new HSSFFormulaEvaluator(workbook);
                    }
                    else
                    {
                         throw new Exception(fileName + "不是有效的Excel文件,无法解析\n");
                    }

                    // An absent sheet is logged as a warning and gives false; it is not treated as
                    // an error.
                    ISheet sheet = workbook.GetSheet(sheetName);

                    if (sheet != null)
                    {
                        bResult = ExcelToDataTable(dt, sheet, evaluator,firstRowAsHeader);
                    }
                    else
                    {
                        LogStorage.Logs.Add(LogLevel.Warning, fileName + "的" + sheetName + " Sheet不存在!");
                    }

                }
            }
            catch (System.Exception e)
            {
                LogStorage.Logs.Add(LogLevel.Error, fileName + e.Message + "\n" + e.StackTrace);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
       /// 将excel中的数据导出到DataTable中
       /// </summary>
       /// <param name="sheet">excel工作薄sheet</param>
       /// <returns>
       /// excel中的数据导出到DataTable(第一行为计为表头行,不一定是标题)
       /// </returns>
        static private bool ExcelToDataTable(System.Data.DataTable dt, ISheet sheet,IFormulaEvaluator evaluator,bool firstRowAsHeader)
        {
            // Only dispatches. Both paths append to dt and set its name to the sheet name.
            bool bResult = false;
            if(firstRowAsHeader)
            {
                bResult = ExcelToDataTableFirstRowAsHeader(dt, sheet,evaluator);
            }
            else
            {
                bResult = ExcelToDataTable(dt, sheet, evaluator);
            }

            return bResult;
        }

        static private bool ExcelToDataTableFirstRowAsHeader(DataTable dt, ISheet sheet, IFormulaEvaluator evaluator)
        {
            // headerRow is null if row 0 is empty, and every column then gets a generated name.
            IRow headerRow = sheet.GetRow(0);
            // Columns are added only past those dt already has, so a table with a fixed schema
            // keeps its names and types, and the header cells in those positions are ignored.
            // Generated names are 1-based: the third column becomes "F3".
            int cellCount = GetCellCount(sheet);
            
            // handling header.
            for (int j = dt.Columns.Count; j < cellCount; ++j)
            {
                if (headerRow != null && headerRow.GetCell(j) != null)
                {
                    // A numeric or formula header cell gives its shown text.
                    string colName = new DataFormatter().FormatCellValue(headerRow.GetCell(j), evaluator);
                    if (colName == null)
                        colName = string.Format("F{0}", j + 1);

                    dt.Columns.Add(colName, typeof(string));
                }
                else
                {
                    dt.Columns.Add(string.Format("F{0}", j + 1), typeof(string));
                }
            }

            // Each sheet row from 1 to LastRowNum adds one table row, so sheet row 5 lands at
            // table index 4 when dt starts empty.
            for (int i = 1; i <= sheet.LastRowNum; ++i)
            {
                IRow row = sheet.GetRow(i);
                DataRow dataRow = dt.NewRow();

                FillDataRowByRow(row, evaluator, ref dataRow);

               dt.Rows.Add(dataRow);
            }

            dt.TableName = sheet.SheetName;
            return true;
        }
        /// <summary>
        /// 将excel中的数据导出到DataTable中
        /// </summary>
        /// <param name="sheet">excel工作薄sheet</param>
        /// <returns>
        /// excel中的数据导出到DataTable(第一行为表格内容数据，不认为是标题)
        /// </returns>
        static private bool ExcelToDataTable(System.Data.DataTable dt, ISheet sheet, IFormulaEvaluator evaluator)
        {

            // LastRowNum is 0 both for an empty sheet and for a sheet whose only row is row 0. A
            // single-row sheet therefore yields no rows and no columns here; only the table name
            // is set.
            if (sheet.LastRowNum != 0)
            {   //数据至少应该有两行
                int cellCount = GetCellCount(sheet);

                for (int j = dt.Columns.Count; j < cellCount; ++j)
                {
                    // Generated names here are 0-based ("F0", "F1"), unlike the 1-based names of
                    // the header path.
                    dt.Columns.Add(string.Format("F{0}", j), typeof(string));
                }

                // Empty rows pad the table for the leading sheet rows that hold nothing, so with
                // FirstRowNum 2 the sheet's row 2 lands at table index 2 when dt starts empty.
                for (int i = 0; i < sheet.FirstRowNum; ++i)
                {
                    DataRow tmpRow = dt.NewRow();
                  
                    dt.Rows.Add(tmpRow);
                }

                //读取数据
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; ++i)
                {
                    IRow row = sheet.GetRow(i);
                    DataRow dataRow = dt.NewRow();

                    FillDataRowByRow(row, evaluator, ref dataRow);

                    dt.Rows.Add(dataRow);

                }
            }

            dt.TableName = sheet.SheetName;
            return true;
        }

        /// <summary>
        /// 计算Sheet最大列数量
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        static private int GetCellCount(ISheet sheet)
        {
            // LastCellNum is one past the last cell index, so it acts as a column count: a row
            // with cells A to C gives 3. Missing rows are skipped, and an empty sheet gives 0.
            int cellCount = 0;

            for (int j = sheet.FirstRowNum; j <= sheet.LastRowNum; ++j)
            {
                IRow row = sheet.GetRow(j);

                if (row != null && row.LastCellNum > cellCount)
                {
                    cellCount = row.LastCellNum;
                }
            }

            return cellCount;
        }
        /// <summary>
        /// 创建与Excel文件类型格式一致的Excel文件(*.xls,*.xlsx)
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        static private IWorkbook CreateEmptyWorkBook(FileStream fileStream)
        {
            // The empty file has no content to detect, so the format comes from the file name.
            // ".xlsx" is tested first because it also contains ".xls".
            IWorkbook wk = null;
            string name = fileStream.Name;
            if (name.IndexOf(".xlsx", StringComparison.OrdinalIgnoreCase) > 0)
            {
               wk = new XSSFWorkbook(); //excel2007
            }
            else if (name.IndexOf(".xls", StringComparison.OrdinalIgnoreCase) > 0)
            {
               wk = new HSSFWorkbook();   //excel 2003
            }
            else
            {
                // 无法解析的文件类型
                throw new Exception(name + "不是有效的Excel文件,无法解析\n");
            }

            return wk;
        }

        /// <summary>
        /// 导出DataTable到Excel
        /// </summary>
        /// <param name="data">DataTable</param>
        /// <param name="sheetName">SheetName &lt;= 31</param>
        /// <param name="xlsFileName">Excel文件名</param>
        /// <returns>false when the export failed</returns>
        public static bool ExportToExcel(this DataTable data, string sheetName, string xlsFileName)
        {           
            // The workbook is loaded so that its other sheets are kept, then the whole workbook is
            // written back. Any failure is logged and returns false.
            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = data.TableName;
                }

                IWorkbook workbook = null;
                ISheet sheet = null;
                IRow row = null;
                int numSheet = 0;
                int iRow = 0;

                // OpenOrCreate makes an empty file when none exists. A zero length then means a
                // new workbook typed by the file name, while a non-empty file is parsed whatever
                // its name.
                using (FileStream fs = File.Open(xlsFileName, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    if (fs.Length != 0)
                    {
                        workbook = NPOI.SS.UserModel.WorkbookFactory.Create(fs);
                        numSheet = workbook.NumberOfSheets;
                    }
                    else
                       workbook = CreateEmptyWorkBook(fs);

                    // An existing sheet with this name is reused: the rows written below
                    // overwrite its rows from the top, and its rows past them are removed.
                    sheet = workbook.GetSheet(sheetName);
                    if (sheet==null)
                    {
                        sheet = workbook.CreateSheet(sheetName);
                    }
                    fs.Close();
                }

                //创建表头
                row = sheet.CreateRow(0);
                // Row 0 holds the column names as text cells, and table row i goes to sheet row
                // i+1.
                for (int j = 0; j < data.Columns.Count; ++j)
                {
                    row.CreateCell(j, CellType.String).SetCellValue(data.Columns[j].ColumnName);            //excel只能识别表头是string类型的数据
                }

                IDataFormat dataFormatCustom = workbook.CreateDataFormat();
                NPOI.SS.UserModel.ICellStyle dateTimeStyle = workbook.CreateCellStyle();
                // With this style a DateTime cell shows only the time of day; the date stays in
                // the stored value.
                dateTimeStyle.DataFormat = dataFormatCustom.GetFormat("hh:mm:ss");
                NPOI.SS.UserModel.ICellStyle timespanStyle = workbook.CreateCellStyle();

                timespanStyle.DataFormat = dataFormatCustom.GetFormat("ss.0");

                for (iRow = 0; iRow < data.Rows.Count; ++iRow)
                {

                    IRow dataRow = sheet.CreateRow(iRow + 1);
                    for (int colNo = 0; colNo < data.Columns.Count; colNo++)
                    {

                        ICell cell = dataRow.CreateCell(colNo);
                        Type rowType = data.Columns[colNo].DataType;

                        object value = data.Rows[iRow][colNo];
                        // A DBNull value leaves the created cell blank.
                        if (value == System.DBNull.Value) continue;
                        if (rowType == typeof(bool))
                        {
                            cell.SetCellValue(Convert.ToBoolean(value));
                        }
                        else if (rowType == typeof(string))
                        {
                            cell.SetCellValue(Convert.ToString(value));
                        }
                        else if (rowType == typeof(DateTime))
                        {
                            cell.SetCellValue(Convert.ToDateTime(value));
                            cell.CellStyle = dateTimeStyle;
                        }
                        else if ((rowType == typeof(double)) || (rowType == typeof(int)))
                        {
                            // int and double pass through text and TryParse, which gives 0 when
                            // parsing fails. Other numeric types, such as long or decimal, fall to
                            // the last branch and are written as text.
                            double number = 0.0;
                            double.TryParse(value.ToString(), out number);
                            cell.SetCellValue(number);
                        }
                        else if (rowType == typeof(TimeSpan))
                        {
                            // A TimeSpan is stored as text, such as "00:01:30", with the timespan
                            // style attached.
                            cell.SetCellValue(value.ToString());

                            cell.CellStyle = timespanStyle;
                        }
                        else
                        {
                            cell.SetCellValue(value.ToString());
                        }
                    }
                }

                // With 3 data rows the sheet uses rows 0 to 3, so rows from the old LastRowNum
                // down to 4 are removed, clearing what a longer earlier export left in this sheet.
                for (int oldRow = sheet.LastRowNum; oldRow > data.Rows.Count; oldRow--)
                {
                    if (sheet.GetRow(oldRow) != null) sheet.RemoveRow(sheet.GetRow(oldRow));
                }

                dateTimeStyle = null;
                timespanStyle = null;


                if (workbook is HSSFWorkbook)
                {
                    // Style optimisation is applied only to .xls workbooks.
                    NPOI.HSSF.UserModel.HSSFOptimiser.OptimiseCellStyles((NPOI.HSSF.UserModel.HSSFWorkbook)workbook);
                }

                // File.Create truncates the file before the full workbook is written.
                using (FileStream fs = File.Create(xlsFileName))
                {
                    workbook.Write(fs);//向打开的这个xls文件中写入数据
                    fs.Close();
                }
                workbook.Close();

                LogStorage.Logs.Add(LogLevel.Trace, xlsFileName + "的 '" + sheetName + "'Sheet导出成功!");
                GC.Collect();
            }
            catch (Exception e)
            {
                LogStorage.Logs.Add(LogLevel.Error, xlsFileName + "\n" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 导出数据到 csv
        /// </summary>
        /// <param name="dtData">数据</param>
        /// <param name="filePath">csv文档路径</param>
        /// <param name="isAppend">是否续接</param>
        /// <returns>false when the export failed</returns>
        public static bool ExportToCsv(DataTable dtData, string filePath, bool isAppend)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // In append mode the header is written only when the file did not exist, and only
                // the table's last row is appended, so each call adds a single row. An empty table
                // then throws on Rows[-1] and returns false.
                bool isHead = false;
                if (isAppend)
                {
                    if (!File.Exists(filePath))
                    {
                        isHead = true;
                    }

                    fs = new System.IO.FileStream(filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                }
                else
                {
                    // Without append, the file is rewritten with the header and every row.
                    fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                }

                // CsvToDataTable reads with the same Encoding.Default, so the text round-trips
                // under one encoding.
                sw = new StreamWriter(fs, System.Text.Encoding.Default);
                sw.BaseStream.Seek(0, SeekOrigin.End);

                string data = "";

                for (int i = 0; i < dtData.Columns.Count; i++)
                {
                    data = data + CsvField(dtData.Columns[i].ColumnName) + ",";
                }

                if (isAppend)
                {
                    if (isHead)
                    {
                        // Substring drops the trailing comma. A table with no columns makes it
                        // throw, which returns false.
                        sw.WriteLine(data.Substring(0, data.Length - 1));
                    }

                    DataRow r = dtData.Rows[dtData.Rows.Count - 1];
                    string rowLine = "";
                    for (int i = 0; i < dtData.Columns.Count; i++)
                    {
                        if (dtData.Columns[i].ColumnName == "平台编号")//ColumnName
                        {
                            // Values in this column are bracketed, so "A01" is written as "[A01]";
                            // CsvToDataTable strips the first and last character on read.
                            rowLine += CsvField("[" + r[i] + "]") + ",";
                        }
                        else
                        {
                            if (dtData.Columns[i].DataType.Name == "DateTime")
                            {
                                // Dates use a fixed pattern that CsvToDataTable parses back with
                                // ParseExact; an empty date stays empty.
                                rowLine += (r[i] == DBNull.Value ? "" : Convert.ToDateTime(r[i]).ToString("yyyy-MM-dd-HH:mm:ss")) + ",";
                            }
                            else
                            {
                                rowLine += CsvField(r[i]) + ",";
                            }
                        }
                    }

                    sw.WriteLine(rowLine.Substring(0, rowLine.Length - 1));
                }
                else
                {
                    sw.WriteLine(data.Substring(0, data.Length - 1));
                    foreach (DataRow r in dtData.Rows)
                    {
                        string rowLine = "";
                        for (int i = 0; i < dtData.Columns.Count; i++)
                        {
                            if (dtData.Columns[i].ColumnName == "平台编号")//ColumnName
                            {
                                rowLine += CsvField("[" + r[i] + "]") + ",";
                            }
                            else//string int datetime 
                            {
                                if (dtData.Columns[i].DataType.Name == "DateTime")
                                {
                                    rowLine += (r[i] == DBNull.Value ? "" : Convert.ToDateTime(r[i]).ToString("yyyy-MM-dd-HH:mm:ss")) + ",";
                                }
                                else
                                {
                                    rowLine += CsvField(r[i]) + ",";
                                }
                            }
                        }
                        sw.WriteLine(rowLine.Substring(0, rowLine.Length - 1));
                    }
                }


                sw.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                LogStorage.Logs.Add(LogLevel.Error, filePath + "\n" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            finally
            {
                sw?.Close();
                fs?.Close();
            }
            return true;
        }

        /// <summary>
        /// A value with a comma, a quote or a line break is quoted, with its quotes doubled.
        /// </summary>
        static private string CsvField(object value)
        {
            // DBNull gives an empty field. For example, the text a,"b" is written as "a,""b""".
            string text = value.ToString();
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 从csv转换数据到DataTable
        /// </summary>
        /// <param name="filePath">csv文档路径</param>
        /// <param name="dtData">存放数据的DataTable</param>
        /// <returns>false when the file is missing or a line could not be read</returns>
        public static bool CsvToDataTable(string filePath, DataTable dtData)
        {
            // Rows are appended to dtData without clearing it. The first line is always skipped as
            // the header, even when dtData already has columns.
            try
            {
                if (!File.Exists(filePath))
                    return false;

                // Quoted values, as ExportToCsv writes them, may hold commas, quotes and line breaks.
                using (var sr = new Microsoft.VisualBasic.FileIO.TextFieldParser(filePath, System.Text.Encoding.Default))
                {
                    // TextFieldParser splits on commas and undoes the quoting CsvField applies, so
                    // a quoted field may span lines.
                    sr.SetDelimiters(",");
                    sr.TrimWhiteSpace = false;
                    int rowIndex = 0;
                    DataRow aRow = null;
                    while (!sr.EndOfData)
                    {
                        string[] tmpStr = sr.ReadFields();
                        // Columns are taken from the first line only when the table has none yet;
                        // an empty last field is skipped, for lines that end in a comma.
                        if (dtData.Columns.Count == 0 && rowIndex == 0)
                        {
                            // Columns built from the header line are strings, so a table created
                            // here receives every value as text.
                            for (int i = 0; i < tmpStr.Length; i++)
                            {
                                if (i < tmpStr.Length - 1 || tmpStr[i] != "")//最后一项多一个逗号时不算
                                    dtData.Columns.Add(tmpStr[i]);
                            }
                        }
                        if (++rowIndex > 1)
                        {
                            aRow = dtData.NewRow();
                            // Only Int32, String, DateTime and Boolean columns are filled; other
                            // types keep their default. A line with fewer fields than columns
                            // throws IndexOutOfRangeException and ends the read.
                            for (int i = 0; i < dtData.Columns.Count; i++)
                            {
                                if (dtData.Columns[i].DataType.Name == "Int32")
                                    aRow[i] = Convert.ToInt32(tmpStr[i]);
                                else if (dtData.Columns[i].DataType.Name == "String")
                                    aRow[i] = tmpStr[i];
                                else if (dtData.Columns[i].DataType.Name == "DateTime")
                                    aRow[i] = tmpStr[i] == "" ? (object)DBNull.Value : DateTime.ParseExact(tmpStr[i], "yyyy-MM-dd-HH:mm:ss", CultureInfo.CurrentCulture);
                                else if (dtData.Columns[i].DataType.Name == "Boolean")
                                    aRow[i] = Convert.ToBoolean(tmpStr[i]);

                                if (dtData.Columns[i].ColumnName == "平台编号")
                                {
                                    // Removes the brackets ExportToCsv added, so "[A01]" becomes
                                    // "A01". A value shorter than two characters throws.
                                    aRow[i] = aRow[i].ToString().Substring(1, aRow[i].ToString().Length - 2);
                                }
                            }
                            dtData.Rows.Add(aRow);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The rows read before the bad line stay in the table, and false is returned.
                LogStorage.Logs.Add(LogLevel.Error, filePath + "\n" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            return true;
        }
    }
   


}
