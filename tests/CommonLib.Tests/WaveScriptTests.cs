/*
 * Tests WaveScriptDecode, which turns one comma-separated pattern line into WaveScript steps
 * (voltage, run time), expands them into chart points over a period, and checks that the steps
 * fill that period. It also covers the OLED definition XML that CreateOLEDDefxmlFile writes into a
 * pattern folder: pin indices, colour patterns, named periods and a K value. Each setter persists,
 * so a later instance pointed at the same folder reads it back. GetPatternRGBVoltage picks six
 * voltages out of a 43-line pattern file by those pin indices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using CommonLib.Common_PG;
using Xunit;

namespace CommonLib.Tests
{
    public class WaveScriptTests
    {
        static float[][] Steps(List<WaveScript> list) => list.Select(w => new[] { w.Voltage, w.RunTime }).ToArray();
        static double[][] Trace(List<DataPoint> points) => points.Select(p => new[] { Math.Round(p.XValue, 3), p.YValues[0] }).ToArray();

        [Fact]
        public void ThreeStepLinesDecodeAndTraceThePeriod()
        {
            var decode = new WaveScriptDecode();

            // With cycle, the last step takes what the default period leaves after 100 and 200:
            // 16665.6 − 300 = 16365.6. The final true or false flips the level order, 4,4,0
            // against 4,0,4.
            var list = decode.GetWaveScriptList(out int steps, out int roundStep, out int loops, "P,5,O,4,100,200,cycle,true");
            Assert.Equal(new[] { new[] { 4f, 100f }, new[] { 4f, 200f }, new[] { 0f, 16365.6f } }, Steps(list));
            Assert.Equal(new[] { 3, 0, 0 }, new[] { steps, roundStep, loops });
            list = decode.GetWaveScriptList(out steps, out roundStep, out loops, "P,5,O,4,100,200,cycle,false");
            Assert.Equal(new[] { 4f, 0f, 4f }, list.Select(w => w.Voltage));

            // An empty first time leaves two steps: level 1 for 200, then level 3 for the rest of
            // the given period, 1000 − 200 = 800.
            list = decode.GetWaveScriptList(out steps, out roundStep, out loops, "P,5,1,3,,200,1000,x");
            Assert.Equal(new[] { new[] { 1f, 200f }, new[] { 3f, 800f } }, Steps(list));
            list = decode.GetWaveScriptList(out steps, out roundStep, out loops, "P,5,2,,cycle,0,0,x");
            Assert.Equal(new[] { new[] { 2f, 16665.6f } }, Steps(list));

            var points = new List<DataPoint>();
            list = decode.GetWaveScriptList(out steps, out roundStep, out loops, "P,5,O,4,100,200,cycle,true");
            // Points start at (0,0), and each step adds a vertical jump to its level plus a
            // horizontal run for its time, ending at the period.
            decode.GetPointFromWaveList(list, roundStep, ref points, 16665.6f, loops);
            Assert.Equal(new[] { new[] { 0, 0.0 }, new[] { 0, 4.0 }, new[] { 100, 4.0 }, new[] { 100, 4.0 }, new[] { 300, 4.0 }, new[] { 300, 0.0 }, new[] { 16665.6, 0.0 } }, Trace(points));
            Assert.True(decode.ValidateWaveScripte(list, roundStep, 16665.6f, loops));

            Exception error = null;
            Assert.Equal(1, Dialogs.Answer(DialogResult.OK, () => error = Record.Exception(() => decode.GetWaveScriptList(out steps, out roundStep, out loops, "P,5,1"))));
            Assert.NotNull(error);
        }

        [Fact]
        public void LoopedLinesDecodeTraceAndValidate()
        {
            var decode = new WaveScriptDecode();

            // Pairs whose time is 0, empty or O do not appear, leaving (1,100), (3,200), (4,50).
            // Pairs 3 and 4 sit at list indices 1 and 2, matching the packed roundStep of 2 << 16
            // plus 1 = 131073, and 10 is the loop count.
            var list = decode.GetWaveScriptList(out int steps, out int roundStep, out int loops, "N,5,1,100,2,0,3,200,4,50,5,,6,O,7,0,8,0,3,4,10");

            Assert.Equal(new[] { new[] { 1f, 100f }, new[] { 3f, 200f }, new[] { 4f, 50f } }, Steps(list));
            Assert.Equal(3, steps);
            Assert.Equal((2 << 16) + 1, roundStep);
            Assert.Equal(10, loops);

            var points = new List<DataPoint>();
            // After the first step ends at 100, the 3 and 4 steps repeat 10 times at 250 each,
            // ending at 100 + 10 × 250 = 2600. That gives 1 + 2 + 40 = 43 points, and the hold of
            // 4 out to 3000 makes 44.
            decode.GetPointFromWaveList(list, roundStep, ref points, 3000f, loops);
            Assert.Equal(44, points.Count);
            Assert.Equal(new[] { new[] { 0, 0.0 }, new[] { 0, 1.0 }, new[] { 100, 1.0 }, new[] { 100, 3.0 }, new[] { 300, 3.0 }, new[] { 300, 4.0 }, new[] { 350, 4.0 }, new[] { 350, 3.0 } }, Trace(points).Take(8));
            Assert.Equal(new[] { new[] { 2600, 4.0 }, new[] { 3000, 4.0 } }, Trace(points).Skip(42));

            // Validation passes at 2600, the real total, and fails at 3000, the period the trace
            // was padded to.
            Assert.True(decode.ValidateWaveScripte(list, roundStep, 2600f, loops));
            Assert.False(decode.ValidateWaveScripte(list, roundStep, 3000f, loops));

            decode.GetPointFromWaveList(list, roundStep, ref points, 1000f, 0);
            Assert.Equal(new[] { 1000, 3.0 }, Trace(points).Last());
        }

        /// <summary>
        /// Line n for n from 1 to 43, which covers the highest pin index (43) in the defaults.
        /// </summary>
        static void WritePatternFile(string path, Func<int, string> line)
        {
            File.WriteAllLines(path, Enumerable.Range(1, 43).Select(line));
        }

        [Fact]
        public void OledDefSettingsAreWrittenAndRead()
        {
            using (var temp = new TempFolder())
            {
                string dir = temp.Path;
                WaveScriptDecode.CreateOLEDDefxmlFile(dir);
                foreach (string name in new[] { "R.Pattern", "G.Pattern", "B.Pattern", "W.pattern" })
                {
                    WritePatternFile(Path.Combine(dir, name), n => name + n + ",5,1,4,100,200,cycle,false");
                }

                var decode = new WaveScriptDecode();
                decode.setCurrentPatternDirectory(dir);
                Assert.Equal(new uint[] { 39, 38, 37, 38, 37, 39 }, decode.PIN_RGB);
                Assert.Equal(new uint[] { 41, 42, 43, 41, 42, 43 }, decode.ColorPIN_RGB);
                var lists = new List<string[]>();
                string[][] colorPatterns = decode.LoadColorPatterns(dir, lists);
                Assert.Equal(new[] { "R.Pattern1", "G.Pattern1", "B.Pattern1" }, colorPatterns.Select(p => p[0].Split(',')[0]));

                // An unknown period name returns the default 16665.6 and is still added to PERIOD,
                // which is why both names are listed in load order.
                Assert.Equal(16665.6f, decode.LoadPeriodInfo(dir, "Unknown"));
                Assert.True(decode.SetPeriod(20000f, "Known"));
                Assert.Equal(20000f, decode.LoadPeriodInfo(dir, "Known"));
                // The cycle step now uses the stored period: 20000 − 100 − 200 = 19700.
                var list = decode.GetWaveScriptList(out int steps, out int roundStep, out int loops, "P,5,1,4,100,200,cycle,false");
                Assert.Equal(19700f, list[2].RunTime);
                Assert.Equal(16665.6f, decode.LoadPeriodInfo(dir, "Unknown"));
                var period = XDocument.Load(Path.Combine(dir, WaveScriptDecode.OledDefFile)).Root.Element("PERIOD");
                Assert.Equal(new[] { "Unknown", "Known" }, period.Elements().Select(e => e.Name.LocalName));

                Assert.Equal(10030.1, decode.LoadKValue());
                Assert.True(decode.SetKValue(12.5));
                Assert.Equal(12.5, decode.LoadKValue());

                Assert.True(decode.SetRGBPin(new uint[] { 1, 2, 3, 4, 5, 6 }));
                decode.SetColorPinInfo(dir, new uint[] { 11, 12, 13, 14, 15, 16 });
                Assert.True(decode.SetColorPatternsName(new[] { "R2", "G2", "B2" }));
                Assert.True(decode.SetBalanceFile("W2.pattern"));

                var again = new WaveScriptDecode();
                again.setCurrentPatternDirectory(dir);
                Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6 }, again.PIN_RGB);
                Assert.Equal(new uint[] { 11, 12, 13, 14, 15, 16 }, again.GetColorPinInfo(dir));
                Assert.Equal(new[] { "R2", "G2", "B2" }, again.GetColorPatternsName(dir));
                Assert.Equal("W2.pattern", XDocument.Load(Path.Combine(dir, WaveScriptDecode.OledDefFile)).Root.Element("WhitePattern").Value);
            }
        }

        [Fact]
        public void PatternRGBVoltageUsesPinForWhiteAndColorPinForColours()
        {
            using (var temp = new TempFolder())
            {
                string dir = temp.Path;
                WaveScriptDecode.CreateOLEDDefxmlFile(dir);
                string file = Path.Combine(dir, "Test.pattern");
                // Line n pulses to n/10 from an initial level of n.
                WritePatternFile(file, n => string.Format("L{0},5,{1},{0},100,200,cycle,false", n, n / 10f));

                float[] voltage = null;
                WaveScriptDecode.GetPatternRGBVoltage(file, ref voltage);
                Assert.Equal(new[] { 3.9f, 3.8f, 3.7f, 38f, 37f, 39f }, voltage);

                // A colour switches to ColorPIN_RGB (41,42,43,41,42,43), and GREEN through the
                // instance method gives the same six values.
                WaveScriptDecode.GetPatternRGBVoltage(file, ref voltage, BalanceColor.RED);
                Assert.Equal(new[] { 4.1f, 4.2f, 4.3f, 41f, 42f, 43f }, voltage);

                var decode = new WaveScriptDecode();
                decode.setCurrentPatternDirectory(dir);
                Assert.Equal(new[] { 4.1f, 4.2f, 4.3f, 41f, 42f, 43f }, decode.GetPatternRGBVoltage(file, BalanceColor.GREEN));

                // A pin index of 0 yields a voltage of 0 for those entries, and no dialog is
                // shown.
                decode.SetRGBPin(new uint[] { 39, 38, 37, 0, 0, 0 });
                decode.SetColorPinInfo(dir, new uint[] { 41, 42, 43, 0, 0, 0 });
                Assert.Equal(0, Dialogs.Answer(DialogResult.OK, () =>
                {
                    WaveScriptDecode.GetPatternRGBVoltage(file, ref voltage);
                    Assert.Equal(new[] { 3.9f, 3.8f, 3.7f, 0f, 0f, 0f }, voltage);
                    WaveScriptDecode.GetPatternRGBVoltage(file, ref voltage, BalanceColor.RED);
                }));
                Assert.Equal(new[] { 4.1f, 4.2f, 4.3f, 0f, 0f, 0f }, voltage);
            }
        }
    }
}
