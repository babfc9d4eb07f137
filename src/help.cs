/*
 * About box whose label gets the name and the main window's Version after layout; OK closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XBT
{
	public class help : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button butOK;

		public help()
		{
			InitializeComponent();

			this.label1.Text = "XBThingy! v" + GetForm.theform.Version;
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.butOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 32);
			this.label1.TabIndex = 0;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// butOK
			// 
			this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butOK.Location = new System.Drawing.Point(68, 48);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(80, 18);
			this.butOK.TabIndex = 1;
			this.butOK.Text = "&OK";
			// 
			// help
			// 
			this.AcceptButton = this.butOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(216, 74);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butOK,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "help";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);

		}
	}
}
