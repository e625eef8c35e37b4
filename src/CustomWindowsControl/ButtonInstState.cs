/*
 * Combines a name label and a state button into one small control that acts as a single unit. The
 * Tag set on it is copied to both children, and mouse events from the children are re-raised as
 * this control's own events, so subscribers attach to this control only and still read the same
 * Tag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CommonLib.CustomWindowsControl
{
	public class ButtonInstState : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.Button BtnControlState;
		public System.Windows.Forms.Label LblName;
        private ToolTip toolTip1;
        private System.ComponentModel.IContainer components = null;

		public ButtonInstState()
		{
			InitializeComponent();
		}

		private void ButtonState_Load(System.Object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Hides the base Tag with new, so the copy to the children only runs when the value is
		/// assigned through a ButtonInstState reference, not through a plain Control reference.
		/// </summary>
		public new object Tag
		{
			get
			{
				return base.Tag;
			}
			set
			{
				base.Tag = value;
				foreach (var control in this.Controls)
				{
					if (control is Button)
					{
						Button  btn = (control as Button);
						btn.Tag = value;
					}

					if (control is Label)
					{
						Label  lbl = (control as Label);
						lbl.Tag = value;
					}
				}
			}
		}
		/// <summary>
		/// The label forwards only enter and hover, so a click on the label raises no MouseClick
		/// here.
		/// </summary>
		private void NewMouseEnter(System.Object sender, System.EventArgs e)
		{
			this.OnMouseEnter(e);
		}

		private void NewMouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.OnMouseClick(e);
		}

		private void NewMouseHover(System.Object sender, System.EventArgs e)
		{
			this.OnMouseHover(e);
		}
        public void ShowToolTip(string toolTipText)
        {
            toolTip1.SetToolTip(this.BtnControlState,toolTipText);
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.BtnControlState = new System.Windows.Forms.Button();
			this.LblName = new System.Windows.Forms.Label();
            this.toolTip1 = new ToolTip(this.components);
			this.SuspendLayout();

			this.BtnControlState.BackColor = System.Drawing.SystemColors.Control;
			this.BtnControlState.Location = new System.Drawing.Point(61, 3);
			this.BtnControlState.Name = "BtnControlState";
			this.BtnControlState.Size = new System.Drawing.Size(58, 29);
			this.BtnControlState.TabIndex = 4;
			this.BtnControlState.Tag = "Align";
			this.BtnControlState.Text = "OFFLINE";
			this.BtnControlState.UseVisualStyleBackColor = false;
			this.BtnControlState.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NewMouseClick);
			this.BtnControlState.MouseEnter += new System.EventHandler(this.NewMouseEnter);
			this.BtnControlState.MouseHover += new System.EventHandler(this.NewMouseHover);
			this.LblName.Location = new System.Drawing.Point(10, 3);
			this.LblName.Name = "LblName";
			this.LblName.Size = new System.Drawing.Size(50, 29);
			this.LblName.TabIndex = 5;
			this.LblName.Text = "1-1";
			this.LblName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.LblName.MouseEnter += new System.EventHandler(this.NewMouseEnter);
			this.LblName.MouseHover += new System.EventHandler(this.NewMouseHover);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BtnControlState);
            this.Controls.Add(this.LblName);
            this.Name = "ButtonInstState";
            this.Size = new System.Drawing.Size(125, 35);
            this.Load += new System.EventHandler(this.ButtonState_Load);
            this.ResumeLayout(false);
		}
		#endregion
	}
}
