/*
 * Turns comma-separated pin lines from pattern files into lists of voltage and duration steps,
 * draws those steps as chart points across one period, and keeps the period, pin numbers, colour
 * pattern names and a K value in an XML settings file in the pattern directory. A line with more
 * than ten fields is read as eight voltage/time pairs plus a loop range and count. A shorter line
 * is read as a two-level pulse and becomes at most three steps. The loop range travels between
 * methods as one int with a step index in each 16-bit half, which GetPointFromWaveList and
 * ValidateWaveScripte unpack. setCurrentPatternDirectory should run first: it sets
 * PatternDirectory, which most setters and both voltage readers need, and loads PIN_RGB,
 * ColorPIN_RGB and the colour pattern lines into fields. strDefPriod and fDefPriod hold the
 * current period as text and as a number; the parsers put the text in place of "cycle" fields and
 * compare step times with the number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;

namespace CommonLib.Common_PG
{
    using Debug = System.Diagnostics.Debug;

    /// <summary>
    /// 波形脚本解析类
    /// </summary>
    public class WaveScriptDecode : List<WaveScript>
    {

        /// <summary>
        /// More than ten comma-separated fields selects the eight-pair format; anything else goes
        /// to the pulse format, which has no loop count, so LoopCount is 0 there. StepCnt comes
        /// back as the number of steps kept and roundStep as the packed loop range, or 0 or 1 for
        /// the pulse format. Both parsers show a message box and then rethrow, so on bad input the
        /// caller gets the exception after the user has already seen it.
        /// </summary>
        public List<WaveScript> GetWaveScriptList(out int StepCnt, out int roundStep,out int LoopCount, string pattern_Pin_param)
        {
  
            //解析波形脚本
            string[] ParamStrArr = pattern_Pin_param.Split(',');
            if (ParamStrArr.Count() > 10)
            {
                return GetNewWaveScriptList(out StepCnt, out roundStep,out LoopCount, pattern_Pin_param);
            }
            else
            {
                LoopCount = 0; //不是循环的模式下，将跳转次数设置为0
                return GetOldWaveScriptList(out StepCnt, out roundStep, pattern_Pin_param);

            }
        }


        /// <summary>
        /// Field layout: fields 0 and 1 are skipped, fields 2 to 17 are eight voltage/time pairs,
        /// 18 and 19 are the 1-based first and last looped step, and 20 is the loop count. A line
        /// with 11 to 20 fields passes the dispatcher but fails here with an index error, which is
        /// shown and rethrown. Steps with a time of 0 are dropped, and the loop indices are shifted
        /// so they keep naming the same steps.
        /// </summary>
        private List<WaveScript> GetNewWaveScriptList(out int StepCnt, out int roundStep,out int LoopCount, string pattern_Pin_param)
        {
            StepCnt = 8;
            roundStep = 0;
            string[] ParamStrArr = pattern_Pin_param.Split(',');
            List<WaveScript> List = new List<WaveScript>(StepCnt);

            try
            {
                //替换cycle CYCLE等字符串或者'' 为默认周期的数值
                for (int i = 0; i < ParamStrArr.Count(); ++i)
                {
                    // The substitution runs on every field, loop fields included, so "cycle" in a
                    // time field becomes the current period text and an empty field or the letter
                    // O reads as zero.
                    if (ParamStrArr[i] == "cycle")
                        ParamStrArr[i] = strDefPriod;
                    if (ParamStrArr[i] == "")
                        ParamStrArr[i] = "0";
                    if (ParamStrArr[i] == "O")
                        ParamStrArr[i] = "0";

                }
                Int32 arrindex = 2;
                //前2位总是为 PatternType 和电压Vcc
                //8组电压和时间
                for (int i = 0; i < StepCnt; ++i)
                {
                    WaveScript wavscript = new WaveScript();
                    // Pair i sits at fields 2+2i and 3+2i; for i = 7 that is fields 16 and 17, so
                    // the loop fields start at 18.
                    Int32 indexv = i * 2 + arrindex;
                    Int32 indext = (i * 2 + arrindex + 1);

                    wavscript.Voltage = Convert.ToSingle(ParamStrArr[indexv]);
                    wavscript.RunTime = Convert.ToSingle(ParamStrArr[indext]);
                    List.Add(wavscript);
                }

               Int32 indexStart = arrindex + StepCnt*2;
                Int32 indexEnd = arrindex + StepCnt * 2 + 1;
                Int32 indexLoop = arrindex + StepCnt * 2 + 2;

                // The start and end fields are 1-based in the text, and the minus one below turns
                // them into list indices; an empty or zero field becomes -1.
                Int32 roundstart = 0;
                Int32 roundend = 0;
                 LoopCount = 0;


                //从"0"开始，
                roundstart = Convert.ToInt32(ParamStrArr[indexStart]) - 1;
                roundend = Convert.ToInt32(ParamStrArr[indexEnd]) - 1;
                LoopCount = Convert.ToInt32(ParamStrArr[indexLoop]);

                //去除无效波形 最小值是1
                for (int i = List.Count() - 1; i >= 0; --i)
                {
                    //去除时间为0的波形
                    if (List[i].RunTime == 0)
                    {
                        // Walking backwards keeps the indices not yet visited valid after
                        // RemoveAt. A removed step below a loop index moves that index down by one
                        // so it still names the same step; removing the step at the index itself
                        // leaves the index unchanged.
                        List.RemoveAt(i);
                        if (i < roundstart)
                            roundstart--;
                        if (i < roundend)
                            roundend--;
                    }
                    // Removal stops once one step is left, so a line whose steps all have zero
                    // time keeps step 0, with time 0, and stops before reaching it.
                    if (List.Count == 1)
                    {
                        break;
                    }

                    

                }

                //位移16位代表结束，位移0位表示起始位置
                roundStep = (roundend << 16) + roundstart;
                // StepCnt now reports the steps that survived, not 8.
                StepCnt = List.Count;
                // The trace is only written through Debug.WriteLine, which runs only in builds
                // with DEBUG defined; the string is still built in every build.
                string trace = pattern_Pin_param+ "\t输出信号:\t:\n";
                for (int i = 0; i < List.Count; ++i)
                {
                    trace += string.Format("电压{0},时间{1},",List[i].Voltage,List[i].RunTime);
                    
                }
                trace += string.Format("跳转起始点{0},结束点{1},跳转次数{2}",roundstart,roundend,LoopCount);
                Debug.WriteLine(trace+ "RoundStep={0}\t", roundStep);
            }
            catch (Exception ex)
            {
                roundStep = 0;
                // The raw line is shown in front of the error text so the user can see which pin
                // line failed; throw passes the same exception on with its stack trace.
                MessageBox.Show(pattern_Pin_param + ex.Message);
                throw;
            }

            return List;
        }



        /// <summary>
        /// Pulse format: fields 2 and 3 are two voltages, fields 4, 5 and 6 are times, and field 7
        /// picks which voltage is high; fewer than eight fields throws. It builds three steps
        /// (initial level for time 4, high level for time 5, low level for time 6 minus time 5),
        /// then drops zero-time steps, cuts everything after a step lasting a full period, and
        /// rewrites the last time in the cases handled at the end.
        /// </summary>
        public List<WaveScript> GetOldWaveScriptList(out int StepCnt, out int roundStep, string pattern_Pin_param)
        {
            StepCnt = 3;
            string[] ParamStrArr = pattern_Pin_param.Split(',');
            List<WaveScript> List = new List<WaveScript>(StepCnt);

            try
            {
                if (ParamStrArr.GetLength(0) < 8)
                {
                    string strErr = string.Format("{0}数据不正确", ParamStrArr);
                    throw new Exception(strErr);
                }

                //替换"" 为欠压值
                if (ParamStrArr[2] == "O" || ParamStrArr[2] == "")
                {
                    ParamStrArr[2] = "0";
                }
                //替换"" 为正压值
                if (ParamStrArr[3] == "O")                    ParamStrArr[3] = "0";
                // An empty field 3 copies field 2, so a line giving only one voltage uses it for
                // both levels; an O in either voltage field reads as zero.
                if (ParamStrArr[3] == "")
                {
                    ParamStrArr[3] = ParamStrArr[2];
                }


                //替换cycle CYCLE等字符串或者'' 为默认周期的数值
                string t1 = ParamStrArr[4];
                // The three time fields get the same "cycle" and empty-field substitution as the
                // eight-pair format; an O here is not replaced, and Convert.ToSingle then throws.
                if (t1 == "cycle")
                    t1 = strDefPriod;
                if (t1 == "")
                    t1 = "0";

                float fT1 = Convert.ToSingle(t1);

                string t2 = ParamStrArr[5];
                if (t2 == "cycle")
                    t2 = strDefPriod;
                if (t2 == "")
                    t2 = "0";

                float fT2 = Convert.ToSingle(t2);

                string t3 = ParamStrArr[6];
                if (t3 == "cycle")
                    t3 = strDefPriod;
                if (t3 == "")
                    t3 = "0";

                float tDrop = Convert.ToSingle(t3);
                //如果念O则为低高否则为高低
                string InitStatus = ParamStrArr[7].ToLower();
                // Only the text "true", in any letter case, selects the swapped levels; anything
                // else, including an empty field, keeps field 2 as the high level.
                bool bNagtive = InitStatus == "true" ? true : false;

                //初始化3组list[0]为初始状态 1为运行脉冲 2为状态恢复
                for (int i = 0; i < StepCnt; ++i)
                {
                    WaveScript wavscript = new WaveScript();
                    List.Add(wavscript);
                }



                //设定电压值，根据是否负压，设定高电压和低电压的值。
                float vInital = Convert.ToSingle(ParamStrArr[3]);
                float vhigh, vLow;
                // When bNagtive is true the high step uses field 3 and the low step field 2;
                // otherwise the reverse. The first step uses field 3 in both branches.
                if (bNagtive)
                {

                    vhigh = Convert.ToSingle(ParamStrArr[3]);
                    vLow = Convert.ToSingle(ParamStrArr[2]);
                }
                else
                {
                    vhigh = Convert.ToSingle(ParamStrArr[2]);
                    vLow = Convert.ToSingle(ParamStrArr[3]);
                }

                //初始化3个阶段的波形电压
                List[0].Voltage = vInital;
                List[1].Voltage = vhigh;
                List[2].Voltage = vLow;

                //设置3段脉冲的时间
                List[0].RunTime = fT1;
                List[1].RunTime = fT2;
                // The low step lasts from the end of the high step to field 6's time. roundStep
                // below is 1 only when field 6 differs from the period, and GetPointFromWaveList
                // reads 1 as a loop over step 1 onward.
                List[2].RunTime = tDrop - fT2;




                //四组波形脚本转换为1组波形有2种情况1.起始周期和最终周期有和正相同都不需要发波 2.最终周期不为默认值 有加尾区间，3第二阶段为0-》1组 
                roundStep = tDrop == fDefPriod ? 0 : 1;


                //去除无效波形 最小值是1
                for (int i = List.Count - 1; i >= 0; --i)
                {
                    //去除时间为0的波形
                    if (List[i].RunTime == 0)
                    {
                        // The only time the count is 1 is at index 0, so the last remaining step
                        // is kept even when its time is 0.
                        if (List.Count == 1)
                            continue;
                        else
                            List.Remove(List[i]);
                    }
                }

                // A step lasting exactly one period ends the waveform, so every later step is
                // removed. The test is exact float equality, so a time that differs from the
                // period in its last digit does not trigger it.
                for (int i = 0; i < List.Count; ++i)
                {
                    //时间为整个周期时去除后面的波形
                    if (List[i].RunTime == fDefPriod)
                    {
                        for (int j = List.Count - 1; j > i; --j)
                            List.Remove(List[j]);
                    }
                }

                // Worked example with a period of 16665.6 and fields
                // ...,5,0,100,200,16665.6,false: levels 0, 5, 0 with times 100, 200, 16465.6. No
                // step is removed, roundStep is 0 because field 6 equals the period, and the
                // count-3 rule below sets the last time to 16665.6-200-100 = 16365.6, so the three
                // steps fill one period.
                if (List.Count < 3)
                    roundStep = 0;
                //针对小于1000us的波形特殊处理,小于4000DCLK规则
                if (List.Count == 3 && tDrop == fDefPriod)
                    List[2].RunTime = tDrop - fT2 - fT1;

                //针对only1时间为0的特殊处理
                if (List.Count == 2)
                    List[1].RunTime = tDrop - List[0].RunTime;

                // With two steps, the line above makes the second step end at field 6's time. A
                // single step is set to last one whole period, which draws as a steady level.
                if (List.Count == 1)
                    List[0].RunTime = fDefPriod;

                // StepCnt ends between 1 and 3.
                StepCnt = List.Count;
            }
            catch (Exception ex)
            {
                roundStep = 0;
                MessageBox.Show(pattern_Pin_param + ex.Message);
                throw;
            }

            return List;
        }

        /// <summary>
        /// points is cleared first, so the caller's list is replaced rather than appended to. A
        /// single step gives a flat line. Otherwise the steps before the loop are drawn once, the
        /// looped range LoopCnt times, and the rest once, and drawing stops as soon as the running
        /// time reaches period.
        /// </summary>
        public void GetPointFromWaveList(List<WaveScript> wavelist, int roundStep, ref List<DataPoint> points, float period = 16665.9f,int LoopCnt = 0)
        {
            double x = 0, y = 0;
            int i = 0;



            
            //波形点集清空
            points.Clear();

            int arrCount = wavelist.Count;
            if(arrCount == 1)
            {
                //清空后加原点
                x = 0;
                y = 0;
                DataPoint point = new DataPoint(x, y);
                points.Add(point);
                Debug.WriteLine("坐标原点," + point.XValue.ToString() + "," +
                                point.YValues[0].ToString());
                y = wavelist[0].Voltage;

                // With the origin point, these two points at x = 0 and x = period give a vertical
                // edge at 0 and then a flat line at the step voltage.
                for(i =0;i<2;++ i)
                {
                    x = period*i;
                    point = new DataPoint(x, y);
                    points.Add(point);
                    Debug.WriteLine("坐标点," + point.XValue.ToString() + "," +
                                point.YValues[0].ToString());
              

                }

                return;


            }

            //roundstep 存储拆分模式下的起始和结束值 低x位代表起始位 高x位代表中止位
            i = 0;
            // Here roundend holds the low half, the first looped step, and roundstart holds the
            // high half, the last looped step; 65537 unpacks to 1 and 1. A LoopCnt of 0 is treated
            // as 10,000,000 passes, and in practice the period cut-off ends the loop. A high half
            // of 0 means no range was given, and roundstart then becomes the step count.
            int roundend = (roundStep & 0xffff);
            int roundstart = (roundStep >> 0x10) & 0xffff;
            //循环次数为0时,无限循环设定1000WW,周期设定为1000
            if (LoopCnt == 0)
                LoopCnt = 10000000;

            //如果End为0表示，未发生拆分，搜寻整个wave
            if (roundstart == 0)
                roundstart = wavelist.Count;


            //清空后加原点
            x = 0;
            y = 0;
            // The origin is added once. Every segment after it continues from the x that
            // GetDataPoints advances through its ref parameter.
            DataPoint point2 = new DataPoint(x, y);
            points.Add(point2);
            Debug.WriteLine("坐标原点," + point2.XValue.ToString() + "," +
                            point2.YValues[0].ToString());


            //Arr数组是否包含能开始的值 若没有则直接生成一个周期的数值【没有发生拆分】
            //若找到则生成 第一段线  第二段 获取多次循环 第三段。考虑循环次数为无限次数的情况
            DataPoint[] points2;

            //发生拆分情况下，搜寻到开始位置，从0开始到开始拆分的部分搜寻，循环次数为1次。不发生拆分情况下不进行此仅有方法
            points2 = GetDataPoints(wavelist, 0, roundend, ref x, 1 , period);
            // The first segment covers steps 0 up to, but not including, roundend, drawn once.
            // When roundend is 0, start equals End and nothing is added.
            points.AddRange(points2);

            //从开始循环到结束循环的位置进行，循环次数为指定次数
            //[三角形的情况只设定了时间 位置为0-0 波形可以不需要加后面这部分]
            if (x < period)
            {
                // roundstart + 1 makes the last looped step inclusive. When roundstart was
                // replaced by the step count, End is one past the list, and GetDataPoints ends
                // each pass at the list end. This segment ends after LoopCnt passes or when x
                // reaches period, whichever comes first.
                points2 = GetDataPoints(wavelist, roundend, roundstart + 1, ref x, LoopCnt, period);
                points.AddRange(points2);
            }


            //从循环在结束点恢复的点，循环一次。不发生拆分情况下不进行此仅有方法
            if (x < period)
            {
                // The tail holds the steps after the loop and is drawn once; it is empty when the
                // loop range reaches the end of the list.
                points2 = GetDataPoints(wavelist, roundstart + 1, wavelist.Count, ref x, 1, period);
                points.AddRange(points2);
            }

            //如果剩下有时间没凑足1个period则多加一个点
            if (x < period)
            {
                // If the steps end early, a last point at period with the last step's voltage
                // carries that level to the right edge. Example: steps 3.3V/100 and -2V/200,
                // roundStep 65537, LoopCnt 10 give (0,0), (0,3.3), (100,3.3), then ten pairs for
                // step 1 ending at x = 2100, no tail, and (16665.9,-2) here.
                x = period;
                double y2 = wavelist[wavelist.Count - 1].Voltage;
                point2 = new DataPoint(x, y2);
                points.Add(point2);
            }
        }

        /// <summary>
        /// Unpacks roundStep as GetPointFromWaveList does. It returns true at once when the high
        /// half is 0 or LoopCnt is 0. Otherwise it adds the steps before the loop, the looped steps
        /// times LoopCnt and the steps after, and returns true when that sum reaches period within
        /// 0.002 or is zero. Example: steps 100 and 200, loop on step 1, LoopCnt 10 give 100 + 2000
        /// = 2100, below 16665.9, so false; LoopCnt 100 gives 20100 and true.
        /// </summary>
        public bool ValidateWaveScripte(List<WaveScript> wavelist, int roundStep, float period = 16665.9f, int LoopCnt = 0)
        {
            bool ret = false;

            int roundend = (roundStep & 0xffff);
            int roundstart = (roundStep >> 0x10) & 0xffff;

            double dpriod = period;
            double dstart, dLoop, dend;
            dstart = dLoop = dend = 0;

            if (roundstart == 0 || LoopCnt == 0)
                return true;
            //计算起始跳转起始点以前的脉冲宽度
            for (int i = 0; i < roundend; ++i)
            {
                dstart += wavelist[i].RunTime;
            }


            // The loop end is inclusive here, like roundstart + 1 in GetPointFromWaveList, and
            // indices past the list are ignored.
            for (int i = roundend; i <= roundstart; ++i)
            {
                if (i >= wavelist.Count)
                {
                    break;
                }
                dLoop += wavelist[i].RunTime;
            }


            //计算脉冲循环
            dLoop = dLoop * LoopCnt;


            for (int i = roundstart+1; i < wavelist.Count; ++i)
            {
                dend += wavelist[i].RunTime;
            }

            

            double dsum = dstart + dend + dLoop;
            // dsum - dpriod > -0.002 means the sum may fall short of the period by just under
            // 0.002 and still count as a full period.
            double doffset = -0.002;

            if(dsum - dpriod>doffset || dsum == 0)
            ret = true;

            return ret;
        }
        /// <summary>
        /// 波形数值到显示数据转换工具
        /// </summary>
        /// <param name="wavelist"></param>
        /// <param name="x"></param>
        /// <param name="start"></param>
        /// <param name="End"></param>
        /// <param name="CycleCnt"></param>
        /// <param name="period"></param>
        private DataPoint[] GetDataPoints(List<WaveScript> wavelist, int start, int End, ref double x,
            int CycleCnt = 10000000, float period = 16665.9f)
        {
            List<DataPoint> points = new List<DataPoint>(50000);
            DataPoint point = null;
            float vHigh = 0;


            // 如果起始和结束点是一样的
            if (CycleCnt == 0)
                CycleCnt = 10000000;
            // An empty range adds no points and leaves x unchanged.
            if (start == End)
                return points.ToArray();

            // 循环 循环次数
            // 计算循环部分所有的点
            for (int n = 0; n < CycleCnt; ++n)
            {
                // 用HIGH的值进行循环 start到End
                for (int i = start; i < End; ++i)
                {
                    // 两次循环终止
                    if (i == wavelist.Count())
                    {
                        // Reaching the list end ends only the current pass; the outer loop starts
                        // the next pass from start again.
                        break;
                    }
                    // Each step adds two points at the same voltage, one at x before its time and
                    // one after, so neighbouring steps join with vertical edges at shared x
                    // values.
                    vHigh = wavelist[i].Voltage;
                    point = new DataPoint(x, vHigh);
                    Debug.WriteLine("坐标点," + point.XValue.ToString("F5") + "," +
                                    point.YValues[0].ToString("F5"));
                    points.Add(point);

                    //Run Time -1 一直保持，为方便波形控件，留一个最大时间
                    if (wavelist[i].RunTime < 0)
                    {
                        // A negative time ends this call after the step's first point without
                        // moving x, so the caller's next segment, if any, starts at the same x.
                        return points.ToArray();
                    }
                    x = x + wavelist[i].RunTime;

                    // period限制
                    if (x > period)
                    {
                        // Example: x = 16500 plus a 200 step gives 16700, which is clamped to
                        // 16665.9; that end point is added and the call returns below.
                        x = period;
                    }
                    point = new DataPoint(x, vHigh);
                    Debug.WriteLine("坐标点," + point.XValue.ToString("F5") + "," +
                                    point.YValues[0].ToString("F5"));
                    points.Add(point);

                    // Returning here stops all remaining passes, which ends a 10,000,000-pass loop
                    // once one period is drawn.
                    if (x >= period)
                    {

                        return points.ToArray();
                    }
                   
                }

  


            }

            return points.ToArray();
        }

        /// <summary>
        /// Reads the period for patternName from the settings file in path. A missing file offers
        /// to create a minimal one and returns the current period. A found entry becomes
        /// strDefPriod and fDefPriod, so later "cycle" fields parse as that value. With no entry,
        /// the first PERIOD child supplies the value, which SetPeriod then writes for this pattern
        /// into PatternDirectory's file, not necessarily path's.
        /// </summary>
        public float LoadPeriodInfo(String path, string patternName)
        {
            try
            {
                XDocument doc;
                string file = path + "\\" + OledDefFile;
                if (System.IO.File.Exists(file))
                    doc = XDocument.Load(file);
                else
                {
                    if (MessageBox.Show(file + "不存在,需要创建一个新的吗？", "提示",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        SaveDefaultOLEDDefXmlFile(file);
                    }
                    return fDefPriod;
                }


                XElement elemtaskInfo = doc.Element("ROOT");
                var elemPeriod = elemtaskInfo.Element("PERIOD");
                //没有PERIOD新建之
                if (elemPeriod == null)
                {
                    // This element exists only in the loaded copy; this method never saves doc, so
                    // the file changes only through SetPeriod below.
                    elemPeriod = new XElement("PERIOD");
                    elemtaskInfo.Add(elemPeriod);
                }

                // An empty name returns the current period before any lookup.
                if (patternName == "")
                    return fDefPriod;

                // Descendants finds PERIOD elements at any depth, patternName is converted to an
                // XML name for the comparison, and the first match wins.
                var periods = from p in doc.Descendants("PERIOD").Elements()
                              where p.Name == patternName
                              select p;
                var PeriodValue = periods.FirstOrDefault();

                if (PeriodValue != null)
                {
                    strDefPriod = PeriodValue.Value.Trim();
                    fDefPriod = Convert.ToSingle(strDefPriod);
                }
                else
                {
                    // A file made by CreateOLEDDefxmlFile holds the period as plain text inside
                    // PERIOD, with no child elements, so LoadDefPeriodInfo finds nothing and the
                    // current fDefPriod is what gets stored for the pattern.
                    fDefPriod = LoadDefPeriodInfo(doc);
                    SetPeriod(fDefPriod, patternName);

                }
               
            }
            catch (Exception ex)
            {
                // The error is shown and then rethrown, so the caller still has to handle it.
                MessageBox.Show(ex.Message);
                throw;

            }

            return fDefPriod;


        }

        /// <summary>
        /// PIN_RGB is replaced before the file is touched, so the field changes even when the write
        /// fails. The children of the first PIN element get pin[0], pin[1] and so on in document
        /// order; more children than entries throws, which returns false. An empty PatternDirectory
        /// only warns and does not stop the method. The file is saved only when a PIN element
        /// exists.
        /// </summary>
        public bool SetRGBPin(UInt32[] pin)
        {
            PIN_RGB = pin;

            try
            {
                if (PatternDirectory == "")
                {
                    MessageBox.Show("setCurrentPatternDirectory(path)没有被执行过");
                }

                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);

                //强行裁剪
                var pQuery = from p in doc.Descendants("PIN") select p;


                XElement el = pQuery.FirstOrDefault();
                if (el != null)
                {
                    int i = 0;
                    foreach (XElement item in el.Elements())
                    {
                        item.Value = PIN_RGB[i++].ToString();

                    }


                    doc.Save(PatternDirectory + "\\" + OledDefFile);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return false;
            }

            return true;

        }

        /// <summary>
        /// Returns 10030.0 when the file cannot be read or the value does not parse, after showing
        /// the error. When the K element is missing, the default is also written through SetKValue,
        /// which needs PatternDirectory.
        /// </summary>
        public double LoadKValue()
        {
            //默认值
            double K = 10030.0;

            if (this.PatternDirectory == "")
            {
                MessageBox.Show("白平衡文件路径为空");

            }

            try
            {
                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);

                var pQuery = from p in doc.Descendants("K") select p;
                
                

                XElement el = pQuery.FirstOrDefault();


                if (el !=null)
                {
                    K = Convert.ToDouble(el.Value);
                }
                else
                {
                    SetKValue(K);
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return K;


        }

        /// <summary>
        /// The value, named period here, is written with three decimals, so 10030.1 becomes
        /// "10030.100". A missing file is first created with the minimal default content, which has
        /// no K element, so the branch below adds one.
        /// </summary>
        public bool SetKValue(double period)
        {
            try
            {
                if (PatternDirectory == "")
                {
                    MessageBox.Show("setCurrentPatternDirectory(path)没有被执行过");
                    return false;
                }

                if (!System.IO.File.Exists(PatternDirectory + "\\" + OledDefFile))
                    SaveDefaultOLEDDefXmlFile(PatternDirectory + "\\" + OledDefFile);

                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);

                XElement elemtaskInfo = doc.Element("ROOT");
                var elemPeriod = elemtaskInfo.Element("K");
                //没有K新建之
                if (elemPeriod == null)
                {
                    elemPeriod = new XElement("K");
                    elemPeriod.Value = period.ToString("F3");
                    elemtaskInfo.Add(elemPeriod);
                }
                else
                {
                    elemPeriod.Value = period.ToString("F3");
                }

                doc.Save(PatternDirectory + "\\" + OledDefFile);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;

        }


        /// <summary>
        /// PatternNames must hold at least three names, taken as R, G and B in that order. An
        /// existing ColorPatterns node must have all three PATTERN_ children, or the null element
        /// throws and false is returned. A missing node is created under the root. An empty
        /// PatternDirectory only warns.
        /// </summary>
        public bool SetColorPatternsName(string[] PatternNames)
        {

            try
            {
                if (PatternDirectory == "")
                {
                    MessageBox.Show("setCurrentPatternDirectory(path)没有被执行过");
                }


                string[] ColorPatternName = { "PATTERN_R", "PATTERN_G", "PATTERN_B" };
                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);

                //强行裁剪
                var pQuery = from p in doc.Descendants("ColorPatterns") select p;

                //根据查询找到RGB的Pattern波形名

                XElement xItem = pQuery.FirstOrDefault();
                if (xItem != null)
                {
                    for (int i = 0; i < ColorPatternName.Count(); ++i)
                    {
                        xItem.Element(ColorPatternName[i]).Value = PatternNames[i];

                    }
                }
                else
                {
                    XElement toAdd = new XElement("ColorPatterns", "");
                    for (int i = 0; i < ColorPatternName.Count(); ++i)
                    {
                        var pattern = new XElement(ColorPatternName[i], PatternNames[i]);
                        toAdd.Add(pattern);
                    }
                    doc.Root.Add(toAdd);
                }
                doc.Save(PatternDirectory + "\\" + OledDefFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return false;
            }

            return true;

        }


        /// <summary>
        /// Every settings path in the class is built from this public static name, so changing it
        /// redirects the reads and writes of every instance.
        /// </summary>
        public static string OledDefFile = "OLEDDef.xml";
        /// <summary>
        /// Overwrites any existing file. The content has PIN and an empty WhitePattern but no
        /// PERIOD, ColorPatterns, ColorPIN or K; SetPeriod, SetColorPatternsName, SetColorPinInfo
        /// and SetKValue add those when they find them missing.
        /// </summary>
        private void SaveDefaultOLEDDefXmlFile(string fullname)
        {
            string content = "<?xml version = \"1.0\" encoding = \"utf-8\" ?>" +
                             "<ROOT>" +
                             "<PIN>" +
                             "<Red1>39</Red1>" +
                             "<Green1>38</Green1>" +
                             "<Blue1>37</Blue1>" +
                             "<Red2>38</Red2>" +
                             "<Green2>37</Green2>" +
                             "<Blue2>39</Blue2>" +
                             "</PIN>" +
                             "<WhitePattern></WhitePattern>" +
                             "</ROOT>";
            System.IO.File.WriteAllText(fullname,content);
        }

        /// <summary>
        /// 直接从doc输出Period的值，并且把默认Period恢复
        /// 注意： 只能在读取文档的时候调用
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public Single LoadDefPeriodInfo(XDocument doc)
        {
            // Takes the first child element of any PERIOD, whatever its name; with no such child,
            // both period fields keep their current values.
            var pQuery = from p in doc.Descendants("PERIOD").Elements() select p;

            var xItem = pQuery.FirstOrDefault();

            if (xItem != null)
            {
                strDefPriod = xItem.Value.Trim();
                fDefPriod = Convert.ToSingle(strDefPriod);
            }

            return fDefPriod;
        }

        /// <summary>
        /// An existing entry for PatternName updates the element and both period fields. A new
        /// entry only adds the element and leaves the fields unchanged. PatternName becomes an
        /// element name, so it must be valid as one. A missing file is first created with the
        /// minimal default content.
        /// </summary>
        public bool SetPeriod(Single period,string PatternName)
        {
            try
            {
                if (PatternDirectory == "")
                {
                    MessageBox.Show("setCurrentPatternDirectory(path)没有被执行过");
                    return false;
                }

                if (!System.IO.File.Exists(PatternDirectory + "\\" + OledDefFile))
                    SaveDefaultOLEDDefXmlFile(PatternDirectory + "\\" + OledDefFile);



                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);

                XElement elemtaskInfo = doc.Element("ROOT");
                var elemPeriod = elemtaskInfo.Element("PERIOD");
                //没有PERIOD新建之
                if (elemPeriod == null)
                {
                    elemPeriod = new XElement("PERIOD");
                    elemtaskInfo.Add(elemPeriod);
                }

                var constrains = from p in doc.Descendants("PERIOD").Elements()
                                 where p.Name == PatternName
                                 select p;
                var PeriodValue = constrains.FirstOrDefault();

                if (PeriodValue!=null)
                {
                    // The text is parsed back into the number, so strDefPriod and fDefPriod hold
                    // the same value.
                    strDefPriod = period.ToString();
                    fDefPriod = Convert.ToSingle(strDefPriod);
                    PeriodValue.Value = period.ToString();
                }
                else
                {
                    XElement ele = new XElement(PatternName);
                    ele.Value = period.ToString();
                    elemPeriod.Add(ele);

                }

                doc.Save(PatternDirectory + "\\" + OledDefFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return false;
            }

            return true;

        }


        


        /// <summary>
        /// A fresh instance is used, so the caller's own fields are left alone, and
        /// setCurrentPatternDirectory loads the settings next to the file. WHITE reads through
        /// PIN_RGB; any other colour reads through ColorPIN_RGB. Voltage is replaced by the new
        /// six-element array.
        /// </summary>
        public static void  GetPatternRGBVoltage(string FullFileName, ref float[] Voltage, BalanceColor balanceColor = BalanceColor.WHITE)
        {
            WaveScriptDecode WS = new WaveScriptDecode();
            string path = Path.GetDirectoryName(FullFileName);
            WS.setCurrentPatternDirectory(path);
            if (balanceColor == BalanceColor.WHITE)
            {
                Voltage = WS.GetPatternRGBVoltage(FullFileName);
            }
            else
            {
                Voltage = WS.GetPatternRGBVoltage(FullFileName, balanceColor);
            }
        }

        /// <summary>
        /// 得到RGB PIN脚针对的波形，必须先setCurrentPatternDirectory设置目录
        /// </summary>
        /// <param name="FullFileName"></param>
        /// <param name="balanceColor"></param>
        /// <returns></returns>
        public float[] GetPatternRGBVoltage(string FullFileName,BalanceColor balanceColor)
        {

            float[] balanceVoltage = new float[6];
            
            string path = Path.GetDirectoryName(FullFileName);
            // This is an exact string comparison with GetDirectoryName, so a trailing separator or
            // different case in the stored directory throws. This check and ReadAllLines are
            // outside the try, so their errors reach the caller without a message box.
            if (PatternDirectory != path)
            {
                throw new Exception("setCurrentPatternDirectory(path)没有被执行过");
            }

            var allpatterlines = File.ReadAllLines(FullFileName);

            try
            {
                var rgbList = new List<List<WaveScript>>(3);
                // Each non-zero pin is a 1-based line number in the pattern file. The step count,
                // the packed loop bounds and the loop count are not used here.
                foreach (var item in ColorPIN_RGB)
                {
                    // NO = 0 的针脚进行过滤，不进行波形输出
                    if (item == 0)
                        continue;



                    // rgbList gets one wave per non-zero pin, duplicates included, in ColorPIN_RGB
                    // order; GetRGBVoltage reads only as many entries as there are distinct pins.
                    List<WaveScript> wavListel = GetWaveScriptList(
                        out _,
                    out _,out _,
                    allpatterlines[item - 1]);
                    //0 电压 1 体制 1 周期 2 周期a1 3 周期a2 4 周期a 5 开始状态 true 低到高 false 高到低
                    //如果压值是“”的话默认为0    如果周期是“”则默认为cycle  如果其他默认值为0


                    rgbList.Add(wavListel);


                    //最终转换为1组波形脚本，读波形脚本只处理1组，多的不进行处理。

                }

                // On any error in the try block, the message is shown and the all-zero array made
                // above is returned.
                balanceVoltage = GetRGBVoltage(rgbList,balanceColor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FullFileName + "文件数据错误!\n" + ex.Message + "\n");
                ;
            }


            return balanceVoltage;

        }


        /// <summary>
        /// Pins are deduplicated in first-seen order, pin 0 is left out as the callers leave it out,
        /// and wave i is matched to the i-th distinct pin. For the default ColorPIN
        /// 41,42,43,41,42,43 there are 3 distinct pins, and each one fills slot j and slot j+3.
        /// </summary>
        private float[] GetRGBVoltage(List<List<WaveScript>> listWave,BalanceColor blanceColor)
        {
            float[] ret = new float[6];

            List<uint> noList = new List<uint>(6);
            //得到NOlist
            for (int i = 0; i < ColorPIN_RGB.Count(); ++i)
            {
                noList.Add(ColorPIN_RGB[i]);

            }
            this.RemoveDuplicateNO(ref noList);
            // After deduplication at most one 0 remains, and Remove takes it out.
            noList.Remove(0);

            //开始从waveScriptList转换为波形低高脚本

            int count = noList.Count();
            for (int i = 0; i < count; ++i)
            {
                // One step puts its voltage in slot i, the pin's place in the distinct list rather
                // than its own slot. Two steps put the first voltage in the pin's first-half slot
                // and the second in its second-half slot. Three steps put the second step's
                // voltage in the first half and the first step's in the second half. Any other
                // count leaves zeros. Example: pin 41 with pulse steps 0V, 5V, 0V sets slot 0 to 5
                // and slot 3 to 0.
                switch (listWave[i].Count())
                {
                    case 1:
                        ret[i] = listWave[i][0].Voltage;
                        break;

                    case 2:

                        for (int j = 0; j < 3; ++j)
                        {
                            if (ColorPIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][0].Voltage;
                                break;
                            }
                        }

                        for (int j = 3; j < 6; ++j)
                        {
                            if (ColorPIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][1].Voltage;
                                break;
                            }
                        }

                        break;

                    case 3:

                        for (int j = 0; j < 3; ++j)
                        {
                            if (ColorPIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][1].Voltage;
                                break;
                            }
                        }

                        for (int j = 3; j < 6; ++j)
                        {
                            if (ColorPIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][0].Voltage;
                                break;
                            }
                        }

                        break;
                }


            }

            return ret;
        }
        /// <summary>
        /// Same mapping as the overload above, driven by PIN_RGB. With the default PIN values
        /// 39,38,37,38,37,39 the distinct pins are 39, 38, 37, and a two-step wave for pin 39 puts
        /// its first voltage in slot 0 and its second in slot 5.
        /// </summary>
        private float[] GetRGBVoltage(List<List<WaveScript>> listWave)
        {
            float[] ret = new float[6];

            //设定PIN号，有几个PIN就通道设置几个值
         
                List<UInt32> noList = new List<UInt32>(6);
                //得到NOlist
                for (int i = 0; i < PIN_RGB.Count(); ++i)
                {
                    noList.Add(PIN_RGB[i]);

                }
                this.RemoveDuplicateNO(ref noList);
                noList.Remove(0);

                //开始从waveScriptList转换为波形低高脚本

                int count = noList.Count();
                for (int i = 0; i < count; ++i)
                {
                    switch (listWave[i].Count())
                    {
                    case 1:
                        ret[i] = listWave[i][0].Voltage;
                        break;

                    case 2:

                        for (int j = 0; j < 3; ++j)
                        {
                            if (PIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][0].Voltage;
                                break;
                            }
                        }

                        for (int j = 3; j < 6; ++j)
                        {
                            if (PIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][1].Voltage;
                                break;
                            }
                        }

                        break;

                    case 3:

                        for (int j = 0; j < 3; ++j)
                        {
                            if (PIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][1].Voltage;
                                break;
                            }
                        }

                        for (int j = 3; j < 6; ++j)
                        {
                            if (PIN_RGB[j] == noList[i])
                            {
                                ret[j] = listWave[i][0].Voltage;
                                break;
                            }
                        }

                        break;
                }


            }

            return ret;
        }
        /// <summary>
        /// Keeps the first occurrence of each value, comparing by ToString. The inner loop runs
        /// backwards so RemoveAt does not skip entries; 41,42,43,41,42,43 becomes 41,42,43.
        /// </summary>
        private void RemoveDuplicateNO<T>(ref List<T> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                for (int j = list.Count - 1; j > i; --j)
                {
                    if (list[i].ToString() == list[j].ToString())
                        list.RemoveAt(j);
                }
            }

        }

      
        /// <summary>
        /// 进入特定的目录进行操作，如果不调用此函数，下面的函数无对应的patternDirectory
        /// </summary>
        /// <param name="path"></param>
        public void setCurrentPatternDirectory(string path)
        {
            // LoadOLEDDefXMLInfo logs errors rather than throwing, so even a directory that fails
            // to load still becomes PatternDirectory.
            LoadOLEDDefXMLInfo(path);

        }

        /// <summary>
        /// Set only by LoadOLEDDefXMLInfo, and compared with GetDirectoryName in both voltage
        /// readers.
        /// </summary>
        public string PatternDirectory { get; private set; } =string.Empty;

        /// <summary>
        /// Kept in step with fDefPriod by LoadPeriodInfo, LoadDefPeriodInfo and SetPeriod; the
        /// parsers put this text in place of "cycle" and compare step times with the number.
        /// </summary>
        private string strDefPriod = "16665.6";
        private Single fDefPriod { get; set; } =16665.6f;

        /// <summary>
        /// Six pin lines taken from the three colour pattern files, filled by LoadOLEDDefXMLInfo.
        /// </summary>
        private string[] ColorRGBWave = new string[6];

        /// <summary>
        /// Six pin lines from the white pattern file, filled by LoadBalancePINInfo.
        /// </summary>
        private string[] RGBWave = { "", "", "", "", "", "" };

        /// <summary>
        /// 废弃不用，用ColorPIN_RBG
        /// </summary>
        public UInt32[] PIN_RGB = new UInt32[6];

        /// <summary>
        /// Six 1-based line numbers from the ColorPIN node, filled by GetColorPinInfo, which
        /// returns this same array, so callers share it.
        /// </summary>
        public UInt32[] ColorPIN_RGB = new UInt32[6];
        /// <summary>
        /// Name of the last white pattern file found; LoadBalancePINInfo hands it back through its
        /// ref parameter.
        /// </summary>
        private string WhiteBalanceFile = string.Empty;

        /// <summary>
        /// 得到指定pattern第宽度为8*4 的电压数组像如果speed是不需要波形控件输 性能测试：如果为1 则下一个Wave是1个周期低电压，其他类FRAME文件包含8个wave脚本

        /// </summary>
        /// <param name="FullFileName"></param>
        /// <returns></returns>
        [Obsolete("这里应该是一个STATIC函数,替换成 public static List<float> GetPatternRGBVoltage(string FullFileName)")]
        public float[] GetPatternRGBVoltage(string FullFileName)
        {

            float[] balanceVoltage = new float[6];

            string path = Path.GetDirectoryName(FullFileName);
            // Same exact directory check as the ColorPIN_RGB overload, also thrown outside the
            // try.
            if (PatternDirectory != path)
            {
                throw new Exception("setCurrentPatternDirectory(path)没有被执行过");
            }

            var allpatterlines = File.ReadAllLines(FullFileName);

            try
            {
                var rgbList = new List<List<WaveScript>>(3);
                // Pins come from PIN_RGB here, so this path follows the PIN node rather than
                // ColorPIN.
                foreach (var item in PIN_RGB)
                {
                    // NO = 0 的针脚进行过滤，不进行波形输出
                    if (item == 0)
                        continue;
                    


                    List<WaveScript> wavListel = GetWaveScriptList(
                        out _,
                        out _, out _,
                        allpatterlines[item - 1]);
                    //0 电压 1 体制 1 周期 2 周期a1 3 周期a2 4 周期a 5 开始状态 true 低到高 false 高到低
                    //如果压值是“”的话默认为0    如果周期是“”则默认为cycle  如果其他默认值为0


                    rgbList.Add(wavListel);


                    //最终转换为1组波形脚本，读波形脚本只处理1组，多的不进行处理。

                }

                // Errors are shown and swallowed, leaving the all-zero array, as in the other
                // overload.
                balanceVoltage = GetRGBVoltage(rgbList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FullFileName + "文件数据错误!\n" + ex.Message + "\n");
                ;
            }


            return balanceVoltage;

        }

        /// <summary>
        /// 根据设定在OLEDDef.xml的ColorPattern节点中读取的信息，返回PatternFile信息
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string[] GetColorPatternsName(string Path)
        {
            List<string> ColorPatternsList = new List<string>(6);

            try
            {
                // Uses the Path argument, not PatternDirectory, so any directory's settings can be
                // read.
                String defFileName = Path + "\\" + OledDefFile;


                XDocument doc = XDocument.Load(defFileName);
                var pQuery = from p in doc.Descendants("ColorPatterns") select p;

                XElement xItem = pQuery.FirstOrDefault();

                // Values come in document order, R, G and B in the default file; a missing node
                // gives an empty array, and load errors are rethrown.
                if (xItem != null)
                {
                    foreach (XElement item in xItem.Elements())
                    {
                        ColorPatternsList.Add(item.Value);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return ColorPatternsList.ToArray();

        }

        /// <summary>
        ///  读Path文件夹下ColorPatterns节点RGB波型,并把波谷数据返回
        ///  ，同时将数据返回到附属在OledDefFile中的数组中。
        /// </summary>
        /// <exception cref="Exception"></exception>
        public string[][] LoadColorPatterns(string Path, List<string[]> ColorPatternsList)
        {
            try
            {
                String defFileName = Path + "\\" + OledDefFile;


                XDocument doc = XDocument.Load(defFileName);
                var pQuery = from p in doc.Descendants("ColorPatterns") select p;

                XElement xItem = pQuery.FirstOrDefault();

                if (xItem != null)
                {
                    foreach (XElement item in xItem.Elements())
                    {
                        //读波形描述文件，转换为波形控件数据保存在属性值
                        string fullname = Path + "\\" + item.Value + ".Pattern";
                        // The file name is the directory, the node value and ".Pattern". A missing
                        // file is skipped without notice, so later files move up one place in the
                        // list.
                        if (File.Exists(fullname))
                        {
                            string[] data = File.ReadAllLines(fullname);
                            // The caller's list may already hold entries, and the returned array
                            // includes them.
                            ColorPatternsList.Add(data);


                        }
                    }
                }
                else
                {
                    // With no ColorPatterns node, R, G and B are written through
                    // SetColorPatternsName, which writes to PatternDirectory rather than Path, and
                    // nothing is loaded on this call.
                    string[] ColorPatternName = { "R", "G", "B" };
                    this.SetColorPatternsName(ColorPatternName);

                }
            }
            catch (Exception)
            {
                throw;
            }

            return ColorPatternsList.ToArray();
        }


        /// <summary>
        /// Fills ColorPIN_RGB from the ColorPIN node in Path's settings file. Without that node,
        /// PIN_RGB is written as the ColorPIN node and copied. PIN_RGB is reloaded first when its
        /// first two entries are zero, so the copy uses the file's PIN values when they can be
        /// read.
        /// </summary>
        public UInt32[] GetColorPinInfo(string Path)
        {


            string useless = string.Empty;
            if (PIN_RGB[0] == 0 && PIN_RGB[1] == 0)
            {
                LoadBalancePINInfo(Path, ref useless);
            }


            List<String> Pins = new List<string>(6);

            try
            {
                String defFileName = Path + "\\" +OledDefFile;
                XDocument doc = XDocument.Load(defFileName);
                var pQuery = from p in doc.Descendants("ColorPIN") select p;

                XElement xItem = pQuery.FirstOrDefault();

                if (xItem != null)
                {
                    int i = 0;
                    foreach (XElement item in xItem.Elements())
                    {
                        // More than six children overrun the array, and the catch rethrows.
                        ColorPIN_RGB[i++] = Convert.ToUInt32(item.Value);

                    }
                }
                else
                {
                    //设置Pin脚 默认的pin脚和color pin一样
                    SetColorPinInfo(Path, PIN_RGB);

                    Array.Copy(PIN_RGB, ColorPIN_RGB, PIN_RGB.Count());
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ColorPIN_RGB;
        }
        /// <summary>
        /// 废弃不用  读XML文件的PIN IP和PAT文件。
        /// </summary>
        /// <param name="path"></param>
        /// <param name="WhiteBlancePatternFileName"></param>
        /// <returns></returns>
        public UInt32[] LoadBalancePINInfo(string path,ref string WhiteBlancePatternFileName)
        {
            //子针脚
            int i = 0;
            //根目录

            String defFileName = path  + "\\" + OledDefFile;
            // The ref parameter gets the last known name before anything else, so the early
            // returns hand back the previous name.
            WhiteBlancePatternFileName = WhiteBalanceFile;
            if (path =="")
            {
                MessageBox.Show("白平衡文件路径为空");
                  return PIN_RGB;
            }

            try
            {
                XDocument doc = XDocument.Load(defFileName);



                
                //强行裁剪

                var pQuery = from p in doc.Descendants("PIN") select p;

                XElement xItem = pQuery.FirstOrDefault();

                if (xItem != null)
                {
                    i = 0;
                    foreach (XElement item in xItem.Elements())
                    {
                        // PIN children are read in document order into PIN_RGB; more than six
                        // overrun the array and are logged by the catch below.
                        PIN_RGB[i++] = Convert.ToUInt32(item.Value);

                    }
                }
                pQuery = from p in doc.Descendants("WhitePattern") select p;
                xItem = pQuery.FirstOrDefault();
                //读取白平衡文件消息，读取PatternFile对应的文件，把值存到RGBWave数组
                if (xItem != null)
                {
                    if (xItem.Value == string.Empty)
                    {
                        MessageBox.Show("White Pattern 没有设定,请检查 ");
                        return PIN_RGB;
                    }
                    // No extension is added here, unlike LoadColorPatterns, so WhitePattern must
                    // hold the full file name.
                    string fullname = path + "\\" + xItem.Value;
                    if (File.Exists(fullname))
                    {
                        var allpatterlines = File.ReadAllLines(fullname);
                        WhiteBlancePatternFileName = WhiteBalanceFile = xItem.Value;

                        for (int j = 0; j < RGBWave.Count(); j++)
                        {
                            // Each pin is a 1-based line number. A pin beyond the file's line
                            // count throws and is logged, which leaves the earlier RGBWave entries
                            // set.
                            RGBWave[j] = allpatterlines[PIN_RGB[j] - 1];

                        }
                    }

                }

            }
            catch (Exception cc1)
            {
                // Errors are logged, not shown or rethrown, and PIN_RGB is returned with whatever
                // was loaded.
                LOG.LogStorage.Logs.Add(LOG.LogLevel.Error, cc1.Message + cc1.StackTrace);
            }
            return PIN_RGB;


        }

        /// <summary>
        /// 读配置文件OLEDDEF到数据成员，文件包括PAPB的PIN信息，【PAPB定义的白平衡波形对应的模型】PERIOD信息
        /// </summary>
        /// <param name="path"></param>
        public void LoadOLEDDefXMLInfo(string path)
        {
            try
            {
                // Clearing the first two pins makes GetColorPinInfo below read PIN again when
                // LoadBalancePINInfo could not fill them. PatternDirectory is set before the loads
                // because the LoadColorPatterns fallback writes through SetColorPatternsName,
                // which needs it.
                PIN_RGB[0] = PIN_RGB[1] = 0;
                PatternDirectory = path;

                string useless = string.Empty;
                LoadBalancePINInfo(path, ref useless);
                //读取
                //读PATTERN配置，读取目录下的所有PAT文件。
                List<string[]> PatternList = new List<string[]>(3);

                //读取PIN脚配置。
                UInt32[] ColorWave = GetColorPinInfo(path);

                //得到图片配置，匹配路径下的所有.Partttern波形文件到数组。
                LoadColorPatterns(path, PatternList);
                if (PatternList.Count<3)
                {
                    return;
                }
                //以图片配置处理RGB的三个PATTERN文件
                ColorRGBWave[0] = PatternList[0][ColorWave[0] - 1];
                ColorRGBWave[1] = PatternList[0][ColorWave[1] - 1];
                ColorRGBWave[2] = PatternList[1][ColorWave[2] - 1];
                ColorRGBWave[3] = PatternList[1][ColorWave[3] - 1];
                ColorRGBWave[4] = PatternList[2][ColorWave[4] - 1];
                ColorRGBWave[5] = PatternList[2][ColorWave[5] - 1];

            }
            catch (Exception k)
            {
                // Errors are logged, not rethrown, so setCurrentPatternDirectory returns normally.
                LOG.LogStorage.Logs.Add(LOG.LogLevel.Error, k.Message + k.StackTrace);
            }

        }


        /// <summary>
        /// Writes the file name into WhitePattern. With no such node nothing is saved, yet the
        /// method still returns true. WhiteBalanceFile and RGBWave change only on the next
        /// LoadBalancePINInfo.
        /// </summary>
        public bool SetBalanceFile(string File)
        {
            try
            {
                if (PatternDirectory == "")
                {
                    MessageBox.Show("setCurrentPatternDirectory(path)没有被执行过");
                    return false;
                }
                XDocument doc = XDocument.Load(PatternDirectory + "\\" + OledDefFile);


                //强行裁剪

                var pQuery = from p in doc.Descendants("WhitePattern") select p;


                XElement el = pQuery.FirstOrDefault();
                if (el != null)
                {
                    el.Value = File;

                    doc.Save(PatternDirectory + "\\" + OledDefFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                return false;
            }

            return true;

        }
        /// <summary>
        /// Writes to Path's settings file, not PatternDirectory's. ColorPIN must hold at least six
        /// values, for R1 to B2. An existing node missing any of those children throws, and errors
        /// are rethrown, so the method returns true or throws.
        /// </summary>
        public bool SetColorPinInfo(string Path,UInt32[] ColorPIN)
        {
            bool ret = false;
            try
            {
                string defFileName = Path + "\\" +OledDefFile;
                string[] pinNode = { "R1", "G1", "B1", "R2", "G2", "B2" };


                XDocument doc = XDocument.Load(defFileName);


                //强行裁剪

                var pQuery = from p in doc.Descendants("ColorPIN") select p;

                XElement el = pQuery.FirstOrDefault();
                if (el != null)
                {
                    for (int i = 0; i < pinNode.Count(); ++i)
                    {
                        el.Element(pinNode[i]).Value = ColorPIN[i].ToString();

                    }




                }
                else
                {

                    XElement toAdd = new XElement("ColorPIN", "");
                    for (int i = 0; i < pinNode.Count(); ++i)
                    {
                        var pin = new XElement(pinNode[i], ColorPIN[i].ToString());
                        toAdd.Add(pin);

                    }



                    doc.Root.Add(toAdd);

                }
                doc.Save(defFileName);

                ret = true;


            }
            catch (Exception)
            {
                throw;
            }

            return ret;


        }

        /// <summary>
        /// Writes the full default settings into the directory, overwriting any existing file:
        /// PERIOD as plain text, ColorPatterns R, G, B, ColorPIN 41, 42, 43 twice, and K 10030.100.
        /// </summary>
        public static void CreateOLEDDefxmlFile(string strDirectory)
        {
            string content = "<?xml version = \"1.0\" encoding = \"utf-8\" ?>\r\n"
                             + "<ROOT>\r\n"
                             + "<PIN>\r\n"
                             + "    <Red1>39</Red1>\r\n"
                             + "    <Green1>38</Green1>\r\n"
                             + "    <Blue1>37</Blue1>\r\n"
                             + "    <Red2>38</Red2>\r\n"
                             + "    <Green2>37</Green2>\r\n"
                             + "    <Blue2>39</Blue2>\r\n"
                             + "</PIN>\r\n"
                             + "<PERIOD>16665.6</PERIOD>\r\n"
                             + "<WhitePattern>W.pattern</WhitePattern>\r\n"
                              + "  <ColorPatterns>\r\n"
                              + "    <PATTERN_R>R</PATTERN_R>\r\n"
                              + "    <PATTERN_G>G</PATTERN_G>\r\n"
                              + "    <PATTERN_B>B</PATTERN_B>\r\n"
                              + "  </ColorPatterns>\r\n"
                              + "  <ColorPIN>\r\n"
                              + "    <R1>41</R1>\r\n"
                              + "    <G1>42</G1>\r\n"
                              + "    <B1>43</B1>\r\n"
                              + "    <R2>41</R2>\r\n"
                              + "    <G2>42</G2>\r\n"
                              + "    <B2>43</B2>\r\n"
                              + "  </ColorPIN>\r\n"
                              + "  <K>10030.100</K>\r\n"
                              + "</ROOT> \r\n"
                             + "   ";

            // Path.Combine is used here, while the other methods join the directory and file name
            // with a backslash.
            string fullname = System.IO.Path.Combine(strDirectory, OledDefFile);
            System.IO.File.WriteAllText(fullname, content);


        }


    }


}
