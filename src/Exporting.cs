/*
 * Lets the user choose which list columns to export. It pre-checks the columns named in the main
 * window's ExportInfo, and on OK stores the checked names back there in a fixed order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace XBT
{
	public class Exporting : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupColumns;
		private System.Windows.Forms.CheckBox checkDirName;
		private System.Windows.Forms.CheckBox checkGameName;
		private System.Windows.Forms.CheckBox checkGameSize;
		private System.Windows.Forms.CheckBox checkFullDir;
		private System.Windows.Forms.CheckBox checkType;
		private System.Windows.Forms.CheckBox checkFileName;
		private System.Windows.Forms.Button butOK;
		private System.Windows.Forms.Button butCancel;
		private System.Windows.Forms.CheckBox[] columns;				// the list's columns, in export order; each one's Text is its name

		public Exporting()
		{
			InitializeComponent();

			// This order sets the order of names in ExportInfo, and a box's Text must equal the
			// column name, since both directions match by Text.
			columns = new System.Windows.Forms.CheckBox[] {checkDirName, checkGameName, checkGameSize, checkFullDir, checkType, checkFileName};
			if (GetForm.theform.ExportInfo != null)
			{								// check what was exported last
				foreach (CheckBox column in columns)
					column.Checked = Array.IndexOf(GetForm.theform.ExportInfo, column.Text) >= 0;
			}
		}

		private void InitializeComponent()
		{
			this.groupColumns = new System.Windows.Forms.GroupBox();
			this.checkDirName = new System.Windows.Forms.CheckBox();
			this.checkGameName = new System.Windows.Forms.CheckBox();
			this.checkGameSize = new System.Windows.Forms.CheckBox();
			this.checkFullDir = new System.Windows.Forms.CheckBox();
			this.checkType = new System.Windows.Forms.CheckBox();
			this.checkFileName = new System.Windows.Forms.CheckBox();
			this.butOK = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.groupColumns.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupColumns
			// 
			this.groupColumns.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.checkFileName,
																					   this.checkType,
																					   this.checkFullDir,
																					   this.checkGameSize,
																					   this.checkGameName,
																					   this.checkDirName});
			this.groupColumns.Location = new System.Drawing.Point(8, 8);
			this.groupColumns.Name = "groupColumns";
			this.groupColumns.Size = new System.Drawing.Size(176, 128);
			this.groupColumns.TabIndex = 0;
			this.groupColumns.TabStop = false;
			this.groupColumns.Text = "Export these columns";
			// 
			// checkDirName
			// 
			this.checkDirName.Location = new System.Drawing.Point(8, 16);
			this.checkDirName.Name = "checkDirName";
			this.checkDirName.Size = new System.Drawing.Size(160, 16);
			this.checkDirName.TabIndex = 0;
			this.checkDirName.Text = "DirName";
			// 
			// checkGameName
			// 
			this.checkGameName.Location = new System.Drawing.Point(8, 34);
			this.checkGameName.Name = "checkGameName";
			this.checkGameName.Size = new System.Drawing.Size(160, 16);
			this.checkGameName.TabIndex = 1;
			this.checkGameName.Text = "GameName";
			// 
			// checkGameSize
			// 
			this.checkGameSize.Location = new System.Drawing.Point(8, 52);
			this.checkGameSize.Name = "checkGameSize";
			this.checkGameSize.Size = new System.Drawing.Size(160, 16);
			this.checkGameSize.TabIndex = 2;
			this.checkGameSize.Text = "GameSize";
			// 
			// checkFullDir
			// 
			this.checkFullDir.Location = new System.Drawing.Point(8, 70);
			this.checkFullDir.Name = "checkFullDir";
			this.checkFullDir.Size = new System.Drawing.Size(160, 16);
			this.checkFullDir.TabIndex = 3;
			this.checkFullDir.Text = "FullDir";
			// 
			// checkType
			// 
			this.checkType.Location = new System.Drawing.Point(8, 88);
			this.checkType.Name = "checkType";
			this.checkType.Size = new System.Drawing.Size(160, 16);
			this.checkType.TabIndex = 4;
			this.checkType.Text = "Type";
			// 
			// checkFileName
			// 
			this.checkFileName.Location = new System.Drawing.Point(8, 106);
			this.checkFileName.Name = "checkFileName";
			this.checkFileName.Size = new System.Drawing.Size(160, 16);
			this.checkFileName.TabIndex = 5;
			this.checkFileName.Text = "FileName";
			// 
			// butOK
			// 
			this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butOK.Location = new System.Drawing.Point(16, 144);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(80, 18);
			this.butOK.TabIndex = 1;
			this.butOK.Text = "&OK";
			this.butOK.Click += new System.EventHandler(this.butOK_Click);
			// 
			// butCancel
			// 
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butCancel.Location = new System.Drawing.Point(104, 144);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(80, 18);
			this.butCancel.TabIndex = 2;
			this.butCancel.Text = "&Cancel";
			// 
			// Exporting
			// 
			this.AcceptButton = this.butOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.butCancel;
			this.ClientSize = new System.Drawing.Size(192, 170);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butCancel,
																		  this.butOK,
																		  this.groupColumns});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Exporting";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export";
			this.groupColumns.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void butOK_Click(object sender, System.EventArgs e)
		{									// the checked columns, or none at all
			ArrayList chosen = new ArrayList();
			foreach (CheckBox column in columns)
			{
				if (column.Checked)
					chosen.Add(column.Text);
			}

			// Checking GameName and FileName gives {"GameName", "FileName"}. Checking none stores
			// null, and the constructor then leaves every box unchecked.
			GetForm.theform.ExportInfo = (chosen.Count == 0 ? null : (string[])chosen.ToArray(typeof(string)));
		}
	}
}
