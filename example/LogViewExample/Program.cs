/*
 * Opens a window filled by a LogView bound to the shared LogStorage.Logs store. It then writes
 * four entries at different levels, two of them with format arguments, and runs the message loop
 * until the window closes.
 */
using System;
using System.Windows.Forms;
using CommonLib.LOG;

namespace LogViewExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "CommonLib LogView", Width = 800, Height = 400 };
            var view = new LogView { Dock = DockStyle.Fill, Logs = LogStorage.Logs, Level = -1, AutoScroll = true };
            form.Controls.Add(view);

            // The entries are stored before Application.Run, so they are already there when the
            // view first appears.
            LogStorage.Logs.Add(LogLevel.Trace, "Example started");
            LogStorage.Logs.Add(LogLevel.Network, "Connected to {0}", "127.0.0.1");
            LogStorage.Logs.Add(LogLevel.Warning, "Temperature {0} is high", 45.5);
            LogStorage.Logs.Add(LogLevel.Error, "Device {0} did not answer", "CA410");

            Application.Run(form);
        }
    }
}
