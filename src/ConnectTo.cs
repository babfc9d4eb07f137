/*
 * Asks for an address and port to fetch a list from, starting with the main window's last values.
 * Connect writes both back to the main window, sets its GetList flag and closes the dialog with
 * OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XBT
{
	public class ConnectTo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelAddress;
		private System.Windows.Forms.TextBox textAddress;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.TextBox textPort;
		private System.Windows.Forms.Button butConnect;
		private System.Windows.Forms.Button butCancel;

		public ConnectTo()
		{
			InitializeComponent();

			this.textAddress.Text = GetForm.theform.ConnectToAddr;		// the last connection made
			this.textPort.Text = GetForm.theform.ConnectToPort;
		}

		private void InitializeComponent()
		{
			this.labelAddress = new System.Windows.Forms.Label();
			this.textAddress = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.textPort = new System.Windows.Forms.TextBox();
			this.butConnect = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelAddress
			// 
			this.labelAddress.Location = new System.Drawing.Point(8, 10);
			this.labelAddress.Name = "labelAddress";
			this.labelAddress.Size = new System.Drawing.Size(56, 16);
			this.labelAddress.TabIndex = 0;
			this.labelAddress.Text = "Address:";
			// 
			// textAddress
			// 
			this.textAddress.Location = new System.Drawing.Point(64, 8);
			this.textAddress.Name = "textAddress";
			this.textAddress.Size = new System.Drawing.Size(128, 20);
			this.textAddress.TabIndex = 1;
			// 
			// labelPort
			// 
			this.labelPort.Location = new System.Drawing.Point(200, 10);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(32, 16);
			this.labelPort.TabIndex = 2;
			this.labelPort.Text = "Port:";
			// 
			// textPort
			// 
			this.textPort.Location = new System.Drawing.Point(232, 8);
			this.textPort.Name = "textPort";
			this.textPort.Size = new System.Drawing.Size(48, 20);
			this.textPort.TabIndex = 3;
			// 
			// butConnect
			// 
			this.butConnect.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.butConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butConnect.Location = new System.Drawing.Point(112, 40);
			this.butConnect.Name = "butConnect";
			this.butConnect.Size = new System.Drawing.Size(80, 18);
			this.butConnect.TabIndex = 4;
			this.butConnect.Text = "C&onnect";
			this.butConnect.Click += new System.EventHandler(this.butConnect_Click);
			// 
			// butCancel
			// 
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butCancel.Location = new System.Drawing.Point(200, 40);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(80, 18);
			this.butCancel.TabIndex = 5;
			this.butCancel.Text = "&Cancel";
			// 
			// ConnectTo
			// 
			this.AcceptButton = this.butConnect;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.butCancel;
			this.ClientSize = new System.Drawing.Size(288, 66);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butCancel,
																		  this.butConnect,
																		  this.textPort,
																		  this.labelPort,
																		  this.textAddress,
																		  this.labelAddress});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectTo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to...";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Cancel skips this, so the main window's stored address and port stay as they were.
		/// </summary>
		private void butConnect_Click(object sender, System.EventArgs e)
		{									// keep the address and port, then get the list
			GetForm.theform.ConnectToAddr = textAddress.Text;
			GetForm.theform.ConnectToPort = textPort.Text;
			GetForm.theform.GetList = true;
		}
	}
}
