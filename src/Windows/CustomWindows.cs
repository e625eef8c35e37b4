/*
 * Collects static WinForms helpers that act on existing controls or build small dialogs in code.
 * The enable helpers walk a control tree recursively, and the DataGridView helpers loop over
 * columns or rows; two of them set any property by name through reflection. InitVer builds a
 * window title from this library's version and file time. Each of the three prompt methods
 * assembles a fixed-size modal form, shows it with ShowDialog, reads the chosen value and disposes
 * the form in a finally block whatever the outcome.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;
using System.Data.SqlClient;
using System.Reflection;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;

namespace CommonLib.Windows
{
    public static class CustomWindows
    {
    
        /// <summary>
        /// The walk is depth-first over the whole tree, so buttons inside panels, group boxes or
        /// tab pages are reached. The parent itself is never changed.
        /// </summary>
        public static void EnableAllButton(Control ParentCtrl, bool bEnabled)
        {
            foreach (Control con in ParentCtrl.Controls)
            {
                if (con is System.Windows.Forms.Button)
                {
                    System.Windows.Forms.Button button = con as System.Windows.Forms.Button;
                    button.Enabled = bEnabled;
                }
                EnableAllButton(con, bEnabled);
            }
        }
        /// <summary>
        /// T is matched with "is", so derived types count too: EnableAllWindows&lt;TextBoxBase&gt;
        /// reaches both TextBox and RichTextBox. A disabled container also disables its children in
        /// WinForms, even those not of type T.
        /// </summary>
        public static void EnableAllWindows<T>(Control ParentCtrl, bool bEnabled)
        {
            foreach (Control con in ParentCtrl.Controls)
            {
                if (con is T)
                {
                    con.Enabled = bEnabled;
                }
                EnableAllWindows<T>(con, bEnabled);
            }
        }
        /// <summary>
        /// The property is looked up on each column's runtime type, public or not, so mixed column
        /// types are each checked. It throws at the first column lacking the property, and earlier
        /// columns stay changed. A value of the wrong type makes SetValue throw ArgumentException.
        /// </summary>
        public static void SetColumnAttrib(this DataGridView dgv, string AttribName, object value)
        {
            for(int i=0;i<dgv.Columns.Count; i++)
            {
                var typeTest = dgv.Columns[i].GetType();//获取的type  

                PropertyInfo tempFindAttrib = typeTest.GetProperty(AttribName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (tempFindAttrib != null)
                    tempFindAttrib.SetValue(dgv.Columns[i], value, null);
                else
                {
                    throw new Exception(AttribName + "不存在！");
                }
            }
        }
        /// <summary>
        /// This works like SetColumnAttrib but over rows. Rows.Count includes the new-row
        /// placeholder when users may add rows, so that row is set as well.
        /// </summary>
        public static void SetRowAttrib(this DataGridView dgv, string AttribName, object value)
        {
            for (int i = 0; i < dgv.Rows.Count; i++)
            {
                var typeTest = dgv.Rows[i].GetType();//获取的type  

                PropertyInfo tempFindAttrib = typeTest.GetProperty(AttribName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (tempFindAttrib != null)
                    tempFindAttrib.SetValue(dgv.Rows[i], value, null);
                else
                {
                    throw new Exception(AttribName + "不存在！");
                }
            }
        }
        
        public static void EnableColumnFrozen(DataGridView dataView, bool bEnable = true)
        {
            for (int i = 0; i < dataView.Columns.Count; i++)
            {
                // Freezing a column pins it and every column to its left in display order, so with
                // all set true no column scrolls horizontally.
                dataView.Columns[i].Frozen = bEnable;// 冻结列；
            }
        }
        public static void EnableColumnSort(DataGridView dataView, bool bEnable)
        {
            for (int i = 0; i < dataView.Columns.Count; i++)
            {
                if (!bEnable)
                    dataView.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                else
                    dataView.Columns[i].SortMode = DataGridViewColumnSortMode.Automatic;
            }
        }
        /// <summary>
        /// Each column is first fitted to its content so the summed widths can be compared with the
        /// grid's. E.g. widths 120, 150 and 100 sum to 370: a 300-wide grid gets DisplayedCells,
        /// while in a 500-wide grid Fill stretches the columns.
        /// </summary>
        public static void AutoColumnSize(DataGridView dataView, bool bEnabled = true)
        {
            if (bEnabled)
            {
                int sum = 0;
                for (int i = 0; i < dataView.Columns.Count; i++)
                {
                    //调整dataGridView列的宽度
                    dataView.AutoResizeColumn(i, DataGridViewAutoSizeColumnMode.AllCells);
                    sum += dataView.Columns[i].Width;
                }
                if (sum > dataView.Size.Width)
                {
                    //列向内收缩  
                    dataView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                }
                else
                {
                    //列向外填充  
                    dataView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                }
            }
            else
            {
                // Column modes are cleared as well as the grid-wide mode, because a column's own
                // AutoSizeMode overrides the grid's.
                for (int i = 0; i < dataView.Columns.Count; i++)
                {
                    dataView.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                }
                dataView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            }

        }
        /// <summary>
        /// This needs at least one column: with none, Columns[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static void DataGridViewColAlign(DataGridView dataView, DataGridViewContentAlignment align)
        {
            dataView.ColumnHeadersDefaultCellStyle.Alignment = align;//标题列居中
            dataView.Columns[0].DefaultCellStyle.Alignment = align;//单元格居中
            foreach (DataGridViewColumn tem in dataView.Columns)
            {
                tem.DefaultCellStyle.Alignment = align;
            }
        }
        public static void DataGridViewCellAlign(DataGridView dataView, DataGridViewContentAlignment align)
        {
            // This applies to data cells only. Headers keep their own style, and an alignment set
            // on a row or a cell still takes precedence.
            dataView.RowsDefaultCellStyle.Alignment = align;//单元格对齐
        }
        /// <summary>
        /// This compares the column's Name, not its header text, case-sensitively. The first match
        /// wins, and -1 means no match.
        /// </summary>
        public static int GetColumnIndex(DataGridView dview, String columnName)
        {
            int columnIndex = -1;
            for (int j = 0; j < dview.Columns.Count; j++)
            {
                if (dview.Columns[j].Name == columnName)
                {
                    columnIndex = j;
                    break;
                }
            }
            return columnIndex;
        }
        public static string InitVer(String OldTitile)
        {
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string time = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location).ToString("yyMMdd");
            return OldTitile + "   版本号" + ver.Remove(ver.Length - 2) + "." + time + ".01";

        }

        
        
        //弹出一个窗口，获取结果String
        public static string InputBox(string Caption, string Hint, string Default)
        {
            Form InputPage = new Form();
            InputPage.MinimizeBox = false;     //设置弹出窗口不能最下化
            InputPage.MaximizeBox = false;     //设置弹出窗口不能最大化           
            InputPage.FormBorderStyle = FormBorderStyle.FixedDialog; //窗口是只读的不能修改宽度以及高度
            InputPage.StartPosition = FormStartPosition.CenterScreen; //窗口位置，CenterScreen为在屏幕中间，CenterParent为在父窗口中间
            InputPage.Width = 220;
            InputPage.Height = 150;
            InputPage.Text = Caption;

            //初始化label
            Label LabGetStr = new Label();
            LabGetStr.Text = Hint;
            LabGetStr.Left = 10;
            LabGetStr.Top = 20;
            // Assigning Parent adds the control to the form's Controls, which is also how
            // disposing the form reaches it.
            LabGetStr.Parent = InputPage;
            LabGetStr.AutoSize = true;

            //初始化TextBox
            TextBox txtGetStr = new TextBox();
            txtGetStr.Left = 30;
            txtGetStr.Top = 45;
            txtGetStr.Width = 160;
            txtGetStr.Parent = InputPage;
            txtGetStr.Text = Default;
            txtGetStr.SelectAll();

            //初始化确定按钮
            Button btnOK = new Button();
            btnOK.Left = 30;
            btnOK.Top = 80;
            btnOK.Parent = InputPage;
            btnOK.Text = "确定";
            // AcceptButton lets Enter act as OK. A button's DialogResult closes the modal form
            // with that result on click, so no click handlers are needed.
            InputPage.AcceptButton = btnOK;
            btnOK.DialogResult = DialogResult.OK;//表示点击这个按钮后，窗口的返回值为OK


            //初始化取消按钮
            Button btnCancel = new Button();
            btnCancel.Left = 120;
            btnCancel.Top = 80;
            btnCancel.Parent = InputPage;
            btnCancel.Text = "取消";
            btnCancel.DialogResult = DialogResult.Cancel;

            try
            {
                //d打开窗体，等待用户操作完毕后返回文本	若用InputPage.ShowDialog()                                                                                           						
                if (InputPage.ShowDialog() == DialogResult.OK)
                    return txtGetStr.Text;   //不进行下一步操作则弹出此窗口	若用ShowDialog()							
                // Returning null, unlike the other prompts' empty string, lets callers tell Cancel
                // or a closed window from an empty entry.
                return null;
            }
            finally
            {
                InputPage.Dispose();//释放资源	
            }
        }

        public static String ComboBoxInputBox(string Caption, string[] StrCmbValue,string defaultSelect="")
        {
            Form InputPage = new Form();
            InputPage.MinimizeBox = false;     //设置弹出窗口不能最下化
            InputPage.MaximizeBox = false;     //设置弹出窗口不能最大化           
            InputPage.FormBorderStyle = FormBorderStyle.FixedDialog; //窗口是只读的不能修改宽度以及高度
            InputPage.StartPosition = FormStartPosition.CenterScreen; //窗口位置，CenterScreen为在屏幕中间，CenterParent为在父窗口中间
            InputPage.Width = 220;
            InputPage.Text = Caption;
            InputPage.Height = 180;

            ComboBox comboBox = new ComboBox();
            comboBox.Left = 30;
            comboBox.Top = 25;
            comboBox.Width = 160;
            comboBox.Parent = InputPage;

            //初始化下拉框中的下拉菜单
            foreach (string s in StrCmbValue)
            {
                comboBox.Items.Add(s);
            }

            // A defaultSelect that is not in StrCmbValue leaves nothing selected, since
            // SelectedItem only picks items already in the list.
            if (defaultSelect!="")
            {
                comboBox.SelectedItem = defaultSelect;
            }
            
            //初始化确定按钮
            Button btnOK = new Button();
            btnOK.Left = 30;
            // Both buttons sit four button heights above the form's bottom edge: with the default
            // 23-pixel button height, 180 - 92 = 88.
            btnOK.Top = InputPage.Height - btnOK.Height*4;
            btnOK.Parent = InputPage;
            btnOK.Text = "确定";
            InputPage.AcceptButton = btnOK;
            btnOK.DialogResult = DialogResult.OK;//表示点击这个按钮后，窗口的返回值为OK

            //初始化取消按钮
            Button btnCancel = new Button();
            btnCancel.Left = 120;
            btnCancel.Top = InputPage.Height - btnOK.Height*4;
            btnCancel.Parent = InputPage;
            btnCancel.Text = "取消";
            btnCancel.DialogResult = DialogResult.Cancel;

            try
            {
                // Only a list selection counts: OK with nothing selected returns an empty string,
                // the same as Cancel.
                if (InputPage.ShowDialog() == DialogResult.OK)
                {
                    //不进行下一步操作则弹出此窗口	若用ShowDialog()							
                    return comboBox.SelectedItem?.ToString() ?? string.Empty;
                }
                return string.Empty;
            }
            finally
            {
                InputPage.Dispose();//释放资源	
            }
        }

        public static String RadioInputBox(string Caption, string[] StrRadioBut)
        {
            Form InputPage = new Form();
            InputPage.MinimizeBox = false;     //设置弹出窗口不能最下化
            InputPage.MaximizeBox = false;     //设置弹出窗口不能最大化           
            InputPage.FormBorderStyle = FormBorderStyle.FixedDialog; //窗口是只读的不能修改宽度以及高度
            InputPage.StartPosition = FormStartPosition.CenterScreen; //窗口位置，CenterScreen为在屏幕中间，CenterParent为在父窗口中间
            InputPage.Width = 220;
            InputPage.Text = Caption;
            // Height grows by 50 pixels per option on top of a fixed part: three options give 50 ×
            // 4 + 80 = 280.
            InputPage.Height = 50 * (StrRadioBut.Count() + 1) + 80;

            RadioButton radioButton = null;
            int iTop = 0;
            foreach (string s in StrRadioBut)
            {
                radioButton = new RadioButton();
                radioButton.Left = 30;
                // The options stack downward from 45 in steps of the button height plus 10. With
                // the 24-pixel default height, the tops are 45, 79 and 113.
                radioButton.Top = 45 + (10 + radioButton.Height) * iTop++;
                radioButton.Width = 160;
                radioButton.Parent = InputPage;
                radioButton.Text = s;              
            }

            //初始化确定按钮
            Button btnOK = new Button();
            btnOK.Left = 30;
            // The buttons sit five button heights above the bottom: three options give 280 - 5 ×
            // 23 = 165, below the last option. The form grows 50 per option but the options only
            // 34, so the buttons stay clear.
            btnOK.Top = InputPage.Height - btnOK.Height * 5;
            btnOK.Parent = InputPage;
            btnOK.Text = "确定";
            InputPage.AcceptButton = btnOK;
            btnOK.DialogResult = DialogResult.OK;//表示点击这个按钮后，窗口的返回值为OK


            //初始化取消按钮
            Button btnCancel = new Button();
            btnCancel.Left = 120;
            btnCancel.Top = InputPage.Height - btnOK.Height * 5;
            btnCancel.Parent = InputPage;
            btnCancel.Text = "取消";
            btnCancel.DialogResult = DialogResult.Cancel;

            try
            {
                if (InputPage.ShowDialog() == DialogResult.OK)
                {
                    string str = string.Empty;
                    // Radio buttons on this form are mutually exclusive, so at most one is
                    // checked. If none is checked the result is an empty string, and options with
                    // the same text cannot be told apart.
                    foreach (var v in InputPage.Controls)
                    {
                        if (v is RadioButton)
                        {
                            var radio = v as RadioButton;
                            if (radio.Checked)
                            {
                                str = radio.Text;
                                break;
                            }
                        }
                    }                    
                    return str;
                }
                return string.Empty;
            }
            finally
            {
                InputPage.Dispose();//释放资源	
            }
        }
    }
}
