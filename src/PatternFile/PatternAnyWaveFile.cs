/*
 * Keeps, for each pin of a pattern, an ordered list of voltage slices, and converts it to and from
 * an editing DataTable, chart points, JSON files and the base class's PatternTable rows. The list
 * allListWaveSlice is indexed in parallel with PatternTable rows, and ImportJson2PinDB and
 * ImportPinDB2JSON keep the two the same length. Times are turned into integer ticks of 1/100
 * unit, stepped slice by slice into DataPoints, and the total must equal the period. FixAutoCycle
 * and AutoCompleteTime fill in a zero repeat count or a zero final time so that the total matches
 * the period. save writes the slice lists and DicVoltage to two files, and the constructors read
 * them back.
 */
using CommonLib.IO;
using CommonLib.LOG;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace CommonLib.PatternFile

{
    /// <summary>
    /// 任意波:
    /// 
    /// 任意波表示单个pin的电压组成
    /// 1.直流:持续时间
    /// 2.短延迟:持续时间
    /// 3.循环头:重复次数
    /// 4.循环体:持续时间,开始电压与最后一个电压相同,停止变化
    /// 5.小循环尾:无参数
    /// 6.固定电压上升:持续时间,持续电压输入,步长,固定递减
    /// 7.固定电压下降:持续时间,持续电压输入,步长,固定递增
    /// 8.比例电压上升:持续时间,起始电压输入,系数,比例递减;
    /// 9.比例电压下降:持续时间,起始电压输入,系数,比例递增;
    /// 
    /// 步骤
    /// 1.确定Pin数           PinWaveSliceArray
    /// 2.确定时间            Period
    /// 3.确定每个pin的波形切片列表  WaveSliceStart;
    /// 4.将子循环及其下Slice内容列表出来并计算总时间,使第一个点从0开始计时,将所有独立计算对齐为一条线
    /// 5.检查时间是否和周期相同,经处理无异常
    /// </summary>
    public partial class PatternAnyWaveFile : PatternFile
    {
        /// <summary>
        /// Ticks per time unit. Each slice time is multiplied by this and rounded to a whole tick,
        /// so times resolve to 0.01; for example, 1.234 becomes 123 ticks and is charted at 1.23.
        /// </summary>
        private const float Timebase = 100f;
        /// <summary>
        /// Extension of the side file that holds DicVoltage. LoadDicVoltage and save both derive
        /// that file's path from it.
        /// </summary>
        private static readonly string DicVoltageExt = ".DicVoltageJson";
        /// <summary>
        /// One entry per pin, in the same order as PatternTable rows. Methods that take PinIndex
        /// use it both here and in the table, so the two must stay aligned.
        /// </summary>
        public List<PinWaveSliceArray> allListWaveSlice { get; private set; } = new List<PinWaveSliceArray>();
        /// <summary>
        /// Keyed by name. Its keys are added to GetAllOLEDPinName's result, and it is saved in its
        /// own JSON side file.
        /// </summary>
        public Dictionary<string, float> DicVoltage { get; set; } = new();
        /// <summary>
        /// Maps the text in the "Wave Type" column to a slice type. UpdatePinWaveSlice looks text
        /// up forward, and GetPinWaveDataTable looks types up in reverse. WAV_REV1 has no text
        /// here, so such a slice cannot round-trip through the table.
        /// </summary>
        public Dictionary<string, eWaveSliceType> dicWaveSliceType { get; private set; }
            = new Dictionary<string, eWaveSliceType>() {
                { "直流",eWaveSliceType.WAVE_DC},
                {"短延迟",eWaveSliceType.WAVE_DELAY },
                {"循环开始",eWaveSliceType.Wave_HEAD },
                {"循环体",eWaveSliceType.WAVE_CHILD},
                {"循环结束",eWaveSliceType.WAVE_TAIL},
                {"固定递增",eWaveSliceType.WAVE_INC },
                {"固定递减",eWaveSliceType.WAVE_DEC },
                {"系数递增",eWaveSliceType.WAVE_COFF_INC},
                {"系数递减",eWaveSliceType.WAVE_COFF_DEC},
            };
        /// <summary>
        /// 根据整条Slice的定义 计算总时间
        /// </summary>
        /// <param name="WaveSliceArray"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public  float GetWaveSliceTime(List<WaveSlice> WaveSliceArray, ref int Index)
        {
            // Returns one slice's duration in time units. For a loop head it also moves Index onto
            // the loop's last slice, so a caller's for loop resumes after the loop.
            float time = 0;
            WaveSlice waveSlice = WaveSliceArray[Index];
            // Bounds the loop scan so an unterminated loop stops at the end of the list.
            int SliceCount = WaveSliceArray.Count;
            switch (waveSlice.waveType)
            {
                case eWaveSliceType.WAVE_DC:
                    time = waveSlice.Time;
                    break;
                case eWaveSliceType.WAVE_DELAY:
                    time = waveSlice.Time;
                    break;
                case eWaveSliceType.Wave_HEAD:
                    uint LoopCount = waveSlice.LoopCount;
                    // One pass is the sum of the head, child and tail times. For example, head 1,
                    // child 2, tail 1 and LoopCount 3 give (1+2+1)*3 = 12.
                    float LoopSigTime = 0;
                    // The scan adds the times of the head, the child slices and the tail, then
                    // stops after the tail or at the first slice of any other type, and Index is
                    // left on the last slice of the loop.
                    do
                    {
                        waveSlice = WaveSliceArray[Index];
                        if (waveSlice.waveType != eWaveSliceType.Wave_HEAD &&
                             waveSlice.waveType != eWaveSliceType.WAVE_CHILD &&
                             waveSlice.waveType != eWaveSliceType.WAVE_TAIL)
                        {
                            break;
                        }
                        else
                        {
                            LoopSigTime += waveSlice.Time;
                            Index++;
                            if (waveSlice.waveType == eWaveSliceType.WAVE_TAIL)
                                break;
                        }
                    } while (Index < SliceCount);
                    // Either exit leaves Index one past the last loop slice: after the tail it was
                    // incremented, and on a foreign slice it points at that slice. Stepping back
                    // lands on the loop's last slice in both cases.
                    Index--;
                    time = LoopSigTime * LoopCount;
                    break;
                case eWaveSliceType.WAVE_CHILD:
                case eWaveSliceType.WAVE_TAIL:
                    // Child and tail slices only have meaning inside a loop reached through its
                    // head.
                    throw new Exception(string.Format("{0}不能单独计算时间", waveSlice.waveType.ToString()));
                case eWaveSliceType.WAVE_INC:
                case eWaveSliceType.WAVE_DEC:
                case eWaveSliceType.WAV_REV1:
                case eWaveSliceType.WAVE_COFF_INC:
                case eWaveSliceType.WAVE_COFF_DEC:
                    // A ramp lasts LoopCount steps of Time each; for example, Time 0.5 and
                    // LoopCount 4 give 2.
                    time = waveSlice.Time * waveSlice.LoopCount;
                    break;
                default:
                    break;
            }
            return time;
        }

        /// <summary>
        /// 自动计算时间
        /// </summary>
        /// <param name="listWaveSlice"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public bool FixAutoCycle(List<WaveSlice> listWaveSlice, float period)
        {
            // Returns false, and changes nothing, when no loop head has LoopCount 0.
            bool success = false;
            int count = listWaveSlice.Count();
            // Deferred query: each Count() and the First() call below re-run the filter over the
            // current LoopCount values.
            var specials = listWaveSlice
                .Where(waveslice => waveslice.waveType == eWaveSliceType.Wave_HEAD && waveslice.LoopCount == 0);
            if (specials.Count() > 0)
            {
                if (specials.Count() > 1)
                {
                    throw new Exception(string.Format("循环次数为0的小循环有{0}个,无法自动计算", specials.Count()));
                }
                float leftTime = 0;
                float oneCylceTime = 0;
                /// 计算除小循环外的各切片时间;
                for (int i = 0; i < count; i++)
                {
                    // A child or tail reached here without its head adds nothing to either total.
                    if (listWaveSlice[i].waveType == eWaveSliceType.WAVE_CHILD ||
                        listWaveSlice[i].waveType == eWaveSliceType.Wave_HEAD ||
                        listWaveSlice[i].waveType == eWaveSliceType.WAVE_TAIL)
                    {
                        // Heads with a fixed count, like the other slices, reduce the time left
                        // for the open loop.
                        if (listWaveSlice[i].waveType == eWaveSliceType.Wave_HEAD && listWaveSlice[i].LoopCount != 0)
                        {
                            // A loop with a fixed count keeps it and counts among the other slices.
                            leftTime += GetWaveSliceTime(listWaveSlice, ref i);
                        }
                        else if (listWaveSlice[i].waveType == eWaveSliceType.Wave_HEAD)
                        {
                            // Kept because GetWaveSliceTime moves i onto the loop's tail.
                            int headPos = i;
                            //按1个循环计算单次循环时间
                            listWaveSlice[i].LoopCount = 1;
                            // GetWaveSliceTime leaves i on the loop's tail, so the for loop does
                            // not count the child and tail slices again.
                            oneCylceTime += GetWaveSliceTime(listWaveSlice, ref i);
                            //cycle次数还原为0
                            listWaveSlice[headPos].LoopCount = 0;
                        }
                    }
                    else
                    {
                        // Goes through GetWaveSliceTime, so DC and delay slices add Time and ramps
                        // add Time × LoopCount. A final DC slice with Time 0 adds nothing.
                        leftTime += GetWaveSliceTime(listWaveSlice, ref i);
                    }
                }
                // The number of passes that fit in the time left over. For example, period 10,
                // other slices 4 and one pass 1.5 gives floor(6 / 1.5) = 4. It becomes the loop
                // head's repeat count.
                int newCycle = (int)Math.Floor((period - leftTime) / oneCylceTime);
                // The head's LoopCount was put back to 0 above, so the re-run query still finds
                // it; with it still at 1, First() would find nothing and throw.
                specials.First().LoopCount = (uint)newCycle;
                success = true;
            }
            return success;
        }
        /// <summary>
        /// 最后一个直流切片时间为0时,按周期自动补全其时间
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <param name="period"></param>
        public bool AutoCompleteTime(int PinIndex, float period)
        {
            // Only the pin's last slice is changed. Exceptions from the chart calculation are not
            // caught and reach the caller.
            bool success = false;
            List<WaveSlice> listWaveSlice = allListWaveSlice[PinIndex].listWaveSlice;
            int count = listWaveSlice.Count;
            if (count > 0)
            {
                int CountPostion = count - 1;
                WaveSlice lastSlice = listWaveSlice[CountPostion];
                //最后一个波形是直流电,且时间为零
                if (lastSlice.waveType == eWaveSliceType.WAVE_DC && lastSlice.Time == 0)
                {
                    // Builds the chart for this pin. It stretches a final zero-time DC slice to
                    // fill the rest of the period.
                    List<DataPoint> dataPoints = this.GetWaveScriptList(PinIndex, period);
                    //最后一个切片直流电的终点作为周期.
                    int lastDatapointPos = dataPoints.Count() - 1;
                    int PenultimateDataPointPos = lastDatapointPos - 1;
                    // The final DC slice adds exactly two points, so the gap between the last two
                    // X values is its stretched length. For example, period 10 with the earlier
                    // slices summing to 7 gives points at 7 and 10, and Time becomes 3.
                    double lastTime = dataPoints[lastDatapointPos].XValue - dataPoints[PenultimateDataPointPos].XValue;
                    lastSlice.Time = (float)lastTime;
                    success = true;
                }
            }
            return success;
        }
        /// <summary>
        /// 更新Pin
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <param name="dt"></param>
        public void UpdatePinInfo(int PinIndex, DataTable dt)
        {
            try
            {
                // Reads the Inv column from the table row at PinIndex. Text that bool.TryParse
                // does not accept leaves Inv false.
                string sInv = dt.Rows[PinIndex]["Inv"].ToString();
                bool Inv = false;
                bool.TryParse(sInv, out Inv);
                this.allListWaveSlice[PinIndex].Inv = Inv;
                string oldName = allListWaveSlice[PinIndex].Name;
                // Every pin sharing the name gets the same Inv, which keeps ValidCheck's
                // comparison (name, Inv, slices) consistent.
                var pinwaveslice = allListWaveSlice.AsEnumerable().Where(listWaveSlice => listWaveSlice.Name == oldName);
                foreach (PinWaveSliceArray pin in pinwaveslice)
                {
                    pin.Inv = Inv;
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message+ex.StackTrace);
            }
        }
        /// <summary>
        /// 更新这pin下的所有wave切片
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <param name="dt"></param>
        public void UpdatePinWaveSlice(int PinIndex, DataTable dt)
        {
            string WaveType = string.Empty;
            int index = 0;
            try
            {
                // This is the pin's live list, cleared and refilled in place, so every holder of
                // the reference sees the new slices.
                List<WaveSlice> waveSlices = this.allListWaveSlice[PinIndex].listWaveSlice;
                // All rows are parsed before the list is replaced. If any row fails to parse, the
                // exception is only logged and the pin keeps its slices.
                List<WaveSlice> parsed = new();
                while (index < dt.Rows.Count)
                {
                    WaveSlice wave = new WaveSlice(0);
                    DataRow row = dt.Rows[index];
                    // The table's 1-based Address becomes the slice ID, so a round trip through
                    // GetPinWaveDataTable renumbers IDs 1..n in list order.
                    wave.ID = short.Parse(row["Address"].ToString());
                    WaveType = row["Wave Type"].ToString();
                    // Text missing from dicWaveSliceType throws KeyNotFoundException, which is
                    // logged, and the pin's slices stay unchanged.
                    wave.waveType = dicWaveSliceType[WaveType];
                    wave.voltageType = row["voltageType"].ToString();
                    wave.K_Step = Convert.ToSingle(row["K_Step"].ToString());
                    wave.voltage = float.Parse(row["Voltage"].ToString());
                    wave.Time = float.Parse(row["Time"].ToString());
                    // Parsed as an integer although the field holds a float, so text with a
                    // fraction fails the whole update.
                    wave.HCnt = int.Parse(row["H Cnt"].ToString());
                    // Parsed as ushort, so a repeat count above 65535 or below 0 fails the update
                    // even though LoopCount is a uint.
                    wave.LoopCount = ushort.Parse(row["Repeat Time"].ToString());
                    wave.Comment = row["Comment"].ToString();
                    parsed.Add(wave);
                    index++;
                }
                waveSlices.Clear();
                waveSlices.AddRange(parsed);
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        ///  根据Pin的名字获取相应的变化列表
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <returns></returns>
        public List<WaveSlice> GetWavScriptSliceList(int PinIndex)
        { 
            List<WaveSlice> listWaveSlice = new();
            // The pin is found by the PG_PIN and Name in the table row, not by position in
            // allListWaveSlice.
            string PGPINName = PatternTable.Rows[PinIndex]["PG_PIN"].ToString();
            string PinName = PatternTable.Rows[PinIndex]["Name"].ToString();
            PinWaveSliceArray[] waveSliceArrays = this.allListWaveSlice.AsEnumerable().Where(slice => slice.PGPin == PGPINName && slice.Name == PinName).ToArray();
            if (waveSliceArrays.Count() > 0)
            {
                // Returns the first match's live list, not a copy. With no match it returns a new
                // empty list, which charts as 0 V over the whole period.
                listWaveSlice = waveSliceArrays[0].listWaveSlice;
            }
            return listWaveSlice;
        }
        public List<DataPoint> GetWaveScriptList(int PinIndex, float period)
        {
            List<WaveSlice> SliceList = GetWavScriptSliceList(PinIndex);
            List<DataPoint> datapoints = GetWaveScriptList(SliceList, period);
            return datapoints;
        }

        /// <summary>
        /// 获取当前子循环的一次输出列表
        /// </summary>
        /// <param name="listWaveSlice"></param>
        /// <param name="startPos"></param>
        /// <param name="AllTime" >相对零时间的</param>
        /// <param name="cycleCount"></param>
        /// <param name="subItem"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private List<DataPoint> GetChildCycle(List<WaveSlice> listWaveSlice, int startPos, ref int AllTime, out int cycleCount, out int subItem)
        {
            int pos = 0;
            bool findEnd = false;
            List<WaveSlice> WaveSlices = new List<WaveSlice>();
            List<DataPoint> dataPoints = new List<DataPoint>();
            cycleCount = 0;
            subItem = 0;
            // The caller must pass the position of a loop head.
            if (listWaveSlice[startPos].waveType != eWaveSliceType.Wave_HEAD)
            {
                throw (new Exception("当前切片不是小循环起始片段"));
            }
            cycleCount = (int)listWaveSlice[startPos].LoopCount;
            pos = startPos;
            // Collects the head, the children and the first tail after it. subItem counts them, so
            // the caller can skip past the tail.
            for (; pos < listWaveSlice.Count(); pos++)
            {
                WaveSlices.Add(listWaveSlice[pos]);
                subItem++;
                if (listWaveSlice[pos].waveType == eWaveSliceType.WAVE_TAIL)
                {
                    findEnd = true;
                    break;
                }
            }
            if (findEnd == false)
            {
                throw (new Exception("小循环没有结尾,无法正常预览输出"));
            }
            // LoopCount 0 adds no points and no time.
            for (int cycle = 0; cycle < cycleCount; cycle++)
            {
                for (pos = 0; pos < WaveSlices.Count(); pos++)
                {
                    // Each slice is rounded to whole ticks on its own, so the loop's total is the
                    // sum of rounded values repeated cycleCount times.
                    int time = (int)(Math.Round(WaveSlices[pos].Time * Timebase));
                    float voltage = WaveSlices[pos].voltage;
                    // Two points per slice, at its start and end with the same voltage, draw a
                    // flat step; the next slice's first point makes the vertical edge. For
                    // example, head 0.5 at 1 V, child 1 at 2 V and tail 0.5 at 1 V from time 0
                    // give (0,1),(0.5,1),(0.5,2),(1.5,2),(1.5,1),(2,1) for each pass.
                    dataPoints.Add(new DataPoint(AllTime / Timebase, voltage));
                    AllTime = AllTime + time;
                    dataPoints.Add(new DataPoint(AllTime / Timebase, voltage));
                }
            }
            return dataPoints;
        }
        public List<DataPoint> GetWaveScriptList(List<WaveSlice> listWaveSlice, float period)
        {
            int EndPos = listWaveSlice.Count - 1;
            List<DataPoint> dataPoints = new List<DataPoint>();
            List<DataPoint> dataPointsSub = new List<DataPoint>();
            // The period in ticks; for example, 2.5 becomes 250. The final check compares ticks,
            // not floats.
            int periodTicks = (int)Math.Round(period * Timebase, 0);
            int WaveTime = 0;
            float WaveVoltage = 0;
            int AllTime = 0;
            int subCycle = 0;
            int eachLenght = 0;
            int subItem = 0;
            // With no slices the pin shows a flat 0 V line across the whole period.
            if (listWaveSlice.Count == 0)
            {
                dataPoints.Add(new DataPoint(0d, WaveVoltage));
                AllTime = AllTime + periodTicks;
                dataPoints.Add(new DataPoint(AllTime / Timebase, WaveVoltage));
                return dataPoints;
            }
            for (int i = 0; i < listWaveSlice.Count; i++)
            {
                var waveinfo = listWaveSlice[i];
                WaveVoltage = listWaveSlice[i].voltage;
                // Each slice is rounded separately. Three slices of 0.333 become 33 ticks each,
                // which totals 99 ticks and fails the check against a period of 1.
                WaveTime = (int)Math.Round(listWaveSlice[i].Time * Timebase, 0);
                switch (waveinfo.waveType)
                {
                    case eWaveSliceType.WAVE_DC:
                        // Only a DC slice in the last position, with zero time, is stretched; a
                        // zero-time DC slice elsewhere adds a zero-width step.
                        if (i == EndPos)
                        {   //最后一个电压的时间作为循环控制时间
                            if (WaveTime == 0)
                            {
                                // Takes whatever ticks remain up to the period. For example, 250
                                // ticks with 180 used gives 70. A negative result means the
                                // earlier slices already overrun the period.
                                WaveTime = periodTicks - AllTime;
                                if (WaveTime < 0)
                                    throw new Exception(string.Format("{0}末尾时间<=0", WaveTime / Timebase));
                            }
                        }
                        dataPoints.Add(new DataPoint(AllTime / Timebase, WaveVoltage));
                        AllTime = AllTime + WaveTime;
                        dataPoints.Add(new DataPoint(AllTime / Timebase, WaveVoltage));
                        eachLenght++;
                        break;
                    case eWaveSliceType.WAVE_DELAY:
                        dataPoints.Add(new DataPoint(AllTime / Timebase, WaveVoltage));
                        AllTime = AllTime + WaveTime;
                        dataPoints.Add(new DataPoint(AllTime / Timebase, WaveVoltage));
                        eachLenght++;
                        break;
                    case eWaveSliceType.Wave_HEAD:
                        // AllTime is advanced by the whole loop, all passes included.
                        dataPointsSub = GetChildCycle(listWaveSlice, i, ref AllTime, out subCycle, out subItem);
                        dataPoints.AddRange(dataPointsSub);
                        // Puts i on the loop's tail so the for loop's increment moves to the first
                        // slice after the loop.
                        i = i + subItem - 1;
                        eachLenght = eachLenght + subCycle;
                        break;
                    // Reached only for a child or tail outside a loop, which adds no points and no
                    // time.
                    case eWaveSliceType.WAVE_CHILD:
                    case eWaveSliceType.WAVE_TAIL:
                        //此状态前应当过滤掉
                        break;
                    case eWaveSliceType.WAVE_INC:
                    case eWaveSliceType.WAVE_DEC:
                    case eWaveSliceType.WAV_REV1:
                    case eWaveSliceType.WAVE_COFF_INC:
                    case eWaveSliceType.WAVE_COFF_DEC:
                        // AllTime is passed by reference, so the ramp's duration is added to the
                        // running total along with its points.
                        dataPointsSub = GetChildStep(listWaveSlice, i, ref AllTime, out subCycle);
                        dataPoints.AddRange(dataPointsSub);
                        eachLenght = eachLenght + subCycle;
                        break;
                    default:
                        throw (new Exception("切片类型未定义"));
                }
            }
            // The whole pin must end exactly on the period tick. Callers such as AutoCompleteTime
            // receive this exception.
            if (periodTicks != AllTime)
                throw (new Exception("总时间不等于周期"));
            return dataPoints;
        }

        /// <summary>
        /// 线尾的点电压
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <param name="ItemIndex"></param>
        /// <returns></returns>
        public float GetLastPointVoltage(int PinIndex, int ItemIndex)
        {
            float voltage = 0;
            PinWaveSliceArray pinWaveSliceArray = allListWaveSlice[PinIndex];
            WaveSlice waveSlice = pinWaveSliceArray.listWaveSlice[ItemIndex];
            // Only these ramp types get an end-point voltage; every other type, WAV_REV1 included,
            // returns its stored voltage.
            eWaveSliceType[] eSliceTypes = new eWaveSliceType[]
            {
                    eWaveSliceType.WAVE_INC,
                    eWaveSliceType.WAVE_DEC,
                    eWaveSliceType.WAVE_COFF_INC,eWaveSliceType.WAVE_COFF_DEC
            };
            if (eSliceTypes.Contains(waveSlice.waveType))
            {
                voltage = waveSlice.voltage;
                switch (waveSlice.waveType)
                {
                    case eWaveSliceType.WAVE_INC:
                        // For example, voltage 5, K_Step 0.5 and LoopCount 4 give 3 for WAVE_INC,
                        // or 7 for WAVE_DEC.
                        voltage -= waveSlice.K_Step * waveSlice.LoopCount;
                        break;
                    case eWaveSliceType.WAVE_DEC:
                        voltage += waveSlice.K_Step * waveSlice.LoopCount;
                        break;
                    case eWaveSliceType.WAVE_COFF_INC:
                    case eWaveSliceType.WAVE_COFF_DEC:
                        // Coefficient ramps always throw here, so callers must not ask for their
                        // end voltage.
                        throw (new Exception("比例上升下降尚未实现"));

                }
            }
            else
            {
                voltage = waveSlice.voltage;
            }

            return voltage;
        }

        /// <summary>
        /// 根据选择的Pin获取信息
        /// </summary>
        /// <param name="PinIndex"></param>
        /// <returns></returns>
        public DataTable GetPinWaveDataTable(int PinIndex)
        {
            // The same dtPinWave object is cleared and returned on every call, so a table handed
            // out earlier changes with the next call.
            this.dtPinWave.Rows.Clear();
            List<WaveSlice> waveSlices = allListWaveSlice[PinIndex].listWaveSlice;
            int count = waveSlices.Count;
            int pos = 0;
            try
            {
                for (pos = 0; pos < count; pos++)
                {
                    var type = waveSlices[pos].waveType;
                    // Reverse lookup of the display text. A type without text, such as WAV_REV1,
                    // is shown by its enum name after a message box. UpdatePinWaveSlice then
                    // cannot parse that name back.
                    var v = dicWaveSliceType.Where(p=>p.Value==type).Select(p=>p.Key);
                    string waveType = type.ToString();
                    if (v.Count() > 0)
                    {
                        waveType = v.First();
                    }
                    else {
                        MessageBox.Show("异常类型,请修改");
                    }
                    var newRow = this.dtPinWave.NewRow();
                    // Addresses are 1-based positions, not the stored IDs.
                    newRow["Address"] = pos + 1;
                    newRow["Wave Type"] = waveType;
                    newRow["voltageType"] = waveSlices[pos].voltageType;
                    newRow["Voltage"] = waveSlices[pos].voltage;
                    newRow["Time"] = waveSlices[pos].Time;
                    newRow["H Cnt"] = waveSlices[pos].HCnt;
                    newRow["Repeat Time"] = waveSlices[pos].LoopCount;
                    newRow["Comment"] = waveSlices[pos].Comment;
                    newRow["K_Step"] = waveSlices[pos].K_Step;
                    this.dtPinWave.Rows.Add(newRow);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at trace level and the partly filled table is still returned.
                LogStorage.Logs.Add(LogLevel.Trace, string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
            }
            return this.dtPinWave;
        }
        /// <summary>
        /// 复制任务到相应的Mate
        /// </summary>
        /// <param name="pinIndex"></param>
        /// <param name="DicCombPinArray"></param>
        public void CopyRowToMate(int pinIndex, Dictionary<string, BindingList<string>> DicCombPinArray)
        {

            string OLEDPinName = allListWaveSlice[pinIndex].Name;
            List<WaveSlice> waveSlices = allListWaveSlice[pinIndex].listWaveSlice;
            bool Inv = allListWaveSlice[pinIndex].Inv;
            //PG_Pin名字
            string pgPin = allListWaveSlice[pinIndex].PGPin;
            // Groups whose member list contains this pin's name. Only the first matching group, in
            // dictionary order, is used.
            var OLEDPinGroup = DicCombPinArray.AsEnumerable()
                .Where(pair => pair.Value.Contains(OLEDPinName));
            /// 查询OLEDPin组对应的OLEDPin;
            ///
            if (OLEDPinGroup.Count() > 0)
            {
                BindingList<string> PinArray = OLEDPinGroup.ToArray()[0].Value;
                var matePins = allListWaveSlice.AsEnumerable().Where((listwavSlice) => PinArray.Contains(listwavSlice.Name));
                foreach (var pin in matePins)
                {
                    //假如关联的pin中有相同的关联pgpin，跳过这次循环
                    //如果一个pin的名字是组中的成员,那么将波形定义复制到相关Pin
                    if (pin.PGPin == pgPin)
                        continue;
                    // Targets take the source's Inv along with its slices, so they compare equal
                    // to it in ValidCheck.
                    pin.Inv = Inv;

                    List<WaveSlice> latSliceList = new();
                    foreach (WaveSlice waveSlice in waveSlices)
                    {
                        // Each target gets its own clones, so later edits to one pin's slices do
                        // not reach another pin.
                        latSliceList.Add((WaveSlice)waveSlice.Clone());
                    }
                    pin.listWaveSlice = latSliceList;
                }
            }
            /// 不存在OLEDPin组的情况
            ///
            else
            {
                var mateSlices = allListWaveSlice.AsEnumerable().Where((q) => (q.Name == OLEDPinName)).ToList();

                foreach (PinWaveSliceArray q in mateSlices)
                {

                    // Skips any pin on the source's PG pin, the source itself included, so it is
                    // never overwritten with its own copy.
                    if (q.PGPin == pgPin) continue;
                    q.Inv = Inv;

                    List<WaveSlice> latSliceList = new();
                    foreach (WaveSlice waveSlice in waveSlices)
                    {
                        latSliceList.Add((WaveSlice)waveSlice.Clone());
                    }
                    q.listWaveSlice = latSliceList;
                }
            }

        }
        /// <summary>
        /// 获取所有OLEDPinName
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllOLEDPinName()
        {
            // Distinct keeps first-seen order, so pin names come first, then DicVoltage keys not
            // already present. An unnamed pin adds an empty string.
            List<string> names = allListWaveSlice.AsEnumerable()
                            .Select(listwavSlice => listwavSlice.Name).Distinct().ToList();
            //加上电压计算器中的PIN
            string[] voltageNames = DicVoltage.Keys.ToArray();
            foreach (var item in voltageNames)
            {
                if (names.Contains(item) == false)
                {
                    names.Add(item);
                }
            }
            return names;
        }

        /// <summary>
        /// Shared editing table whose columns GenDataTablePinWave creates once per instance;
        /// GetPinWaveDataTable refills it.
        /// </summary>
        private DataTable dtPinWave = new DataTable();
        public PatternAnyWaveFile(string FileName) : base(FileName)
        {

            this.GenDataTablePinWave();
            // Without an existing file the instance starts with no pins and leaves PatternTable as
            // the base constructor left it.
            if (File.Exists(FileName))
            {
                string strJsn = File.ReadAllText(FileName);
                allListWaveSlice = (List<PinWaveSliceArray>)JsonConvert.DeserializeObject(strJsn, typeof(List<PinWaveSliceArray>));
                // Reshapes PatternTable to the loaded pins and overwrites each row's PG_PIN, Name
                // and Inv from them.
                this.ImportJson2PinDB();
            }
            // Loaded last, so a missing side file leaves the empty dictionary from the field
            // initializer.
            LoadDicVoltage(FileName);
        }
        /// <summary>
        /// 新建类型时需要的构造
        /// </summary>
        /// <param name="FullFileName"></param>
        /// <param name="exampleName"></param>
        /// <param name="Ver"></param>
        public PatternAnyWaveFile(string FullFileName, string exampleName, int Ver = 2) : base(FullFileName, exampleName, Ver)
        {

            // Columns must exist before any call to GetPinWaveDataTable.
            this.GenDataTablePinWave();
            int count = PatternTable.Rows.Count;
            allListWaveSlice.Capacity = count;

            // Each pin gets one empty slice, whatever the file name.
            CreateEmptyAllListWave(count);
            // Copies PG_PIN and Name from the example's table rows into the new pins by position.
            this.ImportPinDB2JSON();
            LoadDicVoltage(FullFileName);
        }
        /// <summary>
        /// 加载辅助文件DicVoltage
        /// </summary>
        /// <param name="FileName"></param>
        private void LoadDicVoltage(string FileName)
        {
            // With no file name the dictionary keeps its current contents.
            if(string.IsNullOrEmpty(FileName))return;
            // The side file sits next to the pattern file with the same base name.
            FileName = Path.ChangeExtension(FileName,DicVoltageExt);
            if (File.Exists(FileName))
            {
                string strJsn = File.ReadAllText(FileName);
                this.DicVoltage = (Dictionary<string, float>)JsonConvert.DeserializeObject(strJsn, typeof(Dictionary<string, float>));
            }
            else
            {
                //判断辅助文件夹是否存在
                string aidDir = Path.GetDirectoryName(FileName);
                // Falls back to any side file among those returned for the same directory.
                List<FileInfo> auiFiles = CommonFile.GetAllFilesInDirectory(aidDir, "*" + DicVoltageExt);
                if (auiFiles.Count()>0)
                {
                    // Picks the largest candidate by byte length. The recursive call then finds it
                    // present and loads it, so the recursion goes at most one level deep.
                    var path2 = auiFiles.OrderByDescending(x => x.Length).FirstOrDefault().FullName;
                    LoadDicVoltage(path2);
                }
            }
        }
        //创建空的allListWave
        private void CreateEmptyAllListWave(int count)
        {
            PinWaveSliceArray[] pinWaveSliceArrays = new PinWaveSliceArray[count];
            for (int i = 0; i < pinWaveSliceArrays.Count(); i++)
            {
                pinWaveSliceArrays[i] = new();
                // A single DC slice with Time 0, which GetWaveScriptList stretches to the whole
                // period, so a new pin charts as 0 V for one period.
                WaveSlice waveSlice = new()
                {
                    voltage = 0,
                };
                pinWaveSliceArrays[i].listWaveSlice.Add(waveSlice);
            }
            allListWaveSlice.AddRange(pinWaveSliceArrays);
        }
        /// <summary>
        /// 创建数据表
        /// </summary>
        private void GenDataTablePinWave()
        {
            // These names must match the columns read by UpdatePinWaveSlice and written by
            // GetPinWaveDataTable.
            string[] sArrayName = new string[] { "Address",
                "Wave Type",
                "voltageType",
                "Voltage",
                "Time",
                "H Cnt",
                "Repeat Time",
                "K_Step",
                "Comment"
            };
            // Defaults go by position and must stay aligned with the names above. Time defaults to
            // 1, and Wave Type to the first key in dicWaveSliceType's enumeration order.
            object[] sArrayObj = new object[] {
                "",
                dicWaveSliceType.Keys.ToArray()[0],
                0,
                0,
                1,
                0,
                0,
                0,
                ""
             };
            for (int i = 0; i < sArrayName.Count(); i++)
            {

                var rowColumn = new DataColumn(sArrayName[i]);
                rowColumn.DefaultValue = sArrayObj[i];
                this.dtPinWave.Columns.Add(rowColumn);
            }
        }
        /// <summary>
        /// json转table
        /// </summary>
        private void ImportJson2PinDB()
        {
            // Extra rows are removed from the front, and missing rows are added blank at the end.
            // The loop below then overwrites the pin columns of every row from the pin at the same
            // index.
            if (PatternTable.Rows.Count > allListWaveSlice.Count)
            {
                while (PatternTable.Rows.Count > allListWaveSlice.Count)
                {
                    PatternTable.Rows.RemoveAt(0);
                }
            }
            else
            {
                while (PatternTable.Rows.Count < allListWaveSlice.Count)
                {
                    var newRow = PatternTable.NewRow();
                    PatternTable.Rows.Add(newRow);
                }
            }
            for (int i = 0; i < PatternTable.Rows.Count; i++)
            {
                DataRow row = PatternTable.Rows[i];
                row["PG_PIN"] = allListWaveSlice[i].PGPin;
                row["Name"] = allListWaveSlice[i].Name;
                row["Inv"] = allListWaveSlice[i].Inv;
            }
        }
        /// <summary>
        /// table转json
        /// </summary>
        private void ImportPinDB2JSON()
        {
            int Num = 0;
            try
            {
                int countAllwave = allListWaveSlice.Count();
                int countTable = PatternTable.Rows.Count;

                // Pins beyond the table's row count are dropped from the end, slices included.
                if (countTable < countAllwave)
                {
                    allListWaveSlice.RemoveRange(countTable, countAllwave - countTable);
                }
                for (Num = 0; Num < PatternTable.Rows.Count; Num++)
                {
                    DataRow row = PatternTable.Rows[Num];
                    string pgPin = row["PG_PIN"].ToString();
                    string name = row["Name"].ToString();
                    // New rows get a pin with no slices. Pins that already exist keep their Inv
                    // and slices and only take the row's name and PG pin.
                    if (Num >= allListWaveSlice.Count())
                        allListWaveSlice.Add(new PinWaveSliceArray());
                    allListWaveSlice[Num].Name = name;
                    allListWaveSlice[Num].PGPin = pgPin;
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, string.Format("{0}  \n {1}", ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        /// <returns></returns>
        public bool save()
        {
            bool success= false;
            try
            {
                // The check only decides the return value; the files are written even when it
                // fails.
                success = this.ValidCheck();
                // Built from the base class's directory and file name with a fixed .JsonPattern
                // extension, not from the name the constructor read.
                string FileName = strDirectory + "\\" + strFileName + ".JsonPattern";
                // Indented puts one value a line and leaves string values as they are.
                string text = JsonConvert.SerializeObject(allListWaveSlice, Formatting.Indented);
                File.WriteAllText(FileName, text, Encoding.Default);
                // The side file gets the same directory and base name, so LoadDicVoltage finds it
                // directly on the next load.
                FileName = strDirectory + "\\" + strFileName + DicVoltageExt;
                text = JsonConvert.SerializeObject(this.DicVoltage);
                File.WriteAllText(FileName, text, Encoding.Default);
            }
            catch (Exception ex)
            {
                // A failed write shows its error, as ValidCheck shows a failed consistency check.
                success = false;
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        /// <summary>
        /// 检查同一个名字是否具有一致的配置
        /// </summary>
        /// <returns></returns>
        public bool ValidCheck()
        {
            bool Valid = true;
            // Each distinct name is checked once, and unnamed pins are skipped below.
            var GroupByNames = allListWaveSlice.AsEnumerable().GroupBy((p => p.Name) )
                .Select(p1 => p1.Key);
            string messages = string.Empty;
            foreach (var PinName in GroupByNames)
            {
                //无名的不校验
                if (string.IsNullOrEmpty(PinName))
                {continue;}
                var group = allListWaveSlice.AsEnumerable()
                    .Where(ListSliceName => ListSliceName.Name == PinName).ToArray();
                if (group.Count() > 1)
                {
                    //比较group中内容一致,以其为准
                    var slicesSample = group[0];
                    for (int i = 1; i < group.Count(); i++)
                    {
                        // Compares name, Inv and serialized slices but not PGPin, so pins on
                        // different PG pins that share a name must carry identical waves.
                        if (!slicesSample.Equals(group[i]))
                        {
                            messages+=string.Format("{0} {1} 与 {2} {3}#存在不一致,请详细检查 \n ", slicesSample.PGPin, slicesSample.Name, group[i].PGPin, slicesSample.Name);
                            Valid = false;
                        }
                    }
                }
            }
            if (messages != string.Empty)
            {
                // All mismatches are gathered and shown in a single message box.
                MessageBox.Show(messages);
            }
            return Valid;
        }
        public void LoadPindef(string exampleFileFullName)
        {
            base.LoadPindef(exampleFileFullName);
            // After the base class reloads pin definitions into PatternTable, pins are resized to
            // match and renamed by position; existing slices are kept by index.
            this.ImportPinDB2JSON();
        }
        #region class

        /// <summary>
        /// Slicelist
        /// </summary>
        public class WaveSlice : ICloneable
        {
            /// <summary>
            /// One step of a pin's wave. Its public fields are what Newtonsoft writes to the
            /// .JsonPattern file and what Equals compares through serialization.
            /// </summary>
            public short ID;
            public eWaveSliceType waveType;
            public string voltageType;
            public float voltage;
            public float Time;
            public float HCnt;
            public ushort SOP;
            public float K_Step;
            public ushort EOP;
            public uint LoopCount;
            public string Comment;
            public WaveSlice()
            {
                this.SOP = 42240;
                this.waveType = eWaveSliceType.WAVE_DC;
                this.ID = 0;
                this.K_Step = 0f;
                this.voltage = 0f;
                this.Time = 0f;
                this.HCnt = 0f;
                this.EOP = 45568;
                this.LoopCount = 0u;
                this.Comment = "";
                this.voltageType = string.Empty;
            }
            /// <summary>
            /// Unlike the parameterless constructor, this one leaves voltageType unset;
            /// UpdatePinWaveSlice assigns it right after construction.
            /// </summary>
            public WaveSlice(short i)
            {
                this.SOP = 42240;
                this.waveType = eWaveSliceType.WAVE_DC;
                this.ID = i;
                this.K_Step = 0f;
                this.voltage = 0f;
                this.Time = 0f;
                this.HCnt = 0f;
                this.EOP = 45568;
                this.LoopCount = 0u;
                this.Comment = "";
            }
            /// <summary>
            /// Copies every field. All of them are value types or strings, so the clone shares
            /// nothing that can be changed in place.
            /// </summary>
            public object Clone()
            {
                WaveSlice o = new WaveSlice();
                o.SOP = this.SOP;
                o.waveType = this.waveType;
                o.ID = this.ID;
                o.K_Step = this.K_Step;
                o.voltage = this.voltage;
                o.Time = this.Time;
                o.HCnt = this.HCnt;
                o.EOP = this.EOP;
                o.LoopCount = this.LoopCount;
                o.Comment = this.Comment;
                o.voltageType = this.voltageType;
                return o;
            }
        }
        /// <summary>
        /// 单个Pin的电压切片列表
        /// </summary>
        public class PinWaveSliceArray : IEquatable<PinWaveSliceArray>
        {
            /// <summary>
            /// Equality and hashing ignore PGPin, which lets ValidCheck treat same-named pins on
            /// different PG pins as copies of one wave.
            /// </summary>
            public string PGPin = string.Empty;
            public string Name = string.Empty;
            public bool Inv = false;
            public List<WaveSlice> listWaveSlice = new List<WaveSlice>();
            public PinWaveSliceArray()
            {

            }
            //作为key
            public override int GetHashCode()
            {
                // The hash comes from what Equals compares: name, Inv and the serialized slices.
                string jsonStr = Name + Inv + JsonConvert.SerializeObject(this.listWaveSlice);
                return jsonStr.GetHashCode();
            }
            public bool Equals(PinWaveSliceArray other)
            {
                if (other is null)
                    return false;

                // Optimization for a common success case.
                if (ReferenceEquals(this, other))
                    return true;
                // Slices are compared by their JSON text, so any field difference, ID and Comment
                // included, makes two pins unequal.
                string AstrJson = JsonConvert.SerializeObject(this.listWaveSlice);
                string BstrJson = JsonConvert.SerializeObject(other.listWaveSlice);

                return Name == other.Name && Inv == other.Inv && AstrJson == BstrJson;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj))
                    return true;
                if (obj is null)
                    return false;
                if (obj.GetType() != GetType())
                    return false;
                return Equals((PinWaveSliceArray)obj);
            }

            public static bool operator !=(PinWaveSliceArray lhs, PinWaveSliceArray rhs) => !(lhs == rhs);
            /// <summary>
            /// A null left side is equal only to null; otherwise Equals handles a null right side.
            /// </summary>
            public static bool operator ==(PinWaveSliceArray lhs, PinWaveSliceArray rhs)
            {
                if (lhs is null)
                {
                    if (rhs is null)
                    {
                        return true;
                    }
                    return false;
                }
                return lhs.Equals(rhs);
            }

        }
        /// <summary>
        /// Newtonsoft stores these as numbers by default, so changing a value would change how
        /// saved files are read back.
        /// </summary>
        public enum eWaveSliceType
        {
            WAVE_DC = 0,
            WAVE_DELAY = 1,
            //循环头
            Wave_HEAD = 5,
            //循环体
            WAVE_CHILD = 6,
            //循环尾
            WAVE_TAIL = 7,
            WAVE_INC = 11,
            WAVE_DEC = 12,
            WAV_REV1 = 13,
            WAVE_COFF_INC = 14,
            WAVE_COFF_DEC = 15
        }
        #endregion
    }
}
