/*
 * Keeps a log of a colour balance adjustment as rows of a DataTable with one column per title. The
 * caller sets the targets with SetTarget and then adds rows: the seven-argument WriteLOG records
 * the starting state with its current, the long WriteLOG records each adjustment step, and
 * WriteLOGEnd records the final reading. WriteEndLOG can add the end current afterwards, and
 * Export2CSV saves the rows and then clears them. AddDefaultValue copies the current targets and
 * Index into every new row. Index counts the rows written since the pattern name last changed, and
 * the first two rows of a pattern get labels from it.
 */
using System;
using System.Data;
using System.Linq;

namespace CommonLib.Gamma
{
    /// <summary>
    /// Balance table 时候会用到下面的表格
    /// </summary>
    public class DataTableBalanceLOG : DataTable
    {
        /// <summary>
        /// 目标LV值
        /// </summary>
        private double TargetLv = 0;

        /// <summary>
        /// 目标Cx值
        /// </summary>
        private double Targetx = 0;

        /// <summary>
        /// 目标Cy值
        /// </summary>
        private double Targety = 0;

        /// <summary>
        /// 当前LOG记录的数量
        /// </summary>
        private int Index { get; set; } = 0;

        /// <summary>
        /// Compared in SetTarget. It starts empty, so the first SetTarget call with a non-empty
        /// name resets Index.
        /// </summary>
        private string PatternName = string.Empty;

        /// <summary>
        /// 目标R的值
        /// </summary>
        private double TargetR = 0;

        /// <summary>
        /// 目标G的值
        /// </summary>
        private double TargetG = 0;

        /// <summary>
        /// 目标B的值
        /// </summary>
        private double TargetB = 0;

        /// <summary>
        /// The columns are built once here, so every row method can address them by name.
        /// </summary>
        public DataTableBalanceLOG()
        {
            MakeBalanceLog();
        }

        /// <summary>
        /// 图案的标题
        /// </summary>
        private void MakeBalanceLog()
        {
            // These titles must match the column names used in AddDefaultValue, WriteLOG and
            // WriteEndLOG; writing a row value through a name that is not a column throws.
            string[] titles = new string[]
            {
            "PatternName",
            "Index",
            "Time",
            "TargetLx",
            "Targetx",
            "Targety",
            "TargetR",
            "TargetG",
            "TargetB",
            "CurrentLx",
            "Currentx",
            "Currenty",
            "ErrorLv",
            "ErrorR",
            "ErrorG",
            "ErrorB",
            "CoffLV",
            "CoffR",
            "CoffG",
            "CoffB",
            "VolR",
            "VolG",
            "VolB",
            "StepR",
            "StepG",
            "StepB",
            "Info",
            "Current"
            };

            foreach (string item in titles)
            {
                // A DataColumn created with only a name has string type, so numbers are stored as
                // text and the "-" placeholders of the start-row overload fit the same columns.
                DataColumn dc = new DataColumn(item);
                Columns.Add(dc);
            }
        }

        /// <summary>
        /// 设置目标参数
        /// </summary>
        /// <param name="TargetLv"></param>
        /// <param name="Targetx"></param>
        /// <param name="Targety"></param>
        /// <param name="TargetR"></param>
        /// <param name="TargetG"></param>
        /// <param name="TargetB"></param>
        public void SetTarget(string PatternName, double TargetLv, double Targetx, double Targety, double TargetR, double TargetG, double TargetB)
        {
            // The targets are replaced on every call, even for the same pattern; only rows written
            // after the call carry the new values.
            this.TargetLv = TargetLv;
            this.Targetx = Targetx;
            this.Targety = Targety;
            this.TargetR = TargetR;
            this.TargetG = TargetG;
            this.TargetB = TargetB;

            // Index resets only when the name differs, so repeated calls for one pattern keep
            // counting. Rows already in the table are not removed.
            if (PatternName != this.PatternName)
                Index = 0;

            this.PatternName = PatternName;
        }

