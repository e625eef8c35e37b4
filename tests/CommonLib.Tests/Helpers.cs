using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CommonLib.Tests
{
    /// <summary>
    /// A new temporary folder made the working folder for one test; the old one comes back on
    /// Dispose.
    /// </summary>
    sealed class TempFolder : IDisposable
    {
        readonly string previous = Directory.GetCurrentDirectory();
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CommonLibTest_" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    static class Dialogs
    {
        /// <summary>
        /// Runs action on this thread and answers every modal dialog it shows with answer, after
        /// fill (if any) has worked on the dialog; returns how many were answered.
        /// </summary>
        public static int Answer(DialogResult answer, Action action, Action<Form> fill = null)
        {
            int answered = 0;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        fill?.Invoke(form);
                        form.DialogResult = answer;
                        answered++;
                    }
                };
                timer.Start();
                action();
            }
            return answered;
        }
    }

    static class Tables
    {
        /// <summary>The values of each row of dt, in order.</summary>
        public static object[][] Rows(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray();
    }
}
