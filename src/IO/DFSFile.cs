/*
 * Reads and writes DFS files, made of segments stored as elements whose text is a delimited table:
 * a header line of column names ending in a head terminator, then rows each ending in a row
 * terminator. SaveDataTableToDFS writes one segment inside a CDATA block with no XML declaration
 * or root. LoadDataSetFromDFS wraps the file in a root element, lets DataSet.ReadXml infer one
 * column per segment, and passes each segment's text to LoadDataTableFromString, which fills or
 * creates the DataTable of that name. SaveDataTableToV3DFS writes a plainer comma-separated form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace CommonLib.IO
{
    /// <summary>
    /// DFS数据流存储文件读写(需配合DFS数据传输使用)
    /// </summary>
    public static class DFSFile
    {
        /// <summary>
        /// DFSFile从DFS文件(XML格式)中加载到DataSet
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ds"></param>
        /// <param name="SpitChar"></param>
        /// <returns></returns>
        public static bool LoadDataSetFromDFS(string FileName, DataSet ds, char SpitChar='^')
        {
            // An absent file returns false and leaves ds untouched. XML errors are not caught and
            // reach the caller.
            bool bResult = false;
            if (File.Exists(FileName))
            {
                DataSet dsTemp = new DataSet();

                // The file holds bare segment elements with no single root, so they are wrapped in
                // <doc> to form one XML document.
                String sPreFix = "<?xml version=\"1.0\"?><doc>";
                String sEndFix = "</doc>";
                String sContents = File.ReadAllText(FileName);
                String sXml = sPreFix + sContents + sEndFix;

                StringReader sr = new StringReader(sXml);
                XmlTextReader xtr = new XmlTextReader(sr);
                xtr.WhitespaceHandling = WhitespaceHandling.None;
                // The segment elements become columns of the table ReadXml infers, each column
                // carrying its element name and the segment text.
                dsTemp.ReadXml(xtr);

                // Every column of every inferred table is treated as a segment, and only the text
                // in its first row is read.
                foreach(DataColumn dc in dsTemp.Tables.Cast<DataTable>().SelectMany(t => t.Columns.Cast<DataColumn>()))
                {
                    DataTable dt = dc.Table;
                    // The segment name is the column name, which ReadXml builds from the element tag.
                    String SegName = dc.ColumnName;//从标签中读南段名称

                    if (dt.Rows.Count > 0)
                    {
                        String strDFSAllLines = dt.Rows[0][dc].ToString();

                        // An existing table of that name is refilled in place and keeps its
                        // columns; otherwise a new table is built and added. bResult becomes true
                        // once any segment yields at least one row.
                        if (ds.Tables.Contains(SegName))
                        {
                            DataTable dtTempTable = ds.Tables[SegName];

                            bResult |= LoadDataTableFromString(strDFSAllLines, dtTempTable, SegName, SpitChar);
                        }
                        else
                        {
                            DataTable dtTempTable = new DataTable(SegName);
                            bResult |= LoadDataTableFromString(strDFSAllLines, dtTempTable, SegName, SpitChar);
                            ds.Tables.Add(dtTempTable);
                        }
                    }
                 }

                
            }

            return bResult;
        }

        /// <summary>
        /// 从DFS段内容字符串加载到DataTable(第一行为表头)
        /// </summary>
        /// <param name="strDFSAllLines"></param>
        /// <param name="dt"></param>
        /// <param name="SegName"></param>
        /// <param name="SpitChar"></param>
        /// <param name="HeadEndChar"></param>
        /// <param name="RowEndChar"></param>
        /// <returns></returns>
        private static bool LoadDataTableFromString(string strDFSAllLines, DataTable dt, string SegName, char SpitChar = '^', char HeadEndChar = ':', char RowEndChar = ';')
        {
            // Clears the rows but keeps the columns, so a table reused by LoadDataSetFromDFS keeps
            // its schema and column types.
            bool bResult = false;
            dt.Rows.Clear();
            int iColCount = dt.Columns.Count;

            // Line breaks and tabs are removed everywhere, inside values too, so the file's layout
            // is ignored and such characters in values are lost.
            strDFSAllLines = Regex.Replace(strDFSAllLines, "[\r\n\t]", "");
            // The first head terminator and the row terminators split the text, so "A^B:1^2;3^4;"
            // gives the parts "A^B", "1^2", "3^4" and a trailing "". Values may hold the head
            // terminator, as times do.
            int headEnd = strDFSAllLines.IndexOf(HeadEndChar);
            // With no head terminator nothing is replaced. The first row-terminated part is then
            // taken as the header, and that row's values become column names.
            if (headEnd >= 0) strDFSAllLines = strDFSAllLines.Remove(headEnd, 1).Insert(headEnd, RowEndChar.ToString());
            string[] strLines = strDFSAllLines.Split(new char[] { RowEndChar });
            string[] strHeads = strLines[0].Split(new char[] { SpitChar });

            // Only header names past the existing column count are added: a table with X,Y and
            // header "A^B^C" keeps X,Y and gains C. Names are never checked against the existing
            // ones.
            for (int i = iColCount; i < strHeads.Count(); i++)
            {
                dt.Columns.Add(strHeads[i]);
            }

            for (int iLine = 1; iLine < strLines.Count(); iLine++)
            {
                string[] strItems = strLines[iLine].Split(new char[] { SpitChar });
                // Parts with fewer than two fields are skipped, which drops the trailing empty
                // part; a one-column table skips only blank parts.
                if (strItems.Count() < 2 && (dt.Columns.Count > 1 || strLines[iLine].Trim() == ""))
                    continue;

                // A row with more fields than columns throws, which stops this segment and all
                // later ones.
                if (strItems.Count() > dt.Columns.Count)
                {
                    throw new Exception("数据长度超过了列的数量");
                }

                DataRow dr = dt.NewRow();
                dr.ItemArray = strItems;
                dt.Rows.Add(dr);
                bResult = true;
                // The name is set only when a row is added, so a segment with no rows leaves the
                // table name as it was.
                dt.TableName = SegName;
            }

            return bResult;
        }

        /// <summary>
        ///  保存DataTable到xml格式的DFS文件(新格式,未来保存尽量使用新格式)
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="dt"></param>
        /// <param name="SegName"></param>
        /// <param name="SpitChar"></param>
        /// <param name="HeadEndChar"></param>
        /// <param name="RowEndChar"></param>
        public static void SaveDataTableToDFS(string FileName, DataTable dt, string SegName,  char SpitChar='^', char HeadEndChar=':', char RowEndChar=';')
        {
            // Replaces any existing file, creating its folder if needed, and writes one segment.
            // SegName must be a valid XML element name for LoadDataSetFromDFS to read it back.
            FileStream fStream = null;
            StreamWriter strmWriter = null;
            try
            {
                FileInfo fInfo = new FileInfo(FileName);
                string strDir = System.IO.Path.GetDirectoryName(FileName);
                if (strDir == "") strDir = ".\\";
                DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                if (!dirInfo.Exists)
                {
                    CommonFile.CreateDir(strDir);
                }
                if (!fInfo.Exists)
                {
                    fInfo.Create().Close();
                }
                else
                {
                    fInfo.Delete();
                    fInfo.Create().Close();
                }

                fStream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write);
                strmWriter = new StreamWriter(fStream);
                strmWriter.BaseStream.Seek(0, SeekOrigin.End);

               
                String strLine = "";

              
                strLine = "    <" + SegName + ">";
                strmWriter.WriteLine(strLine);
                strmWriter.WriteLine("        <![CDATA[");

                strLine = "";
                // For columns A,B and one row 1,2 this writes "A^B:" and then "1^2;". A table with
                // no columns makes Remove(-1) throw ArgumentOutOfRangeException.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strLine = strLine + dt.Columns[i].ToString() + SpitChar;
                }
                strLine = strLine.Remove(strLine.Length - 1);
                strLine += HeadEndChar;
                strmWriter.WriteLine(strLine);

                for (int iLine = 0; iLine < dt.Rows.Count; iLine++)
                {
                    strLine = "";
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // Values are written as they are, so a value containing the separator or the
                        // row terminator will shift the fields when the file is read back.
                        strLine = strLine + dt.Rows[iLine][i].ToString() + SpitChar;
                    }
                    strLine = strLine.Remove(strLine.Length - 1);
                    strLine += RowEndChar;
                    strmWriter.WriteLine(strLine);
                }

                strmWriter.WriteLine("        ]]>");
                strLine = "    </" + SegName + ">";
                strmWriter.WriteLine(strLine);

                strmWriter.Flush();
                strmWriter.Close();
                fStream.Close();
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                strmWriter?.Close();
                fStream?.Close();
            }
        }

        /// <summary>
        /// Writes the table as a bare element with a comma-separated header and one comma-separated
        /// line per row. There is no CDATA, no head or row terminator, and no quoting of values.
        /// Any existing file is replaced, and its folder is created if needed.
        /// </summary>
        public static void SaveDataTableToV3DFS(string FileName, DataTable dt, string SegName,char SpitChar = ',')
        {
            FileStream fStream = null;
            StreamWriter strmWriter = null;
            try
            {
                FileInfo fInfo = new FileInfo(FileName);
                string strDir = System.IO.Path.GetDirectoryName(FileName);
                if (strDir == "") strDir = ".\\";
                DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                if (!dirInfo.Exists)
                {
                    CommonFile.CreateDir(strDir);
                }
                if (!fInfo.Exists)
                {
                    fInfo.Create().Close();
                }
                else
                {
                    fInfo.Delete();
                    fInfo.Create().Close();
                }

                fStream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write);
                strmWriter = new StreamWriter(fStream);
                strmWriter.BaseStream.Seek(0, SeekOrigin.End);

                String strLine = "";


                strLine = "<" + SegName + ">";
                strmWriter.WriteLine(strLine);

                strLine = "";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strLine = strLine + dt.Columns[i].ToString() + SpitChar;
                }
                strLine = strLine.Remove(strLine.Length - 1);
                strmWriter.WriteLine(strLine);

                for (int iLine = 0; iLine < dt.Rows.Count; iLine++)
                {
                    strLine = "";
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        strLine = strLine + dt.Rows[iLine][i].ToString() + SpitChar;
                    }
                    strLine = strLine.Remove(strLine.Length - 1);
                    strmWriter.WriteLine(strLine);
                }

                strLine = "</" + SegName + ">";
                strmWriter.WriteLine(strLine);

                strmWriter.Flush();
                strmWriter.Close();
                fStream.Close();
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                strmWriter?.Close();
                fStream?.Close();
            }
        }
    }
}
