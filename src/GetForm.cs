using System;
using System.Windows.Forms;

namespace XBT
{
	public class GetForm
	{
		public static XBTForm theform = null;								// the main window, set in its constructor
	}

	public class WorkingForm
	{
		public static Form theform = null;									// the open 'working' window, set in its constructor
	}

	public class RenForm
	{
		public static Form theform = null;									// the open 'RenameXBE' dialog, set in its constructor
	}
}
