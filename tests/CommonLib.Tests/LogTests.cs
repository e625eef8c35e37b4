/*
 * Tests for the log store: per-level and overall counts and fetches, the ring that keeps the
 * newest entries, SECURIT messages that go only to their file, and the routes to log4net and
 * CommonX. Passing (LogLevel)(-1) to Count, or -1 to Fetch, covers every level. Tests on the
 * shared LogStorage.Logs compare counts before and after, and undo the settings they change;
 * parallel runs are off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using CommonLib;
using CommonLib.LOG;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonLib.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Opens with FileShare.ReadWrite so a log file that log4net still holds open for writing
        /// can be read.
        /// </summary>
        static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void MessagesAreCountedAndFetchedPerLevelAndAll()
        {
            var logs = LogStorage.Logs;
            // The counts taken now are the indexes of the entries added next, since Fetch numbers
            // each level from its oldest kept entry; the new error is at index errors.
            int all = logs.Count((LogLevel)(-1));
            int errors = logs.Count(LogLevel.Error);
            int network = logs.Count(LogLevel.Network);

            logs.Add(LogLevel.Error, "count error {0}", 1);
            logs.Add(LogLevel.Network, "count network {0} {1}", 2, 3);
            logs.Add(LogLevel.Network, "count network plain");

            Assert.Equal(all + 3, logs.Count((LogLevel)(-1)));
            Assert.Equal(errors + 1, logs.Count(LogLevel.Error));
            Assert.Equal(network + 2, logs.Count(LogLevel.Network));
            Assert.Equal("count error 1", logs.Fetch((int)LogLevel.Error, errors).Message);
            Assert.Equal("count network 2 3", logs.Fetch((int)LogLevel.Network, network).Message);
            // The three adds land at all, all + 1 and all + 2 in the combined list.
            Assert.Equal("count network plain", logs.Fetch(-1, all + 2).Message);
            Assert.Equal(LogLevel.Network, logs.Fetch(-1, all + 1).Level);
        }

        [Fact]
        public void RingKeepsTheNewestMaxSize()
        {
            // Capacity 3 with five adds: ring 0 and ring 1 are dropped, while ElementCount still
            // counts all five, and index 3 is out of range.
            var logs = new LogCollection(3);
            for (int i = 0; i < 5; i++)
            {
                logs.Add(LogLevel.Trace, "ring " + i);
            }

            Assert.Equal(3, logs.Count((LogLevel)(-1)));
            Assert.Equal(3, logs.Count(LogLevel.Trace));
            Assert.Equal(5u, logs.ElementCount);
            Assert.Equal(new[] { "ring 2", "ring 3", "ring 4" }, Enumerable.Range(0, 3).Select(i => logs.Fetch(-1, i).Message));
            Assert.Equal("ring 4", logs.Fetch((int)LogLevel.Trace, 2).Message);
            Assert.Throws<ArgumentOutOfRangeException>(() => logs.Fetch(-1, 3));
        }

        [Fact]
        public void ResizedRingKeepsTheNewestInOrder()
        {
            var logs = new LogCollection(3);
            for (int i = 0; i < 5; i++)
            {
                logs.Add(LogLevel.Trace, "ring " + i);
            }

            // Shrinking to 2 keeps the two newest; growing to 4 keeps them and makes room, so ring
            // 5 is added without a drop.
            logs.MaxSize = 2;
            Assert.Equal(new[] { "ring 3", "ring 4" }, Enumerable.Range(0, 2).Select(i => logs.Fetch(-1, i).Message));
            logs.MaxSize = 4;
            logs.Add(LogLevel.Trace, "ring 5");
            Assert.Equal(new[] { "ring 3", "ring 4", "ring 5" }, Enumerable.Range(0, 3).Select(i => logs.Fetch((int)LogLevel.Trace, i).Message));

            var ring = new RingList<string> { MaxSize = 3 };
            ring.Add("old 1");
            ring.Add("old 2");
            // After Clear, indexes start again at 0 with the new entries.
            ring.Clear();
            ring.Add("new 1");
            ring.Add("new 2");
            Assert.Equal(new[] { "new 1", "new 2" }, new[] { ring.Get(0), ring.Get(1) });
        }

        [Fact]
        public void FailedFileWriteKeepsTheMessageAndLetsOtherThreadsLog()
        {
            var logs = new LogCollection(5);
            // The path names a folder, so writing the SECURIT file fails and a dialog is shown.
            logs.SecuritLogPath = Path.GetTempPath();
            bool otherLogged = false;

            // The test expects one dialog, and the callback given the form starts another thread
            // that must finish logging within two seconds, so Add must not hold its lock while the
            // dialog waits; the failed message is still kept, ahead of the other.
            int shown = Dialogs.Answer(System.Windows.Forms.DialogResult.OK, () => logs.Add(LogLevel.SECURIT, "not written"), form =>
            {
                var other = new System.Threading.Thread(() => logs.Add(LogLevel.Trace, "other thread"));
                other.Start();
                otherLogged = other.Join(2000);
            });

            Assert.Equal(1, shown);
            Assert.True(otherLogged);
            Assert.Equal(new[] { "not written", "other thread" }, Enumerable.Range(0, 2).Select(i => logs.Fetch(-1, i).Message));
        }

        [Fact]
        public void EventAddHandlerAddedTwiceIsCalledOnce()
        {
            int calls = 0;
            LogElement seen = null;
            EventHandler<LogElement> handler = (s, e) => { calls++; seen = e; };
            // The handler is added twice but must run once, and one removal must detach it fully,
            // unlike a plain multicast event.
            LogStorage.Logs.EventAdd += handler;
            LogStorage.Logs.EventAdd += handler;
            try
            {
                LogStorage.Logs.Add(LogLevel.Warning, "event once");
            }
            finally
            {
                LogStorage.Logs.EventAdd -= handler;
            }
            LogStorage.Logs.Add(LogLevel.Warning, "after removal");

            Assert.Equal(1, calls);
            Assert.Equal("event once", seen.Message);
        }

        [Fact]
        public void WriteToStreamWritesNumberTimeAndMessageOldestFirst()
        {
            var logs = new LogCollection(4);
            // Capacity 4 with seven adds keeps m3 to m6, each written as number, time and message;
            // the number counts every add from 0.
            for (int i = 0; i < 7; i++)
            {
                logs.Add(LogLevel.Trace, "m" + i);
            }
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream))
            {
                logs.WriteToStream(writer);
            }
            var lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

            Assert.Equal(4, lines.Length);
            Assert.Matches(@"^3,\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3},m3$", lines[0]);
            // Only the first line checks the time format; messages hold no comma, so field 2 is
            // the whole message.
            Assert.Equal(new[] { "4,m4", "5,m5", "6,m6" }, lines.Skip(1).Select(l => l.Split(',')[0] + "," + l.Split(',')[2]));
        }

        [Fact]
        public void SecuritMessageGoesOnlyToItsFile()
        {
            var logs = LogStorage.Logs;
            logs.SecuritLogPath = Path.GetTempFileName();
            try
            {
                int all = logs.Count((LogLevel)(-1));
                uint number = logs.ElementCount;

                // SECURIT entries bypass the ring: counts and ElementCount stay the same, and only
                // the file gets the level and message.
                logs.Add(LogLevel.SECURIT, "secret action");

                Assert.Equal(all, logs.Count((LogLevel)(-1)));
                Assert.Equal(number, logs.ElementCount);
                Assert.Equal(0, logs.Count(LogLevel.SECURIT));
                Assert.Contains("[SECURIT],", File.ReadAllText(logs.SecuritLogPath));
                Assert.Contains(",[secret action]", File.ReadAllText(logs.SecuritLogPath));
            }
            finally
            {
                // LogStorage.Logs is shared with other tests, so its SECURIT path is set back.
                File.Delete(logs.SecuritLogPath);
                logs.SecuritLogPath = "InnerInfo.xBin";
            }
        }

        /// <summary>
        /// Run by MessageReachesTheFileThatLog4netConfigNames in an AppDomain of its own, so that
        /// this assembly is the entry assembly, as a program that uses the library is.
        /// </summary>
        static void Main(string[] args)
        {
            // Writes through LogStorage and both CLog4NetParser levels, then hands the log file
            // name back to the test through the domain's data.
            LogStorage.Logs.Add(LogLevel.Trace, args[0]);
            CLog4NetParser.ErrorLine("error " + args[0]);
            CLog4NetParser.FatalLine("fatal " + args[0]);
            AppDomain.CurrentDomain.SetData("file", CLog4NetParser.GetFileName());
        }

        [Fact]
        public void MessageReachesTheFileThatLog4netConfigNames()
        {
            string marker = "to log4net " + Guid.NewGuid();
            // The config file is deleted first, so its existence afterwards shows the library
            // wrote it, named after the entry assembly.
            File.Delete("CommonLib.Tests_log4net.config");
            var domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            string file;
            try
            {
                domain.ExecuteAssembly(typeof(LogTests).Assembly.Location, new[] { marker });
                file = (string)domain.GetData("file");
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.True(File.Exists("CommonLib.Tests_log4net.config"));
            // The log file is CommonLib.log in a folder named Log; a LogStorage entry appears as
            // an INFO line with its level and message in brackets.
            Assert.EndsWith("CommonLib.log", file);
            Assert.Equal("Log", Path.GetFileName(Path.GetDirectoryName(file)));
            string text = ReadShared(file);
            Assert.Contains("INFO  CommonLib.LOG.CLog4NetParser - [Trace],[", text);
            Assert.Contains(",[" + marker + "]", text);
            Assert.Contains("ERROR CommonLib.LOG.CLog4NetParser - error " + marker, text);
            Assert.Contains("FATAL CommonLib.LOG.CLog4NetParser - fatal " + marker, text);
        }

        [Fact]
        public void SetupThenGetFileNameGivesItsFile()
        {
            // Clears any configuration left by earlier tests so Setup decides the file; the
            // finally resets it again for the tests that follow.
            log4net.LogManager.ResetConfiguration();
            CLog4NetParser.Setup("SetupTest");
            try
            {
                string marker = "setup " + Guid.NewGuid();
                CLog4NetParser.WriteLine(marker);

                string file = CLog4NetParser.GetFileName();
                Assert.EndsWith("SetupTest.log", file);
                Assert.Contains(marker, ReadShared(file));
            }
            finally
            {
                log4net.LogManager.ResetConfiguration();
            }
        }

        [Fact]
        public void WithCommonLibLogOffMessagesGoToCommonX()
        {
            var logs = LogStorage.Logs;
            int all = logs.Count((LogLevel)(-1));
            string marker = Guid.NewGuid().ToString();
            // Turned off, LogStorage writes to CommonX.Log instead of the ring, and the finally
            // turns it back on for other tests.
            Common.LogTypeIsCommonLib = false;
            try
            {
                logs.Add(LogLevel.Warning, "commonx {0}", marker);
                logs.Add(LogLevel.Error, "commonx {0} {1}", marker, "e");
                logs.Add(LogLevel.Trace, "commonx " + marker + " t");
            }
            finally
            {
                Common.LogTypeIsCommonLib = true;
            }

            Assert.Equal(all, logs.Count((LogLevel)(-1)));
            string[] lines = File.ReadAllLines(CommonX.Log.LogFile).Where(l => l.Contains(marker)).ToArray();
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(",Warning,commonx " + marker, lines[0]);
            Assert.EndsWith(",Error,commonx " + marker + " e", lines[1]);
            // Each line ends with level and message; Trace is written as Information.
            Assert.EndsWith(",Information,commonx " + marker + " t", lines[2]);
        }
    }
}
