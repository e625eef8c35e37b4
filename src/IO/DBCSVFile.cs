/*
 * Moves tabular data between comma-separated text and ADO.NET DataTables. Fields are split on
 * every comma, with no quoting or escaping, and text is read and written with Encoding.Default.
 * The header loaders add columns only past the table's current column count, clear its rows and
 * fill cells by position, turning bool-column text into true or false. The two copy-style loaders
 * first load into a scratch table through LoadDataTableFromCSVWithHeader and then copy by column
 * name. The save methods create the directory through CommonFile.CreateDir, recreate the file
 * empty, and write each row as ToString values joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using CommonLib.LOG;


using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;

using NPOI.SS.Util;

using System.Security.AccessControl;
using System.Security.Principal;


using System.Diagnostics;



namespace CommonLib.IO
{
    public class DBCSVFile
    {


        /// <summary>
        /// Appends rows from a headed CSV, adding any missing columns as string columns. Errors are
        /// logged, and false is returned.
        /// </summary>
        public static bool AddDataTableFromCSVWithHeader(string FileName, DataTable dt)
        {
            string tmp = string.Empty;
            // The scratch table starts with no columns, so the loader adds one string column per
            // header entry, named from the header.
            DataTable dtHandle = new DataTable();

            try
            {
                LoadDataTableFromCSVWithHeader(FileName, dtHandle);


                // Columns the caller's table lacks are added as strings. Columns it already has
                // keep their type, and the copy below converts into that type.
                foreach (DataColumn dc in dtHandle.Columns)
                {
                    string sColName = dc.ColumnName;
                    if (!dt.Columns.Contains(sColName))
                    {
                        dt.Columns.Add(sColName);
                    }
                }

                foreach (DataRow dr in dtHandle.Rows)
                {
                    DataRow NewRow = dt.NewRow();
                    // Values are copied by column name, so dt's column order need not match the
                    // file. Rows added before an exception stay in dt, because the catch only logs
                    // and returns false.
                    for (int i = 0; i < dtHandle.Columns.Count; i++)
                    {

                        tmp = dtHandle.Columns[i].ColumnName;
                        NewRow[tmp] = dr[i];
                    }
                    dt.Rows.Add(NewRow);

                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + "\n" + ex.StackTrace);
                return false;


            }
            return true;
        }



        /// <summary>
        /// Column names in the table's column order, used to copy rows by name.
        /// </summary>
        private static string[] GetAllFieldName(DataTable dt)
        {
            List<string> list = new List<string>();
            foreach (DataColumn dc in dt.Columns)
            {
                list.Add(dc.ColumnName);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Loads the file into a scratch table of string columns, then copies it by name into
        /// dtDst, whose column types decide how each string is converted. dtDst must already have a
        /// column for every header name or the indexer throws. Its existing rows are kept, and
        /// errors are logged and rethrown.
        /// </summary>
        public static void LoadDataTableFromCSVWithColType(string FileName, DataTable dtDst)
        {
            int i = 0;
            DataTable dtSrc = new DataTable();
            try
            {
                LoadDataTableFromCSVWithHeader(FileName, dtSrc);
                string[] hN = GetAllFieldName(dtSrc);
                for (i = 0; i < dtSrc.Rows.Count; i++)
                {
                    // The row is added before its fields are set, so a failing assignment leaves a
                    // partly filled row in dtDst.
                    DataRow drNew = dtDst.NewRow();
                    dtDst.Rows.Add(drNew);
                    foreach (string f in hN)
                    {
                        // Example: the string "3" copied into an int column is stored as 3, while
                        // text that cannot convert throws.
                        drNew[f] = dtSrc.Rows[i][f];
                    }
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Clears dt's rows, then loads the file. The header only adds columns beyond dt's existing
        /// count, with existing columns matched by position and not by name. Lines with one field
        /// or fewer are skipped, but for a one-column table only empty lines. Bool columns accept
        /// "USE" or "TRUE" in any case, and any other value becomes false.
        /// </summary>
        public static void LoadDataTableFromCSVWithHeader(string FileName, DataTable dt)
        {
            int k = 0, j = 0;
            string[] strLineArr = null;
            string[] FileLine = null;
            string[] colNames = null;
            try
            {
                FileInfo fi = new FileInfo(FileName);
                if (!fi.Exists)
                {
                    throw new System.Exception(FileName + "文件不存在\n");
                }
                // Read with Encoding.Default, the same encoding the save methods write with.
                FileLine = System.IO.File.ReadAllLines(FileName, System.Text.Encoding.Default);
                // An empty file returns before the clear below, so dt keeps its existing rows and
                // columns.
                if (FileLine.Count() == 0)
                {
                    return;
                }
                // Empty header entries are kept, as in the data lines, so "a,,b" gives 3 columns.
                colNames = FileLine[0].Split(new char[] { ',' });
                int FirstLineColCount = colNames.Count();

                int intColCount = dt.Columns.Count;
                // Example: dt has 2 columns and the header is "a,b,c,d". k runs 0..1 and adds "c"
                // and "d", while dt's first two columns keep their own names. A header no longer
                // than dt adds nothing, and a duplicate among the added names makes Columns.Add
                // throw.
                if (FirstLineColCount > intColCount)
                {
                    for (k = 0; k < FirstLineColCount - intColCount; k++)
                    {
                        DataColumn dc = new DataColumn(colNames[k + intColCount]);
                        dt.Columns.Add(dc);
                    }
                }
                //重设行数
                dt.Rows.Clear();
                DataRow dr = null;
                // Starts at index 1 to skip the header line.
                for (k = 1; k < FileLine.Count(); k++)
                {
                    j = 0;
                    strLineArr = FileLine[k].Split(new char[] { ',' });
                    // A line of two fields such as "x," is kept even in a three-column table, and
                    // fills two cells.
                    if (strLineArr.Count() <= 1 && (dt.Columns.Count > 1 || FileLine[k] == ""))
                    {
                        continue;
                    }
                    dr = dt.NewRow();


                    // Fields map to columns by position, and fewer fields leave the remaining
                    // cells at their column defaults. More fields than columns makes Columns[j]
                    // throw, and the error is logged and rethrown after the earlier rows were
                    // already added to the cleared table.
                    for (j = 0; j < strLineArr.Count(); j++)
                    {
                        DataColumn dc = dt.Columns[j];
                        Type tp = dc.DataType;
                        string strDst = strLineArr[j];
                        if (tp == typeof(bool))
                        {
                            bool bDst = (strDst.ToUpper() == "USE" || strDst.ToUpper() == "TRUE") ? true : false;
                            dr[j] = bDst;

                        }
                        else
                        {
                            // A typed non-bool column converts the string on assignment, and text
                            // that does not convert throws.
                            dr[j] = strDst;

                        }
                    }
                    dt.Rows.Add(dr);
                }




            }

            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + "\n" + ex.StackTrace);

                throw;

            }
        }

        /// <summary>
        /// Same fill rules as LoadDataTableFromCSVWithHeader, but from lines already in memory and
        /// with no line skipping, so an empty line becomes a row whose first cell is "" and the
        /// rest defaults. An empty list throws at FileAllLine[0], and like any error here it is
        /// logged and rethrown.
        /// </summary>
        public static void LoadDataTableWithHeaderFromStringArray(List<string> FileAllLine, DataTable dt)
        {
            int k = 0, j = 0;
            string[] FileLine = null;
            try
            {

                int FirstLineColCount = FileAllLine[0].Split(',').Count();

                string[] colNames = FileAllLine[0].Split(',');


                int intColCount = dt.Columns.Count;
                if (FirstLineColCount > intColCount)
                {
                    for (k = 0; k < FirstLineColCount - intColCount; k++)
                    {
                        DataColumn dc = new DataColumn(colNames[k + intColCount]);
                        dt.Columns.Add(dc);
                    }
                }
                //重设行数
                dt.Rows.Clear();
                DataRow dr = null;


                // Index 0 is the header, so data rows start at 1.
                for (k = 1; k < FileAllLine.Count(); k++)
                {
                    j = 0;
                    FileLine = FileAllLine[k].Split(',');
                    dr = dt.NewRow();

                    for (j = 0; j < FileLine.Count(); j++)
                    {
                        DataColumn dc = dt.Columns[j];
                        Type tp = dc.DataType;
                        string strDst = FileLine[j];
                        if (tp == typeof(bool))
                        {
                            bool bDst = (strDst.ToUpper() == "USE" || strDst.ToUpper() == "TRUE") ? true : false;
                            dr[j] = bDst;

                        }
                        else
                        {
                            dr[j] = strDst;

                        }
                    }
                    dt.Rows.Add(dr);
                }

            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + "\n" + ex.StackTrace);

                throw;

            }
        }



        /// <summary>
        /// Headerless load: every line, including the first, becomes a row. Columns added beyond
        /// dt's count are named "0", "1" and so on, or by their position where that name is taken.
        /// </summary>
        public static void LoadDataTableFromCSV(string FileName, DataTable dt)
        {
            // Unlike the header loaders, errors here are rethrown without being logged.
            try
            {
                FileInfo fi = new FileInfo(FileName);
                if (!fi.Exists)
                {
                    throw new System.Exception(FileName + "文件不存在\n");
                }
                string[] AllLines = System.IO.File.ReadAllLines(FileName, System.Text.Encoding.Default);
                if (AllLines.Count() == 0)
                {
                    return;
                }
                int FirstLineColCount = AllLines[0].Split(',').Count();
                int intColCount = dt.Columns.Count;
                if (FirstLineColCount > intColCount)
                {
                    for (int k = 0; k < FirstLineColCount - intColCount; k++)
                    {
                        // Example: dt already has columns "0" and "A", and the first line has four
                        // fields. k=0 finds "0" taken and adds "2", then k=1 adds "1".
                        DataColumn dc = new DataColumn(dt.Columns.Contains(k.ToString()) ? (k + intColCount).ToString() : k.ToString());
                        dt.Columns.Add(dc);
                    }
                }
                //重设行数
                dt.Rows.Clear();
                DataRow dr = null;
                // Every line, including an empty one, becomes a row, because "" splits into one
                // empty field.
                foreach (string strLine in AllLines)
                {
                    string[] strLineArr = strLine.Split(',');
                    dr = dt.NewRow();
                    int j = 0;
                    foreach (string f in strLineArr)
                    {
                        // Columns[j] sits outside the inner try, so a line with more fields than
                        // columns still throws out of the method.
                        DataColumn dc = dt.Columns[j];
                        Type tp = dc.DataType;
                        // A value that fails to convert is dropped and its cell keeps the column
                        // default. j still advances, so later fields stay in their own columns.
                        try
                        {
                            if (tp == typeof(bool))
                            {
                                dr[j] = (f.ToUpper() == "USE" || f.ToUpper() == "TRUE") ? true : false;

                            }
                            else
                            {
                                dr[j] = f;
                            }
                        }
                        catch (Exception)
                        {

                        }


                        j++;
                    }
                    dt.Rows.Add(dr);
                }

            }
            catch (Exception)
            {
                throw;

            }
        }

        /// <summary>
        /// Writes only data rows, with no header line, each as the cells' ToString values joined by
        /// commas. DBNull becomes an empty field, and commas inside values are written as they are.
        /// </summary>
        public static void SaveDataTableToCSV(string FileName, DataTable dt)
        {
            System.IO.FileStream f = null;
            System.IO.StreamWriter sw = null;
            try
            {
                FileInfo fi = new FileInfo(FileName);
                string DirName = System.IO.Path.GetDirectoryName(FileName);
                // A bare file name has an empty directory part, so the current directory is used
                // instead.
                if(DirName =="") DirName = ".\\" ;
                DirectoryInfo di = new DirectoryInfo(DirName);
                if (!di.Exists)
                {
                    CommonLib.IO.CommonFile.CreateDir(DirName);
                }
                if (!fi.Exists)
                {
                    fi.Create().Close();
                }
                else
                {
                    // Deleting and recreating leaves the file empty, so the OpenOrCreate stream
                    // below cannot leave the tail of a longer old file, and the seek to the end
                    // starts at 0.
                    fi.Delete();
                    fi.Create().Close();
                }
                f = new System.IO.FileStream(FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                //创建写入实例
                sw = new System.IO.StreamWriter(f, System.Text.Encoding.Default);
                //指定写入路径
                sw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                //初始化字符串
                string stringLine = "";
                // The table must have at least one column: with none, stringLine stays empty and
                // Remove(-1) below throws.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    stringLine = "";                                        //清空
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        stringLine += dt.Rows[i][j].ToString() + ",";
                    }
                    //去除最后多余的一个逗号
                    stringLine = stringLine.Remove(stringLine.Length - 1);
                    //写入处理后的一行
                    sw.WriteLine(stringLine);
                }

                //清空缓冲区
                sw.Flush();
                //关闭实例
                sw.Close();
                f.Close();

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // These run after the explicit closes too, and closing an already closed writer or
                // stream has no further effect.
                sw?.Close();
                f?.Close();
            }
        }


        /// <summary>
        /// Flattens numeric CSV text row by row into one array. Example: "1,2\r\n3,4\r\n" gives {1,
        /// 2, 3, 4}, and blank lines and trailing commas produce no entries. Convert.ToSingle uses
        /// the current culture and throws FormatException on non-numeric text.
        /// </summary>
        static float[] Str2FloatData(string csvContent)
        {
            string[] entries = csvContent.Split(new char[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries); //选项是移除空项目
            float[] data = new float[entries.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToSingle(entries[i]);           //转换格式
            }
            return data;
        }

        /// <summary>
        /// Reads the whole file with StreamReader's own encoding detection, not Encoding.Default,
        /// then parses it through Str2FloatData.
        /// </summary>
        static float[] CSV2FloatData(string fileName)
        {
            float[] result;
            using (StreamReader reader = new StreamReader(fileName)) //新建StreamReader对象读取文件内容
            {
                string csvContent = reader.ReadToEnd();               //读取文件内容
                result = Str2FloatData(csvContent);                   //将字符串转换成浮点数
            }
            return result;
        }

        /// <summary>
        /// Writes every table in ds one after another, each as a header line followed by its data
        /// rows, in the same row format as SaveDataTableToCSVWithHeader.
        /// </summary>
        public static void SaveDataSetToCSVWithHeader(string FileName, DataSet ds)
        {
            System.IO.FileStream f = null;
            System.IO.StreamWriter sw = null;
            try
            {
                FileInfo fi = new FileInfo(FileName);
                string DirName = System.IO.Path.GetDirectoryName(FileName);
                if (DirName== "") DirName = ".\\";
                DirectoryInfo di = new DirectoryInfo(DirName);
                if (!di.Exists)
                {
                    CommonLib.IO.CommonFile.CreateDir(DirName);
                }
                if (!fi.Exists)
                {
                    fi.Create().Close();
                }
                else
                {
                    fi.Delete();
                    fi.Create().Close();
                }


                f = new System.IO.FileStream(FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                //创建写入实例
                sw = new System.IO.StreamWriter(f, System.Text.Encoding.Default);
                //指定写入路径
                sw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                //初始化字符串
                foreach (DataTable dt in ds.Tables)
                {
                    string stringLine = "";                      //清空

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // For an ordinary column, DataColumn.ToString gives the column name.
                        stringLine += dt.Columns[i].ToString()  + ",";     
                    }

                    stringLine = stringLine.Remove(stringLine.Length - 1);
                    //写入处理后的一行
                    sw.WriteLine(stringLine);


                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        stringLine = "";                                        //清空
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            stringLine += dt.Rows[i][j].ToString()  + ",";
                        }
                        //去除最后多余的一个逗号
                        stringLine = stringLine.Remove(stringLine.Length - 1);
                        //写入处理后的一行
                        sw.WriteLine(stringLine);
                    }
                    // WriteLine("\n") writes a newline character and then the line terminator,
                    // which leaves blank lines between tables.
                    sw.WriteLine("\n");
                }


                //清空缓冲区
                sw.Flush();
                //关闭实例
                sw.Close();
                f.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                sw?.Close();
                f?.Close();
            }
        }

        /// <summary>
        /// Writes a header line of column ToString values, then the data rows. The output reads
        /// back through LoadDataTableFromCSVWithHeader as long as no value contains a comma or line
        /// break.
        /// </summary>
        public static void SaveDataTableToCSVWithHeader(string FileName, DataTable dt)
        {
            System.IO.FileStream f = null;
            System.IO.StreamWriter sw = null;
            try
            {
                FileInfo fi = new FileInfo(FileName);
                string DirName = System.IO.Path.GetDirectoryName(FileName);
                if (DirName== "") DirName = ".\\";
                DirectoryInfo di = new DirectoryInfo(DirName);
                if (!di.Exists)
                {
                    CommonLib.IO.CommonFile.CreateDir(DirName);
                }
                if (!fi.Exists)
                {
                    fi.Create().Close();
                }
                else
                {
                    fi.Delete();
                    fi.Create().Close();
                }
                f = new System.IO.FileStream(FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                //创建写入实例
                sw = new System.IO.StreamWriter(f, System.Text.Encoding.Default);
                //指定写入路径
                sw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                //初始化字符串
                string stringLine = "";                      //清空
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    stringLine += dt.Columns[i].ToString()+ ",";

                }
                //去除最后多余的一个逗号
                stringLine = stringLine.Remove(stringLine.Length - 1);
                sw.WriteLine(stringLine);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    stringLine = "";//清空
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        stringLine += dt.Rows[i][j].ToString()  + ",";
                    }
                    //去除最后多余的一个逗号
                    stringLine = stringLine.Remove(stringLine.Length - 1);
                    //写入处理后的一行
                    sw.WriteLine(stringLine);
                }

                //清空缓冲区
                sw.Flush();
                //关闭实例
                sw.Close();
                f.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                sw?.Close();
                f?.Close();
            }
        }

        /// <summary>
        /// 添加列DataTable
        /// </summary>
        public static void AddCol(DataTable dt, string[] colNames, Type[] types)
        {
            // colNames and types are parallel: types needs at least as many entries as colNames,
            // and a name already in dt makes Columns.Add throw. String columns default to "0", so
            // rows created without setting them hold "0" rather than DBNull.
            DataColumn col;
            for (int j = 0; j < colNames.Count(); j++)
            {
                col = new DataColumn(colNames[j], types[j]);
                if (types[j] == typeof(string))
                    col.DefaultValue = "0";
                dt.Columns.Add(col);
            }
        }

        /// <summary>
        /// 按字段名创建空数据表
        /// </summary>
        public static DataTable MakeEmptyDataTable(string[] strFieldNames)
        {
            // Every column gets the DataColumn default type, string.
            DataTable dtb = new DataTable();
            foreach (string f in strFieldNames)
            {
                DataColumn dc = new DataColumn(f);
                dtb.Columns.Add(dc);
            }
            return dtb;
        }

        /// <summary>
        /// 空DataTable ,改变字段类型
        /// </summary>
        public static bool DataTableChangeColDataType(DataTable dt, Type[] types)
        {
            // Types are only changed while the table has no rows. With rows present nothing
            // changes and false is returned.
            bool bResult = dt.Rows.Count == 0;
            if (bResult)
            {

                // Rows.Count is 0 inside this branch, so intRC equals types.Count(), and dt needs
                // at least that many columns or Columns[i] throws.
                int intRC = dt.Rows.Count > types.Count() ? dt.Rows.Count : types.Count();
                for (int i = 0; i < intRC; i++)
                {
                    dt.Columns[i].DataType = types[i];
                    // "0" is the default where it converts to the column type; bool and DateTime
                    // columns get none.
                    if (types[i] != typeof(bool) && types[i] != typeof(DateTime))
                        dt.Columns[i].DefaultValue = "0";
                }
            }
            return bResult;

        }

        public static void GetLogDate(DateTime datetime, string strTimeSpit, out string strPathYear, out string strPathMonth, out string strPathDate)
        {
            // Builds that day's cutoff by appending strTimeSpit to the long date text and parsing
            // the result with the current culture.
            string curStrDate = datetime.ToLongDateString() + " " + strTimeSpit;

            // Strictly after the cutoff, the paths come from the same day, and at or before it
            // they come from the previous day. Example: with "08:00", a time of 07:30 or exactly
            // 08:00 gives the previous day's year, "yyyy-MM" month and long date, while 08:30
            // gives the same day's.
            if (datetime > DateTime.Parse(curStrDate))
            {
                strPathYear = datetime.ToString("yyyy");
                strPathMonth = datetime.ToString("yyyy-MM");
                strPathDate = datetime.ToLongDateString();
            }
            else
            {
                strPathYear = datetime.AddDays(-1).ToString("yyyy");
                strPathMonth = datetime.AddDays(-1).ToString("yyyy-MM");

                strPathDate = datetime.AddDays(-1).ToLongDateString();
            }
        }



    }
}
