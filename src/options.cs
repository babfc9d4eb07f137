/*
 * The constructor copies the main window's settings into the controls, and OK writes them back. A
 * port change restarts the list server, and the port box allows only 1024 to 65535.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XBT
{
	public class options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupGeneral;
		private System.Windows.Forms.CheckBox checkDupe;
		private System.Windows.Forms.CheckBox checkTaskbar;
		private System.Windows.Forms.CheckBox checkTray;
		private System.Windows.Forms.CheckBox checkLogging;
		private System.Windows.Forms.GroupBox groupConnectivity;
		private System.Windows.Forms.CheckBox checkServer;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.NumericUpDown serverPort;
		private System.Windows.Forms.Button butOK;
		private System.Windows.Forms.Button butCancel;

		public options()
		{
			InitializeComponent();

			XBTForm main = GetForm.theform;					// show the settings as they are now
			this.checkDupe.Checked = main.PromptOnDupe;
			this.checkTaskbar.Checked = main.ShowInTaskbar;
			this.checkTray.Checked = main.XBTray.Visible;
			this.checkLogging.Checked = main.EnableLogging;
			this.checkServer.Checked = main.ServerIsUp();
			// ServerPort is a string. Convert.ToDecimal throws on text that isn't a number, and a
			// value outside 1024 to 65535 makes the NumericUpDown throw.
			this.serverPort.Value = Convert.ToDecimal(main.ServerPort);
		}

		private void InitializeComponent()
		{
			this.groupGeneral = new System.Windows.Forms.GroupBox();
			this.checkDupe = new System.Windows.Forms.CheckBox();
			this.checkTaskbar = new System.Windows.Forms.CheckBox();
			this.checkTray = new System.Windows.Forms.CheckBox();
			this.checkLogging = new System.Windows.Forms.CheckBox();
			this.groupConnectivity = new System.Windows.Forms.GroupBox();
			this.checkServer = new System.Windows.Forms.CheckBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.serverPort = new System.Windows.Forms.NumericUpDown();
			this.butOK = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.serverPort)).BeginInit();
			this.groupGeneral.SuspendLayout();
			this.groupConnectivity.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupGeneral
			// 
			this.groupGeneral.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.checkLogging,
																					   this.checkTray,
																					   this.checkTaskbar,
																					   this.checkDupe});
			this.groupGeneral.Location = new System.Drawing.Point(8, 8);
			this.groupGeneral.Name = "groupGeneral";
			this.groupGeneral.Size = new System.Drawing.Size(264, 96);
			this.groupGeneral.TabIndex = 0;
			this.groupGeneral.TabStop = false;
			this.groupGeneral.Text = "General";
			// 
			// checkDupe
			// 
			this.checkDupe.Location = new System.Drawing.Point(8, 16);
			this.checkDupe.Name = "checkDupe";
			this.checkDupe.Size = new System.Drawing.Size(248, 16);
			this.checkDupe.TabIndex = 0;
			this.checkDupe.Text = "Prompt when a game is already in the list";
			// 
			// checkTaskbar
			// 
			this.checkTaskbar.Location = new System.Drawing.Point(8, 34);
			this.checkTaskbar.Name = "checkTaskbar";
			this.checkTaskbar.Size = new System.Drawing.Size(248, 16);
			this.checkTaskbar.TabIndex = 1;
			this.checkTaskbar.Text = "Show in the taskbar";
			// 
			// checkTray
			// 
			this.checkTray.Location = new System.Drawing.Point(8, 52);
			this.checkTray.Name = "checkTray";
			this.checkTray.Size = new System.Drawing.Size(248, 16);
			this.checkTray.TabIndex = 2;
			this.checkTray.Text = "Show the tray icon";
			// 
			// checkLogging
			// 
			this.checkLogging.Location = new System.Drawing.Point(8, 70);
			this.checkLogging.Name = "checkLogging";
			this.checkLogging.Size = new System.Drawing.Size(248, 16);
			this.checkLogging.TabIndex = 3;
			this.checkLogging.Text = "Log activity to xbt.log";
			// 
			// groupConnectivity
			// 
			this.groupConnectivity.Controls.AddRange(new System.Windows.Forms.Control[] {
																							this.serverPort,
																							this.labelPort,
																							this.checkServer});
			this.groupConnectivity.Location = new System.Drawing.Point(8, 112);
			this.groupConnectivity.Name = "groupConnectivity";
			this.groupConnectivity.Size = new System.Drawing.Size(264, 64);
			this.groupConnectivity.TabIndex = 1;
			this.groupConnectivity.TabStop = false;
			this.groupConnectivity.Text = "Connectivity";
			// 
			// checkServer
			// 
			this.checkServer.Location = new System.Drawing.Point(8, 16);
			this.checkServer.Name = "checkServer";
			this.checkServer.Size = new System.Drawing.Size(248, 16);
			this.checkServer.TabIndex = 0;
			this.checkServer.Text = "Share my list (list server)";
			// 
			// labelPort
			// 
			this.labelPort.Location = new System.Drawing.Point(8, 38);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(72, 16);
			this.labelPort.TabIndex = 1;
			this.labelPort.Text = "Server port:";
			// 
			// serverPort
			// 
			this.serverPort.Location = new System.Drawing.Point(88, 36);
			this.serverPort.Maximum = new System.Decimal(65535);
			this.serverPort.Minimum = new System.Decimal(1024);
			this.serverPort.Name = "serverPort";
			this.serverPort.Size = new System.Drawing.Size(72, 20);
			this.serverPort.TabIndex = 2;
			this.serverPort.Value = new System.Decimal(7700);
			// 
			// butOK
			// 
			this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butOK.Location = new System.Drawing.Point(104, 184);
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
			this.butCancel.Location = new System.Drawing.Point(192, 184);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(80, 18);
			this.butCancel.TabIndex = 3;
			this.butCancel.Text = "&Cancel";
			// 
			// options
			// 
			this.AcceptButton = this.butOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.butCancel;
			this.ClientSize = new System.Drawing.Size(280, 210);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butCancel,
																		  this.butOK,
																		  this.groupConnectivity,
																		  this.groupGeneral});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "options";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			((System.ComponentModel.ISupportInitialize)(this.serverPort)).EndInit();
			this.groupGeneral.ResumeLayout(false);
			this.groupConnectivity.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void butOK_Click(object sender, System.EventArgs e)
		{									// apply the settings (xbt.ini gets them at exit)
			XBTForm main = GetForm.theform;
			main.PromptOnDupe = checkDupe.Checked;
			main.ShowInTaskbar = checkTaskbar.Checked;
			main.XBTray.Visible = checkTray.Checked;
			main.EnableLogging = checkLogging.Checked;

			// The ports are compared as strings. If ServerPort is "7700" and the box shows 7700,
			// there is no restart. If the box shows 8000, the server stops, "8000" is stored, and
			// the next call starts it again if the box is checked.
			if (main.ServerPort != serverPort.Value.ToString())
			{								// a new port: the server starts again on it
				main.ToggleServer(false);
				main.ServerPort = serverPort.Value.ToString();
			}

			main.ToggleServer(checkServer.Checked);
		}
	}
}