        /// <summary>
        /// 添加缺省值到每一行
        /// </summary>
        /// <param name="row"></param>
        private void AddDefaultValue(DataRow row)
        {
            // The timestamp includes milliseconds, so rows written within the same second can
            // still be told apart.
            row["Time"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
            row["TargetLx"] = TargetLv;
            row["Targetx"] = Targetx;
            row["Targety"] = Targety;
            row["TargetR"] = TargetR;
            row["TargetG"] = TargetG;
            row["TargetB"] = TargetB;
            row["PatternName"] = this.PatternName;
            row["Index"] = this.Index;
            // Because Index counts rows since the last reset, the first row of a pattern is
            // labelled as the initial voltage and the second as the start of adjustment. Later
            // rows leave Info as DBNull.
            if(this.Index == 0)
                row["Info"] = "初始电压";

            if (this.Index == 1)
                row["Info"] = "开始调节";
        }

        /// <summary>
        /// 记录调节结束时候的值
        /// </summary>
        /// <param name="sCurColorVal"></param>
        /// <param name="voltageRGB"></param>
        public void WriteLOGEnd(SMeterColorData sCurColorVal, SRGBVoltageData voltageRGB)
        {
            // Each error is the target minus the measurement, so it is positive when the reading
            // is below target. For example, TargetLv 150 and a measured 147.5 give ErrorLv 2.5.
            double ErrorR = this.TargetR - sCurColorVal.dbR;
            double ErrorG = this.TargetG - sCurColorVal.dbG;
            double ErrorB = this.TargetB - sCurColorVal.dbB;
            double ErrorLv = this.TargetLv - sCurColorVal.dbLv;

            // The end row stores the final reading and voltages, and writes 0 into the coefficient
            // and step columns.
            WriteLOG(sCurColorVal.dbLv, sCurColorVal.dbCx, sCurColorVal.dbCy, ErrorLv, ErrorR, ErrorG, ErrorB, 0, 0, 0, 0, voltageRGB.dbR, voltageRGB.dbG, voltageRGB.dbB, 0, 0, 0);

            string expression = string.Format("[PatternName]='{0} '", (this.PatternName ?? string.Empty).Replace("'", "''"));

            DataRow[] drs = Select(expression);

            int count = drs.Count();
            if (count > 0)
            {
                drs[count - 1]["Info"] = "调节结束";
            }
        }

        /// <summary>
        /// 导出为CSV
        /// </summary>
        /// <param name="strFileName"></param>
        public void Export2CSV(string strFileName)
        {
            // Rows are cleared only after the save call returns, so a save that throws leaves the
            // log intact. The columns and Index are kept.
            CommonLib.IO.DBCSVFile.SaveDataTableToCSVWithHeader(strFileName, this);
            Rows.Clear();
        }

        /// <summary>
        /// 记录结束时候 当前电流的值
        /// </summary>
        /// <param name="PatternName"></param>
        /// <param name="Current"></param>
        /// <returns></returns>
        public bool WriteEndLOG(string PatternName, double Current)
        {
            bool bResult = false;

            // Locks the same object as both WriteLOG overloads, so this search does not run while
            // a row is being added.
            lock (base.Rows.SyncRoot)
            {
                // Compares the pattern name and the end-of-adjustment label as strings. A DBNull
                // Info converts to an empty string, so unlabelled rows are skipped.
                DataRow[] drs = (from row in this.AsEnumerable() where row["PatternName"].ToString() == PatternName && row["Info"].ToString() == "调节结束" select row).ToArray();

                if (drs.Count() > 0)
                {
                    // Only the first matching row is updated, with the current formatted to three
                    // decimals (0.12345 becomes "0.123"). If nothing matches, the method returns
                    // false.
                    drs[0]["Current"] = Current.ToString("F3");
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// 记录调节过程中的值
        /// </summary>
        /// <param name="CurrentLx"></param>
        /// <param name="Currentx"></param>
        /// <param name="Currenty"></param>
        /// <param name="ErrorLv"></param>
        /// <param name="ErrorR"></param>
        /// <param name="ErrorG"></param>
        /// <param name="ErrorB"></param>
        /// <param name="CoffLV"></param>
        /// <param name="CoffR"></param>
        /// <param name="CoffG"></param>
        /// <param name="CoffB"></param>
        /// <param name="VolR"></param>
        /// <param name="VolG"></param>
        /// <param name="VolB"></param>
        /// <param name="StepR"></param>
        /// <param name="StepG"></param>
        /// <param name="StepB"></param>
        public void WriteLOG(double CurrentLx, double Currentx, double Currenty, double ErrorLv, double ErrorR, double ErrorG, double ErrorB, double CoffLV, double CoffR, double CoffG, double CoffB, double VolR, double VolG, double VolB, double StepR, double StepG, double StepB)
        {
            // Adds one row per adjustment step. Index is incremented only after the row is added,
            // so the row carries the count from before it.
            lock (base.Rows.SyncRoot)
            {
                DataRow dr = NewRow();
                AddDefaultValue(dr);

                dr["CurrentLx"] = CurrentLx;
                dr["Currentx"] = Currentx;
                dr["Currenty"] = Currenty;
                dr["ErrorLv"] = ErrorLv;
                dr["ErrorR"] = ErrorR;
                dr["ErrorG"] = ErrorG;
                dr["ErrorB"] = ErrorB;
                dr["CoffLV"] = CoffLV;
                dr["CoffR"] = CoffR;
                dr["CoffG"] = CoffG;
                dr["CoffB"] = CoffB;

                dr["VolR"] = VolR;
                dr["VolG"] = VolG;
                dr["VolB"] = VolB;
                dr["StepR"] = StepR;
                dr["StepG"] = StepG;
                dr["StepB"] = StepB;

                Rows.Add(dr);
                Index++;
            }
        }

        /// <summary>
        /// 记录开始前当前电流
        /// </summary>
        /// <param name="CurrentLx"></param>
        /// <param name="Currentx"></param>
        /// <param name="Currenty"></param>
        /// <param name="VolR"></param>
        /// <param name="VolG"></param>
        /// <param name="VolB"></param>
        /// <param name="Current"></param>
        public void WriteLOG(double CurrentLx, double Currentx, double Currenty, double VolR, double VolG, double VolB, double Current)
        {
            // Adds the starting row. The error, coefficient and step columns get "-" because no
            // step has been taken yet. ErrorLv is not set and stays DBNull. The current is stored
            // with three decimals.
            lock (base.Rows.SyncRoot)
            {
                DataRow dr = NewRow();
                AddDefaultValue(dr);

                dr["CurrentLx"] = CurrentLx;
                dr["Currentx"] = Currentx;
                dr["Currenty"] = Currenty;
                dr["ErrorR"] = "-";
                dr["ErrorG"] = "-";
                dr["ErrorB"] = "-";
                dr["CoffLV"] = "-";
                dr["CoffR"] = "-";
                dr["CoffG"] = "-";
                dr["CoffB"] = "-";

                dr["VolR"] = VolR;
                dr["VolG"] = VolG;
                dr["VolB"] = VolB;
                dr["StepR"] = "-";
                dr["StepG"] = "-";
                dr["StepB"] = "-";
                dr["Current"] = Current.ToString("F3");

                Rows.Add(dr);
                Index++;
            }
        }
    }
}
