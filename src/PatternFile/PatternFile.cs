/*
 * Holds a pin pattern as a DataTable in one of three column layouts: old with 8 columns, new with
 * 21 typed columns, or any-wave with PG_PIN, Name and Inv. The constructors choose the layout from
 * a file's header or from a given version. LoadPindef then copies pin definitions from a text or
 * XML file into the PG pin and name columns, updating existing rows by position and appending the
 * rest. Ver reads the layout back from the column count, and PindefColumn uses it to place fields.
 * save writes .pattern tables through DBCSVFile, and load and save errors appear in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CommonLib.PatternFile
{
    public class PatternFile
    {
        /// <summary>
        /// These are the column counts of the three layouts. Ver, InitPatternDT and the
        /// constructors all choose a layout by comparing against them.
        /// </summary>
        public const int NewDtFieldCnt = 21;
        public const int OldDtFieldCnt = 8;
        public const int AnyWaveFiledCnt = 2;
        /// <summary>
        /// 0-8列老格式,1-21列新格式
        /// </summary>
        public int Ver
        {
            get
            {
                int res = 0;
                // Any other column count, including an empty table, also reports 0. An any-wave
                // table built by InitAnyWavePatternDt has its two fields and the Inv column.
                switch (this.PatternTable.Columns.Count)
                {
                    case OldDtFieldCnt:
                        res = 0;
                        break;
                    case NewDtFieldCnt:
                        res = 1;
                        break;
                    case AnyWaveFiledCnt:
                    case AnyWaveFiledCnt + 1:
                        res = 2;
                        break;
                }
                return res;
            }
        }
        /// <summary>
        /// Starts with no columns, so Ver reads 0 until a layout is built.
        /// </summary>
        private DataTable m_PatternTable = new DataTable();

        public System.Data.DataTable PatternTable
        {
            get { return m_PatternTable; }
            set { m_PatternTable = value; }
        }

        private string exampleName;
        public string strDirectory
        {
            get;
            set;
        }
        public string strFileName
        {
            get;
            set;
        }
        public string PatternExt
        {
            get;
            private set;
        }
        /// <summary>
        /// 从文件建立pattern
        /// </summary>
        /// <param name="fullName">文件路径</param>
        public PatternFile(string fullName)
        {
            try
            {
                strDirectory = Path.GetDirectoryName(fullName);
                strFileName = Path.GetFileNameWithoutExtension(fullName);
                var ext = Path.GetExtension(fullName).ToLower();
                // The whole file is read only to count the header's comma-separated fields. An
                // empty file makes lines[0] throw, and the catch shows the error.
                var lines = File.ReadAllLines(fullName);
                var Fileds = lines[0].Split(',');
                if (ext == ".pattern")
                {
                    // The header's field count picks the layout: 21 gives new, 8 gives old and 2
                    // gives any-wave. Any-wave sets PatternExt to .jsonpattern even for a .pattern
                    // file. Any other count builds no columns and leaves PatternExt null.
                    InitPatternDT(Fileds.Count());
                    CommonLib.IO.DBCSVFile.LoadDataTableFromCSV(fullName, PatternTable);
                }
                else if (ext == ".jsonpattern")
                {
                    // Only the empty any-wave columns are built here; no rows are read from the
                    // file.
                    InitAnyWavePatternDt();
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        public void LoadPindef(string exampleFileFullName)
        {
            try
            {
                exampleName = exampleFileFullName;
                if (File.Exists(exampleName))
                {
                    var lines = File.ReadAllLines(exampleName);
                    // The extension test ignores case. A .example file is read as comma-separated
                    // lines; any other file is read as an XML DataSet, and its first table is
                    // used.
                    if (Path.GetExtension(exampleName).ToLower() == ".example")
                        LoadPatternDT(lines);
                    else
                    {
                        DataSet ds = new DataSet();
                        ds.ReadXml(this.exampleName);
                        LoadPatternDT(ds.Tables[0]);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(exampleName + "不存在,请在PinMap里Import指定PIN定义");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// 复制Pindef文件里的数据到pattern dt中
        /// </summary>
        /// <param name="fullName">原始pattern的部分path</param>
        /// <param name="Ver">参考dt模版列的版本</param>
        public PatternFile(string fullName, string exampleName,int Ver = 1)
        {
            try
            {
                //purpose:建立了一个空的pattern,且准备了参考的备库信息
                strDirectory = Path.GetDirectoryName(fullName);
                strFileName = Path.GetFileNameWithoutExtension(fullName);

                // This Ver is the parameter, not the property. 1 builds the new layout, 0 the old
                // and 2 any-wave; any other value builds no columns.
                switch (Ver)
                {
                    case 1:
                        InitPatternDT(NewDtFieldCnt);
                        break;
                    case 0:
                        InitPatternDT(OldDtFieldCnt);
                        break;
                    case AnyWaveFiledCnt:
                        InitPatternDT(AnyWaveFiledCnt);
                        break;
                }
                LoadPindef(exampleName);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        private void LoadPatternDT(DataTable dtsrc)
        {
            int index = 0;
            try
            {
                // An empty table gets every source row appended. Otherwise each source row updates
                // the existing row at the same position, and once the source outruns the table the
                // rest are appended. With 3 rows and 5 source rows, rows 0 to 2 are updated and 2
                // rows are added.
                bool bNew = PatternTable.Rows.Count == 0;

                foreach (var row in dtsrc.AsEnumerable())
                {
                    DataRow dr = null;
                    if (bNew)
                        dr = PatternTable.NewRow();
                    else
                    {
                        if (index >= PatternTable.Rows.Count)
                        {
                            dr = PatternTable.NewRow();
                            bNew = true;
                        }
                        else
                            dr = PatternTable.Rows[index];
                    }

                    // Only the first AnyWaveFiledCnt (2) columns are copied, the PG pin and then the
                    // name, into those columns whichever layout the table has. A source with fewer
                    // columns stops early.
                    for (int i = 0; i < PatternFile.AnyWaveFiledCnt; i++)
                    {
                        if (i > dtsrc.Columns.Count - 1)
                        {
                            break;
                        }
                        int col = PindefColumn(i);
                        // In all three layouts the two target columns hold strings, so the String
                        // case is the one taken. A Boolean column would get true for anything but
                        // exactly False.
                        switch (this.PatternTable.Columns[col].DataType.Name)
                        {
                            case "Boolean":
                                dr[col] = (row[i].ToString() == "False") ? false : true;
                                break;
                            case "Single":
                                dr[col] = Convert.ToSingle(row[i]);
                                break;
                            case "String":
                                dr[col] = row[i];
                                break;
                        }
                    }
                    // Existing rows are changed in place, so only new rows need adding, after
                    // their fields are set. A conversion error jumps to the catch and leaves the
                    // remaining source rows unread.
                    if (bNew)
                        this.PatternTable.Rows.Add(dr);
                    index++;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        private void LoadPatternDT(string[] lines)
        {
            int index = 0;
            System.Data.DataRow dr = null;
            bool bNew = this.PatternTable.Rows.Count == 0;
            foreach (var line in lines)
            {
                // Split on plain commas with no quoting, so a comma inside a value starts a new
                // field.
                var fileds = line.Split(',');
                if (bNew)
                    dr = this.PatternTable.NewRow();
                else if (index >= PatternTable.Rows.Count)
                {
                    dr = this.PatternTable.NewRow();
                    bNew = true;
                }
                else
                    dr = PatternTable.Rows[index];
                for (int i = 0; i < AnyWaveFiledCnt; i++)
                {
                    int col = PindefColumn(i);
                    Type type = this.PatternTable.Columns[col].DataType;
                    // A line with fewer fields leaves the remaining columns at their current or
                    // default values. An empty line still sets the first column to an empty
                    // string.
                    if (i > fileds.Count() - 1)
                    {
                        break;
                    }
                    switch (type.Name)
                    {
                        case "Boolean":
                            // Unlike the DataTable overload, only true in any letter case gives
                            // true here, and everything else gives false.
                            dr[col] = (fileds[i].ToLower() == "true") ? true : false;
                            break;
                        case "Single":
                            try
                            {
                                // An empty or unparsable number leaves the cell as it was instead
                                // of failing the load.
                                if (fileds[i] != "")
                                    dr[col] = Convert.ToSingle(fileds[i]);
                            }
                            catch (System.Exception)
                            {
                            }
                            break;
                        case "String":
                            dr[col] = fileds[i];
                            break;
                        default:
                            // Other types, such as the uint loop columns, get the raw text, and
                            // DataRow either converts it or throws. A throw reaches LoadPindef's
                            // catch.
                            dr[col] = fileds[i];
                            break;
                    }
                }
                if (bNew)
                    this.PatternTable.Rows.Add(dr);
                index++;
            }
        }
        /// <summary>
        /// The table column for field i of a pin definition: the PG pin, then the name. The new
        /// layout has the name first.
        /// </summary>
        private int PindefColumn(int i)
        {
            // With Ver 1, field 0 (the PG pin) goes to column 1 and field 1 (the name) goes to
            // column 0. In the other layouts, field i goes to column i.
            return Ver == 1 ? AnyWaveFiledCnt - 1 - i : i;
        }
        private void InitPatternDT(int columnCount)
        {
            // Any other count leaves the columns as they are, which is none for a table not built
            // before.
            switch (columnCount)
            {
                case NewDtFieldCnt:
                    InitNewPatternDt();
                    break;
                case OldDtFieldCnt:
                    InitOldPatternDt();
                    break;
                case AnyWaveFiledCnt:
                    InitAnyWavePatternDt();
                    break;
                default:
                    break;
            }
        }

        private void InitAnyWavePatternDt()
        {
            this.PatternTable.Columns.Clear();
            var PG = new DataColumn("PG_PIN", typeof(string));
            var Name = new DataColumn("Name", typeof(string));
            var Inv = new DataColumn("Inv", typeof(bool));
            this.PatternTable.Columns.Add(PG);
            this.PatternTable.Columns.Add(Name);
            this.PatternTable.Columns.Add(Inv);
            // Three columns give Ver 2. Inv has no default, so new rows hold DBNull there.
            PatternExt = ".jsonpattern";
        }

        private void InitOldPatternDt()
        {
            this.PatternTable.Columns.Clear();
            var PG = new DataColumn("PG_PIN", typeof(string));
            var Name = new DataColumn("Name", typeof(string));
            var V1 = new DataColumn("V1", typeof(string));
            var V2 = new DataColumn("V2", typeof(string));
            var Td = new DataColumn("Td", typeof(string));
            var Tw = new DataColumn("Tw", typeof(string));
            var Tp = new DataColumn("Tp", typeof(string));
            var Negative = new DataColumn("Negative", typeof(bool));
            this.PatternTable.Columns.Add(PG);
            this.PatternTable.Columns.Add(Name);
            this.PatternTable.Columns.Add(V1);
            this.PatternTable.Columns.Add(V2);
            this.PatternTable.Columns.Add(Td);
            this.PatternTable.Columns.Add(Tw);
            this.PatternTable.Columns.Add(Tp);
            this.PatternTable.Columns.Add(Negative);
            PatternExt = ".pattern";
        }

        private void InitNewPatternDt()
        {
            PatternTable.Columns.Clear();
            // The list order fixes column positions. Name at 0 and PG_PIN at 1 is what
            // PindefColumn relies on for Ver 1.
            var list = new System.Collections.Generic.List<Tuple<string, System.Type, string>>
            {
                 new Tuple<string, System.Type, string>("Name",typeof(string)," "),
                 new Tuple<string, System.Type, string>("PG_PIN",typeof(string),"0"),

                 new Tuple<string, System.Type, string>("V1",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T1",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V2",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T2",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V3",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T3",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V4",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T4",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V5",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T5",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V6",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T6",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V7",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T7",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("V8",typeof(float),"0"),
                 new Tuple<string, System.Type, string>("T8",typeof(float),"0"),

                 new Tuple<string, System.Type, string>("LoopStartNode",typeof(uint),"1"),
                 new Tuple<string, System.Type, string>("LoopEndNode",typeof(uint),"8"),
                 new Tuple<string, System.Type, string>("LoopCount",typeof(uint),"0")
            };
            foreach (var item in list)
            {
                var dc = new DataColumn(item.Item1, item.Item2);
                // Defaults are given as text and converted to each column's type. A new row starts
                // with Name as a space, PG_PIN 0, every V and T at 0, and the loop running from
                // node 1 to node 8 with count 0.
                dc.DefaultValue = item.Item3;
                this.PatternTable.Columns.Add(dc);
            }
            PatternExt = ".pattern";
        }

        public static string DataRowToString(DataRow dr)
        {
            string outStr = string.Empty;
            var cnt = dr.Table.Columns.Count;
            for (int i = 0; i < cnt; ++i)
            {
                // Every value is followed by a comma, including the last. A row A, 1, True gives
                // A,1,True, and a DBNull gives an empty field.
                outStr += dr[i] + ",";
            }
            return outStr;
        }
        public bool save()
        {
            try
            {
                // A null PatternExt throws here. The catch shows the error, and the method
                // returns false.
                switch (PatternExt.ToLower())
                {
                    case ".pattern":
                        // Saved as directory\name.pattern from the parts split off in the
                        // constructor. The extension is written in lower case whatever case the
                        // source file used.
                        CommonLib.IO.DBCSVFile.SaveDataTableToCSV(strDirectory + "\\" + strFileName + PatternExt, this.PatternTable);
                        break;
                    case ".jsonpattern":
                        // Any-wave tables must be saved elsewhere. This throw reaches the catch
                        // below, so the caller sees false.
                        throw new Exception("任意波形保存不得调用该函数");
                    default:
                        break;
                }
               

            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
            // Reached once the CSV save returns without throwing.
            return true;
        }
    }

    public class StepWaveInfo
    {
        /// <summary>
        /// Four float settings: StepCnt and StepType start at 1, and the voltages at 0.
        /// </summary>
        public float VolL { get; set; } = 0;
        public float VolH { get; set; } = 0;
        public float StepCnt { get; set; } = 1;
        public float StepType { get; set; } = 1;
    }
}
