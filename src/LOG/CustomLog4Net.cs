/*
 * Writes application messages through one log4net logger named after CLog4NetParser. The Logger
 * property creates that logger on first use. While its Error level is off and no load has failed,
 * Logger also loads a per-program XML config, copying the shared log4net.config the first time.
 * Setup instead configures the root in code with a size-rolling file and a memory appender. After
 * Setup runs, Error is enabled, so no config file is read.
 */
using System;
using System.Reflection;
using System.IO;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net;

namespace CommonLib.LOG
{
        public class LogEventArgs : EventArgs
        {
            public string Msg = string.Empty;
            public int ErrorLevel = 0;
            public LogEventArgs() { }
            public LogEventArgs(string Msg,int ErrorLevel = 2)
            {
                this.Msg = Msg;
                this.ErrorLevel = ErrorLevel;
            }
        }
    public static class CLog4NetParser
    {
        static ILog m_Logger = null;
        /// <summary>
        /// Set only when a config load throws. Logger then stops retrying, so the error box appears
        /// at most once.
        /// </summary>
        static bool bInitFailed = false;
        private static void InitLog4net()
        {
            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                // Without an entry assembly the method returns with nothing configured and
                // bInitFailed still false, so the next Logger access tries again.
                if (entryAssembly == null) { return; }
                string name = entryAssembly.GetName().Name;
                // For an entry assembly named Tool this is Tool_log4net.config, a relative path
                // resolved against the current working directory.
                string cfgName = name + "_log4net.config";
                if (!File.Exists(cfgName))
                {
                    if (File.Exists("log4net.config"))
                    {
                        // The copy is made only while the per-program file is missing, so later
                        // edits to log4net.config do not reach a program that already has its
                        // copy.
                        File.Copy("log4net.config", cfgName);
                    }
                    else { throw new Exception(cfgName + " Not Found ,Please Copy log4net.config "); }
                }
                FileInfo configFile = new FileInfo(cfgName);
                log4net.Config.XmlConfigurator.Configure(configFile);
            }
            catch (Exception ex)
            {
                m_Logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                bInitFailed = true;
                System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        public static void Setup(string ExeName)
        {
            // Each call adds one more file appender and one more memory appender to the root.
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            PatternLayout patternLayout = new PatternLayout();
            // Each line holds the date, the thread in brackets, the level padded to five
            // characters, the logger name and the message.
            patternLayout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";
            patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            // The file is overwritten when opened rather than appended to. When it reaches 10 MB
            // it rolls over, and at most five older files are kept.
            roller.AppendToFile = false;

            string fillname = string.Format("Log\\{0}.log", ExeName);
            roller.File = fillname;
            roller.Layout = patternLayout;
            roller.MaxSizeRollBackups = 5;
            roller.MaximumFileSize = "10MB";
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            roller.StaticLogFileName = false;
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            MemoryAppender memory = new MemoryAppender();
            memory.ActivateOptions();
            hierarchy.Root.AddAppender(memory);

            // Info and above pass, so Debug calls such as the one in Method1 are dropped. The
            // enabled Error level also keeps Logger from loading the config file.
            hierarchy.Root.Level = log4net.Core.Level.Info;
            hierarchy.Configured = true;
        }
        static ILog Logger
        {
            get
            {
                if (m_Logger == null)
                {
                    m_Logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                }
                // If error level is off, the logger is treated as unconfigured and the config file
                // is loaded, until a load has failed.
                if (!m_Logger.IsErrorEnabled && !bInitFailed)
                {
                    InitLog4net();
                }
                return m_Logger;
            }
        }
        public static void WriteLine(string message)
        {
            // Exceptions from logging, including any from the first Logger access, are dropped so
            // they never propagate to the caller. ErrorLine and FatalLine do the same.
            try
            {
                Logger.Info(message);
            }
            catch (Exception)
            {
            }
        }
        public static void ErrorLine(string message)
        {
            try
            {
                Logger.Error(message);
            }
            catch (Exception)
            {

            }
        }
        public static void FatalLine(string message)
        {
            try
            {
                Logger.Fatal(message);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 获得 当前的log文件名.
        /// </summary>
        /// <returns></returns>
        public static string GetFileName()
        {
            // Searches repositories and then their appenders in the order log4net returns them,
            // and takes the first FileAppender, RollingFileAppender included. It returns null when
            // none exists.
            var repos = LogManager.GetAllRepositories();
            foreach (var repo in repos)
            {
                var appenders = repo.GetAppenders();
                foreach (var appender in appenders)
                {
                    var fileAppender = appender as FileAppender;
                    if (fileAppender != null)
                    {
                        return fileAppender.File;
                    }
                }
            }
            return null;
        }


        public static void ProcessInfo()
        {
            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
            // Sizes are bytes divided by 1024 × 1024, shown with two decimals, so 52428800 bytes
            // prints as 50.00 [MByte].
            CLog4NetParser.WriteLine("Private MemorySize : " + (proc.PrivateMemorySize64/ (1024.0 * 1024.0)).ToString("F2")+" [MByte]");
            CLog4NetParser.WriteLine("Virtual MemorySize : " + (proc.VirtualMemorySize64 / (1024.0 * 1024.0)).ToString("F2") + " [MByte]");
        }

        /// <summary>
        /// Writes one sample message at each level. It then logs the NullReferenceException from
        /// calling ToString on a null string at Info, and the exception thrown by Method2 at Error.
        /// </summary>
        public static void Method1()
        {
            Logger.Info("这是 Info() 方法，用于记录【消息】。");
            Logger.Debug("这是 Debug() 方法，用于记录【调试】消息。");
            Logger.Warn("这是 Warn() 方法，用于记录【警告】消息。");
            Logger.Error("这是 Error() 方法，用于记录【异常】消息。");
            Logger.Fatal("这是 Fatal() 方法，用于记录【严重错误】消息。");
            try
            {
                string myStr = null;
                myStr = myStr.ToString();
            }
            catch (Exception ex)
            {
                Logger.Info(ex);
            }

            try
            {
                Method2();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static void Method2()
        {
            throw new Exception("方法2 抛出自定义异常");
        }

    }
}
