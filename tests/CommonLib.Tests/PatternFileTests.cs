/*
 * Exercises PatternFile in its comma-separated versions 0 and 1 and its JSON-backed version 2, and
 * PatternAnyWaveFile's per-pin wave slices, using files written into a temporary folder. Helpers
 * build a three-pin file, refill one pin's slices through the same DataTable an editor would use,
 * and round chart points so they can be compared exactly. The any-wave tests follow slices from
 * table rows into listWaveSlice, then to preview points, automatic time and loop filling, copying
 * to mates, and a save and reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonLib.PatternFile;
using Xunit;
using static CommonLib.Tests.Tables;
using WaveType = CommonLib.PatternFile.PatternAnyWaveFile.eWaveSliceType;
using WaveSlice = CommonLib.PatternFile.PatternAnyWaveFile.WaveSlice;

namespace CommonLib.Tests
{
    public class PatternFileTests
    {
        [Fact]
        public void PatternFilesOpenCreateAndSave()
        {
            // Relative writes below are later opened through Path.Combine(temp.Path, ...), so the
            // working directory stays inside the temporary folder for the whole block.
            using (var temp = new TempFolder())
            {
                File.WriteAllLines("Old.pattern", new[] { "PG1,VDD,1,4,100,200,cycle,true", "PG2,VSS,O,2,0,0,cycle,false" });
                var old = new PatternFile.PatternFile(Path.Combine(temp.Path, "Old.pattern"));
                // An 8-field line loads as version 0: the first seven fields stay strings and the
                // eighth becomes a bool, as the ItemArray and Negative checks show.
                Assert.Equal(0, old.Ver);
                Assert.Equal(new object[] { "PG1", "VDD", "1", "4", "100", "200", "cycle", true }, old.PatternTable.Rows[0].ItemArray);
                Assert.Equal(false, old.PatternTable.Rows[1]["Negative"]);

                // A 21-field line loads as version 1, with typed columns: V2 comes back as the
                // float 2 from the second pair, and the last field becomes the uint LoopCount 5.
                File.WriteAllLines("New.pattern", new[] { "VDD,PG1,1,100,2,200,3,0,4,0,5,0,6,0,7,0,8,0,1,2,5" });
                var looped = new PatternFile.PatternFile(Path.Combine(temp.Path, "New.pattern"));
                Assert.Equal(1, looped.Ver);
                Assert.Equal(2f, looped.PatternTable.Rows[0]["V2"]);
                Assert.Equal(5u, looped.PatternTable.Rows[0]["LoopCount"]);

                File.WriteAllLines("Pins.example", new[] { "PG1,VDD", "PG2,VSS" });
                // With version 0 forced, only the first two columns are filled from Pins.example.
                // The reopened row therefore holds empty strings wherever the test set nothing.
                var fromExample = new PatternFile.PatternFile(Path.Combine(temp.Path, "Made.pattern"), Path.Combine(temp.Path, "Pins.example"), 0);
                Assert.Equal(new[] { new object[] { "PG1", "VDD" }, new object[] { "PG2", "VSS" } }, Rows(fromExample.PatternTable).Select(r => r.Take(2).ToArray()));
                fromExample.PatternTable.Rows[0]["V1"] = "3";
                fromExample.PatternTable.Rows[0]["Negative"] = true;
                Assert.True(fromExample.save());
                var reopened = new PatternFile.PatternFile(Path.Combine(temp.Path, "Made.pattern"));
                Assert.Equal(new object[] { "PG1", "VDD", "3", "", "", "", "", true }, reopened.PatternTable.Rows[0].ItemArray);
                Assert.Equal(2, reopened.PatternTable.Rows.Count);

                var newLayout = new PatternFile.PatternFile(Path.Combine(temp.Path, "N.pattern"), Path.Combine(temp.Path, "Pins.example"));
                Assert.Equal("PG1", newLayout.PatternTable.Rows[0]["PG_PIN"]);
                Assert.Equal("VDD", newLayout.PatternTable.Rows[0]["Name"]);
                // Version 2 with the JsonPattern extension is expected to refuse the save with one
                // dialog. The flag starts as true, so the false result shows that save really
                // returned false.
                var anyWave = new PatternFile.PatternFile(Path.Combine(temp.Path, "A.JsonPattern"), Path.Combine(temp.Path, "Pins.example"), 2);
                Assert.Equal(2, anyWave.Ver);
                bool saved = true;
                Assert.Equal(1, Dialogs.Answer(DialogResult.OK, () => saved = anyWave.save()));
                Assert.False(saved);

                // Pins can also come from an XML DataSet with PG and Name columns. The file built
                // from it is version 1, and its V1 cell starts at 0f instead of the empty string
                // that version 0 uses.
                var xmlPins = new DataSet("Pins");
                var pins = xmlPins.Tables.Add("Pin");
                pins.Columns.Add("PG");
                pins.Columns.Add("Name");
                pins.Rows.Add("PG7", "VDD");
                xmlPins.WriteXml("Pins.xml");
                var fromXml = new PatternFile.PatternFile(Path.Combine(temp.Path, "X.pattern"), Path.Combine(temp.Path, "Pins.xml"));
                Assert.Equal(1, fromXml.Ver);
                Assert.Equal("VDD", fromXml.PatternTable.Rows[0]["Name"]);
                Assert.Equal("PG7", fromXml.PatternTable.Rows[0]["PG_PIN"]);
                Assert.Equal(0f, fromXml.PatternTable.Rows[0]["V1"]);
            }
        }

        /// <summary>
        /// PG1 and PG3 share the name VDD, which is the pairing the mate-copy test depends on.
        /// </summary>
        static PatternAnyWaveFile NewAnyWave(TempFolder temp)
        {
            File.WriteAllLines("Pins.example", new[] { "PG1,VDD", "PG2,VSS", "PG3,VDD" });
            return new PatternAnyWaveFile(Path.Combine(temp.Path, "New.JsonPattern"), Path.Combine(temp.Path, "Pins.example"));
        }

        /// <summary>
        /// Refills a pin's DataTable with one row per slice, numbering Address from 1, then passes
        /// it to UpdatePinWaveSlice, which rebuilds listWaveSlice from those rows.
        /// </summary>
        static void SetSlices(PatternAnyWaveFile file, int pin, params object[][] slices)
        {
            DataTable dt = file.GetPinWaveDataTable(pin);
            dt.Rows.Clear();
            int address = 1;
            foreach (object[] s in slices)
            {
                var row = dt.NewRow();
                row["Address"] = address++;
                row["Wave Type"] = s[0];
                row["Voltage"] = s[1];
                row["Time"] = s[2];
                row["Repeat Time"] = s[3];
                row["K_Step"] = s[4];
                dt.Rows.Add(row);
            }
            file.UpdatePinWaveSlice(pin, dt);
        }

        /// <summary>
        /// Rounds both axes to three decimals so that float sums match the exact expected pairs.
        /// </summary>
        static double[][] Trace(IEnumerable<System.Windows.Forms.DataVisualization.Charting.DataPoint> points) =>
            points.Select(p => new[] { Math.Round(p.XValue, 3), Math.Round(p.YValues[0], 3) }).ToArray();

        [Fact]
        public void AnyWavePreviewCompletesAndChecksThePeriod()
        {
            using (var temp = new TempFolder())
            {
                var file = NewAnyWave(temp);
                Assert.Equal(new[] { "PG1", "PG2", "PG3" }, file.allListWaveSlice.Select(p => p.PGPin));
                SetSlices(file, 0,
                    new object[] { "直流", 1, 1, 0, 0 },
                    new object[] { "短延迟", 0, 0.5, 0, 0 },
                    new object[] { "循环开始", 0, 0, 2, 0 },
                    new object[] { "循环体", 2, 1, 0, 0 },
                    new object[] { "循环结束", 0, 0, 0, 0 },
                    new object[] { "固定递增", 5, 0.25, 4, 0.5 },
                    new object[] { "固定递减", 1, 0.5, 2, 1 },
                    new object[] { "直流", 0, 0, 0, 0 });
                Assert.Equal(8, file.allListWaveSlice[0].listWaveSlice.Count);
                Assert.Equal(new[] { "直流", "短延迟", "循环开始", "循环体", "循环结束", "固定递增", "固定递减", "直流" },
                    file.GetPinWaveDataTable(0).Rows.Cast<DataRow>().Select(r => (string)r["Wave Type"]));

                // Trace for a period of 10: DC 1 until 1, then the short delay at 0 until 1.5. The
                // loop body (2 for 1) is drawn twice, six points per pass, until 3.5. Four
                // fixed-increase steps of 0.25 end at 5 (3.5, 4, 4.5, 5) at 4.5. Two
                // fixed-decrease steps of 0.5 go from 2 down to 1, ending at 5.5. The last DC,
                // whose time is 0, is held at 0 up to 10.
                var points = file.GetWaveScriptList(0, 10f);
                Assert.Equal(new[] {
                    new[] { 0, 1.0 }, new[] { 1, 1.0 }, new[] { 1, 0.0 }, new[] { 1.5, 0.0 },
                    new[] { 1.5, 0.0 }, new[] { 1.5, 0.0 }, new[] { 1.5, 2.0 }, new[] { 2.5, 2.0 }, new[] { 2.5, 0.0 }, new[] { 2.5, 0.0 },
                    new[] { 2.5, 0.0 }, new[] { 2.5, 0.0 }, new[] { 2.5, 2.0 }, new[] { 3.5, 2.0 }, new[] { 3.5, 0.0 }, new[] { 3.5, 0.0 },
                    new[] { 3.5, 3.5 }, new[] { 3.75, 3.5 }, new[] { 3.75, 4.0 }, new[] { 4, 4.0 }, new[] { 4, 4.5 }, new[] { 4.25, 4.5 }, new[] { 4.25, 5.0 }, new[] { 4.5, 5.0 },
                    new[] { 4.5, 2.0 }, new[] { 5, 2.0 }, new[] { 5, 1.0 }, new[] { 5.5, 1.0 },
                    new[] { 5.5, 0.0 }, new[] { 10, 0.0 } }, Trace(points));
                // The expected values sit one step below each ramp's first drawn level: for slice
                // 5, 5 − 4 × 0.5 = 3; for slice 6, 1 + 2 × 1 = 3. Slice 3, the loop body, reports
                // its own 2.
                Assert.Equal(3f, file.GetLastPointVoltage(0, 5));
                Assert.Equal(3f, file.GetLastPointVoltage(0, 6));
                Assert.Equal(2f, file.GetLastPointVoltage(0, 3));

                // The last slice receives what the period leaves, 10 − 5.5 = 4.5. A second call
                // finds nothing to fill and returns false, and the slices now total exactly 10, so
                // a period of 12 throws.
                Assert.True(file.AutoCompleteTime(0, 10f));
                Assert.Equal(4.5f, file.allListWaveSlice[0].listWaveSlice[7].Time);
                Assert.False(file.AutoCompleteTime(0, 10f));
                var error = Assert.Throws<Exception>(() => file.GetWaveScriptList(0, 12f));
                Assert.Equal("总时间不等于周期", error.Message);

                SetSlices(file, 1, new object[] { "系数递增", 1, 1, 1, 1 });
                Assert.Equal("比例上升下降尚未实现", Assert.Throws<Exception>(() => file.GetWaveScriptList(1, 1f)).Message);
                Assert.Equal("比例上升下降尚未实现", Assert.Throws<Exception>(() => file.GetLastPointVoltage(1, 0)).Message);
                SetSlices(file, 1, new object[] { "循环开始", 1, 1, 1, 0 }, new object[] { "循环体", 1, 1, 0, 0 });
                Assert.Equal("小循环没有结尾,无法正常预览输出", Assert.Throws<Exception>(() => file.GetWaveScriptList(1, 2f)).Message);
                file.allListWaveSlice[1].listWaveSlice[0].waveType = WaveType.WAV_REV1;
                Assert.Equal("切片类型未定义", Assert.Throws<Exception>(() => file.GetWaveScriptList(1, 1f)).Message);

                // A row with an unlisted type name collapses the two rows into a single slice
                // whose voltage reads 0, not the 2 of the DC row.
                SetSlices(file, 2, new object[] { "直流", 2, 1, 0, 0 }, new object[] { "未知", 1, 1, 0, 0 });
                Assert.Equal(0f, file.allListWaveSlice[2].listWaveSlice.Single().voltage);
            }
        }

        [Fact]
        public void FixAutoCycleGivesTheZeroCountLoopWhatThePeriodLeaves()
        {
            using (var temp = new TempFolder())
            {
                var file = NewAnyWave(temp);
                var slices = new List<WaveSlice>
                {
                    new WaveSlice { waveType = WaveType.WAVE_DC, voltage = 1, Time = 1 },
                    new WaveSlice { waveType = WaveType.Wave_HEAD },
                    new WaveSlice { waveType = WaveType.WAVE_CHILD, voltage = 2, Time = 1.75f },
                    new WaveSlice { waveType = WaveType.WAVE_TAIL },
                    new WaveSlice { waveType = WaveType.WAVE_DC, voltage = 3, Time = 2 },
                };

                // The fixed time is 1 + 2 = 3, so a period of 10 leaves 7 for the zero-count loop.
                // 7 / 1.75 gives the 4 passes written into the head slice.
                Assert.True(file.FixAutoCycle(slices, 10f));

                Assert.Equal(4u, slices[1].LoopCount);
                var points = file.GetWaveScriptList(slices, 10f);
                Assert.Equal(new[] { 10, 3.0 }, Trace(points).Last());
                int index = 1;
                // Starting at the head (index 1), the result is the whole loop time 4 × 1.75 = 7,
                // and index is left on the tail at 3.
                Assert.Equal(7f, file.GetWaveSliceTime(slices, ref index));
                Assert.Equal(3, index);
                Assert.False(file.FixAutoCycle(slices, 10f));
                slices[1].LoopCount = 0;
                slices.Add(new WaveSlice { waveType = WaveType.Wave_HEAD });
                Assert.Throws<Exception>(() => file.FixAutoCycle(slices, 10f));
            }
        }

        static List<WaveSlice> Loop(uint count, float childTime) => new List<WaveSlice>
        {
            new WaveSlice { waveType = WaveType.Wave_HEAD, LoopCount = count },
            new WaveSlice { waveType = WaveType.WAVE_CHILD, voltage = 2, Time = childTime },
            new WaveSlice { waveType = WaveType.WAVE_TAIL },
        };

        [Fact]
        public void LoopsInARowAreTimedApartAndAFixedCountIsKept()
        {
            using (var temp = new TempFolder())
            {
                var file = NewAnyWave(temp);
                var twoLoops = Loop(2, 1).Concat(Loop(3, 0.5f)).ToList();
                int index = 0;
                // First loop: 2 × 1 = 2, and index stops on its tail at 2. The second loop,
                // started at its own head at index 3, gives 3 × 0.5 = 1.5.
                Assert.Equal(2f, file.GetWaveSliceTime(twoLoops, ref index));
                Assert.Equal(2, index);
                index = 3;
                Assert.Equal(1.5f, file.GetWaveSliceTime(twoLoops, ref index));

                var dc = new WaveSlice { waveType = WaveType.WAVE_DC, voltage = 1, Time = 1 };
                // The same DC object appears three times. Its 1 each, plus the fixed loop's 2 ×
                // 0.5, uses 4 of the 10. That leaves 6 for the zero-count loop: 6 / 0.25 = 24
                // passes, while the count of 2 is kept.
                var slices = new[] { dc }.Concat(Loop(2, 0.5f)).Concat(new[] { dc }).Concat(Loop(0, 0.25f)).Concat(new[] { dc }).ToList();
                Assert.True(file.FixAutoCycle(slices, 10f));
                Assert.Equal(2u, slices[1].LoopCount);
                Assert.Equal(24u, slices[5].LoopCount);
            }
        }

        [Fact]
        public void AnyWavePinsCopySaveReloadAndCheck()
        {
            using (var temp = new TempFolder())
            {
                var file = NewAnyWave(temp);
                SetSlices(file, 0, new object[] { "直流", 1.5, 0, 0, 0 });
                file.allListWaveSlice[0].listWaveSlice[0].Comment = "ramp up, 4 steps [{x}]";
                // Inv is pushed from PatternTable to pin 0. The expected flags also set PG3, which
                // shares the name VDD.
                file.PatternTable.Rows[0]["Inv"] = true;
                file.UpdatePinInfo(0, file.PatternTable);
                Assert.Equal(new[] { true, false, true }, file.allListWaveSlice.Select(p => p.Inv));

                // The first check fails with one dialog. The only change before the passing check
                // is that pin 2 receives its copy of pin 0's slice.
                bool valid = true;
                Assert.Equal(1, Dialogs.Answer(DialogResult.OK, () => valid = file.ValidCheck()));
                Assert.False(valid);

                // With an empty group dictionary, only PG3, which has the same name as pin 0,
                // receives the slice, as a separate object. PG2 (VSS) keeps 0.
                file.CopyRowToMate(0, new Dictionary<string, BindingList<string>>());
                Assert.Equal(1.5f, file.allListWaveSlice[2].listWaveSlice[0].voltage);
                Assert.NotSame(file.allListWaveSlice[0].listWaveSlice[0], file.allListWaveSlice[2].listWaveSlice[0]);
                Assert.Equal(0f, file.allListWaveSlice[1].listWaveSlice[0].voltage);
                Assert.True(file.ValidCheck());

                // A group that lists VDD and VSS together makes PG2 a mate too, and Inv is copied
                // along with the slices.
                file.CopyRowToMate(0, new Dictionary<string, BindingList<string>> { { "Power", new BindingList<string> { "VDD", "VSS" } } });
                Assert.Equal(1.5f, file.allListWaveSlice[1].listWaveSlice[0].voltage);
                Assert.True(file.allListWaveSlice[1].Inv);

                file.DicVoltage["VGH"] = 7.5f;
                Assert.Equal(new[] { "VDD", "VSS", "VGH" }, file.GetAllOLEDPinName());
                file.strFileName = "Saved";
                Assert.True(file.save());
                Assert.True(File.Exists(Path.Combine(temp.Path, "Saved.JsonPattern")));

                // Reloading restores the table rows, slices, comments and DicVoltage. Pin 1's DC
                // slice, whose time is 0, is drawn at 1.5 across the whole period of 2.
                var loaded = new PatternAnyWaveFile(Path.Combine(temp.Path, "Saved.JsonPattern"));
                Assert.Equal(new[] { new object[] { "PG1", "VDD", true }, new object[] { "PG2", "VSS", true }, new object[] { "PG3", "VDD", true } }, Rows(loaded.PatternTable));
                Assert.Equal(1.5f, loaded.allListWaveSlice[2].listWaveSlice[0].voltage);
                Assert.Equal("ramp up, 4 steps [{x}]", loaded.allListWaveSlice[0].listWaveSlice[0].Comment);
                Assert.Equal(7.5f, loaded.DicVoltage["VGH"]);
                Assert.Equal(new[] { 0, 1.5, 2, 1.5 }, Trace(loaded.GetWaveScriptList(1, 2f)).SelectMany(p => p));
            }
        }
    }
}
