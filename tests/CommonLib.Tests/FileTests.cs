/*
 * Tests for the file helpers, the folder watcher, the translation table and the Clone extension.
 * Each test works inside a TempFolder and writes by relative path, so its files land in temp.Path,
 * as the checks against temp.Path show. The translation tests run Translate's finalizer themselves
 * through RunFinalizer while their folder is still current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonLib.Extension;
using CommonLib.IO;
using Xunit;

namespace CommonLib.Tests
{
    public class FileTests
    {
        [Fact]
        public void CommonFileListsCopiesAndDeletes()
        {
            using (var temp = new TempFolder())
            {
                // One file per case: a.csv and b.TXT test extension case, c.dat must be left out,
                // and sub/d.csv shows whether a search goes into subfolders.
                Directory.CreateDirectory(Path.Combine("src", "sub"));
                File.WriteAllText(Path.Combine("src", "a.csv"), "a");
                File.WriteAllText(Path.Combine("src", "b.TXT"), "b");
                File.WriteAllText(Path.Combine("src", "c.dat"), "c");
                File.WriteAllText(Path.Combine("src", "sub", "d.csv"), "d");

                // Neither search goes into sub, and the extension list matches without regard to
                // case; the order of its results is not fixed, hence the sort.
                Assert.Equal(new[] { "a.csv" }, CommonFile.GetAllFilesInDirectory("src", "*.csv").Select(f => f.Name));
                Assert.Equal(new[] { "a.csv", "b.TXT" }, CommonFile.GetAllFilesInDirectory("src", new[] { ".CSV", ".txt" }).Select(f => f.Name).OrderBy(n => n));

                // copy/deep does not exist yet, so DirectoryCopy must create every level and copy
                // subfolders as well.
                Assert.True(CommonFile.DirectoryCopy("src", Path.Combine("copy", "deep")));
                Assert.Equal("d", File.ReadAllText(Path.Combine("copy", "deep", "sub", "d.csv")));
                Assert.Equal("a", File.ReadAllText(Path.Combine("copy", "deep", "a.csv")));
                Assert.False(CommonFile.DirectoryCopy("nothing", "copy2"));
                Assert.False(Directory.Exists("copy2"));
                // A file named sub where the subfolder must go makes the copy fail, and the call
                // reports false.
                Directory.CreateDirectory("copy3");
                File.WriteAllText(Path.Combine("copy3", "sub"), "a file where the subfolder goes");
                Assert.False(CommonFile.DirectoryCopy("src", "copy3"));

                // Both helpers create missing parents; the checks use temp.Path to prove they
                // worked in the current folder.
                Assert.True(CommonFile.TestAndCreateDir(Path.Combine("made", "one")));
                Assert.True(CommonFile.CreateDir(Path.Combine("made", "two")));
                Assert.True(Directory.Exists(Path.Combine(temp.Path, "made", "one")));
                Assert.True(Directory.Exists(Path.Combine(temp.Path, "made", "two")));

                // Any dialog would be answered OK, but Answer must return 0: the forced delete has
                // to succeed without showing one.
                Assert.Equal(0, Dialogs.Answer(DialogResult.OK, () => Assert.True(CommonFile.ForceDeleteDirctory(Path.Combine("copy", "deep")))));
                Assert.False(Directory.Exists(Path.Combine("copy", "deep")));

                // Model folders are looked up under mtp in the current folder; M1 holds one recipe
                // of each kind.
                Directory.CreateDirectory(Path.Combine("mtp", "M1"));
                File.WriteAllText(Path.Combine("mtp", "M1", "r1.Recipe"), "");
                File.WriteAllText(Path.Combine("mtp", "M1", "r2.XMLRecipe"), "");
                // Only .Recipe files are listed, by name without extension, while the XML variant
                // gives existing full paths; a missing model folder gives an empty result.
                Assert.Equal(new[] { "r1" }, CommonFile.LoadRecipeFromModelPath("M1"));
                Assert.Equal(new[] { "r2.XMLRecipe" }, CommonFile.LoadXMLRecipeWithFullPathFromModelPath("M1").Select(Path.GetFileName));
                Assert.True(File.Exists(CommonFile.LoadXMLRecipeWithFullPathFromModelPath("M1")[0]));
                Assert.Empty(CommonFile.LoadRecipeFromModelPath("M2"));

                // ArraysEqual is false for unequal elements, unequal lengths or a null array.
                Assert.True(CommonFile.ArraysEqual(new[] { 1, 2 }, new[] { 1, 2 }));
                Assert.False(CommonFile.ArraysEqual(new[] { 1, 2 }, new[] { 1, 3 }));
                Assert.False(CommonFile.ArraysEqual(new[] { 1 }, new[] { 1, 2 }));
                Assert.False(CommonFile.ArraysEqual(null, new[] { 1 }));
            }
        }

        /// <summary>
        /// Only files matching *.csv may raise Created, and nothing may be reported after the
        /// watcher is disposed.
        /// </summary>
        [Fact]
        public void WatcherRaisesCreatedForMatchingFiles()
        {
            using (var temp = new TempFolder())
            {
                var created = new List<string>();
                var seen = new ManualResetEvent(false);
                using (var watcher = new MyFileSystemWatchcher(temp.Path, "*.csv"))
                {
                    // Created comes on another thread, so the list is locked and the event wakes
                    // the waiting test.
                    watcher.Created += (s, e) => { lock (created) created.Add(e.Name); seen.Set(); };
                    File.WriteAllText("skip.txt", "x");
                    File.WriteAllText("new.csv", "x");
                    // Waits up to ten seconds for new.csv, then half a second for stray events;
                    // skip.txt would show up in created if the filter let it through.
                    Assert.True(seen.WaitOne(10000));
                    Thread.Sleep(500);
                }
                // Written after Dispose; the pause gives a late event time to arrive, and created
                // must still hold only new.csv.
                File.WriteAllText("late.csv", "x");
                Thread.Sleep(1000);
                Assert.Equal(new[] { "new.csv" }, created);
                Assert.ThrowsAny<Exception>(() => new MyFileSystemWatchcher(Path.Combine(temp.Path, "missing"), "*.*"));
            }
        }

        /// <summary>
        /// Looks up one word the test tables map and one they do not, adding both results, and
        /// returns the object for RunFinalizer.
        /// </summary>
        static Translate.Translate TranslateWords(List<string> results)
        {
            var translate = new Translate.Translate();
            results.Add(translate.GetTranslate("开始"));
            results.Add(translate.GetTranslate("Gamma, fine"));
            return translate;
        }

        /// <summary>
        /// Runs the finalizer now, in this test's folder: left to the collector, it writes the
        /// table into whatever folder is current when it runs, even while a test reads the file.
        /// </summary>
        static void RunFinalizer(Translate.Translate translate)
        {
            typeof(Translate.Translate).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(translate, null);
            // Keeps the collector from running Finalize a second time.
            GC.SuppressFinalize(translate);
        }

        [Fact]
        public void TranslateUsesTheTableAndSavesNewWords()
        {
            using (new TempFolder())
            {
                File.WriteAllText("TranslateDic.json", "{\"开始\":\"Start\"}");
                var results = new List<string>();
                var translate = TranslateWords(results);
                // Read before the finalizer: it must already hold the new word, so GetTranslate
                // saves new words itself, and the finalizer must leave the same table.
                string before = File.ReadAllText("TranslateDic.json");
                RunFinalizer(translate);

                Assert.Equal(new[] { "Start", "Gamma, fine" }, results);
                var expected = new Dictionary<string, string> { { "开始", "Start" }, { "Gamma, fine", "Gamma, fine" } };
                Assert.Equal(expected, Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(before));
                var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText("TranslateDic.json"));
                Assert.Equal(expected, saved);
            }
        }

        [Fact]
        public void TranslateKeepsAnUnreadableFileAndTakesAnEmptyOne()
        {
            using (new TempFolder())
            {
                var results = new List<string>();
                // A cut-off JSON file is kept byte for byte and 开始 goes untranslated; a file
                // holding null counts as an empty table, and results then holds both rounds.
                File.WriteAllText("TranslateDic.json", "{\"开始\":");
                RunFinalizer(TranslateWords(results));
                Assert.Equal("{\"开始\":", File.ReadAllText("TranslateDic.json"));

                File.WriteAllText("TranslateDic.json", "null");
                RunFinalizer(TranslateWords(results));
                Assert.Equal(new[] { "开始", "Gamma, fine", "开始", "Gamma, fine" }, results);
            }
        }

        public class Part : ICloneable
        {
            public string Name;
            public object Clone() => new Part { Name = Name };
        }

        /// <summary>
        /// One field of each kind Clone handles: value, string, null, cloneable, array, list,
        /// dictionary and Hashtable.
        /// </summary>
        public class Holder
        {
            public int Number;
            public string Text;
            public string Unset;
            public Part Main;
            public Part[] Array;
            public List<Part> List;
            public Dictionary<string, Part> Dictionary;
            public System.Collections.Hashtable Table;
        }

        [Fact]
        public void CloneCopiesFieldsAndClonesCloneables()
        {
            var src = new Holder
            {
                Number = 5,
                Text = "t",
                Main = new Part { Name = "m" },
                Array = new[] { new Part { Name = "a" } },
                List = new List<Part> { new Part { Name = "l1" }, new Part { Name = "l2" } },
                Dictionary = new Dictionary<string, Part> { { "d1", new Part { Name = "v1" } }, { "d2", new Part { Name = "v2" } } },
                Table = new System.Collections.Hashtable { { "t", new Part { Name = "h" } }, { "n", null } },
            };
            var sourceValues = src.Dictionary.Values.ToArray();

            Holder copy = src.Clone();

            Assert.Equal(5, copy.Number);
            Assert.Equal("t", copy.Text);
            Assert.NotSame(src.Main, copy.Main);
            Assert.Equal("m", copy.Main.Name);
            Assert.NotSame(src.Array[0], copy.Array[0]);
            Assert.Equal("a", copy.Array[0].Name);
            Assert.Equal(new[] { "l1", "l2" }, copy.List.Select(p => p.Name));
            Assert.NotSame(src.List[1], copy.List[1]);
            Assert.Null(copy.Unset);
            Assert.NotSame(src.Dictionary, copy.Dictionary);
            Assert.Equal(new[] { "v1", "v2" }, copy.Dictionary.Values.Select(p => p.Name));
            // Part does not override Equals, so Intersect compares references: empty means every
            // value in the copy is a new object.
            Assert.Empty(copy.Dictionary.Values.Intersect(sourceValues));
            Assert.Equal(sourceValues, src.Dictionary.Values);
            Assert.NotSame(src.Table["t"], copy.Table["t"]);
            Assert.Equal("h", ((Part)copy.Table["t"]).Name);
            Assert.Null(copy.Table["n"]);

            IList<Part> list = new List<Part> { new Part { Name = "x" } };
            // Called through its static class with IList<Part> as the declared type; the element
            // must still come back as a new Part.
            IList<Part> cloned = Extension.Extension.Clone(list);
            Assert.NotSame(list[0], cloned[0]);
            Assert.Equal("x", cloned[0].Name);
        }

        [Fact]
        public void DebuggerIsNeverInDebug()
        {
            // Nothing is set up: the test holds that isInDebug is false in a test run.
            Assert.False(CommonLib.Debug.Debugger.isInDebug());
        }
    }
}
