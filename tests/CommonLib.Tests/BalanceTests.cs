/*
 * Exercises Balance2 white and single-colour voltage adjustment against a simulated panel, along
 * with its end and range checks and its log table and CSV export. It also covers the colour
 * conversions in SMeterColorData, Balance2 and OLED. The adjustment test runs the loop a caller
 * would: read, check for the end, then step the voltages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonLib.Gamma;
using Xunit;
using Color = CommonLib.Gamma.Balance.BalanceColor;

namespace CommonLib.Tests
{
    public class BalanceTests
    {
        /// <summary>
        /// A model of a panel: each channel's linear sRGB intensity is 0.5 per volt below 7 V, so
        /// light falls as a voltage rises; 5 V on all three gives D65 white at 100 nit.
        /// </summary>
        static SMeterColorData Panel(SRGBVoltageData v, bool red = true, bool green = true, bool blue = true)
        {
            // At 5 V each channel is 0.5 * (7 - 5) = 1, which the sRGB matrix turns into X 95.05,
            // Y 100, Z 108.9, that is x 0.3127 and y 0.3290. At the 5.6 V start each channel is
            // 0.7, giving 70 nit.
            double r = red ? 0.5 * (7 - v.dbR) : 0, g = green ? 0.5 * (7 - v.dbG) : 0, b = blue ? 0.5 * (7 - v.dbB) : 0;
            double X = 100 * (0.4124 * r + 0.3576 * g + 0.1805 * b);
            double Y = 100 * (0.2126 * r + 0.7152 * g + 0.0722 * b);
            double Z = 100 * (0.0193 * r + 0.1192 * g + 0.9505 * b);
            return new SMeterColorData(Y, X / (X + Y + Z), Y / (X + Y + Z));
        }

        /// <summary>
        /// Reads one column of every row as text, so log contents can be compared as string arrays.
        /// </summary>
        static string[] Column(DataTable dt, string name) => dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();

        [Fact]
        public void WhiteAdjustsToTheTargetAndLogsTheRun()
        {
            using (new TempFolder())
            {
                var balance = new Balance2();
                balance.SetTarget("WHITE", 100, 0.3127, 0.3290);
                // Upper and lower limits for luminance, x and y around the target.
                balance.SetTargetRange(102, 98, 0.316, 0.309, 0.333, 0.325);
                var v = new SRGBVoltageData(5.6f, 5.6f, 5.6f);

                // The loop stops after 50 adjustments, so a run that never converges fails instead
                // of hanging.
                bool done = balance.Set1stADJ(Panel(v), ref v, Color.WHITE);
                int steps = 0;
                while (!done && steps++ < 50)
                {
                    SMeterColorData reading = Panel(v);
                    // The end check comes before each step, so the voltages that met the target
                    // are the ones left in v.
                    done = balance.bADJCheckEnd(reading, Color.WHITE);
                    if (!done)
                    {
                        balance.bVOLADJ(reading, ref v, Color.WHITE);
                    }
                }

                Assert.True(done);
                Assert.InRange(v.dbR, 4.9, 5.1);
                Assert.InRange(v.dbB, 4.9, 5.1);
                var log = balance.dtBalanceLog;
                string[] info = Column(log, "Info");
                // The log opens with the initial-voltage and start rows and closes with the end
                // row. Every row carries the pattern name and is numbered from 0.
                Assert.Equal(new[] { "初始电压", "开始调节" }, info.Take(2));
                Assert.Equal("调节结束", info.Last());
                Assert.All(Column(log, "PatternName"), name => Assert.Equal("WHITE", name));
                Assert.Equal(Enumerable.Range(0, log.Rows.Count).Select(i => i.ToString()), Column(log, "Index"));

                // The end row records the current rounded to three decimals, so 12.3456 becomes
                // 12.346. A pattern other than the current target is refused with false.
                Assert.True(balance.WriteEndInfoLog("WHITE", 12.3456));
                Assert.Equal("12.346", log.Rows[log.Rows.Count - 1]["Current"]);
                Assert.False(balance.WriteEndInfoLog("RED", 1));

                // The voltages and the x, y, luminance reading go into the row as text, with a
                // dash for the error and three decimals for the current.
                balance.WritePreInfoLog(new[] { 5f, 5f, 5f }, new[] { 0.3127, 0.329, 100 }, 3.2);
                DataRow pre = log.Rows[log.Rows.Count - 1];
                Assert.Equal(new object[] { "100", "0.3127", "0.329", "-", "5", "3.200" }, new[] { pre["CurrentLx"], pre["Currentx"], pre["Currenty"], pre["ErrorR"], pre["VolR"], pre["Current"] });

                int rows = log.Rows.Count;
                // Exporting writes a header plus one line per row and then empties the table.
                log.Export2CSV(Path.Combine("log", "balance.csv"));
                string[] lines = File.ReadAllLines(Path.Combine("log", "balance.csv"));
                Assert.StartsWith("PatternName,Index,Time,TargetLx,", lines[0]);
                Assert.EndsWith(",Info,Current", lines[0]);
                Assert.Equal(rows + 1, lines.Length);
                Assert.Empty(log.Rows);
            }
        }

        [Fact]
        public void SingleColourStepsItsOwnVoltageAndTheTablesLimitsAndChecksApply()
        {
            var balance = new Balance2();
            balance.SetTarget("RED", 15, 0.64, 0.33);
            var v = new SRGBVoltageData(5.6f, 5.6f, 5.6f);
            var reading = new SMeterColorData(10, 0.64, 0.33);

            // The first step for a dim red reading lowers only R, by 0.02 V.
            Assert.False(balance.Set1stADJ(reading, ref v, Color.RED));
            Assert.Equal(new[] { 5.58f, 5.6f, 5.6f }, new[] { v.dbR, v.dbG, v.dbB });

            var coffes = new DataTable();
            coffes.Columns.Add("ParamType");
            coffes.Columns.Add("Lv Range(nit)");
            coffes.Columns.Add("Param");
            coffes.Rows.Add("RGB", "0", "0.05");
            coffes.Rows.Add("WHITE", "0", "0.01");
            // With coefficients loaded, the step is the coefficient times the luminance shortfall:
            // RGB 0.05 * (15 - 10) = 0.25, so R goes from 5.58 to 5.33.
            balance.LoadCoffes(coffes);
            balance.bVOLADJ(reading, ref v, Color.RED, out bool limit);
            Assert.Equal(5.33f, v.dbR, 4);
            Assert.Equal(5.6f, v.dbG);
            Assert.False(limit);
            // Green uses the same RGB coefficient against the red target still in place, which
            // takes G from 5.6 to 5.35.
            balance.bVOLADJ(new SMeterColorData(10, 0.3, 0.6), ref v, Color.GREEN);
            Assert.Equal(5.35f, v.dbG, 4);

            balance.SetTarget("WHITE", 100, 0.3127, 0.3290);
            // A white adjustment picks the WHITE row, and the log records its 0.01 coefficient.
            balance.bVOLADJ(new SMeterColorData(90, 0.3127, 0.3290), ref v, Color.WHITE);
            Assert.Equal("0.01", balance.dtBalanceLog.Rows[balance.dtBalanceLog.Rows.Count - 1]["CoffR"]);

            try
            {
                // A 0.25 V drop would take B to 5.35, below the 5.45 lower limit, so B is clamped
                // there and the limit flag is raised.
                balance.SetLimit(5.5f, 5.45f);
                balance.SetTarget("BLUE", 15, 0.15, 0.06);
                balance.bVOLADJ(new SMeterColorData(10, 0.15, 0.06), ref v, Color.BLUE, out limit);
                Assert.Equal(5.45f, v.dbB);
                Assert.True(limit);
            }
            finally
            {
                // The 7 and 0 limits are restored even when an assertion above fails.
                balance.SetLimit(7, 0);
            }
        }

        [Fact]
        public void EndAndRangeChecks()
        {
            var balance = new Balance2();
            balance.SetTarget("WHITE", 100, 0.3127, 0.3290);
            balance.SetTargetRange(102, 98, 0.316, 0.309, 0.333, 0.325);
            // The check range is wider than the target range, and it is the range bADJCheckRangeOK
            // tests.
            balance.SetCheckRange(105, 95, 0.32, 0.30, 0.34, 0.32);
            var inRange = new SMeterColorData(100, 0.3127, 0.3290);
            var dim = new SMeterColorData(90, 0.3127, 0.3290);
            var green = new SMeterColorData(100, 0.3127, 0.3310 + 0.01);
            var events = new List<bool>();
            balance.EventCheckEnd += (s, ok) => events.Add(ok);

            Assert.True(balance.bADJCheckEnd(inRange, Color.WHITE));
            Assert.False(balance.bADJCheckEnd(dim, Color.WHITE));
            Assert.False(balance.bADJCheckEnd(green, Color.WHITE));
            Assert.True(balance.bADJCheckEnd(green, Color.RED));
            // HasError forces a false result, but the event still carries the in-range outcome,
            // which is why the fifth event is true.
            balance.HasError = true;
            Assert.False(balance.bADJCheckEnd(inRange, Color.WHITE));
            Assert.Equal(new[] { true, false, false, true, true }, events);
            balance.HasError = false;

            // Clearing the first flag lets the dim reading pass while green is still rejected. The
            // later call with a third false flag does the reverse.
            balance.SetbCheck(false, true);
            Assert.True(balance.bADJCheckEnd(dim, Color.WHITE));
            Assert.False(balance.bADJCheckEnd(green, Color.WHITE));
            balance.SetbCheck(true, true, false);
            Assert.True(balance.bADJCheckEnd(green, Color.WHITE));
            Assert.False(balance.bADJCheckEnd(dim, Color.WHITE));
            // Setting the target again brings back the check that rejects green.
            balance.SetTarget("WHITE", 100, 0.3127, 0.3290);
            Assert.False(balance.bADJCheckEnd(green, Color.WHITE));

            Assert.True(balance.bADJCheckRangeOK(new SMeterColorData(96, 0.305, 0.335), Color.WHITE));
            // Against the check range, y 0.345 fails for white but is ignored for blue, where only
            // the 95 nit lower limit rejects 94.
            Assert.False(balance.bADJCheckRangeOK(new SMeterColorData(96, 0.305, 0.345), Color.WHITE));
            Assert.True(balance.bADJCheckRangeOK(new SMeterColorData(96, 0.305, 0.345), Color.BLUE));
            Assert.False(balance.bADJCheckRangeOK(new SMeterColorData(94, 0.305, 0.335), Color.BLUE));
        }

        [Fact]
        public void ColourConversions()
        {
            var white = new SMeterColorData(100, 0.3127, 0.3290);
            // For 100 nit at x 0.3127 and y 0.3290, X = Y * x / y = 95.05 and Z = Y * (1 - x - y)
            // / y, about 108.9.
            Assert.Equal(95.05, white.dbX, 2);
            Assert.Equal(100, white.dbY);
            Assert.Equal(108.9, white.dbZ, 1);
            Assert.InRange(white.dbR, 254, 256);
            Assert.InRange(white.dbG, 254, 256);
            Assert.InRange(white.dbB, 254, 256);
            var fromArray = new SMeterColorData(new[] { 0.3127, 0.3290, 100 });
            Assert.Equal(white.dbR, fromArray.dbR);

            double X = 0, Y = 0, Z = 0, R = 0, G = 0, B = 0;
            SMeterColorData.RGBToXYZ(255, 255, 255, ref X, ref Y, ref Z);
            Assert.Equal(100, Y, 1);
            SMeterColorData.RGBToXYZ(100, 150, 20, ref X, ref Y, ref Z);
            SMeterColorData.XYZToRGB(X, Y, Z, ref R, ref G, ref B);
            Assert.Equal(new[] { 100.0, 150.0, 20.0 }, new[] { Math.Round(R, 1), Math.Round(G, 1), Math.Round(B, 1) });

            // Balance2.XYZ2RGB maps D65 white to 100 per channel, while SMeterColorData gives
            // about 255.
            Balance2.XYZ2RGB(95.047, 100, 108.883, ref R, ref G, ref B);
            Assert.Equal(new[] { 100.0, 100.0, 100.0 }, new[] { Math.Round(R), Math.Round(G), Math.Round(B) });

            // A 0.008 shift in v' counts as 2 JNCD, that is one unit per 0.004.
            Assert.Equal(2, OLED.GetJNCDInUV(new[] { 0.2, 0.4 }, new[] { 0.2, 0.408 }), 6);
            var uv = new double[2];
            OLED.xy2uv(new[] { 0.3127, 0.3290 }, ref uv);
            Assert.Equal(new[] { 0.1978, 0.4683 }, new[] { Math.Round(uv[0], 4), Math.Round(uv[1], 4) });
            // x 1.5 with y 0 makes the u'v' denominator -2x + 12y + 3 zero, and the conversion
            // returns 0, 0 instead of dividing.
            OLED.xy2uv(new[] { 1.5, 0 }, ref uv);
            Assert.Equal(new[] { 0.0, 0.0 }, uv);
            var uv2 = new double[2];
            OLED.xy2uv(new[] { 0.64, 0.33 }, ref uv2);
            OLED.xy2uv(new[] { 0.3127, 0.3290 }, ref uv);
            Assert.Equal(OLED.GetJNCDInUV(uv, uv2), OLED.GetJNCDInXY(new[] { 0.3127, 0.3290 }, new[] { 0.64, 0.33 }), 9);
            Assert.Equal(0, OLED.GetJNCDInXY(new[] { 0.3, 0.3 }, new[] { 0.3, 0.3 }));

            // The test expects 200 for the inputs 100, 0.5 and 1, and 0 when the second argument
            // is 0.
            Assert.Equal(200, OLED.GetEFFICIENCY(100, 0.5, 1));
            Assert.Equal(0, OLED.GetEFFICIENCY(100, 0, 1));
        }
    }
}
