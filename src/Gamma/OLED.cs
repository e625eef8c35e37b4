/*
 * Drives a closed-loop colour and luminance adjustment for a display. Each meter reading (Lv, x,
 * y) is turned into XYZ and gamma-encoded 0–255 RGB by SMeterColorData and compared with a target
 * held by Balance. Per-channel drive voltages are then moved step by step and clamped to a shared
 * static voltage window. A run calls SetTargetRange/SetCheckRange and SetTarget, then SetbCheck
 * (SetTarget resets its flags), then Set1stADJ once, then bVOLADJ after each new reading until
 * bADJCheckEnd reports true. Balance2 takes its step size from a luminance-indexed coefficient
 * table and logs every step to a DataTableBalanceLOG. OLED adds static u'v' colour-difference and
 * efficiency helpers.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonLib;
using CommonLib.LOG;

#endregion

namespace CommonLib.Gamma
{
    /// <summary>
    /// RGB信息检测数据
    /// </summary>
    public struct SMeterColorData
    {
        /// <summary>
        /// Gamma-encoded RGB on a 0–255 scale, derived from the chromaticity below; it is not
        /// clamped, so out-of-gamut colours give negative values or values above 255.
        /// </summary>
        public double dbR;
        public double dbG;
        public double dbB;

        /// <summary>
        /// CIE XYZ in the same units as Lv, so dbY always equals dbLv when set by the converters
        /// here.
        /// </summary>
        public double dbX;
        public double dbY;
        public double dbZ;

        /// <summary>
        /// Measured luminance and CIE 1931 chromaticity x and y; these are the primary values, and
        /// every other field is computed from them.
        /// </summary>
        public double dbLv;
        public double dbCx;
        public double dbCy;

        //色度计的值
        public SMeterColorData(double[] Lx_xy)
        {
            // The array is read in the order x, y, Lv, which is not the order of the other
            // constructor's parameters; it needs at least three elements.
            this.dbCx = Lx_xy[0];
            this.dbCy = Lx_xy[1];
            this.dbLv = Lx_xy[2];
            // Every field is assigned a value first because a struct field must be definitely
            // assigned before it can be passed by ref to the converters below.
            this.dbR = this.dbG = this.dbB = 0;
            this.dbX = this.dbY = this.dbZ = 0;
            XYLToRGB(this.dbCx, this.dbCy, this.dbLv, ref this.dbR, ref this.dbG, ref this.dbB);

            XYLToXYZ(this.dbCx, this.dbCy, this.dbLv, ref this.dbX, ref this.dbY, ref this.dbZ);
        }

        /// <summary>
        /// Same as the array constructor but takes Lv first; with y equal to 0 the converters
        /// divide by zero and the RGB and XYZ fields become infinite or NaN.
        /// </summary>
        public SMeterColorData(double dbLv, double dbCx, double dbCy)
        {
            this.dbLv = dbLv;
            this.dbCx = dbCx;
            this.dbCy = dbCy;
            this.dbR = this.dbG = this.dbB = 0;
            this.dbX = this.dbY = this.dbZ = 0;
            XYLToRGB(this.dbCx, this.dbCy, this.dbLv, ref this.dbR, ref this.dbG, ref this.dbB);

            XYLToXYZ(this.dbCx, this.dbCy, this.dbLv, ref this.dbX, ref this.dbY, ref this.dbZ);
        }

        /// <summary>
        /// Standard sRGB (D65) conversion: XYZ on a 0–100 scale is divided by 100, multiplied by
        /// the linear matrix, gamma-encoded, and scaled to 0–255. Example: X 95.05, Y 100, Z 108.9
        /// gives about 255, 255, 255.
        /// </summary>
        public static void XYZToRGB(double dbX, double dbY, double dbZ, ref double dbR, ref double dbG, ref double dbB)
        {
            double X = dbX / 100;
            double Y = dbY / 100;
            double Z = dbZ / 100;
            double var_R = X * 3.2406 - Y * 1.5372 - Z * .4986;
            double var_G = -X * .9689 + Y * 1.8758 + Z * .0415;
            double var_B = X * .0557 - Y * .2040 + Z * 1.0570;

            // Values at or below 0.0031308 take the linear segment (×12.92) instead of the power
            // curve, so small or negative linear values never reach Math.Pow with a negative base.
            if (var_R > 0.0031308) var_R = 1.055 * Math.Pow(var_R, (1.0 / 2.4)) - .055;

            else var_R = 12.92 * var_R;
            if (var_G > 0.0031308) var_G = 1.055 * Math.Pow(var_G, (1.0 / 2.4)) - .055;

            else var_G = 12.92 * var_G;
            if (var_B > 0.0031308) var_B = 1.055 * Math.Pow(var_B, (1.0 / 2.4)) - .055;

            else var_B = 12.92 * var_B;


            // No clamping is done, so callers must handle results below 0 or above 255.
            dbR = var_R * 255;
            dbG = var_G * 255;
            dbB = var_B * 255;

        }

        /// <summary>
        /// Rebuilds X and Z from chromaticity (X = xL/y, Z = (1−x−y)L/y, Y = L) and then applies
        /// the same sRGB matrix and gamma as XYZToRGB. The local named Y actually holds Z. Example:
        /// x 0.3127, y 0.329, L 100 gives X ≈ 95.05, Z ≈ 108.9, and a linear red of about 1.0, so R
        /// ≈ 255.
        /// </summary>
        public static void XYLToRGB(double x, double y, double L, ref double dbR, ref double dbG, ref double dbB)
        {
            //X=Lx/y
            //Y=L
            //Z=(1-x-y)L/y

            double X = x * L / y;
            double Y = (1 - x - y) * L / y;

            // The three scaled values are X/100, L/100 (the Y of XYZ) and Z/100, in that order,
            // matching the matrix columns.
            double var_R = X / 100;

            double var_G = L / 100;

            double var_B = Y / 100;
            double var_RR = var_R * 3.2406 - var_G * 1.5372 - var_B * .4986;
            double var_GG = -var_R * .9689 + var_G * 1.8758 + var_B * .0415;
            double var_BB = var_R * .0557 - var_G * .2040 + var_B * 1.0570;

            if (var_RR > 0.0031308) var_RR = 1.055 * Math.Pow(var_RR, (1.0 / 2.4)) - .055;

            else var_RR = 12.92 * var_RR;
            if (var_GG > 0.0031308) var_GG = 1.055 * Math.Pow(var_GG, (1.0 / 2.4)) - .055;

            else var_GG = 12.92 * var_GG;
            if (var_BB > 0.0031308) var_BB = 1.055 * Math.Pow(var_BB, (1.0 / 2.4)) - .055;

            else var_BB = 12.92 * var_BB;

            dbR = var_RR * 255;
            dbG = var_GG * 255;
            dbB = var_BB * 255;
        }

        /// <summary>
        /// Plain xyY to XYZ conversion; y equal to 0 yields infinite or NaN X and Z.
        /// </summary>
        public static void XYLToXYZ(double x, double y, double L, ref double dbX, ref double dbY, ref double dbZ)
        {
            dbX = x * L / y;
            dbY = L;
            dbZ = (1 - x - y) * L / y;
        }

        /// <summary>
        /// RGB转换为XYZ(将RGB的颜色信息，转换为CIE的标准XYZ纯光信息)
        /// </summary>
        /// <param name="dbR"></param>
        /// <param name="dbG"></param>
        /// <param name="dbB"></param>
        /// <param name="dbX"></param>
        /// <param name="dbY"></param>
        /// <param name="dbZ"></param>
        public static void RGBToXYZ(double dbR, double dbG, double dbB, ref double dbX, ref double dbY, ref double dbZ)
        {
            // Inverse of XYZToRGB: linearises 0–255 sRGB with the 0.04045 threshold, scales to
            // 0–100, and applies the D65 RGB-to-XYZ matrix. White 255,255,255 returns about 95.05,
            // 100, 108.9.
            double dbRNew, dbGNew, dbBNew;
            dbRNew = dbR / 255;
            dbGNew = dbG / 255;
            dbBNew = dbB / 255;

            if (dbRNew > 0.04045)
            {
                dbRNew = Math.Pow((dbRNew + 0.055) / 1.055, 2.4);
            }
            else
            {
                dbRNew = dbRNew / 12.92;
            }

            if (dbGNew > 0.04045)
            {
                dbGNew = Math.Pow((dbGNew + 0.055) / 1.055, 2.4);
            }
            else
            {
                dbGNew = dbGNew / 12.92;
            }

            if (dbBNew > 0.04045)
            {
                dbBNew = Math.Pow((dbBNew + 0.055) / 1.055, 2.4);
            }
            else
            {
                dbBNew = dbBNew / 12.92;
            }

            dbRNew = dbRNew * 100;
            dbGNew = dbGNew * 100;
            dbBNew = dbBNew * 100;

            //  Observer = 2°, Illuminant = D65
            dbX = dbRNew * 0.4124 + dbGNew * 0.3576 + dbBNew * 0.1805;
            dbY = dbRNew * 0.2126 + dbGNew * 0.7152 + dbBNew * 0.0722;
            dbZ = dbRNew * 0.0193 + dbGNew * 0.1192 + dbBNew * 0.9505;
        }
    }


    /// <summary>
    /// 电压值结构体
    /// </summary>
    public struct SRGBVoltageData
    {
        /// <summary>
        /// Drive voltages for the three channels. The db prefix is shared with the colour struct,
        /// but these are floats.
        /// </summary>
        public float dbR;
        public float dbG;
        public float dbB;

        public SRGBVoltageData(float VoltageR, float VoltageG, float VoltageB)
        {
            this.dbR = VoltageR;
            this.dbG = VoltageG;
            this.dbB = VoltageB;
        }
    }


    /// <summary>
    /// Balance基类,适用于OLED或TFT
    /// </summary>
    public class Balance
    {
        /// <summary>
        /// Raised from bADJCheckEnd with the raw pass/fail result, before HasError is taken into
        /// account.
        /// </summary>
        public EventHandler<bool> EventCheckEnd;

        /// <summary>
        /// Voltage window shared by every Balance instance because it is static; Balance2.SetLimit
        /// changes it for all of them. Every step function clamps into it.
        /// </summary>
        protected static float MAX_VOL = 7;
        protected static float MIN_VOL = 0;

        public string Tag { get; set; }
        /// <summary>
        /// When set, bADJCheckEnd can never return true, so an adjustment loop cannot finish
        /// successfully.
        /// </summary>
        public bool HasError { get; set; } = false;
        /// <summary>
        /// Any value above zero turns on the trace logging in the methods below.
        /// </summary>
        public int EnBalanceLog { get; set; } = 0;

        /// <summary>
        /// Holds the target Lv/x/y plus the RGB and XYZ computed from them in SetTarget; the RGB
        /// values are floored at 0 there.
        /// </summary>
        protected SMeterColorData sTargColorVal;//目标色度
        /// <summary>
        /// Absolute inclusive bounds, not offsets from the target. bADJCheckEnd uses these to
        /// decide when adjustment stops.
        /// </summary>
        protected double dbLvUp = 0, dbLvDown = 0;//目标Lv的范围
        protected double dbCxUp = 0, dbCxDown = 0;//目标Cx的范围
        protected double dbCyUp = 0, dbCyDown = 0;//目标Cy的范围
        /// <summary>
        /// Separate inclusive bounds used only by bADJCheckRangeOK, independent of the
        /// bCheckL/bCheckXY switches.
        /// </summary>
        protected double dbCheckLvUp = 0, dbCheckLvDown = 0; //Check阶段目标Lv的范围
        protected double dbCheckCxUp = 0, dbCheckCxDown = 0;//Check阶段目标Cx的范围
        protected double dbCheckCyUp = 0, dbCheckCyDown = 0;//Check阶段目标Cy的范围

        /// <summary>
        /// Last measured colour passed to Set1stADJ or bVOLADJ.
        /// </summary>
        protected SMeterColorData sPreColorVal;//目标色度
        /// <summary>
        /// Running voltages. Set1stADJ seeds them, and each bVOLADJ call updates them in place and
        /// copies them back to the caller.
        /// </summary>
        protected SRGBVoltageData sPreRGB;//当前电流
        /// <summary>
        /// When false, the matching bound check in bADJCheckEnd is treated as passed. SetTarget
        /// resets both to true.
        /// </summary>
        private bool bCheckL = true;
        private bool bCheckXY = true;

        /// <summary>
        /// 公共初始化部分
        /// </summary>
        public Balance()
        {
        }
        /// <summary>
        /// 设置TG的范围,在每次设置目标色度时都会执行
        /// </summary>
        /// <param name="dbLvUp"></param>
        /// <param name="dbLvDown"></param>
        /// <param name="dbCxUp"></param>
        /// <param name="dbCxDown"></param>
        /// <param name="dbCyUp"></param>
        /// <param name="dbCyDown"></param>
        public void SetTargetRange(double dbLvUp, double dbLvDown, double dbCxUp, double dbCxDown, double dbCyUp, double dbCyDown)
        {
            this.dbLvUp = dbLvUp;
            this.dbLvDown = dbLvDown;
            this.dbCxUp = dbCxUp;
            this.dbCxDown = dbCxDown;
            this.dbCyUp = dbCyUp;
            this.dbCyDown = dbCyDown;
            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "设置目标色坐标范围 ,{0},{1},{2},{3},{4},{5}",
                    dbLvUp.ToString("0.000"),
                    dbLvDown.ToString("0.000"),
                    dbCxUp.ToString("0.000"),
                    dbCxDown.ToString("0.000"),
                    dbCyUp.ToString("0.000"),
                    dbCyDown.ToString("0.000")
                    );
            }
        }

        /// <summary>
        /// 设置目标色度
        /// </summary>
        /// <param name="dbLv"></param>
        /// <param name="dbCx"></param>
        /// <param name="dbCy"></param>
        public virtual void SetTarget(double dbLv, double dbCx, double dbCy)
        {
            // Resetting the check switches here means any SetbCheck call must come after SetTarget
            // to have an effect.
            this.bCheckL = true;
            this.bCheckXY = true;
            this.sTargColorVal.dbLv = dbLv;
            this.sTargColorVal.dbCx = dbCx;
            this.sTargColorVal.dbCy = dbCy;


            // RGB and XYZ of the target are derived once here, so every later error calculation
            // compares against these cached values.
            SMeterColorData.XYLToRGB(dbCx, dbCy, dbLv, ref sTargColorVal.dbR, ref sTargColorVal.dbG, ref sTargColorVal.dbB);
            SMeterColorData.XYLToXYZ(dbCx, dbCy, dbLv, ref sTargColorVal.dbX, ref sTargColorVal.dbY, ref sTargColorVal.dbZ);
            // Negative RGB from an out-of-gamut target is floored at 0 so the per-channel error
            // does not chase an unreachable negative value.
            if (sTargColorVal.dbR < 0) sTargColorVal.dbR = 0;
            if (sTargColorVal.dbG < 0) sTargColorVal.dbG = 0;
            if (sTargColorVal.dbB < 0) sTargColorVal.dbB = 0;
            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "设置目标色坐标 ,Lxy{0},{1},{2},XYZ,{3},{4},{5},",
                sTargColorVal.dbLv.ToString("0.000"),
                sTargColorVal.dbCx.ToString("0.000"),
                sTargColorVal.dbCy.ToString("0.000"),
                sTargColorVal.dbX.ToString("0.000"),
                sTargColorVal.dbY.ToString("0.000"),
                sTargColorVal.dbZ.ToString("0.000")
                );
            }


        }


        /// <summary>
        /// 查矩阵计算出当前XYZ分别使用的电压值
        /// </summary>
        /// <param name="colVar"></param>
        /// <returns></returns>
        private SRGBVoltageData GuessVoltagePoint(SMeterColorData colVar)
        {
            // Estimates a starting voltage per channel by inverse interpolation in VolColorMatrix.
            // Row 0 is matched against X, row 1 against Y and row 2 against Z.
            double[] aim_XYZ = { colVar.dbX, colVar.dbY, colVar.dbZ };
            // Channels whose target is not above any value in the row stay at MAX_VOL.
            float[] MinVoltage = { MAX_VOL, MAX_VOL, MAX_VOL };

            double index = 0;
            double dbCurVoltageInside = 0;
            float dbMinVoltage = 0f;
            for (int ch = 0; ch < VolColorMatrix.GetLength(0); ch++)
            {
                for (int jj = 0; jj < VolColorMatrix.GetLength(1); jj++)
                {
                    // Each row decreases along its columns, so the first column below the target
                    // brackets it together with the previous column.
                    if (aim_XYZ[ch] > VolColorMatrix[ch, jj])
                    {
                        dbMinVoltage = Convert.ToSingle(VolColorMatrix[ch, jj]);
                        index = jj;
                        dbCurVoltageInside = 0;
                        // At column 0 the target exceeds the largest table value; the voltage
                        // stays at 0 with no interpolation.
                        if (jj > 0)
                        {
                            index = jj - 1;
                            dbCurVoltageInside = (aim_XYZ[ch] - VolColorMatrix[ch, jj - 1]) / (VolColorMatrix[ch, jj] - VolColorMatrix[ch, jj - 1]);
                        }
                        // Example on the Y row with aim 400: the first smaller value is 375.5833
                        // at column 2. The fraction from column 1 is
                        // (400−445.1287)/(375.5833−445.1287) ≈ 0.649, giving (1 + 0.649) × 0.5 ≈ 0.82 V.
                        MinVoltage[ch] = Convert.ToSingle((index + dbCurVoltageInside) * Votage_Step);
                        break;
                    }
                }
            }
            return new SRGBVoltageData(MinVoltage[0], MinVoltage[1], MinVoltage[2]);

        }


        /// <summary>
        /// 设置区平衡调节第一次电压
        /// </summary>
        /// <param name="sCurColorVal">目前测到的色度</param>
        /// <param name="sNowRGB">第一次电压赋值</param>
        /// <returns></returns>
        public virtual bool Set1stADJ(SMeterColorData sCurColorVal, ref SRGBVoltageData sNowRGB, BalanceColor colorType)
        {
            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "第一次运行电压 ,{0},{1},{2},当前色度,{3},{4},{5},RGB,{6},{7},{8},",
                sNowRGB.dbR.ToString("0.000"),
                sNowRGB.dbG.ToString("0.000"),
                sNowRGB.dbB.ToString("0.000"),
                sCurColorVal.dbLv.ToString("0.000"),
                sCurColorVal.dbCx.ToString("0.000"),
                sCurColorVal.dbCy.ToString("0.000"),
                sCurColorVal.dbX.ToString("0.000"),
                sCurColorVal.dbY.ToString("0.000"),
                sCurColorVal.dbZ.ToString("0.000")
                );

                string strMode = string.Format("{0}选中调节模式{1}", Tag, colorType.ToString());
                LogStorage.Logs.Add(LogLevel.Trace, strMode);
            }

            SMeterColorData.XYLToRGB(sCurColorVal.dbCx, sCurColorVal.dbCy, sCurColorVal.dbLv, ref sCurColorVal.dbR, ref sCurColorVal.dbG, ref sCurColorVal.dbB);
            if (sTargColorVal.dbR < 0) sTargColorVal.dbR = 0;
            if (sTargColorVal.dbG < 0) sTargColorVal.dbG = 0;
            if (sTargColorVal.dbB < 0) sTargColorVal.dbB = 0;
            SMeterColorData.XYLToXYZ(sCurColorVal.dbCx, sCurColorVal.dbCy, sCurColorVal.dbLv, ref sCurColorVal.dbX, ref sCurColorVal.dbY, ref sCurColorVal.dbZ);

            // Seeding sPreRGB here is what makes later bVOLADJ calls step from these voltages
            // rather than from the voltages passed to them.
            this.sPreRGB = sNowRGB;
            this.sPreColorVal = sCurColorVal;

            if (bADJCheckEnd(sCurColorVal, colorType))
                return true;

            bVOLADJ(sCurColorVal, ref sNowRGB, colorType);
            return false;

        }

        /// <summary>
        /// 电压调节,是一个相对负载较低的函数
        /// </summary>
        /// <param name="sCurColorVal">目前测到的色度</param>
        /// <param name="sCalcRGB">上次的电压赋值,在此赋新值</param>
        /// <returns></returns>
        public virtual void bVOLADJ(SMeterColorData sCurColorVal, ref SRGBVoltageData sCalcRGB, BalanceColor colorType)
        {

            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "上次电压 ,{0},{1},{2},当前色度,Lxy,{3},{4},{5},XYZ,{6},{7},{8},",
                sPreRGB.dbR.ToString("0.000"),
                sPreRGB.dbG.ToString("0.000"),
                sPreRGB.dbB.ToString("0.000"),
                sCurColorVal.dbLv.ToString("0.000"),
                sCurColorVal.dbCx.ToString("0.000"),
                sCurColorVal.dbCy.ToString("0.000"),
                sCurColorVal.dbX.ToString("0.000"),
                sCurColorVal.dbY.ToString("0.000"),
                sCurColorVal.dbZ.ToString("0.000")
                );
            }

            if (colorType == BalanceColor.WHITE) //RGBLv调整
            {
                // Channel numbers 1–3 choose the RGB branch in Balance2.GetNextWData; channel 0
                // chooses the single-colour branch there.
                GetNextRGBData(1, sCurColorVal.dbR, sTargColorVal.dbR, ref sPreRGB.dbR);
                GetNextRGBData(2, sCurColorVal.dbG, sTargColorVal.dbG, ref sPreRGB.dbG);
                GetNextRGBData(3, sCurColorVal.dbB, sTargColorVal.dbB, ref sPreRGB.dbB);
            }
            else //红绿蓝单颜色LV调整
            {
                switch (colorType)
                {
                    case BalanceColor.RED:
                        GetNextWData(0, sCurColorVal.dbLv, sTargColorVal.dbLv, ref sPreRGB.dbR);
                        break;
                    case BalanceColor.GREEN:
                        GetNextWData(0, sCurColorVal.dbLv, sTargColorVal.dbLv, ref sPreRGB.dbG);
                        break;
                    case BalanceColor.BLUE:
                        GetNextWData(0, sCurColorVal.dbLv, sTargColorVal.dbLv, ref sPreRGB.dbB);
                        break;
                    default:
                        break;
                }
            }
            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "RGB色度误差 ,{0},{1},{2},",
                (sCurColorVal.dbR - sTargColorVal.dbR).ToString("0.000"),
                (sCurColorVal.dbG - sTargColorVal.dbG).ToString("0.000"),
                (sCurColorVal.dbB - sTargColorVal.dbB).ToString("0.000"));

                // The difference is taken between the incoming sCalcRGB and the already-updated
                // sPreRGB, so it is the logged step for this call (negated).
                string iStr = Tag + string.Format("电压步进 ,{0},{1},{2},",
                (sCalcRGB.dbR - sPreRGB.dbR).ToString("0.000"),
                (sCalcRGB.dbG - sPreRGB.dbG).ToString("0.000"),
                (sCalcRGB.dbB - sPreRGB.dbB).ToString("0.000"));
                LogStorage.Logs.Add(LogLevel.Trace, iStr);

            }

            // Overwrites the caller's voltages with the new running state; sPreRGB and sCalcRGB
            // are equal after this line.
            sCalcRGB = sPreRGB;
            sPreColorVal = sCurColorVal;
        }


        /// <summary>
        /// 设置检查色范围,就是DE的范围
        /// </summary>
        /// <param name="dbCheckLvUp"></param>
        /// <param name="dbCheckLvDown"></param>
        /// <param name="dbCheckCxUp"></param>
        /// <param name="dbCheckCxDown"></param>
        /// <param name="dbCheckCyUp"></param>
        /// <param name="dbCheckCyDown"></param>
        public void SetCheckRange(double dbCheckLvUp, double dbCheckLvDown, double dbCheckCxUp, double dbCheckCxDown, double dbCheckCyUp, double dbCheckCyDown)
        {
            this.dbCheckLvUp = dbCheckLvUp;
            this.dbCheckLvDown = dbCheckLvDown;
            this.dbCheckCxUp = dbCheckCxUp;
            this.dbCheckCxDown = dbCheckCxDown;
            this.dbCheckCyUp = dbCheckCyUp;
            this.dbCheckCyDown = dbCheckCyDown;
            if (EnBalanceLog > 0)
            {
                LogStorage.Logs.Add(LogLevel.Trace, Tag + "设置检查色坐标范围 ,{0},{1},{2},{3},{4},{5}",
                   dbCheckLvUp.ToString("0.000"),
                   dbCheckLvDown.ToString("0.000"),
                   dbCheckCxUp.ToString("0.000"),
                   dbCheckCxDown.ToString("0.000"),
                   dbCheckCyUp.ToString("0.000"),
                   dbCheckCyDown.ToString("0.000")
                   );
            }
        }
        /// <summary>
        /// 检查是否在范围之内
        /// </summary>
        /// <param name="sCurColorVal">测量得到的色度值</param>
        /// <returns></returns>
        public bool bADJCheckRangeOK(SMeterColorData sCurColorVal, BalanceColor colorType)
        {
            bool bIsLv = sCurColorVal.dbLv <= this.dbCheckLvUp && sCurColorVal.dbLv >= this.dbCheckLvDown;

            if (colorType == BalanceColor.WHITE)
            {
                if (bIsLv && sCurColorVal.dbCx <= this.dbCheckCxUp && sCurColorVal.dbCx >= this.dbCheckCxDown && sCurColorVal.dbCy <= this.dbCheckCyUp && sCurColorVal.dbCy >= this.dbCheckCyDown)
                {
                    if (EnBalanceLog > 0)
                    {
                        LogStorage.Logs.Add(LogLevel.Trace, Tag + "结束位置色坐标 ,{0},{1},{2}",
                       sCurColorVal.dbLv.ToString("0.000"),
                       sCurColorVal.dbCx.ToString("0.000"),
                       sCurColorVal.dbCy.ToString("0.000")
                       );
                    }
                    return true;
                }
                else return false;
            }
            else
            {
                return bIsLv;
            }
        }
        /// <summary>
        /// 检查是否能结束，遍使用一个flag能几种数据源都能使用
        ///        bool bLvLimit=sCurColorVal.dbLv <= this.dbCheckLvUp && sCurColorVal.dbLv >= this.dbCheckLvDown;
        ///        bool bCxLimit= sCurColorVal.dbCx <= this.dbCheckCxUp && sCurColorVal.dbCx >= this.dbCheckCxDown;
        ///        bool bCyLimit= sCurColorVal.dbCy <= this.dbCheckCyUp && sCurColorVal.dbCy >= this.dbCheckCyDown;
        /// </summary>
        /// <param name="sCurColorVal">测量得到的色度值</param>
        /// <returns></returns>
        public virtual bool bADJCheckEnd(SMeterColorData sCurColorVal, BalanceColor colorType)
        {
            bool bValRet = false;
            // A disabled luminance check counts as passed, so with bCheckL false only chromaticity
            // (for WHITE) decides.
            bool bIsLv = (sCurColorVal.dbLv <= this.dbLvUp && sCurColorVal.dbLv >= this.dbLvDown) || !this.bCheckL;

            if (colorType == BalanceColor.WHITE)
            {
                bool bIsXY = (sCurColorVal.dbCx <= this.dbCxUp && sCurColorVal.dbCx >= this.dbCxDown && sCurColorVal.dbCy <= this.dbCyUp && sCurColorVal.dbCy >= this.dbCyDown) || !this.bCheckXY;
                if (bIsLv && bIsXY)
                {
                    if (EnBalanceLog > 0)
                    {
                        LogStorage.Logs.Add(LogLevel.Trace, Tag + "结束位置色坐标 ,{0},{1},{2}",
                       sCurColorVal.dbLv.ToString("0.000"),
                       sCurColorVal.dbCx.ToString("0.000"),
                       sCurColorVal.dbCy.ToString("0.000")
                       );
                    }
                    bValRet = true;
                }
                else bValRet = false;
            }
            else
            {
                // Single-colour adjustment ends on luminance alone; x and y are ignored.
                bValRet = bIsLv;
            }

            // Subscribers get the bound result before HasError is applied, so they can see true
            // while the method returns false.
            this.EventCheckEnd?.Invoke(this, bValRet);
            if(HasError)
            {
                // Forces false whenever HasError is set.
                bValRet &= !HasError;
            }
            return bValRet;
        }


        /// <summary>
        /// 获取下一次W的电压值,采用电压对比色度计颜色差值匹配
        /// </summary>
        /// <param name="nVol"></param>
        protected virtual void GetNextWData(int channel, double dbP, double dbT, ref float nVol)
        {
            // Fixed-gain step: the voltage falls by 0.0015 per unit that the target exceeds the
            // reading. Example: target 100, reading 90 lowers the voltage by 0.015, and a reading
            // above target raises it.
            float VowStep = 0.0015f;
            nVol = nVol - (float)((dbT - dbP) * VowStep);
            if (nVol > MAX_VOL) nVol = MAX_VOL;
            if (nVol < MIN_VOL) nVol = MIN_VOL;
        }


        /// <summary>
        /// 获取下一次RGB的电压值 
        /// </summary>
        protected virtual void GetNextRGBData(int channel, double dbP, double dbT, ref float nVol)
        {
            // Same rule as GetNextWData with double the gain (0.003 per unit of RGB error).
            float VowStep = 0.003f;
            nVol = nVol - (float)((dbT - dbP) * VowStep);
            if (nVol > MAX_VOL) nVol = MAX_VOL;
            if (nVol < MIN_VOL) nVol = MIN_VOL;
        }

        /// <summary>
        /// 设置是否检查亮度和色坐标
        /// </summary>
        /// <param name="bCheckL"></param>
        /// <param name="bCheckXY"></param>
        public void SetbCheck(bool bCheckL, bool bCheckXY)
        {
            this.bCheckL = bCheckL;
            this.bCheckXY = bCheckXY;
        }

        /// <summary>
        /// 设置是否检查亮度和色坐标,x与y都检查时才检查色坐标
        /// </summary>
        /// <param name="bCheckL"></param>
        /// <param name="bCheckX"></param>
        /// <param name="bCheckY"></param>
        public void SetbCheck(bool bCheckL, bool bCheckX, bool bCheckY)
        {
            this.bCheckL = bCheckL;
            // Chromaticity is checked only when both x and y are requested; either one false
            // disables the x/y check entirely.
            this.bCheckXY = bCheckX & bCheckY;
        }

        /// <summary>
        /// 平衡调节参数 0-red 1-green 2-blue 3-white
        /// </summary>
        public enum BalanceColor { RED, GREEN, BLUE, WHITE };



        /// <summary>
        /// Volts per column of VolColorMatrix; column 14 maps to 14 × 0.5 = 7, the default MAX_VOL.
        /// </summary>
        private static double Votage_Step = 0.5;

        //电压和XYZ对应矩阵数据
        private double[,] VolColorMatrix = new double[,]{
                  {526.4154,455.713,381.4781,307.3440,241.5886,179.8787,126.8933,81.9407,47.6894,22.4893,6.5173,2.5368,2,1.7277,0.0434},
                  {515.5811,445.1287,375.5833,305.5220,239.5439,179.0748,126.7040,82.0686,47.7681,21.9163,6.1815,1.6152,1.3441,0.9061,0.8156},
                  {333.7866,283.2891,232.4859,185.4420,142.5989,103.3188,69.9662,42.8141,21.3222,4.3942,3,2,1,0.7000,0.5545}
        };


    }

    /// <summary>
    /// OLED核心部分
    /// </summary>
    public class OLED
    {

        /// <summary>
        /// 返回维尔斯特公式色差
        /// </summary>
        /// <param name="xy1"></param>
        /// <param name="xy2"></param>
        /// <returns></returns>
        public static double GetJNCDInXY(double[] xy1, double[] xy2)
        {
            // Computes the u'v' distance between two xy points in units of 0.004. Both arrays need
            // at least two elements. The clones only supply output buffers of the right length;
            // their contents are overwritten by xy2uv.
            double[] uv1 = (double[])xy1.Clone();
            double[] uv2 = (double[])xy1.Clone();
            xy2uv(xy1, ref uv1);
            xy2uv(xy2, ref uv2);
            return GetJNCDInUV(uv1, uv2);


        }


        public static double GetJNCDInUV(double[] uv1, double[] uv2)
        {
            double jncd = 0;
            double x1 = uv1[0];
            double y1 = uv1[1];
            double x2 = uv2[0];
            double y2 = uv2[1];

            double x_v = Math.Pow(x1 - x2, 2);
            double y_v = Math.Pow(y1 - y2, 2);
            // Example: points 0.008 apart in u'v' give 0.008 / 0.004 = 2.
            jncd = Math.Sqrt(x_v + y_v) / 0.004;


            return jncd;

        }

        /// <summary>
        /// CIE 1976 u'v' from x and y: u' = 4x/(−2x+12y+3) and v' = 9y/(−2x+12y+3). uv must have
        /// room for two values.
        /// </summary>
        public static void xy2uv(double[] xy, ref double[] uv)
        {

            double x = xy[0];
            double y = xy[1];

            double u = 0;
            double v = 0;

            double denominator = -2 * x + 12 * y + 3;

            u = 4 * x / denominator;
            v = 9 * y / denominator;

            // A zero denominator gives infinite or NaN results, which are reported as 0. Example:
            // x 1.5, y 0 makes the denominator −3+0+3 = 0, so u and v both become 0.
            if (double.IsInfinity(u) || double.IsNaN(u)) u = 0;
            if (double.IsInfinity(v) || double.IsNaN(v)) v = 0;

            uv[0] = u;
            uv[1] = v;
        }

        /// <summary>
        /// 返回发光效率
        /// </summary>
        /// <param name="nt"></param>
        /// <param name="Current"></param>
        /// <param name="K"></param>
        /// <returns></returns>
        public static double GetEFFICIENCY(double nt, double Current, double K)
        {
            // Luminance times K per unit current. Example: nt 100, K 0.01, current 2 gives 0.5;
            // zero current would give infinity or NaN, so 0 is returned instead.
            double efficiency = (nt * K / Current);
            if (double.IsInfinity(efficiency) || double.IsNaN(efficiency))
                efficiency = 0;
            return efficiency;
        }

    }

    /// <summary>
    /// 基础,只含有三原色的亮度和目标值接近方法,支持0.0~1.0实数开根处理
    /// </summary>
    public class Balance2 : Balance
    {
        /// <summary>
        /// Indices into a meter reading array laid out as x, y, Lv, the same order the
        /// SMeterColorData array constructor uses.
        /// </summary>
        private const int L = 2;
        private const int X = 0;
        private const int Y = 1;
        public DataTableBalanceLOG dtBalanceLog = new DataTableBalanceLOG();

        /// <summary>
        /// Rows of {minimum target Lv, volts per unit error}. The lookup takes the first row whose
        /// threshold does not exceed the target Lv, so rows must be in descending threshold order
        /// to pick the closest band.
        /// </summary>
        private List<double[]> ListcoffWhite = new List<double[]>(20);
        /// <summary>
        /// Empty until LoadCoffes finds RGB rows, so single-colour steps use the 0.004 fallback by
        /// default.
        /// </summary>
        private List<double[]> ListcoffRGB = new List<double[]>(20);

        /// <summary>
        /// Coefficients used by the latest step: index 0 for single-colour steps, 1–3 for the R, G
        /// and B channels of a WHITE step. They are written to the log.
        /// </summary>
        double[] Coff = new double[4];
        private BalanceColor colorType = BalanceColor.WHITE;
        public Balance2() : base()
        {
            MakeDefaultCoffes();
        }

        private void MakeDefaultCoffes()
        {

            // Example lookup with these defaults: a target of 300 nit skips 600 and 400 and stops
            // at 200, giving 0.0028; a target below 10 nit matches no row and uses the fallback.
            double[][] defaultCoffes = new double[][]{
            new double[]{600,0.0020},
            new double[]{400,0.0025},
            new double[]{200,0.0028},
            new double[]{50,0.0030},
            new double[]{30,0.0040},
            new double[]{10,0.0045}
            };

            ListcoffWhite.AddRange(defaultCoffes);


        }

        /// <summary>
        /// 加载系数，WHITE:计算白阶，RGB:计算RGB阶
        /// </summary>
        /// <param name="dtCoffes"></param>
        /// 
        public void LoadCoffes(DataTable dtCoffes)
        {
            // A table type replaces its list only when at least one row of that type exists;
            // otherwise the previous values are kept. Rows keep table order, and double.Parse
            // throws on text that is not a number.
            if (dtCoffes.Rows.Count > 0)
            {
                var ret = dtCoffes.Select("[ParamType]='WHITE'");
                if (ret.Count() > 0)
                {
                    ListcoffWhite.Clear();
                    foreach (var dr in ret)
                    {
                        double x = double.Parse(dr["Lv Range(nit)"].ToString());
                        double y = double.Parse(dr["Param"].ToString());
                        double[] coff = new double[] { x, y };

                        ListcoffWhite.Add(coff);
                    }
                }
                ret = dtCoffes.Select("[ParamType]='RGB'");
                if (ret.Count() > 0)
                {

                    if (dtCoffes.Rows.Count > 0)
                    {
                        ListcoffRGB.Clear();
                        foreach (var dr in ret)
                        {
                            double x = double.Parse(dr["Lv Range(nit)"].ToString());
                            double y = double.Parse(dr["Param"].ToString());
                            double[] coff = new double[] { x, y };

                            ListcoffRGB.Add(coff);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Writes the static window, so it affects every Balance instance and the clamping in every
        /// later step.
        /// </summary>
        public void SetLimit(float MaxVoltage, float MinVoltage)
        {
            MAX_VOL = MaxVoltage;
            MIN_VOL = MinVoltage;
        }


        /// <summary>
        /// Same as the base SetTarget, but also records the pattern name and the derived target
        /// Lv/x/y and RGB in the balance log.
        /// </summary>
        public void SetTarget(string Pattern, double dbLv, double dbCx, double dbCy)
        {
            base.SetTarget(dbLv, dbCx, dbCy);
            dtBalanceLog.SetTarget(Pattern, sTargColorVal.dbLv, sTargColorVal.dbCx, sTargColorVal.dbCy, sTargColorVal.dbR, sTargColorVal.dbG, sTargColorVal.dbB);

        }

        /// <summary>
        /// 按目标亮度查系数表，以目标与当前值之差(限制在±300内)乘系数得到电压变化量
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="dbCurrent"></param>
        /// <param name="dbTarget"></param>
        /// <param name="nVol"></param>
        protected override void GetNextWData(int channel, double dbCurrent, double dbTarget, ref float nVol)
        { 
            // Step = coefficient × (target − current), with the error clamped to ±300 and the
            // coefficient looked up by target Lv, never by the current reading. Channel 0 (single
            // colour) uses the RGB table with fallback 0.004; channels 1–3 (WHITE) use the white
            // table with fallback 0.0035. Example: target Lv 300 and error 20 with default tables
            // give 0.0028 × 20 = 0.056 V lower.
            double dbVowStep = 0;
            double exponent = dbTarget - dbCurrent;
            if (channel == 0)
            {
                dbVowStep = 0.004;
                for (int i = 0; i < this.ListcoffRGB.Count; i++)
                {
                    if (sTargColorVal.dbLv >= ListcoffRGB[i][0])
                    {
                        dbVowStep = ListcoffRGB[i][1];
                        break;
                    }
                }

                // The clamp caps one step at 300 × coefficient volts, e.g. 0.6 V at the 0.002
                // band, however far the reading is off.
                if (exponent > 300)
                    exponent = 300;

                if (exponent < -300)
                    exponent = -300;


                // Clearing the other slots keeps the logged Coff limited to the channels used by
                // this kind of step.
                Coff[1] = Coff[2] = Coff[3] = 0;
            }
            else
            {

           
                 dbVowStep = 0.0035;
                for (int i = 0; i < this.ListcoffWhite.Count; i++)
                {
                    if (sTargColorVal.dbLv >= ListcoffWhite[i][0])
                    {
                        dbVowStep = ListcoffWhite[i][1];
                        break;
                    }
                }


                if (exponent > 300)
                    exponent = 300;

                if (exponent < -300)
                    exponent = -300;


               
                // Over the three WHITE calls (channels 1–3), Coff[1..3] all get set and Coff[0]
                // stays 0.
                Coff[0] = 0;
            }


            Coff[channel] = dbVowStep;

            dbVowStep =  dbVowStep * exponent;//系数化

            nVol = nVol - (float)dbVowStep;

            if (nVol > MAX_VOL) nVol = MAX_VOL;
            if (nVol < MIN_VOL) nVol = MIN_VOL;

            // NaN fails both clamp comparisons and would pass through, so it is replaced by the
            // upper limit here.
            if (double.IsInfinity(nVol) || double.IsNaN(nVol))
            {
                nVol = MAX_VOL;
            }

        }


        /// <summary>
        /// 获取下一次RGB的电压值 
        /// </summary>
        protected override void GetNextRGBData(int channel, double dbCurrent, double dbTarget, ref float nVol)
        {
            // Routes RGB steps into the same coefficient logic; the channel number decides which
            // table applies.
            GetNextWData(channel, dbCurrent, dbTarget, ref nVol);
        }

        /// <summary>
        /// 检查压力测试，判断是否调整到位，到位就写入Log
        /// </summary>
        /// <param name="sCurColorVal"></param>
        /// <param name="colorType"></param>
        /// <returns></returns>
        public override bool bADJCheckEnd(SMeterColorData sCurColorVal, BalanceColor colorType)
        {
            // Logs the final reading and the running voltages only on success, so each finished
            // run gets one end record per passing check.
            bool bRet = base.bADJCheckEnd(sCurColorVal, colorType);
            if (bRet == true)
            {
                dtBalanceLog.WriteLOGEnd(sCurColorVal, sPreRGB);
            }
            return bRet;
        }
        /// <summary>
        /// Runs the normal adjustment, then reports through bLimit whether any channel the colour
        /// type drives has reached or passed a voltage limit. Because steps are clamped, a channel
        /// at the limit compares equal and is flagged. The NaN/infinity check covers all three
        /// channels whatever the colour type.
        /// </summary>
        public void bVOLADJ(SMeterColorData sCurColorVal, ref SRGBVoltageData sCalcRGB, BalanceColor colorType, out bool bLimit)
        {
            bVOLADJ(sCurColorVal, ref sCalcRGB, colorType);

            bLimit = false;
            //检查bLimit
            switch (colorType)
            {
                case BalanceColor.WHITE:
                    if (sCalcRGB.dbB >= MAX_VOL || sCalcRGB.dbB <= MIN_VOL || sCalcRGB.dbR >= MAX_VOL || sCalcRGB.dbR <= MIN_VOL || sCalcRGB.dbG >= MAX_VOL || sCalcRGB.dbG <= MIN_VOL)
                        bLimit = true;

                    break;
                case BalanceColor.BLUE:
                    if (sCalcRGB.dbB >= MAX_VOL || sCalcRGB.dbB <= MIN_VOL)
                        bLimit = true;
                    break;
                case BalanceColor.GREEN:
                    if (sCalcRGB.dbG >= MAX_VOL || sCalcRGB.dbG <= MIN_VOL)
                        bLimit = true;
                    break;
                case BalanceColor.RED:
                    if (sCalcRGB.dbR >= MAX_VOL || sCalcRGB.dbR <= MIN_VOL)
                        bLimit = true;
                    break;
                default:
                    break;
            }


            //检查NaN值
            double[] vol = new double[] { sCalcRGB.dbG, sCalcRGB.dbB, sCalcRGB.dbR };

            foreach (var item in vol)
            {
                if (double.IsInfinity(item) || double.IsNaN(item))
                {
                    bLimit = true;
                    break;
                }
            }
        }

        /// <summary>
        /// 根据单位亮度和目标亮度的比值计算出二级调整系数，写入ADJ,计算系数写入Coff
        /// </summary>
        /// <param name="sCurColorVal"></param>
        /// <param name="sCalcRGB"></param>
        /// <param name="colorType"></param>
        public override void bVOLADJ(SMeterColorData sCurColorVal, ref SRGBVoltageData sCalcRGB, BalanceColor colorType)
        {

            // The incoming voltages are captured before the base call overwrites sCalcRGB, so the
            // logged customer step is new minus incoming voltages.
            SRGBVoltageData sPreRGB_backup;
            sPreRGB_backup = sCalcRGB;
            // The base call dispatches to the overridden GetNextWData/GetNextRGBData, so Coff
            // holds this step's coefficients by the time it is logged below.
            base.bVOLADJ(sCurColorVal, ref sCalcRGB, colorType);
            this.colorType = colorType;//颜色赋值

            double LVStep, dbRAdjStep, dbGAdjStep, dbBAdjStep;
            // Errors are target minus current, the same sign convention the step functions use.
            dbRAdjStep =  sTargColorVal.dbR -  sCurColorVal.dbR;
            dbGAdjStep =  sTargColorVal.dbG -  sCurColorVal.dbG;
            dbBAdjStep =  sTargColorVal.dbB -  sCurColorVal.dbB;
            LVStep =  sTargColorVal.dbLv -  sCurColorVal.dbLv;

            double dbRCustomerAdjStep =  sCalcRGB.dbR - sPreRGB_backup.dbR;
            double dbGCustomerAdjStep = sCalcRGB.dbG - sPreRGB_backup.dbG;
            double dbBCustomerAdjStep = sCalcRGB.dbB - sPreRGB_backup.dbB;

            //Log记录

            dtBalanceLog.WriteLOG(sCurColorVal.dbLv, sCurColorVal.dbCx, sCurColorVal.dbCy,
                        LVStep, dbRAdjStep, dbGAdjStep, dbBAdjStep, Coff[0], Coff[1], Coff[2], Coff[3],
                        sCalcRGB.dbR, sCalcRGB.dbG, sCalcRGB.dbB,
                        dbRCustomerAdjStep, dbGCustomerAdjStep, dbBCustomerAdjStep);
        }

        /// <summary>
        /// 写入逼近前数据
        /// </summary>
        /// <param name="sCurColorVal"></param>
        /// <param name="sNowRGB"></param>
        /// <param name="colorType"></param>
        /// <returns></returns>
        public override bool Set1stADJ(SMeterColorData sCurColorVal, ref SRGBVoltageData sNowRGB, BalanceColor colorType)
        {
            //系数矩阵

            double dbRAdjStep, dbGAdjStep, dbBAdjStep;
            // Logs the starting state before adjustment. The RGB errors use the RGB fields as
            // passed in, since the base call recomputes them only afterwards. Coff still holds
            // values from any earlier step (zeros on a new instance), and the customer steps are
            // logged as zero.
            double LVStep;

            LVStep =  sTargColorVal.dbLv -  sCurColorVal.dbLv;

            dbRAdjStep =  sTargColorVal.dbR - sCurColorVal.dbR;
            dbGAdjStep = sTargColorVal.dbG - sCurColorVal.dbG;
            dbBAdjStep = sTargColorVal.dbB - sCurColorVal.dbB;

            dtBalanceLog.WriteLOG(sCurColorVal.dbLv, sCurColorVal.dbCx, sCurColorVal.dbCy,
                LVStep, dbRAdjStep, dbGAdjStep, dbBAdjStep,
                Coff[0], Coff[1], Coff[2], Coff[3],
                sNowRGB.dbR, sNowRGB.dbG, sNowRGB.dbB,
                0f, 0f, 0f);


            return base.Set1stADJ(sCurColorVal, ref sNowRGB, colorType);//有页面调用退出
        }


        /// <summary>
        /// 仅写入数据retest画面被调用，
        /// </summary>
        /// <param name="RGBVoltageBefore"></param>
        /// <param name="mainHeraBefore"></param>
        /// <param name="currentBefore"></param>
        public void WritePreInfoLog(float[] RGBVoltageBefore, double[] mainHeraBefore, double currentBefore)
        {
            // The array is read as x at 0, y at 1 and Lv at 2 through the index constants; the
            // voltage array needs R, G, B at 0–2.
            dtBalanceLog.WriteLOG(mainHeraBefore[L], mainHeraBefore[X], mainHeraBefore[Y],
                RGBVoltageBefore[0], RGBVoltageBefore[1], RGBVoltageBefore[2],
                currentBefore);
        }
        /// <summary>
        /// 写入end数据，能进入平衡调整功能调用
        /// </summary>
        /// <param name="PatternName"></param>
        /// <param name="current"></param>
        public bool WriteEndInfoLog(string PatternName, double current)
        {
            // Returns whatever the log object reports for closing this pattern's record.
            return dtBalanceLog.WriteEndLOG(PatternName, current);
        }



        /// <summary>
        /// 基础转换公式XYZ转RGB
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Z"></param>
        /// <param name="R"></param>
        /// <param name="G"></param>
        /// <param name="B"></param>
        public static void XYZ2RGB(double X, double Y, double Z, ref double R, ref double G, ref double B)
        {
            // Linear XYZ-to-RGB transform written as coefficients over a common divisor. Unlike
            // XYZToRGB, there is no division by 100, no gamma step and no 255 scaling, so the
            // output stays in linear units scaled like the input.
            R = (3.0407895133758E+13 * X - 1.3284023050092E+13 * Y - 4.881733399373E+12 * Z) / 1.0302391260451662E+13;

            G = (3.83276599427E+11 * Z + 2.0510583942808E+13 * Y - 1.1179222639442E+13 * X) / 1.0302391260451662E+13;

            B = (8.80786439308E+11 * X - 2.776456679592E+12 * Y + 1.1242973515677E+13 * Z) / 1.0302391260451662E+13;
        }


    }
}
