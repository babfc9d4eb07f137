using System;
using System.Drawing;
using System.Windows.Forms;

namespace XBT
{
	public class working : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label label1;
		public System.Windows.Forms.ProgressBar progressBar1;
		public System.Windows.Forms.Button butCancel;

		public working()
		{
			InitializeComponent();
			IntPtr handle = this.Handle;					// the hidden button's window is made inside the window's, on this thread,
			handle = this.butCancel.Handle;					// which handles its messages, though callers show it from theirs
			WorkingForm.theform = this;						// callers reach the label, bar and button through it
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.butCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Working...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 28);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(280, 16);
			this.progressBar1.TabIndex = 1;
			// 
			// butCancel
			// 
			this.butCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butCancel.Location = new System.Drawing.Point(108, 52);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(80, 18);
			this.butCancel.TabIndex = 2;
			this.butCancel.Text = "&Cancel";
			this.butCancel.Visible = false;
			this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
			// 
			// working
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 78);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.butCancel,
																		  this.progressBar1,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "working";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Working...";
			this.ResumeLayout(false);

		}

		public new void Close()
		{									// callers close it from their own threads: it closes on its own,
			if (InvokeRequired)				// before the caller goes on to its next window
				Invoke(new MethodInvoker(base.Close));
			else
				base.Close();
		}

		private void butCancel_Click(object sender, System.EventArgs e)
		{									// stop the search that runs, and say so
			if (GetForm.theform.searchThread != null) GetForm.theform.searchThread.Abort();
			if (GetForm.theform.readDirThread != null) GetForm.theform.readDirThread.Abort();

			GetForm.theform.DoneReading(true);				// there for a canceled search
			Close();
		}
	}
}
