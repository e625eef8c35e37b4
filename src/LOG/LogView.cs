/*
 * Shows a LogCollection in a virtual-mode DataGridView that polls the collection instead of
 * handling EventAdd. A WinForms timer ticks on the UI thread and sets RowCount from the
 * collection's count for the chosen Level. With AutoScroll on, each tick also scrolls to the end
 * when ElementCount has changed. The grid asks for each visible cell through CellValueNeeded,
 * which fetches that row's message by index. Setting Logs starts or stops the timer.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System;
using System.Diagnostics;

namespace CommonLib.LOG
{
    public class LogView : DataGridView
    {
        private LogCollection m_Logs;
        private uint PreviousElementCount;
        private bool m_AutoScroll;
        private int m_Level;
        private Timer viewTimer;
        private System.ComponentModel.IContainer components = null;
        public LogView()
        {
            InitializeComponent();

            // DesignMode is still false inside the constructor, so the designer is detected here.
            if (!IsInDesignMode())
            {
                this.Columns.Clear();
                this.Columns.Add("No", "No");
                this.Columns.Add("Thread", "Thread");
                this.Columns.Add("Time", "Time");
                this.Columns.Add("Message", "Message");
                this.Columns[0].Width = 55;
                this.Columns[1].Width = 55; 
                this.Columns[2].Width = 100;
                this.Columns[3].Width = 1000;
                this.HorizontalScrollBar.Visible = true;
                this.VerticalScrollBar.Visible = true;
                // The designer code enables the timer at 200 ms before Logs is set, and ticks do
                // nothing until then. Outside the designer the interval becomes 500 ms.
                Interval = 500;
            }
            this.ReadOnly = true;
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

        }
        public LogCollection Logs
        {
            get { return this.m_Logs; }
            set
            {
                this.m_Logs = value;
                if (this.m_Logs != null)
                {
                    // Taking the current count here keeps messages already present from causing a
                    // scroll on the first tick.
                    this.PreviousElementCount = this.m_Logs.ElementCount;
                    this.viewTimer.Start();
                }
                else
                {
                    this.viewTimer.Stop();
                    // No rows are left to ask the missing collection for.
                    RowCount = 0;
                }
            }
        }
        public int Level
        {
            get { return this.m_Level; }
            set
            {
                // Passed to the collection as a LogLevel, and a negative value shows all messages.
                // A new level takes effect on the next tick.
                this.m_Level = value;
            }
        }
        public bool AutoScroll
        {
            get { return this.m_AutoScroll; }
            set { this.m_AutoScroll = value; }
        }
        public int Interval
        {
            get { return this.viewTimer.Interval; }
            set { this.viewTimer.Interval = value; }
        }
        private bool IsInDesignMode()
        {
            bool bDesignMode;
            using (Process process = Process.GetCurrentProcess())
            {
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                {
                    bDesignMode = true;
                }
                else if (process.ProcessName.ToUpper().Equals("DEVENV"))
                {
                    bDesignMode = true;
                }
                else
                {
                    bDesignMode = false;
                }
            }
            return bDesignMode;

        }
        public void EnsureVisible(bool redraw)
        {
            try
            {
                var bottom = this.DisplayedRowCount(false);
                // With 100 rows and 20 fully shown, the first displayed row becomes 80, so rows 80
                // to 99 are visible.
                var last = this.RowCount - bottom;
                if (last < 0)
                {
                    last = 0;
                }
                // FirstDisplayedScrollingRowIndex is -1 when no row is shown, and the view is not
                // scrolled then.
                if (this.FirstDisplayedScrollingRowIndex >= 0)
                {
                    this.FirstDisplayedScrollingRowIndex = last;
                }
                if (redraw)
                {
                    this.Invalidate();
                }
            }
            catch (Exception exp)
            {
                // Errors go to the shared LogStorage collection, so a view showing that collection
                // lists them too.
                LogStorage.Logs.Add(LogLevel.Error, "LogView: {0}", exp.Message);
            }
        }
        private void viewTimer_Tick(object sender, EventArgs e)
        {
            if (m_Logs == null) return;
            // Rows are fetched by position, so once the ring is full, each row index shows a newer
            // message as old ones are overwritten.
            RowCount = m_Logs.Count((LogLevel)Level);
            if (this.AutoScroll)
            {
                var current = m_Logs.ElementCount;
                if (this.PreviousElementCount != current)
                {
                    this.EnsureVisible(true);
                    this.PreviousElementCount = current;
                }
            }
        }
        private void LogView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            LogElement log = m_Logs.Fetch(Level, e.RowIndex);
            if (log == null)
                return;
            switch (e.ColumnIndex)
            {
                case 0:
                    e.Value = log.Number.ToString();
                    break;
                case 1:
                    // The thread id is shown as eight hex digits, so 10 shows as 0000000A.
                    e.Value = log.ThreadID.ToString("X8");
                    break;
                case 2:
                    e.Value = log.TimeStamp.ToString("HH:mm:ss.fff");
                    break;
                case 3:
                    e.Value = log.Message;
                    break;
            }
            // Error rows are red except in the view of errors alone, and warning rows are pink
            // except in the view of warnings alone.
            if (Level != (int)LogLevel.Error && log.Level == LogLevel.Error)
            {
                // The colour is set per cell, so each of the four cells in a row gets it when that
                // cell is requested.
                this[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.Red;
            }
            else if (Level != (int)LogLevel.Warning && log.Level == LogLevel.Warning)
            {
                this[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.Pink;
            }
            else
                this[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.White;
             
        }
        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            // components holds the timer, so disposing the view also disposes the timer and ends
            // its ticks.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.viewTimer = new global::System.Windows.Forms.Timer(this.components);
            ((global::System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.viewTimer.Enabled = true;
            this.viewTimer.Interval = 200;
            this.viewTimer.Tick += new global::System.EventHandler(this.viewTimer_Tick);
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeRows = false;
            this.ReadOnly = true;
            this.RowHeadersVisible = false;
            this.RowTemplate.Height = 21;
            this.Size = new global::System.Drawing.Size(499, 351);
            this.VirtualMode = true;
            this.CellValueNeeded += new global::System.Windows.Forms.DataGridViewCellValueEventHandler(this.LogView_CellValueNeeded);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
