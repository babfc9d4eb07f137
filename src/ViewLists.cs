/*
 * Lists the files in the userlists folder under the current directory. OK points the main window
 * at the chosen file, reloads its view and disables the buttons that would change the list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace XBT
{
	public class ViewLists : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listLists;
		private System.Windows.Forms.Button butOK;
		private System.Windows.Forms.Button butCancel;

		public ViewLists()
		{
			InitializeComponent();

			if (Directory.Exists("userlists"))				// the lists that 'Connect to...' downloaded
			{
				foreach (FileInfo list in new DirectoryInfo("userlists").GetFiles())
					this.listLists.Items.Add(list.Name);
			}
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.listLists = new System.Windows.Forms.ListBox();
			this.butOK = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Downloaded lists:";
			// 
			// listLists
			// 
			this.listLists.Location = new System.Drawing.Point(8, 26);
			this.listLists.Name = "listLists";
			this.listLists.Size = new System.Drawing.Size(240, 108);
			this.listLists.TabIndex = 1;
			// 
			// butOK
			// 
			this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butOK.Location = new System.Drawing.Point(80, 142);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(80, 18);
			this.butOK.TabIndex = 2;
			this.butOK.Text = "&OK";
			this.butOK.Click += new System.EventHandler(this.butOK_Click);
			// 
			// butCancel
			// 
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butCancel.Location = new System.Drawing.Point(168, 142);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(80, 18);
			this.butCancel.TabIndex = 3;
			this.butCancel.Text = "&Cancel";
			// 
			// ViewLists
			// 
			this.AcceptButton = this.butOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.butCancel;
			this.ClientSize = new System.Drawing.Size(256, 168);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butCancel,
																		  this.butOK,
																		  this.listLists,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ViewLists";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "My Downloaded Lists";
			this.ResumeLayout(false);

		}

		private void butOK_Click(object sender, System.EventArgs e)
		{									// show the list picked; 'My List' brings games.mdb back
			// OK has no DialogResult of its own, so this handler sets one; with nothing picked,
			// the dialog closes as canceled.
			if (listLists.SelectedItem == null)
			{
				DialogResult = DialogResult.Cancel;
				return;
			}

			XBTForm main = GetForm.theform;
			// The path is relative, for example "userlists/a.mdb". The connection string is
			// rebuilt from it before UpdateInfo runs.
			main.GameList = "userlists/" + listLists.SelectedItem;
			main.SetConnectionString();
			main.UpdateInfo();

			main.AddDir.Enabled = false;					// another's list: nothing to search, remove or delete
			main.RemoveChecked.Enabled = false;
			main.DeleteChecked.Enabled = false;

			main.MainPanel.Text = "List diplayed: " + listLists.SelectedItem;
			DialogResult = DialogResult.OK;
		}
	}
}
