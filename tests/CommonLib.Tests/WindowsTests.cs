/*
 * Drives WinForms controls and helpers without a user: LogView over a LogCollection, the
 * ButtonInstState composite, click logging hooked onto a form, the CustomWindows helpers for
 * enabling controls and for sizing, sorting, freezing and aligning DataGridView columns, and the
 * modal input boxes. Pump keeps the message loop turning so timers and layout run. Raise calls
 * protected On* handlers through reflection to stand in for input. Dialogs.Answer closes modal
 * boxes with a chosen result, optionally after editing the form.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonLib.CustomWindowsControl;
using CommonLib.LOG;
using CommonLib.Windows;
using Xunit;

namespace CommonLib.Tests
{
    public class WindowsTests
    {
        /// <summary>
        /// Processes messages for the given time with 10 ms sleeps, so a 50 ms timer ticks several
        /// times.
        /// </summary>
        static void Pump(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Invokes a non-public instance handler such as OnMouseClick, which fires the control's
        /// event.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e) =>
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });

        /// <summary>
        /// Looks at direct children only.
        /// </summary>
        static T Find<T>(Control parent) where T : Control => parent.Controls.OfType<T>().First();

        [Fact]
        public void LogViewShowsTheCollection()
        {
            var logs = new LogCollection(100);
            logs.Add(LogLevel.Trace, "first");
            logs.Add(LogLevel.Error, "broken");
            using (var form = new Form())
            {
                // Level -1 shows every entry. The third entry, added after Show, appears only once
                // Pump has let the refresh timer run.
                var view = new LogView { Dock = DockStyle.Fill, Logs = logs, Level = -1, AutoScroll = true, Interval = 50 };
                form.Controls.Add(view);
                form.Show();
                logs.Add(LogLevel.Warning, "third");
                Pump(300);

                // Columns are index, thread ID as eight hex digits, time stamp to milliseconds,
                // and message. The Error row is red and the Warning row pink.
                Assert.Equal(3, view.RowCount);
                Assert.Equal("1", view[0, 1].Value);
                Assert.Equal(logs.Fetch(-1, 1).ThreadID.ToString("X8"), view[1, 1].Value);
                Assert.Equal(logs.Fetch(-1, 1).TimeStamp.ToString("HH:mm:ss.fff"), view[2, 1].Value);
                Assert.Equal("broken", view[3, 1].Value);
                Assert.Equal(Color.Red, view[3, 1].Style.BackColor);
                Assert.Equal("third", view[3, 2].Value);
                Assert.Equal(Color.Pink, view[3, 2].Style.BackColor);

                // Filtered to Error, one row remains, and in this view its background is white.
                view.Level = (int)LogLevel.Error;
                Pump(300);
                Assert.Equal(1, view.RowCount);
                Assert.Equal("broken", view[3, 0].Value);
                Assert.Equal(Color.White, view[3, 0].Style.BackColor);

                // Clearing Logs empties the grid at once, without waiting for the timer.
                view.Logs = null;
                Assert.Equal(0, view.RowCount);
            }
        }

        [Fact]
        public void ButtonInstStatePassesTagToolTipAndClick()
        {
            using (var state = new ButtonInstState())
            {
                state.Tag = "inst1";
                Assert.Equal("inst1", state.BtnControlState.Tag);
                Assert.Equal("inst1", state.LblName.Tag);

                state.ShowToolTip("ready");
                var toolTip = (ToolTip)typeof(ButtonInstState).GetField("toolTip1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(state);
                Assert.Equal("ready", toolTip.GetToolTip(state.BtnControlState));

                MouseEventArgs clicked = null;
                state.MouseClick += (s, e) => clicked = e;
                // A click on the inner button reaches the composite's MouseClick with the same
                // arguments; the tooltip above is likewise attached to that button.
                Raise(state.BtnControlState, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 6, 0));
                Assert.Equal(5, clicked.X);
            }
        }

        [Fact]
        public void HookedControlsLogTheirClicks()
        {
            using (var form = new Form())
            {
                var panel = new Panel { Name = "panel" };
                var button = new Button { Name = "btnStart", Text = "Start" };
                panel.Controls.Add(button);
                form.Controls.Add(panel);
                var logs = new LogCollection(10);
                // Hooking reaches the button nested in the panel. A mouse-down is logged at Trace
                // as the name, the caption and Clicked.
                logs.HookAllCtrlLogHandler(form);

                Raise(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));

                Assert.Equal(1, logs.Count(LogLevel.Trace));
                Assert.Equal("btnStart[Caption: Start]Clicked", logs.Fetch((int)LogLevel.Trace, 0).Message);
            }
        }

        [Fact]
        public void EnableAndGridHelpersReachEveryControl()
        {
            using (var form = new Form { Width = 400 })
            {
                var group = new GroupBox();
                var button = new Button();
                var box = new TextBox();
                group.Controls.Add(button);
                group.Controls.Add(box);
                form.Controls.Add(group);
                // The walk descends into the group box but changes only buttons. EnableAllWindows
                // does the same for whatever type it is given.
                CustomWindows.EnableAllButton(form, false);
                Assert.False(button.Enabled);
                Assert.True(box.Enabled);
                CustomWindows.EnableAllWindows<TextBox>(form, false);
                Assert.False(box.Enabled);
                CustomWindows.EnableAllWindows<Button>(form, true);
                Assert.True(button.Enabled);

                var dt = new DataTable();
                dt.Columns.Add("A");
                dt.Columns.Add("B");
                dt.Rows.Add("a", "b");
                var grid = new DataGridView { Width = 300, AllowUserToAddRows = false };
                form.Controls.Add(grid);
                grid.DataSource = dt;
                form.Show();
                Application.DoEvents();

                // Sets a property by name on every column or row, and throws for a name the type
                // lacks.
                grid.SetColumnAttrib("Width", 70);
                Assert.All(grid.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(70, c.Width));
                Assert.Throws<Exception>(() => grid.SetColumnAttrib("Nothing", 1));
                grid.SetRowAttrib("Height", 30);
                Assert.Equal(30, grid.Rows[0].Height);
                Assert.Throws<Exception>(() => grid.SetRowAttrib("Nothing", 1));

                CustomWindows.EnableColumnSort(grid, false);
                Assert.Equal(DataGridViewColumnSortMode.NotSortable, grid.Columns[1].SortMode);
                CustomWindows.EnableColumnSort(grid, true);
                Assert.Equal(DataGridViewColumnSortMode.Automatic, grid.Columns[1].SortMode);
                // With two 70-pixel columns in a 300-pixel grid the mode is Fill, and at 20 pixels
                // wide it is DisplayedCells. Passing false turns auto-size off for the grid and
                // for each column.
                CustomWindows.AutoColumnSize(grid);
                Assert.Equal(DataGridViewAutoSizeColumnsMode.Fill, grid.AutoSizeColumnsMode);
                grid.Width = 20;
                CustomWindows.AutoColumnSize(grid);
                Assert.Equal(DataGridViewAutoSizeColumnsMode.DisplayedCells, grid.AutoSizeColumnsMode);
                CustomWindows.AutoColumnSize(grid, false);
                Assert.Equal(DataGridViewAutoSizeColumnsMode.None, grid.AutoSizeColumnsMode);
                Assert.Equal(DataGridViewAutoSizeColumnMode.None, grid.Columns[0].AutoSizeMode);
                CustomWindows.EnableColumnFrozen(grid);
                Assert.True(grid.Columns[1].Frozen);

                CustomWindows.DataGridViewColAlign(grid, DataGridViewContentAlignment.MiddleCenter);
                Assert.Equal(DataGridViewContentAlignment.MiddleCenter, grid.ColumnHeadersDefaultCellStyle.Alignment);
                Assert.Equal(DataGridViewContentAlignment.MiddleCenter, grid.Columns[1].DefaultCellStyle.Alignment);
                CustomWindows.DataGridViewCellAlign(grid, DataGridViewContentAlignment.MiddleRight);
                Assert.Equal(DataGridViewContentAlignment.MiddleRight, grid.RowsDefaultCellStyle.Alignment);
                // Matching is case-sensitive, and -1 means no column matched.
                Assert.Equal(1, CustomWindows.GetColumnIndex(grid, "B"));
                Assert.Equal(-1, CustomWindows.GetColumnIndex(grid, "b"));
            }
        }

        [Fact]
        public void InputDialogsReturnTheChoiceOnOkOnly()
        {
            string text = "unset";
            // The form callback edits the dialog before it is answered. OK returns the edited text
            // and Cancel returns null.
            Dialogs.Answer(DialogResult.OK, () => text = CustomWindows.InputBox("Name", "Enter", "old"), f => Find<TextBox>(f).Text = "typed");
            Assert.Equal("typed", text);
            Dialogs.Answer(DialogResult.Cancel, () => text = CustomWindows.InputBox("Name", "Enter", "old"));
            Assert.Null(text);

            Dialogs.Answer(DialogResult.OK, () => text = CustomWindows.ComboBoxInputBox("Pick", new[] { "a", "b" }, "a"), f => Find<ComboBox>(f).SelectedIndex = 1);
            Assert.Equal("b", text);
            Dialogs.Answer(DialogResult.OK, () => text = CustomWindows.ComboBoxInputBox("Pick", new[] { "a", "b" }, "a"));
            Assert.Equal("a", text);
            Dialogs.Answer(DialogResult.Cancel, () => text = CustomWindows.ComboBoxInputBox("Pick", new[] { "a", "b" }, "a"));
            Assert.Equal("", text);

            // OK returns the checked option's text. Cancel returns an empty string even when an
            // option is checked, as ComboBoxInputBox does on Cancel.
            Dialogs.Answer(DialogResult.OK, () => text = CustomWindows.RadioInputBox("Mode", new[] { "x", "y", "z" }), f => f.Controls.OfType<RadioButton>().Single(r => r.Text == "y").Checked = true);
            Assert.Equal("y", text);
            Dialogs.Answer(DialogResult.Cancel, () => text = CustomWindows.RadioInputBox("Mode", new[] { "x", "y" }), f => Find<RadioButton>(f).Checked = true);
            Assert.Equal("", text);

            string date = System.IO.File.GetLastWriteTime(typeof(CustomWindows).Assembly.Location).ToString("yyMMdd");
            string version = typeof(CustomWindows).Assembly.GetName().Version.ToString();
            Assert.Equal("Main   版本号" + version.Substring(0, version.Length - 2) + "." + date + ".01", CustomWindows.InitVer("Main"));
        }
    }
}
