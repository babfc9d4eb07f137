/*
 * Catalogues games found on disk, as default.xbe folders or ISO images, in a Jet OLE DB database,
 * shows them in a checked list box and lets the user sort, rename, remove, delete, export and send
 * or fetch the list over TCP. UpdateDataList copies database rows into listDT and the list box in
 * the same order, so each checked index also indexes listDT.Rows. Every database method opens and
 * closes the one static objConn itself, so none may run while another holds it open. Searches,
 * transfers and batch edits run on worker threads beside a modal working dialog; Dispose writes
 * the ini file and check marks back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace XBT
{
	/// <summary>
	/// Single main window of the program; nearly all state lives in the fields below, many of them
	/// static.
	/// </summary>
	public class XBTForm : System.Windows.Forms.Form
	{	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu1;
		public System.Windows.Forms.StatusBar statusBar1;
		public System.Windows.Forms.NotifyIcon XBTray;
		/// <summary>
		/// Set by AddDir_Click to the thread running ThreadReadDir.
		/// </summary>
		public Thread searchThread = null;
		/// <summary>
		/// Set by ThreadReadDir to the thread running the recursive readDir; ThreadReadDir polls it
		/// to drive the progress bar.
		/// </summary>
		public Thread readDirThread = null;

		// ------ XBT Variables -------
		public string Version = "0.7.1";
																				
		/// <summary>
		/// Used as the caption of error message boxes throughout the form.
		/// </summary>
		public static string sError = "There has been an ERROR!";				// string identifier 
		public static string sSuccess = "Victory!";								// string identifier 
		/// <summary>
		/// Put back into the working dialog's label after each game is examined during a search.
		/// </summary>
		private static string searchingNextDirs = "Searching for games...";

		/// <summary>
		/// Database file that SetConnectionString points the connection at; ViewMyList_Click sets
		/// it back to games.mdb.
		/// </summary>
		public string GameList = "games.mdb";
		/// <summary>
		/// Rebuilt by UpdateDataList; all its columns hold strings, and row n's Index cell equals
		/// n, the position of its item in listGames.
		/// </summary>
		private DataTable listDT = new DataTable();

		/// <summary>
		/// readDir reads this on entry and each level overwrites it just before recursing, so only
		/// one search can run at a time.
		/// </summary>
		private static string searchDir;								// used to specify the dir we will be searching (so we can search subdirs, too)

		/// <summary>
		/// Spliced directly into ORDER BY by UpdateDataList and SetChecked, so it must stay one of
		/// the column names GameName, GameSize or FullDir.
		/// </summary>
		private static string SortBy = "GameName";						// what the we will sort by
		/// <summary>
		/// Also spliced into ORDER BY; comboBox2's handler and ReadFromIni keep it to ASC or DESC.
		/// </summary>
		private static string AscDesc = "ASC";							// how we will sort.

		/// <summary>
		/// Suffix shown after each size; sizeUnits is the divisor paired with it, so 4700000000
		/// bytes with G and 1000000000 show as 4.70G.
		/// </summary>
		private static string sizeAbbr = "G";							// for displaying numbers
		private static ulong sizeUnits = 1000000000;

		/// <summary>
		/// Reset and summed by UpdateDataList and read by UpdateStatusBar, so the status total is
		/// only as fresh as the last list rebuild.
		/// </summary>
		private static ulong totalSize = 0;

		/// <summary>
		/// Reset by ThreadReadDir, raised by AddGame after each successful insert and reported by
		/// DoneReading.
		/// </summary>
		private static short GamesAdded = 0;							// total game added.

		private static string ConnectionString;
		/// <summary>
		/// One shared connection for all database work; opening it while it is already open throws,
		/// so each method opens it, runs its command and closes it before returning.
		/// </summary>
		private static OleDbConnection objConn;

		/// <summary>
		/// Sent to each client in the SERVER greeting.
		/// </summary>
		public string machineName = Dns.GetHostName();
		
		/// <summary>
		/// Listening socket; ToggleServer closes it to stop the accept loop.
		/// </summary>
		private Socket Server;											// list-transfer server
		/// <summary>
		/// Most recently accepted client socket, which each new listenclient thread copies when it
		/// starts.
		/// </summary>
		private Socket Client;			
		/// <summary>
		/// cClient points at the same socket once Connect succeeds.
		/// </summary>
		private Socket cServer = null;									// list-transfer client
		private Socket cClient = null;
		/// <summary>
		/// Tokens of the last command received, written by both the server and the client receive
		/// loops.
		/// </summary>
		private string[] cmdList = null;							
		/// <summary>
		/// The only file IsSharedFile lets a client fetch.
		/// </summary>
		private string shared_file_name = "games.mdb";					
		/// <summary>
		/// Filled from the server's LISTSIZE reply, echoed back in the GET and BEGINSEND commands,
		/// and parsed by CLIENT_DOWNLOADING as the byte count to receive.
		/// </summary>
		private string shared_file_path = "";							
		private string shared_file_size = "1";							
		private string login_client_machine;							
		/// <summary>
		/// Taken from the server's SERVER greeting and used to name the downloaded list file.
		/// </summary>
		private string RemoteName;												
		private Thread serverThread;
		private Thread clientThread;
		/// <summary>
		/// Raised on each accepted connection and lowered only when a client sends
		/// CLIENT_DISCONNECTING.
		/// </summary>
		private int TotalClientsConnected = 0;

		private static string LogFile = "xbt.log";							// file to write activity into

		/// <summary>
		/// renameXBE_Click reads it after each rename dialog closes; LaunchRenameXBE clears it when
		/// the dialog is cancelled or aborted, which makes the caller skip that game.
		/// </summary>
		public string RenameTo = "";										// this string holds 'rename to' variable, used by XBE renaming function.

		/// <summary>
		/// Holds database IDs rather than list positions, so a game stays checked after a refresh
		/// reorders the list.
		/// </summary>
		private static short [] keepChecked;								// used to keep what's checked during query refreshes/re-size.

		public string ConnectToAddr = null;									// remote address, used by List-Transfer client.
		public string ConnectToPort = "7700";								// remote port (do I need to say?)
		/// <summary>
		/// Cleared before the connect dialog opens; butConnect_Click only starts a transfer when it
		/// is true afterwards.
		/// </summary>
		public bool GetList = false;										// true if we are connecting and getting games list.

		/// <summary>
		/// Setting the combo boxes in ReadFromIni fires their change handlers, which call
		/// UpdateInfo; this flag makes those early calls return until the constructor finishes.
		/// </summary>
		private bool FullyLoaded = false;									// operations can't be performed until the UI thread is fully loaded.
		private bool ServerOn = true;										// true if server should start up with XBThingy
		/// <summary>
		/// Set when BEGINSEND clears the Checked column so the sent database carries no selections;
		/// FILEOK or a transfer error then writes the form's checks back.
		/// </summary>
		private bool ResetChecked = false;									// if we've just sent the games.mdb file to a client, reset all checked.

		/// <summary>
		/// Names of listDT columns, saved in the ini Exporting section and used as column keys by
		/// both exporters.
		/// </summary>
		public string[] ExportInfo = null;									// what to export in a spreadsheet
		public bool PromptOnDupe = true;									// prompt if game we're adding is already in db?
		public bool EnableLogging = true;									// enable logging to xbt.log?
		public string ServerPort = "7700";									// the server port

		// ------ Excel Variables -------
		private Excel.Application m_objExcel = null;
		private Excel.Workbooks m_objBooks = null;
		private Excel._Workbook m_objBook = null;
		private Excel.Sheets m_objSheets = null;
		private Excel._Worksheet m_objSheet = null;
		/// <summary>
		/// Passed for every optional COM parameter of the spreadsheet calls.
		/// </summary>
		private object m_objOpt = System.Reflection.Missing.Value;

		private DirectoryBrowser dirBrowse = new DirectoryBrowser();		// folder picker used when searching for games

		// ------ Menu/UI Objects -------
		private System.Windows.Forms.StatusBar numGames;
	    private System.Windows.Forms.CheckedListBox listGames;
		private System.Windows.Forms.Button SelectAll;
		private System.Windows.Forms.Button DeselectAll;
		private System.Windows.Forms.Button InvertChecked;
		public System.Windows.Forms.Button RemoveChecked;
		private System.Windows.Forms.GroupBox groupSorting;
		private System.Windows.Forms.GroupBox groupDirection;
		private System.Windows.Forms.GroupBox groupSize;
		public System.Windows.Forms.Button AddDir;
		public System.Windows.Forms.Button DeleteChecked;
		private System.Windows.Forms.Button butConnect;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem22;
		public System.Windows.Forms.StatusBarPanel MainPanel;
		public System.Windows.Forms.StatusBarPanel ServerPanel;
		private System.Windows.Forms.MenuItem menuItem26;
		private System.Windows.Forms.MenuItem FileMenu;
		private System.Windows.Forms.MenuItem FileOptions;
		private System.Windows.Forms.MenuItem FileConnectTo;
		private System.Windows.Forms.MenuItem FileExit;
		private System.Windows.Forms.MenuItem ViewMenu;
		private System.Windows.Forms.MenuItem ViewMyList;
		private System.Windows.Forms.MenuItem ViewDownloaded;
		private System.Windows.Forms.MenuItem ViewOpacity;
		private System.Windows.Forms.MenuItem HelpMenu;
		private System.Windows.Forms.MenuItem HelpAbout;
		private System.Windows.Forms.MenuItem FileExportTo;
		private System.Windows.Forms.MenuItem ExportExcel;
		private System.Windows.Forms.MenuItem ExportHTML;
		private System.Windows.Forms.MenuItem FilePrint;
		private System.Windows.Forms.MenuItem Opacity100;
		private System.Windows.Forms.MenuItem Opacity90;
		private System.Windows.Forms.MenuItem Opacity80;
		private System.Windows.Forms.MenuItem Opacity70;
		private System.Windows.Forms.MenuItem Opacity60;
		private System.Windows.Forms.MenuItem Opacity50;
		private System.Windows.Forms.MenuItem Opacity40;
		private System.Windows.Forms.MenuItem Opacity30;
		private System.Windows.Forms.MenuItem Opacity20;
		private System.Windows.Forms.MenuItem Opacity10;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem ContextExit;
		private System.Windows.Forms.MenuItem ContextShow;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.Button renameXBE;
		private System.Windows.Forms.CheckBox searchSubDirs;
		private System.Windows.Forms.Button renameDirs;
		private System.Windows.Forms.ContextMenu whatsThis;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds the window, checks that the database can be opened, then loads settings and data;
		/// the order matters because each step reads state set by the one before it.
		/// </summary>
		public XBTForm()
		{
			InitializeComponent();

			// The icon file is loaded by relative path, so the working directory must contain it.
			Icon = new Icon("xbt.ico");
			XBTray.Icon = new Icon("xbt.ico");

			SetConnectionString();							// init the global db 'connection' string

			// A trial open and close; if the provider or file cannot be opened, the MDAC dialog is
			// shown modally before startup goes on.
			try
			{
				objConn.Open();
				objConn.Close();
			}
			catch
			{
				MDAC mdac = new MDAC();
				mdac.ShowDialog(this);
			}

			// Only adds the listDT columns here; the UpdateInfo call inside returns at once
			// because FullyLoaded is still false.
			InitDB();										// init previously added games database
			// Must follow InitializeComponent, since it sets the combo boxes and tray icon, and
			// precede ToggleServer, since it supplies ServerOn and ServerPort.
			ReadFromIni();									// read from the ini file to see if we are sorting, exporting, etc
			GetForm.theform = this;							// set public form to this

			Log("XBThingy v"+Version+" started ("+DateTime.Now.ToString()+")");
															// date logged	
			Log("Database initialized ("+DateTime.Now.ToString()+")");
															// note in log
			MainPanel.Text = "List diplayed: local";
															// note in the statusbar we are displaying local list
			Server = Client = cServer = cClient = null;		// invalidate any open sockets

			ToggleServer(ServerOn);							// Start up the server (if the ini file specified it)

			// finally, update the [total] game count in the statusbar
			FullyLoaded = true;								// so we can prevent premature 'updateinfo's from running
			UpdateInfo();									// update total info box
			// Runs after UpdateInfo because it indexes the listDT rows and list items that call
			// creates.
			SetChecked();									// Set databse's checked items to form's checked items
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Guards against a second pass so the ini write and the check save happen only once.
			if (IsDisposed) return;
			// Written before the server is stopped, so EnableServer records whether it was running
			// at shutdown.
			WriteIni();
			// Needs listGames and listDT still populated, so it runs before the controls are
			// disposed.
			SaveChecked();
			ToggleServer(false);
			if (cServer != null) cServer.Close();
			Log("XBThingy shutting down... ("+DateTime.Now.ToString()+")");
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Jet provider string; an empty or null GameList concatenates as nothing, so the default
		/// name is appended, e.g. null gives Data Source=games.mdb.
		/// </summary>
		public void SetConnectionString()
		{
			ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+GameList;
			
			if (GameList == null || GameList == "")
				ConnectionString += "games.mdb";			// no list selected, default to main database.
				
			objConn = new OleDbConnection(ConnectionString);
		}

		private void InitDB()
		{
			// Add with only a name makes string-typed columns, so later code converts cell text
			// with Convert before comparing or adding numbers.
			listDT.Columns.Add("ID");				// -- SQL id
			listDT.Columns.Add("DirName");			// -- directory name as it appears on the drive. May be different than GameName if, for example, it's a .ISO or the actual directory
													//		on the drive has been renamed
			listDT.Columns.Add("GameName");			// -- as it appears on the XBE (xbox executable) file
			listDT.Columns.Add("GameSize");			// -- size of game
			listDT.Columns.Add("FullDir");			// -- the directory/iso where the files are located (where default.xbe exists)
			listDT.Columns.Add("Type");				// -- is it a ISO or XBE? (0 = ISO, 1 = XBE)
			listDT.Columns.Add("FileName");			// -- if it's an ISO, the iso's file name

			listDT.Columns.Add("Checked");				// - bool
			// Position of the row, and of its item in listGames, filled by UpdateDataList.
			listDT.Columns.Add("Index");				// - int

			UpdateInfo();
		}

		/// <summary>
		/// Designer-style layout that creates the menus, buttons, combo boxes and list box and
		/// wires each to its Click or SelectedIndexChanged handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.FileMenu = new System.Windows.Forms.MenuItem();
			this.FileOptions = new System.Windows.Forms.MenuItem();
			this.FileConnectTo = new System.Windows.Forms.MenuItem();
			this.menuItem26 = new System.Windows.Forms.MenuItem();
			this.FileExportTo = new System.Windows.Forms.MenuItem();
			this.ExportExcel = new System.Windows.Forms.MenuItem();
			this.ExportHTML = new System.Windows.Forms.MenuItem();
			this.FilePrint = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.FileExit = new System.Windows.Forms.MenuItem();
			this.ViewMenu = new System.Windows.Forms.MenuItem();
			this.ViewMyList = new System.Windows.Forms.MenuItem();
			this.ViewDownloaded = new System.Windows.Forms.MenuItem();
			this.menuItem22 = new System.Windows.Forms.MenuItem();
			this.ViewOpacity = new System.Windows.Forms.MenuItem();
			this.Opacity100 = new System.Windows.Forms.MenuItem();
			this.Opacity90 = new System.Windows.Forms.MenuItem();
			this.Opacity80 = new System.Windows.Forms.MenuItem();
			this.Opacity70 = new System.Windows.Forms.MenuItem();
			this.Opacity60 = new System.Windows.Forms.MenuItem();
			this.Opacity50 = new System.Windows.Forms.MenuItem();
			this.Opacity40 = new System.Windows.Forms.MenuItem();
			this.Opacity30 = new System.Windows.Forms.MenuItem();
			this.Opacity20 = new System.Windows.Forms.MenuItem();
			this.Opacity10 = new System.Windows.Forms.MenuItem();
			this.HelpMenu = new System.Windows.Forms.MenuItem();
			this.HelpAbout = new System.Windows.Forms.MenuItem();
			this.XBTray = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.ContextShow = new System.Windows.Forms.MenuItem();
			this.ContextExit = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.MainPanel = new System.Windows.Forms.StatusBarPanel();
			this.ServerPanel = new System.Windows.Forms.StatusBarPanel();
			this.AddDir = new System.Windows.Forms.Button();
			this.numGames = new System.Windows.Forms.StatusBar();
			this.listGames = new System.Windows.Forms.CheckedListBox();
			this.SelectAll = new System.Windows.Forms.Button();
			this.DeselectAll = new System.Windows.Forms.Button();
			this.InvertChecked = new System.Windows.Forms.Button();
			this.RemoveChecked = new System.Windows.Forms.Button();
			this.groupSorting = new System.Windows.Forms.GroupBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.groupDirection = new System.Windows.Forms.GroupBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.groupSize = new System.Windows.Forms.GroupBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.DeleteChecked = new System.Windows.Forms.Button();
			this.butConnect = new System.Windows.Forms.Button();
			this.renameXBE = new System.Windows.Forms.Button();
			this.searchSubDirs = new System.Windows.Forms.CheckBox();
			this.renameDirs = new System.Windows.Forms.Button();
			this.whatsThis = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.MainPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ServerPanel)).BeginInit();
			this.groupSorting.SuspendLayout();
			this.groupDirection.SuspendLayout();
			this.groupSize.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.FileMenu,
																					  this.ViewMenu,
																					  this.HelpMenu});
			// 
			// FileMenu
			// 
			this.FileMenu.Index = 0;
			this.FileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.FileOptions,
																					 this.FileConnectTo,
																					 this.menuItem26,
																					 this.FileExportTo,
																					 this.FilePrint,
																					 this.menuItem8,
																					 this.FileExit});
			this.FileMenu.Text = "&File";
			// 
			// FileOptions
			// 
			this.FileOptions.Index = 0;
			this.FileOptions.Text = "&Options...";
			this.FileOptions.Click += new System.EventHandler(this.FileOptions_Click);
			// 
			// FileConnectTo
			// 
			this.FileConnectTo.Index = 1;
			this.FileConnectTo.Text = "&Connect To...";
			this.FileConnectTo.Click += new System.EventHandler(this.butConnect_Click);
			// 
			// menuItem26
			// 
			this.menuItem26.Index = 2;
			this.menuItem26.Text = "-";
			// 
			// FileExportTo
			// 
			this.FileExportTo.Index = 3;
			this.FileExportTo.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.ExportExcel,
																						 this.ExportHTML});
			this.FileExportTo.Text = "&Export to";
			// 
			// ExportExcel
			// 
			this.ExportExcel.Index = 0;
			this.ExportExcel.Text = "&Excel sheet";
			this.ExportExcel.Click += new System.EventHandler(this.ExportExcel_Click);
			// 
			// ExportHTML
			// 
			this.ExportHTML.Index = 1;
			this.ExportHTML.Text = "&HTML";
			this.ExportHTML.Click += new System.EventHandler(this.ExportHTML_Click);
			// 
			// FilePrint
			// 
			this.FilePrint.Enabled = false;
			this.FilePrint.Index = 4;
			this.FilePrint.Text = "&Print";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 5;
			this.menuItem8.Text = "-";
			// 
			// FileExit
			// 
			this.FileExit.Index = 6;
			this.FileExit.Text = "E&xit";
			this.FileExit.Click += new System.EventHandler(this.FileExit_Click);
			// 
			// ViewMenu
			// 
			this.ViewMenu.Index = 1;
			this.ViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.ViewMyList,
																					 this.ViewDownloaded,
																					 this.menuItem22,
																					 this.ViewOpacity});
			this.ViewMenu.Text = "&View";
			// 
			// ViewMyList
			// 
			this.ViewMyList.Index = 0;
			this.ViewMyList.Text = "&My List";
			this.ViewMyList.Click += new System.EventHandler(this.ViewMyList_Click);
			// 
			// ViewDownloaded
			// 
			this.ViewDownloaded.Index = 1;
			this.ViewDownloaded.Text = "My &Downloaded Lists...";
			this.ViewDownloaded.Click += new System.EventHandler(this.ViewDownloaded_Click);
			// 
			// menuItem22
			// 
			this.menuItem22.Index = 2;
			this.menuItem22.Text = "-";
			// 
			// ViewOpacity
			// 
			this.ViewOpacity.Index = 3;
			this.ViewOpacity.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.Opacity100,
																						 this.Opacity90,
																						 this.Opacity80,
																						 this.Opacity70,
																						 this.Opacity60,
																						 this.Opacity50,
																						 this.Opacity40,
																						 this.Opacity30,
																						 this.Opacity20,
																						 this.Opacity10});
			this.ViewOpacity.Text = "&Opacity";
			// 
			// Opacity100
			// 
			this.Opacity100.Index = 0;
			this.Opacity100.Text = "100%";
			this.Opacity100.Click += new System.EventHandler(this.Opacity100_Click);
			// 
			// Opacity90
			// 
			this.Opacity90.Index = 1;
			this.Opacity90.Text = "90%";
			this.Opacity90.Click += new System.EventHandler(this.Opacity90_Click);
			// 
			// Opacity80
			// 
			this.Opacity80.Index = 2;
			this.Opacity80.Text = "80%";
			this.Opacity80.Click += new System.EventHandler(this.Opacity80_Click);
			// 
			// Opacity70
			// 
			this.Opacity70.Index = 3;
			this.Opacity70.Text = "70%";
			this.Opacity70.Click += new System.EventHandler(this.Opacity70_Click);
			// 
			// Opacity60
			// 
			this.Opacity60.Index = 4;
			this.Opacity60.Text = "60%";
			this.Opacity60.Click += new System.EventHandler(this.Opacity60_Click);
			// 
			// Opacity50
			// 
			this.Opacity50.Index = 5;
			this.Opacity50.Text = "50%";
			this.Opacity50.Click += new System.EventHandler(this.Opacity50_Click);
			// 
			// Opacity40
			// 
			this.Opacity40.Index = 6;
			this.Opacity40.Text = "40%";
			this.Opacity40.Click += new System.EventHandler(this.Opacity40_Click);
			// 
			// Opacity30
			// 
			this.Opacity30.Index = 7;
			this.Opacity30.Text = "30%";
			this.Opacity30.Click += new System.EventHandler(this.Opacity30_Click);
			// 
			// Opacity20
			// 
			this.Opacity20.Index = 8;
			this.Opacity20.Text = "20%";
			this.Opacity20.Click += new System.EventHandler(this.Opacity20_Click);
			// 
			// Opacity10
			// 
			this.Opacity10.Index = 9;
			this.Opacity10.Text = "10%";
			this.Opacity10.Click += new System.EventHandler(this.Opacity10_Click);
			// 
			// HelpMenu
			// 
			this.HelpMenu.Index = 2;
			this.HelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.HelpAbout});
			this.HelpMenu.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.HelpMenu.Text = "&Help";
			// 
			// HelpAbout
			// 
			this.HelpAbout.Index = 0;
			this.HelpAbout.Text = "&About";
			this.HelpAbout.Click += new System.EventHandler(this.HelpAbout_Click);
			// 
			// XBTray
			// 
			this.XBTray.ContextMenu = this.contextMenu1;
			this.XBTray.Text = "";
			this.XBTray.DoubleClick += new System.EventHandler(this.XBTray_DoubleClick);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.ContextShow,
																						 this.ContextExit});
			// 
			// ContextShow
			// 
			this.ContextShow.Index = 0;
			this.ContextShow.Text = "&Show XBThingy";
			this.ContextShow.Click += new System.EventHandler(this.ContextShow_Click);
			// 
			// ContextExit
			// 
			this.ContextExit.Index = 1;
			this.ContextExit.Text = "E&xit";
			this.ContextExit.Click += new System.EventHandler(this.ContextExit_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 353);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.MainPanel,
																						  this.ServerPanel});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(512, 16);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 0;
			// 
			// MainPanel
			// 
			this.MainPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.MainPanel.Width = 10;
			// 
			// ServerPanel
			// 
			this.ServerPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.ServerPanel.Width = 10;
			// 
			// AddDir
			// 
			this.AddDir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AddDir.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AddDir.Location = new System.Drawing.Point(384, 254);
			this.AddDir.Name = "AddDir";
			this.AddDir.Size = new System.Drawing.Size(120, 18);
			this.AddDir.TabIndex = 2;
			this.AddDir.Text = "S&earch a directory";
			this.AddDir.Click += new System.EventHandler(this.AddDir_Click);
			// 
			// numGames
			// 
			this.numGames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.numGames.Dock = System.Windows.Forms.DockStyle.None;
			this.numGames.Location = new System.Drawing.Point(0, 331);
			this.numGames.Name = "numGames";
			this.numGames.Size = new System.Drawing.Size(528, 22);
			this.numGames.TabIndex = 8;
			// 
			// listGames
			// 
			this.listGames.Anchor = (((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listGames.CheckOnClick = true;
			this.listGames.ColumnWidth = 200;
			this.listGames.HorizontalScrollbar = true;
			this.listGames.Name = "listGames";
			this.listGames.ScrollAlwaysVisible = true;
			this.listGames.Size = new System.Drawing.Size(381, 334);
			this.listGames.TabIndex = 9;
			this.listGames.SelectedIndexChanged += new System.EventHandler(this.listGames_SelectedIndexChanged);
			// 
			// SelectAll
			// 
			this.SelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.SelectAll.BackColor = System.Drawing.SystemColors.Control;
			this.SelectAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.SelectAll.Location = new System.Drawing.Point(384, 152);
			this.SelectAll.Name = "SelectAll";
			this.SelectAll.Size = new System.Drawing.Size(120, 18);
			this.SelectAll.TabIndex = 10;
			this.SelectAll.Text = "&Select All";
			this.SelectAll.Click += new System.EventHandler(this.SelectAll_Click);
			// 
			// DeselectAll
			// 
			this.DeselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.DeselectAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.DeselectAll.Location = new System.Drawing.Point(384, 169);
			this.DeselectAll.Name = "DeselectAll";
			this.DeselectAll.Size = new System.Drawing.Size(120, 18);
			this.DeselectAll.TabIndex = 11;
			this.DeselectAll.Text = "&Deselect All";
			this.DeselectAll.Click += new System.EventHandler(this.DeselectAll_Click);
			// 
			// InvertChecked
			// 
			this.InvertChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.InvertChecked.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.InvertChecked.Location = new System.Drawing.Point(384, 186);
			this.InvertChecked.Name = "InvertChecked";
			this.InvertChecked.Size = new System.Drawing.Size(120, 18);
			this.InvertChecked.TabIndex = 12;
			this.InvertChecked.Text = "&Invert Checked";
			this.InvertChecked.Click += new System.EventHandler(this.InvertChecked_Click);
			// 
			// RemoveChecked
			// 
			this.RemoveChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.RemoveChecked.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RemoveChecked.Location = new System.Drawing.Point(384, 203);
			this.RemoveChecked.Name = "RemoveChecked";
			this.RemoveChecked.Size = new System.Drawing.Size(120, 18);
			this.RemoveChecked.TabIndex = 13;
			this.RemoveChecked.Text = "&Remove Checked";
			this.RemoveChecked.Click += new System.EventHandler(this.RemoveChecked_Click);
			// 
			// groupSorting
			// 
			this.groupSorting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupSorting.BackColor = System.Drawing.SystemColors.Control;
			this.groupSorting.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.comboBox1});
			this.groupSorting.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupSorting.Location = new System.Drawing.Point(384, 0);
			this.groupSorting.Name = "groupSorting";
			this.groupSorting.Size = new System.Drawing.Size(120, 48);
			this.groupSorting.TabIndex = 15;
			this.groupSorting.TabStop = false;
			this.groupSorting.Text = "Sort by...";
			// 
			// comboBox1
			// 
			this.comboBox1.Items.AddRange(new System.Object[] {
																  "Name",
																  "Size",
																  "Location"});
			this.comboBox1.Location = new System.Drawing.Point(8, 16);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(104, 21);
			this.comboBox1.TabIndex = 19;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// groupDirection
			// 
			this.groupDirection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupDirection.BackColor = System.Drawing.SystemColors.Control;
			this.groupDirection.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.comboBox2});
			this.groupDirection.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupDirection.Location = new System.Drawing.Point(384, 48);
			this.groupDirection.Name = "groupDirection";
			this.groupDirection.Size = new System.Drawing.Size(120, 48);
			this.groupDirection.TabIndex = 16;
			this.groupDirection.TabStop = false;
			this.groupDirection.Text = "Direction";
			// 
			// comboBox2
			// 
			this.comboBox2.Items.AddRange(new System.Object[] {
																  "Ascending",
																  "Descending"});
			this.comboBox2.Location = new System.Drawing.Point(8, 16);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(104, 21);
			this.comboBox2.TabIndex = 20;
			this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
			// 
			// groupSize
			// 
			this.groupSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupSize.BackColor = System.Drawing.SystemColors.Control;
			this.groupSize.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.comboBox3});
			this.groupSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupSize.Location = new System.Drawing.Point(384, 96);
			this.groupSize.Name = "groupSize";
			this.groupSize.Size = new System.Drawing.Size(120, 48);
			this.groupSize.TabIndex = 17;
			this.groupSize.TabStop = false;
			this.groupSize.Text = "Size Units";
			// 
			// comboBox3
			// 
			this.comboBox3.Items.AddRange(new System.Object[] {
																  "GigaBytes (GB)",
																  "MegaBytes (MB)",
																  "KiloBytes (KB)"});
			this.comboBox3.Location = new System.Drawing.Point(8, 16);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(104, 21);
			this.comboBox3.TabIndex = 21;
			this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_SelectedIndexChanged);
			// 
			// DeleteChecked
			// 
			this.DeleteChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.DeleteChecked.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.DeleteChecked.Location = new System.Drawing.Point(384, 220);
			this.DeleteChecked.Name = "DeleteChecked";
			this.DeleteChecked.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.DeleteChecked.Size = new System.Drawing.Size(120, 18);
			this.DeleteChecked.TabIndex = 14;
			this.DeleteChecked.Text = "&Delete Checked";
			this.DeleteChecked.Click += new System.EventHandler(this.DeleteChecked_Click);
			// 
			// butConnect
			// 
			this.butConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butConnect.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.butConnect.Location = new System.Drawing.Point(384, 237);
			this.butConnect.Name = "butConnect";
			this.butConnect.Size = new System.Drawing.Size(120, 18);
			this.butConnect.TabIndex = 18;
			this.butConnect.Text = "&Connect to...";
			this.butConnect.Click += new System.EventHandler(this.butConnect_Click);
			// 
			// renameXBE
			// 
			this.renameXBE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.renameXBE.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.renameXBE.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.renameXBE.Location = new System.Drawing.Point(384, 296);
			this.renameXBE.Name = "renameXBE";
			this.renameXBE.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.renameXBE.Size = new System.Drawing.Size(120, 18);
			this.renameXBE.TabIndex = 19;
			this.renameXBE.Text = "Rename &XBE(s)";
			this.renameXBE.Click += new System.EventHandler(this.renameXBE_Click);
			// 
			// searchSubDirs
			// 
			this.searchSubDirs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.searchSubDirs.Checked = true;
			this.searchSubDirs.CheckState = System.Windows.Forms.CheckState.Checked;
			this.searchSubDirs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.searchSubDirs.Location = new System.Drawing.Point(384, 272);
			this.searchSubDirs.Name = "searchSubDirs";
			this.searchSubDirs.Size = new System.Drawing.Size(136, 16);
			this.searchSubDirs.TabIndex = 20;
			this.searchSubDirs.Text = "Search subdirs";
			// 
			// renameDirs
			// 
			this.renameDirs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.renameDirs.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.renameDirs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.renameDirs.Location = new System.Drawing.Point(384, 313);
			this.renameDirs.Name = "renameDirs";
			this.renameDirs.Size = new System.Drawing.Size(120, 18);
			this.renameDirs.TabIndex = 21;
			this.renameDirs.Text = "Rename &Dir(s)";
			this.renameDirs.Click += new System.EventHandler(this.renameDirs_Click);
			// 
			// whatsThis
			// 
			this.whatsThis.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "What\'s this?";
			// 
			// XBTForm
			// 
			this.AcceptButton = this.AddDir;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 369);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.renameDirs,
																		  this.searchSubDirs,
																		  this.renameXBE,
																		  this.butConnect,
																		  this.DeleteChecked,
																		  this.groupSize,
																		  this.groupDirection,
																		  this.groupSorting,
																		  this.RemoveChecked,
																		  this.InvertChecked,
																		  this.DeselectAll,
																		  this.SelectAll,
																		  this.AddDir,
																		  this.numGames,
																		  this.statusBar1,
																		  this.listGames});
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(425, 400);
			this.Name = "XBTForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "XBThingy!";
			this.TransparencyKey = System.Drawing.Color.Magenta;
			this.Resize += new System.EventHandler(this.XBTForm_Resize);
			((System.ComponentModel.ISupportInitialize)(this.MainPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ServerPanel)).EndInit();
			this.groupSorting.ResumeLayout(false);
			this.groupDirection.ResumeLayout(false);
			this.groupSize.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The single-threaded apartment is required by the Windows Forms message loop and by the
		/// COM spreadsheet calls.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The running process is itself in this list, so more than one entry means another
			// copy is already open.
			System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("XBT");
			if (processes.Length > 1)
			{
				MessageBox.Show("XBThingy! is already running.", sError);
				return;
			}
			else if (!File.Exists("games.mdb"))
			{
				// The database is looked up relative to the working directory, the same way the
				// connection string names it.
				MessageBox.Show("Cannot find games database (games.mdb). Please place it in the same directory as the executable.", sError);
				return;
			}
			else
				Application.Run(new XBTForm());
		}

		/// <summary>
		/// Opens the log in append mode and closes it on every call, so each line reaches disk at
		/// once; with EnableLogging off nothing is written.
		/// </summary>
		public void Log(string logstr)
		{
			if (!this.EnableLogging)
				return;
			
			FileStream fs = new FileStream(LogFile, FileMode.Append, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.WriteLine(logstr);
			sw.Close();
			fs.Close();
		}

		/// <summary>
		/// Brings back a window that XBTForm_Resize hid when it was minimized.
		/// </summary>
		private void XBTray_DoubleClick(object sender, System.EventArgs e)
		{
			Show();
			WindowState = FormWindowState.Normal;
			BringToFront();
			Activate();
		}

		/// <summary>
		/// Resets every row's Checked to 0, then sets 1 for each checked item using the ID in its
		/// listDT row, so listGames and listDT must match when it runs.
		/// </summary>
		private void SaveChecked()
		{							// Set the database checking to the state of the form's checked items
			objConn.Open();

			OleDbCommand com = new OleDbCommand("UPDATE games SET Checked=0", objConn);
			com.ExecuteNonQuery();		// first reset everything in the databse to 'false'
			
			com.Dispose();

			foreach (int i in listGames.CheckedIndices)
			{														// loop through checked indices and set the database
				com = new OleDbCommand("UPDATE games SET Checked=1 WHERE id=" + listDT.Rows[i]["ID"].ToString(), objConn);
				com.ExecuteNonQuery();
				com.Dispose();
			}

			objConn.Close();
		}

		/// <summary>
		/// Reads each row's stored Checked value into listDT through GetRowID, then applies that
		/// column to the list box by each row's Index.
		/// </summary>
		private void SetChecked()
		{								// Set the form's checked items to the state of the database's checked items
			objConn.Open();

			string query = "SELECT id,Checked FROM games ORDER BY " + SortBy + " " + AscDesc;
			OleDbCommand com = new OleDbCommand(query, objConn);

			OleDbDataReader dr = null;
			try
			{
				dr = com.ExecuteReader();
			}
			catch(Exception e)
			{
				MessageBox.Show("SetChecked: " + e.Message, sError);
				objConn.Close();
				return;
			}

			while (dr.Read())
			{
				// GetRowID returns the Index cell, which equals the row's position, so it serves
				// as the row number here.
				listDT.Rows[GetRowID(Convert.ToInt32(dr.GetValue(0)))]["Checked"] = dr.GetValue(1);
			}

			dr.Close();
			com.Dispose();

			foreach (DataRow dat in listDT.Rows)
			{
				// Only a value whose text is exactly 1 checks the item; a row not touched by the
				// query above keeps an empty cell and stays unchecked.
				listGames.SetItemChecked(Convert.ToInt32(dat["Index"]), dat["Checked"].ToString() == "1");
			}

			objConn.Close();
		}

		/// <summary>
		/// Linear search of listDT for the row with this database ID, returning its Index, or -1
		/// when none matches.
		/// </summary>
		private int GetRowID(int id)
		{								// used by the checking function when moving through the db rows..
			foreach (DataRow dat in listDT.Rows)
			{
				if (Convert.ToInt32(dat["ID"]) == id) 
					return Convert.ToInt32(dat["Index"]);
			}

			return -1;
		}

		private void WriteIni()
		{
			// FileMode.Create truncates, so the whole ini file is rewritten from the current state
			// on each call.
			FileStream fs = new FileStream("xbt.ini", FileMode.Create, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);

			sw.WriteLine("[XBThingy INI version 1.0]");
			sw.WriteLine("");

			sw.WriteLine("[General]");
			sw.WriteLine("NotifyOnDupe="+PromptOnDupe.ToString());
			sw.WriteLine("ShowInTaskbar="+ShowInTaskbar.ToString());
			sw.WriteLine("ShowInSysTray="+XBTray.Visible);
			sw.WriteLine("Logging="+EnableLogging.ToString());
			// Written with one decimal place and read back through SetOpacity, which clamps it to
			// the range 0.1 to 1.
			sw.WriteLine("Opacity="+String.Format("{0:0.0}", this.Opacity));
			sw.WriteLine("");

			sw.WriteLine("[Connectivity]");
			sw.WriteLine("EnableServer="+ServerIsUp().ToString());
			sw.WriteLine("ServerPort="+ServerPort);
			sw.WriteLine("MachineName="+machineName);
			sw.WriteLine("LastClientIP="+ConnectToAddr);
			sw.WriteLine("LastClientPort="+ConnectToPort);
			sw.WriteLine("");

			sw.WriteLine("[Sorting]");
			sw.WriteLine("SortBy="+SortBy);
			sw.WriteLine("AscDesc="+AscDesc);
			sw.WriteLine("sizeAbbr="+sizeAbbr);

			// Each export column name goes on its own line with no equals sign, which ReadFromIni
			// relies on to tell them apart from keys.
			if (ExportInfo != null)
			{
				sw.WriteLine("");
				sw.WriteLine("[Exporting]");
			
				foreach (string sExpt in ExportInfo)
				{
					sw.WriteLine(sExpt);
				}
			}

			sw.Close();
			fs.Close();
		}						

		/// <summary>
		/// Parses xbt.ini line by line, remembering the last section header and applying each known
		/// key of that section; unknown keys are ignored.
		/// </summary>
		private void ReadFromIni()
		{
			if (!File.Exists("xbt.ini"))
				return;				// if the ini doesn't exist, it will be created when form closes (WriteIni())

			FileStream fs = new FileStream("xbt.ini", FileMode.Open, FileAccess.Read);
			StreamReader sr = new StreamReader(fs);

			string tempLine;
			String[] line;
			string currentSection = "";
			string[] values = new string[6];
			int numValues = 0;

			while ((tempLine = sr.ReadLine()) != null)
			{
				if (tempLine == "") continue;

				// Splitting on '=' turns ServerPort=7700 into two parts; bare lines in the
				// Exporting section give a single part.
				line = tempLine.Split('=');
				// A header line selects the section; an unrecognised header leaves the previous
				// section in force, and the version header is skipped entirely.
				if (line[0][0] == '[')
				{
					if (line[0].StartsWith("[XBThingy"))
						continue;

					if (line[0] == "[General]")						// used to separate sections of the xbt.ini 
						currentSection = "General";
					else if (line[0] == "[Connectivity]")
						currentSection = "Connectivity";
					else if (line[0] == "[Sorting]")
						currentSection = "Sorting";
					else if (line[0] == "[Exporting]")
						currentSection = "Exporting";
				}

				// A header line also falls through to here, but its text matches no key, so it
				// changes nothing.
				if (currentSection == "General")
				{
					if (line[0] == "NotifyOnDupe")
						PromptOnDupe = Convert.ToBoolean((line[1] == "False" || line[1] == "True") ? line[1] : "True");
					else if (line[0] == "ShowInTaskbar")
						ShowInTaskbar = Convert.ToBoolean((line[1] == "False" || line[1] == "True") ? line[1] : "True");
					else if (line[0] == "ShowInSysTray")
						XBTray.Visible = Convert.ToBoolean((line[1] == "False" || line[1] == "True") ? line[1] : "False");
					else if (line[0] == "Logging")
						EnableLogging = Convert.ToBoolean((line[1] == "False" || line[1] == "True") ? line[1] : "True");
					else if (line[0] == "Opacity")
						SetOpacity(Convert.ToDouble(line[1]));
				}
				else if (currentSection == "Connectivity")
				{
					if (line[0] == "EnableServer")
						ServerOn = Convert.ToBoolean((line[1] == "False" || line[1] == "True") ? line[1] : "True");
					else if (line[0] == "ServerPort")
						ServerPort = line[1];
					else if (line[0] == "MachineName")
						// not needed, since this is always the local computer
						machineName = line[1];
					else if (line[0] == "LastClientIP")
						ConnectToAddr = line[1];
					else if (line[0] == "LastClientPort")
						ConnectToPort = line[1];
				}
				else if (currentSection == "Sorting")
				{
					// Setting SelectedIndex fires comboBox1's handler, which also sets SortBy and
					// calls UpdateInfo, a no-op until FullyLoaded.
					if (line[0] == "SortBy")
					{
						switch (line[1])
						{
							case "GameName":
								comboBox1.SelectedIndex = 0;
								break;
							case "GameSize":
								comboBox1.SelectedIndex = 1;
								break;
							case "FullDir":
								comboBox1.SelectedIndex = 2;
								break;
							// An unknown value is replaced with GameName so only known column
							// names reach the ORDER BY clause.
							default:
								comboBox1.SelectedIndex = 0;
								line[1] = "GameName";
								break;
						}
						SortBy = line[1];			
					}
					else if (line[0] == "AscDesc")
					{
						switch (line[1])
						{
							case "ASC":
								comboBox2.SelectedIndex = 0;
								break;
							case "DESC":
								comboBox2.SelectedIndex = 1;
								break;
							default:
								comboBox2.SelectedIndex = 0;
								line[1] = "ASC";
								break;
						}
						AscDesc = line[1];
					}
					else if (line[0] == "sizeAbbr")
					{
						// comboBox3's change handler is what sets sizeUnits to match; this branch
						// only stores the letter.
						switch (line[1])
						{
							case "G":
								comboBox3.SelectedIndex = 0;
								break;
							case "M":
								comboBox3.SelectedIndex = 1;
								break;
							case "K":
								comboBox3.SelectedIndex = 2;
								break;
							default:
								comboBox3.SelectedIndex = 0;
								break;
						}
						sizeAbbr = line[1];						
					}
				}
				else if (currentSection == "Exporting")
				{
					// The Exporting header line itself is excluded; every other line here is one
					// column name, kept in file order.
					if (line[0] != "[Exporting]")
						values[numValues++] = line[0];
				}

			}
			sr.Close();
			fs.Close();

			// With no export names ExportInfo stays null, and both export handlers then return
			// without writing.
			if (numValues > 0)
			{
				ExportInfo = new string[numValues];

				for (int i=0; i<numValues; i++)
				{
					ExportInfo[i] = values[i];
				}
			}
		
			// A port outside 1024 to 65535 is replaced by 7700, e.g. 80 becomes 7700.
			if (ServerPort == null || Convert.ToInt32(ServerPort) < 1024 || Convert.ToInt32(ServerPort) > 65535)
				ServerPort = "7700";		// note: there is still no point in specifying a port 1024 or below,
		}							// as IANA only assigns ports beyond this value.

		private void FileExit_Click(object sender, System.EventArgs e)
		{									//		Exit
			Application.Exit();
		}

		private void HelpAbout_Click(object sender, System.EventArgs e)
		{									//		About
			help helpForm = new help();
			helpForm.ShowDialog(this);
		}

		private void FileOptions_Click(object sender, System.EventArgs e)
		{									//		Options
			options opts = new options();
			opts.ShowDialog(this);
		}

		private void ViewDownloaded_Click(object sender, System.EventArgs e)
		{									//		View My List(s)
			// The current list's checks live only in the list box, so they are stored before the
			// dialog; after OK they are reloaded from whatever database is then configured.
			SaveChecked();
			
			ViewLists lists = new ViewLists();
			if (lists.ShowDialog(this) == DialogResult.OK)
			{								// diplay a different list
				SetChecked();
			}
		}

		private void ViewMyList_Click(object sender, System.EventArgs e)
		{									// my list
			// Only acts when another list is shown: saves that list's checks, points the
			// connection at games.mdb, reloads, and re-enables the buttons that change the local
			// list.
			if (GameList != "games.mdb")
			{
				SaveChecked();
				
				GameList = "games.mdb";
				SetConnectionString();
				
				UpdateInfo();
				SetChecked();

				DeleteChecked.Enabled = true;
				RemoveChecked.Enabled = true;
				AddDir.Enabled = true;

				MainPanel.Text = "List diplayed: local";
			}
		}

		/// <summary>
		/// Clamps to the range 0.1 to 1, e.g. 1.5 becomes 1 and 0.05 becomes 0.1, then applies it;
		/// it always returns true.
		/// </summary>
		public bool SetOpacity(double opacity)
		{								// sets the opacity of the window
			if (opacity > 1)
				opacity = 1; 
			else if (opacity < .1)
				opacity = 0.1;

							// minimum 10%

			this.Opacity = opacity;
			return true;
		}

		private void Opacity100_Click(object sender, System.EventArgs e)
		{
			SetOpacity(1);
		}

		private void Opacity90_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.90);
		}

		private void Opacity80_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.80);
		}

		private void Opacity70_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.70);
		}

		private void Opacity60_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.60);
		}

		private void Opacity50_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.50);
		}

		private void Opacity40_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.40);
		}

		private void Opacity30_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.30);
		}

		private void Opacity20_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.20);
		}

		private void Opacity10_Click(object sender, System.EventArgs e)
		{
			SetOpacity(.10);
		}

		private void ContextExit_Click(object sender, System.EventArgs e)
		{
			XBTray_DoubleClick(sender, e);
			Application.Exit();
		}

		private void ContextShow_Click(object sender, System.EventArgs e)
		{
			XBTray_DoubleClick(sender, e);
		}

		/// <summary>
		/// Returns true when a row already has both this game name and this folder name, showing a
		/// notice over the working dialog if PromptOnDupe is on.
		/// </summary>
		private bool GameInDB(string DirName, string GameName)
		{						// check if this game exists in the database already.
			objConn.Open();

			string query = "SELECT id FROM games WHERE GameName=? AND DirName=?";	
															// select games where both (directory name AND Game Name) match the game passed in.

			OleDbCommand com = new OleDbCommand(query, objConn);
			// OLE DB binds ? placeholders by position, so GameName must be added before DirName;
			// double quotes become single quotes exactly as AddGame stores them, so names compare
			// equal.
			com.Parameters.AddWithValue("@GameName", GameName.Replace("\"", "'"));
			com.Parameters.AddWithValue("@DirName", DirName);
			OleDbDataReader dr = null;
			try
			{
				dr = com.ExecuteReader();
			}
			catch(Exception e)
			{
				MessageBox.Show("GameInDB: " + e.Message, sError);
				objConn.Close();
				return false;
			}

			if( dr == null )
			{	
				return false;							// should never happen since we are reading the field created when the db was built
			}

			// Any matching row counts as a duplicate.
			if(dr.Read())
			{
				if (PromptOnDupe)						// if prompting on dupe is on
					MessageBox.Show(WorkingForm.theform, "Game \""+ GameName + "\" already in database!", sError);
				
				dr.Close();
				objConn.Close();
				return true;							// the game was already in the database
			}

			dr.Close();
			objConn.Close();
			
			com.Dispose();

			return false;								// it wasn't there.
		}

		/// <summary>
		/// Linear search of the IDs that UpdateDataList saved before it cleared the list.
		/// </summary>
		private bool IsChecked(int i)
		{													// used when re-querying due to various arisings (add new game, connect somwhere, etc)
			foreach (short s in keepChecked)
			{
				if (s == i) return true;
			}
			return false;
		}


		// list transfer!

		private void butConnect_Click(object sender, System.EventArgs e)
		{	// Guide to list-transfer threads
			// master thread is 'Connect'
			//		-to make form working for connection
			//		-to start thread connecting client to server
			//		   started by ClistenClient when connected
			//		   from that it initiates download ('CLIENT_DOWNLOAD')
			// server client threads are Listencient

			ConnectTo connectForm = new ConnectTo();
			GetList = false;
			connectForm.ShowDialog(this);				// show connection dialog

			if (GetList && ConnectToAddr != null && ConnectToAddr != "")	
			{											// if valid connection

				// The working dialog runs modally on its own thread so this handler can keep
				// driving its progress bar; the 250 ms join gives that thread time to create the
				// dialog before WorkingForm.theform is used.
				Thread launchWorkingForm = new Thread(new ThreadStart(ThreadLaunchWorking));
				launchWorkingForm.Name = "Launch working form - list transfer";
				launchWorkingForm.Start();				// launch working form
				do{}while (!launchWorkingForm.IsAlive || launchWorkingForm.ThreadState == ThreadState.Unstarted);
				launchWorkingForm.Join(250);
							
				((working)WorkingForm.theform).label1.Text="Connecting to server...";

				// Connect runs on its own thread; every 50 ms the loop below advances the bar,
				// wrapping to Minimum when it reaches Maximum, until Connect returns.
				clientThread = new Thread(new ThreadStart(Connect));
				clientThread.Name = "Master client thread";
				clientThread.Start();					// connnect
				do{}while (clientThread.ThreadState == ThreadState.Unstarted);

				// Connect returns once the listener thread has started, so the dialog closes then
				// while clistenclient carries on the exchange.
				while (clientThread.IsAlive)
				{										// animate bar while transfer is underway
					((working)WorkingForm.theform).progressBar1.Value += 1;
					if (((working)WorkingForm.theform).progressBar1.Value == ((working)WorkingForm.theform).progressBar1.Maximum)
						((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
					
					clientThread.Join(50);
				}
				
				((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
				((working)WorkingForm.theform).Close();

				// Waits for the dialog thread to finish after Close.
				launchWorkingForm.Join();
			}
		}

		/// <summary>
		/// Does nothing if the server thread is already running; otherwise starts listenserver and
		/// spins until the thread reports alive.
		/// </summary>
		private void StartServer()
		{
			if (ServerIsUp()) return;

			serverThread = new Thread(new ThreadStart(listenserver));	// start up server
			serverThread.Name = "List Transfer server";
			serverThread.Start();
			do{}while (!serverThread.IsAlive);
		}

		/// <summary>
		/// All three must hold: a thread exists, it is still running, and the listening socket has
		/// been created.
		/// </summary>
		public bool ServerIsUp()
		{
			if (serverThread == null || !serverThread.IsAlive || Server == null)
				return false;

			return true;
		}

		/// <summary>
		/// Binds to the first address the host's own name resolves to, listens, and hands each
		/// accepted connection to a new listenclient thread.
		/// </summary>
		private void listenserver()
		{
			try
			{
				Server = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				Server.Blocking = true;
				IPHostEntry iphstent;
				iphstent=Dns.Resolve(Dns.GetHostName());

				IPAddress[] addr = iphstent.AddressList;

				Log("Starting server on "+addr[0]+" ("+DateTime.Now.ToString()+")");
				IPEndPoint ipepCxn = new IPEndPoint(addr[0], Convert.ToInt32(ServerPort));
				try
				{
					Server.Bind(ipepCxn);
				}
				catch
				{
					MessageBox.Show("Unable to bind server to port "+ServerPort, sError);
					Log("Unable to bind server port. Aborted.");
					// Called here on the server thread itself, so ToggleServer skips its join.
					ToggleServer(false);
					return;
				}

				// -1 = backlog is as far back as we can

				Server.Listen(-1);

				Log("Server "+machineName+" is running on port "+ServerPort+"...");

				ServerPanel.Text = "Server listening on port " + ServerPort;
			
				// Accept blocks; when ToggleServer closes Server, Accept throws a SocketException,
				// caught below, which ends this thread.
				while (Server != null)
				{
					Client = Server.Accept();

					if (Client.Connected)
					{
						TotalClientsConnected++;
						Thread connectionThread = new Thread(new ThreadStart(listenclient));
						connectionThread.Name = "Client connectivity thread";
						connectionThread.Start();
					}
				}
			}
			catch (SocketException)
			{
			}
			catch(Exception e)
			{
				MessageBox.Show("Server: Socket Connect Error.\n\n"+ e.Message + "\nPossible Cause: Server Already running. Check the tasklist for running processes", "Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Log("XBThingy shutting down... ("+DateTime.Now.ToString()+")");
				Application.Exit();
			}
		}

		/// <summary>
		/// Server side of one client session: greets with SERVER and the machine name, then answers
		/// USER, GET, BEGINSEND, FILEOK and CLIENT_DISCONNECTING until the socket closes.
		/// </summary>
		private void listenclient()
		{
			Socket s = Client;
			string d_name = machineName;
			Byte[] liststring = System.Text.Encoding.ASCII.GetBytes("SERVER "+d_name);
			s.Send( liststring, liststring.Length, 0);

			try
			{
				while (s != null)
				{
					d_name = "";
					// Each Receive is handled as one whole command of space-separated tokens,
					// decoded as ASCII and cut to the x bytes actually read.
					Byte[] RecvBytes = new Byte[32767];
					int x = s.Receive(RecvBytes, RecvBytes.Length, 0);
					if (x == 0)						// the client hung up without disconnecting
					{
						s.Close();
						break;
					}
					string returndata = System.Text.Encoding.ASCII.GetString(RecvBytes); 
					returndata=returndata.Substring(0,x);

					cmdList = returndata.Split(' ');
					string command = cmdList[0];

					string sFileName = "";
					// USER names the client; the reply gives the byte length of the local
					// games.mdb, whatever list is on screen.
					if (command == "USER")
					{
						login_client_machine=cmdList[1];
						Log("Server: Client connected. User: "+login_client_machine+" IP: "+s.RemoteEndPoint.ToString().Split(':')[0]);

						ServerPanel.Text = "User '"+login_client_machine+"' connected.";

						FileInfo v = new FileInfo("games.mdb");
						// Opening and closing the file checks that it can be read; if not, the
						// exception ends this session through the catch below.
						v.Open(FileMode.Open, FileAccess.Read).Close();
						d_name = "LISTSIZE "+v.Length;
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);
		
						s.Send( liststring, liststring.Length, 0);
					}
					else if (command == "GET")
					{
						// Rebuilds the file name from every token but the first and last, the last
						// being the size, e.g. GET games.mdb 123456 yields games.mdb.
						for (int i=1;i<(cmdList.Length-1);i++)
						{
							sFileName+=" "+cmdList[i];
						}
						sFileName=sFileName.Trim();
						
						FileInfo fi1 = new FileInfo(sFileName);

						// GETOK is sent only for the shared file when it exists; anything else
						// gets GETOK_FAILED.
						if (IsSharedFile(sFileName) && fi1.Exists)
						{
							d_name = "GETOK "; 
						}
						else
						{
							d_name = "GETOK_FAILED ";
						}
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);
						
						Log("Server: Games list requested.");
						ServerPanel.Text = "Sending game list.";
						s.Send( liststring, liststring.Length, 0);
					}
					else if (command=="NOOP")
					{
					}
					else if (command=="CLIENT_DISCONNECTING")
					{
						// Replies CLIENT_CLOSE so the client's loop ends, then closes this side.
						d_name="CLIENT_CLOSE";
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);

						Log("Server: Client disconnected.");

						ServerPanel.Text = "Server listening on port " + ServerPort;

						s.Send( liststring, liststring.Length, 0);
						s.Close();

						TotalClientsConnected--;
						break;
					}
					else if (command=="FILEOK")
					{
						d_name="FILEOK ";
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);
						
						Log("Server: Games list sent succesfully");

						ServerPanel.Text = "Games list received by client.";
						
						s.Send( liststring, liststring.Length, 0);

						// The send is confirmed, so the checks cleared by BEGINSEND are written
						// back from the list box.
						if (ResetChecked)
						{
							SaveChecked();	
							ResetChecked = false;
						}

					}
					else if (command == "BEGINSEND")
					{
						Log("Server: Sending games list...");
						objConn.Open();

						// Clears every Checked value before the file is streamed, so the copy the
						// client receives carries no selections.
						OleDbCommand com = new OleDbCommand("UPDATE games SET Checked=0", objConn);
						com.ExecuteNonQuery();

						com.Dispose();
						
						objConn.Close();

						ResetChecked = true;	// so we know we are sending the MDB to another machine, and that we

						// The raw file bytes follow on this same socket; the loop resumes
						// afterwards to read the client's FILEOK.
						ClientDownloadingFromServer(cmdList, s);
					}
				}
			}
			catch (Exception e)
			{
				if (ResetChecked)			// have to reset the checked values we set to 0 to send the mdb
				{
					SaveChecked();	
					ResetChecked = false;
				}

				MessageBox.Show("Server: Transfer error: " + e.Message, sError);
			}
		}

		/// <summary>
		/// Streams the requested file over the socket in 1024-byte chunks until its full length is
		/// written, refusing any name other than the shared file.
		/// </summary>
		private void ClientDownloadingFromServer(string[] cmdList, Socket s)
		{
			string sFileName = "";

			for (int i=1;i<(cmdList.Length-1);i++)
			{
				sFileName+=" "+cmdList[i];
			}
			sFileName=sFileName.Trim();

			// Checked again here because BEGINSEND reaches this method without passing through the
			// GET check.
			if (!IsSharedFile(sFileName))
			{
				Log("Server: Request for a file other than the games list refused.");
				return;
			}

			try
			{
				FileInfo fi1 = new FileInfo(sFileName);
				long file_size = fi1.Length;
			
				long file_transmitted_size = 0;
				int sendbytes = 0;
			
				byte [] Buffer = new byte[1024];

				FileStream sFileStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
				NetworkStream workerStream = new NetworkStream(s);

				while( (file_transmitted_size < file_size) & (workerStream.CanWrite))
				{
					sendbytes = sFileStream.Read(Buffer,0,Buffer.Length);
					workerStream.Write(Buffer,0,sendbytes);
	
					file_transmitted_size = file_transmitted_size + sendbytes;
				}

				// A NetworkStream built from a socket does not own it by default, so closing the
				// stream leaves the socket open for FILEOK.
				workerStream.Close();
				sFileStream.Close();
			}
			catch (Exception e)
			{
				MessageBox.Show("ClientDownloading: An Exception occured in transfer: "+e.Message, sError);
			}
		}

		/// <summary>
		/// Compares full paths case-insensitively, so ./GAMES.MDB matches games.mdb in the working
		/// directory; a path that cannot be resolved counts as not shared.
		/// </summary>
		private bool IsSharedFile(string fileName)
		{					// only the shared games list may be sent to clients
			try
			{
				return String.Compare(Path.GetFullPath(fileName), Path.GetFullPath(shared_file_name), StringComparison.OrdinalIgnoreCase) == 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Starting is a no-op when already up; stopping closes the listening socket, which ends
		/// its accept loop, and waits for the thread unless called from that thread.
		/// </summary>
		public void ToggleServer(bool on)
		{					// turn the list-transfer server on or off.
			if (on)
			{
				if (!ServerIsUp())
					StartServer();
			}
			else
			{
				if (ServerIsUp())
				{
					Log("Stopping server...");
					Server.Close();
					if (Thread.CurrentThread != serverThread) serverThread.Join();
				}

				ServerPanel.Text="Server disabled.";
			}
		}

		/// CLIENT CODE

		private void Connect()
		{
			// Client side: resolves ConnectToAddr, connects to its first address on ConnectToPort,
			// and starts clistenclient on the connected socket.
			try
			{
				cServer = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				cServer.Blocking = true;

				IPHostEntry iphstent;
				IPAddress[] addr;

				iphstent = Dns.Resolve(ConnectToAddr);
				addr = iphstent.AddressList;

				IPEndPoint ipepCxn = new IPEndPoint(addr[0],Convert.ToInt32(ConnectToPort));
				cServer.Connect(ipepCxn);

				// Both fields name the same socket; clistenclient reads from cClient and
				// Disconnect writes to it.
				cClient = cServer;
				Thread C_ListenerThread = new Thread(new ThreadStart(clistenclient));
				C_ListenerThread.Name = "Client connected thread";
				C_ListenerThread.Start();
				do{}while (C_ListenerThread.ThreadState == ThreadState.Unstarted);
			}
			catch(SocketException serr)
			{
				MessageBox.Show("Client: Connect: " + serr.Message, sError);
			}
			catch(Exception e)
			{
				MessageBox.Show("Client: Socket Connect Error.\n\n"+ e.Message + "\nPossible Cause: Server Already running. Check the tasklist for running processes", "Startup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Log("XBThingy shutting down... ("+DateTime.Now.ToString()+")");
				Application.Exit();
			}
		}

		/// <summary>
		/// Does nothing unless a connected socket exists; otherwise tells the server the client is
		/// leaving and drops the reference, leaving the socket open for the server's CLIENT_CLOSE
		/// reply.
		/// </summary>
		private void Disconnect()
		{
			if (cClient != null)
			{
				if (!cClient.Connected)
					return;
			}
			else
			{
				return;
			}
		
			Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes("CLIENT_DISCONNECTING ");
			cClient.Send( sendBytes, sendBytes.Length, 0);
			Log("Client: Connection closed.");
			cClient = null;
		}

		/// <summary>
		/// Client receive loop driven by the server: SERVER is answered with USER, LISTSIZE with
		/// GET, GETOK with BEGINSEND and the download, FILEOK with Disconnect, and CLIENT_CLOSE
		/// ends the loop.
		/// </summary>
		private void clistenclient()
		{
			Socket s = cClient;
			string d_name;
			Byte[] liststring;

			try
			{
				while (s != null)
				{

					d_name = "";
					Byte[] RecvBytes = new Byte[32767];
					int x = s.Receive(RecvBytes, RecvBytes.Length, 0);
					if (x == 0) break;				// the server hung up
					string returndata = System.Text.Encoding.ASCII.GetString(RecvBytes); 
					returndata=returndata.Substring(0,x);
	
					cmdList = returndata.Split(' ');
					string command = cmdList[0];
	
					if (command == "SERVER")
					{
						Log("Client: Connected to server");
						((working)WorkingForm.theform).label1.Text="Connected to server";

						RemoteName = cmdList[1];
						d_name = "USER "+Dns.GetHostName();

						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);
						s.Send(liststring, liststring.Length, 0);
					}
					else if (command == "LISTSIZE")
					{
						// The client always asks for games.mdb, the only name the server's
						// IsSharedFile accepts.
						shared_file_path = "games.mdb";
						shared_file_size = cmdList[1];
					
						Log("Client: Requesting games list...");
						((working)WorkingForm.theform).label1.Text="Requesting games list...";
						
						d_name = "GET "+shared_file_path+" "+shared_file_size;
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);
					
						s.Send(liststring, liststring.Length, 0);
					}
					else if (command == "NOOP")
					{
					}
					else if (command == "FILEOK")
					{
						Log("Client: File received.");
						((working)WorkingForm.theform).label1.Text="File received succesfully.";
						Disconnect();
					}
					else if (command == "GETOK")
					{
						d_name = "BEGINSEND "+shared_file_path+" "+shared_file_size;
						liststring = System.Text.Encoding.ASCII.GetBytes(d_name);

						Log("Client: File receive request succesful. Initiating transfer...");
						((working)WorkingForm.theform).label1.Text="Starting list download...";
						
						s.Send( liststring, liststring.Length, 0);
						
						// Runs on this thread, so no further commands are read until the whole
						// file has arrived.
						CLIENT_DOWNLOADING(s);
					}
					else if (command == "CLIENT_CLOSE")
					{
						break;
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Client: Transfer error: " + e.Message, sError);
			}

		}
		
		/// <summary>
		/// Saves the incoming list under userlists as the remote name followed by the current time
		/// as a file-time number, so repeated downloads from one machine get distinct files.
		/// </summary>
		private void CLIENT_DOWNLOADING(Socket s)
		{
																// write a file with the same name as the list we just got.
			if (!Directory.Exists("userlists"))					// create userlists folder if it doesn't exist
				Directory.CreateDirectory("userlists");

			// Path.GetFileName keeps only the last path segment of the name the server sent.
			FileStream sFileStream = new FileStream("userlists/" + Path.GetFileName(RemoteName) + DateTime.Now.ToFileTime().ToString(), FileMode.Create, FileAccess.Write);
			NetworkStream workerStream = new NetworkStream(s);

			// The byte count announced in LISTSIZE; the loop reads until exactly that many bytes
			// have been written.
			long file_size = Int32.Parse(shared_file_size);
			long file_transmitted_size = 0;

			byte [] Buffer;
			try
			{
				while(file_transmitted_size < file_size)
				{
					Buffer = new byte[1024];

																					// read from the socket stream and write to our file stream
					int recbytes = workerStream.Read(Buffer, 0 ,Buffer.Length);
					// A zero-byte read means the server closed the stream, so the partial file is
					// abandoned through the catch.
					if (recbytes == 0)
						throw new IOException("The server closed the connection before the whole list was received.");
					sFileStream.Write(Buffer,0,recbytes);
					file_transmitted_size += recbytes;
				}
				workerStream.Close();
				sFileStream.Close();

				// Tells the server the file is complete; its FILEOK reply makes clistenclient call
				// Disconnect.
				Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes("FILEOK");
				s.Send(sendBytes, sendBytes.Length, 0);			

			}
			catch (Exception e)
			{
				workerStream.Close();
				sFileStream.Close();

				MessageBox.Show("An Exception occured in file transfer: "+e.Message);
			}
		}

		/// <summary>
		/// Inserts one game; Size and Type are numbers written into the SQL text, and the four text
		/// fields go through ? placeholders in the order DirName, GameName, FullDir, FileName.
		/// </summary>
		private void AddGame(string DirName, string GameName, long Size, string FullDir, short Type, string FileName, bool batch)
		{									//add a game
			objConn.Open();

			string query = "INSERT INTO games " +
							"(DirName, GameName, GameSize, FullDir, Type, FileName) " + 
							"VALUES(?, ?, " + 
							Size + 
							", ?, " + 
							Type + 
							", ?)";

			OleDbCommand com = new OleDbCommand(query, objConn);
			com.Parameters.AddWithValue("@DirName", DirName);
			com.Parameters.AddWithValue("@GameName", GameName.Replace("\"", "'"));
			com.Parameters.AddWithValue("@FullDir", FullDir);
			com.Parameters.AddWithValue("@FileName", FileName);
			try
			{
				com.ExecuteNonQuery();
			}

			catch(Exception e)
			{
				MessageBox.Show("AddGame: " + e.Message + " with query: " + query, sError);
				objConn.Close();
				return;
			}
			
			com.Dispose();
			
			objConn.Close();

			// In batch mode the per-game notice is suppressed; searches always pass true.
			if (!batch)
				MessageBox.Show("Game Added", sSuccess);

			Log("Game added: " + GameName);

			// Counted only after a successful insert; a failed insert returns above.
			GamesAdded++;
		}

		/// <summary>
		/// Deletes the row with this ID; batch suppresses the success notice.
		/// </summary>
		private static void RemoveGame(int id, bool batch)
		{									// remove a game
			objConn.Open();

			string query = "DELETE FROM games WHERE id="+id;	// goodbye, the ol'id way.
			OleDbCommand com = new OleDbCommand(query, objConn);

			try
			{
				com.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MessageBox.Show("RemoveGame: " + e.Message, sError);
				com.Dispose();
				objConn.Close();
				return;
			}

			if (!batch)
				MessageBox.Show("Game removed", sSuccess);

			com.Dispose();
			objConn.Close();
		}

		/// <summary>
		/// Refreshes the list and then the status bar, which reads the totalSize that
		/// UpdateDataList computes; any exception from either is discarded.
		/// </summary>
		public void UpdateInfo()
		{
			if (!FullyLoaded) return;						// don't start updating w/ everything up

			try
			{
				UpdateDataList();							// update the form's DataList and its checked items
				UpdateStatusBar();
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Saves the checked IDs, clears and re-queries listDT in the chosen sort order, sums the
		/// sizes, then re-adds the list items with checks restored by ID.
		/// </summary>
		private void UpdateDataList()
		{
			keepChecked = new short[listGames.Items.Count];	// preserver any checked values during the re-populating
			int j=0;

			// save checked

			foreach (int checkedIndex in listGames.CheckedIndices)
			{
				// Stores the ID, not the position, since positions change with the new sort.
				keepChecked[j++] = Convert.ToInt16(listDT.Rows[checkedIndex]["ID"].ToString());
			}

			listDT.Clear();								// now we need to clear the objects...
			listGames.Items.Clear();

			if (objConn == null) SetConnectionString();	// overkill, but just in case?

			objConn.Open();	
			totalSize = 0;				// re-querying resets the total size

			string query = "SELECT * FROM games ORDER BY " + SortBy + " " + AscDesc;
			OleDbCommand com = new OleDbCommand(query, objConn);

			OleDbDataReader dr = null;
			try
			{
				dr = com.ExecuteReader();
			}
			catch(Exception e)
			{
				MessageBox.Show ("UpdateDataList: " + e.Message, sError);
				objConn.Close();
				return;
			}
		
			int i = 0;
			while (dr.Read())							// loop through and build the form's in-memory database that matches the
			{										// database's current elements
				DataRow newRow = listDT.NewRow();

				// SELECT * is read by position, so the games table's first seven columns must be
				// ID, DirName, GameName, GameSize, FullDir, Type and FileName in that order.
				newRow["ID"] = dr.GetValue(0);
				newRow["DirName"] = dr.GetValue(1);
				newRow["GameName"] = dr.GetValue(2);
				newRow["GameSize"] = dr.GetValue(3);
				newRow["FullDir"] = dr.GetValue(4);
				newRow["Type"] = dr.GetValue(5);
				newRow["FileName"] = dr.GetValue(6);
				// Matches the position at which the item is added below.
				newRow["Index"] = i++;

				totalSize += Convert.ToUInt64(newRow["GameSize"].ToString());

				listDT.Rows.Add(newRow);
			}
			dr.Close();
			objConn.Close();

			// update index list				// loop through and add the currently 'in-db' games
			for (i=0;i<listDT.Rows.Count;i++)
			{
				// Each item reads like [4.70G] Name (folder) for 4700000000 bytes in gigabytes,
				// and is checked when its ID was checked before the refresh.
				this.listGames.Items.Add("[" + String.Format("{0:0.00}", 
					Convert.ToDouble(listDT.Rows[i]["GameSize"].ToString()) / sizeUnits) + sizeAbbr + "] " + 
					listDT.Rows[i]["GameName"] + " (" + listDT.Rows[i]["FullDir"] + ")",
					IsChecked(Convert.ToInt16(listDT.Rows[i]["ID"].ToString())) ? CheckState.Checked : CheckState.Unchecked);
			}
		}

		/// <summary>
		/// Counts rows with a query, shows the count and the total size from UpdateDataList, and
		/// appends the count and size of the checked games when any are checked.
		/// </summary>
		private void UpdateStatusBar()
		{										// updates the information box at the bottom.
			objConn.Open();
			
			OleDbCommand com = new OleDbCommand("SELECT COUNT(*) as [count] FROM games", objConn);

			OleDbDataReader dr = null;
			try
			{
				dr = com.ExecuteReader();
			}
			catch(Exception e)
			{
				MessageBox.Show("UpdateStatusBar: " + e.Message, sError);
				objConn.Close();
				return;
			}

			while (dr.Read())
			{
				// For example, one row of 2500000000 bytes in G reads 1 game in database. (2.50G
				// total); any other count takes the plural.
				numGames.Text = dr.GetValue(0) + 
					" game" + 
					(Convert.ToInt32(dr.GetValue(0)) == 1 ? "" : "s") + 
					" in database. (" + 
					String.Format("{0:0.00}", Convert.ToDouble(totalSize) / sizeUnits) + 
					sizeAbbr + 
					" total)";
			}
			
			if (listGames.CheckedIndices.Count > 0)
			{
				numGames.Text += " - " + listGames.CheckedIndices.Count + " selected (";

				double totalSel = 0;

				foreach (int i in listGames.CheckedIndices)
				{
					// Sizes come from listDT, so this relies on listDT matching the list box.
					totalSel += Convert.ToDouble(listDT.Rows[i]["GameSize"].ToString());
				}

				numGames.Text += String.Format("{0:0.00}", totalSel / sizeUnits) + sizeAbbr + ")";
			}

			dr.Close();
			objConn.Close();
		}

		/// <summary>
		/// ShowDialog blocks this worker thread until the dialog is closed, which lets the caller
		/// wait on it with Join.
		/// </summary>
		private void ThreadLaunchWorking()
		{									// start working window (or thread to launch it)
			working work = new working();
			work.ShowDialog(this);
		}

	
		/// SEARCHING CODE

		private void AddDir_Click(object sender, System.EventArgs e)	
		{									//		add directory thread (so we can show the 'working' form)
			// After a folder is picked, the working dialog is shown, ThreadReadDir is started, and
			// this handler blocks until the dialog closes.
			if (dirBrowse.ShowDialog("Look for games...") == DialogResult.OK)
			{
				Thread launchWorkingForm = new Thread(new ThreadStart(ThreadLaunchWorking));
				launchWorkingForm.Name = "Launch working form";
				launchWorkingForm.Start();
				do{}while (!launchWorkingForm.IsAlive || launchWorkingForm.ThreadState == ThreadState.Unstarted);
				launchWorkingForm.Join(250);

				((working)WorkingForm.theform).label1.Text="Working...";
				((working)WorkingForm.theform).butCancel.Visible=true;

				searchThread = new Thread(new ThreadStart(ThreadReadDir));
				searchThread.Name = "Reading dirs";
				searchThread.Start();

				launchWorkingForm.Join();
			}
		}


		/// <summary>
		/// Runs the recursive search on readDirThread while advancing the progress bar every 50 ms,
		/// then closes the dialog and reports the result.
		/// </summary>
		private void ThreadReadDir()
		{
			this.Cursor = Cursors.WaitCursor;
			// Must be set before readDir starts, since readDir takes its folder from this field.
			searchDir = dirBrowse.DirectoryPath;
			GamesAdded = 0;
			readDirThread = new Thread(new ThreadStart(readDir));
			readDirThread.Name = "Reading specific dir";
			readDirThread.Start();

			do{}while (readDirThread.ThreadState == ThreadState.Unstarted);

			while (readDirThread.IsAlive)
			{
				((working)WorkingForm.theform).progressBar1.Value += 1;
				if (((working)WorkingForm.theform).progressBar1.Value == ((working)WorkingForm.theform).progressBar1.Maximum)
					((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
				readDirThread.Join(50);
			}

			((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
			((working)WorkingForm.theform).Close();

			DoneReading(false);
		}

		/// <summary>
		/// Closes the connection if a search left it open, restores the cursor and shows a summary
		/// such as Completed searching. Added 2 games!, where Canceled only picks the opening
		/// words.
		/// </summary>
		public void DoneReading(bool Canceled)
		{
			if (objConn.State == ConnectionState.Open)		// we need this check because we open the database when we're searching
				objConn.Close();							// thus, we need to make sure it's not still open if the search is canceled

			this.Cursor = Cursors.Default;

			string addedgames;

			if (!Canceled)
				addedgames = "Completed searching. ";
			else
				addedgames = "Canceled searching. ";

			if (GamesAdded == 0)
			{
				addedgames += "No games found.";
			}
			else
			{
				addedgames += "Added " + GamesAdded + " game" + (GamesAdded == 1 ? "" : "s") + "!";
			}

			MessageBox.Show(addedgames, "All done.");
		}

		/// <summary>
		/// Examines one folder: a default.xbe makes the folder one game, each ISO file met before
		/// it becomes a game, and subfolders are searched when Search subdirs is ticked.
		/// </summary>
		private void readDir()
		{							// reads a directory (and its subdirs) for default.xbe files, and adds them
											// to the database.
			DirectoryInfo dirInf = new DirectoryInfo(searchDir);

			try
			{
				dirInf.GetFiles();		// test to make sure we have read permission on this directory. 
										// -prevents crashes
			}
			catch (Exception)
			{											// catch the error that occurs when we don't have permission to access the directory
				return;									// just return.
			}

			foreach (FileInfo s in dirInf.GetFiles())		// otherwise, look for the game init file and add the game (if not already in DB).
			{
				// The name comparison ignores case, so DEFAULT.XBE matches too.
				if (s.Name.ToLower() == "default.xbe")		// LOOK FOR DEFAULT.XBE, usually not zipped w/ games
				{
					// Offset 0 because the file is the executable itself, not an image containing
					// it.
					string xbeName = GetNameFromXBE(s.FullName, 0);

					if (!GameInDB(dirInf.Name, xbeName))
					{
						((working)WorkingForm.theform).label1.Text="Checking size of "+ xbeName+" (XBE)...";
						// The folder's size comes from dirSize, which totals every file under it.
						AddGame(	dirInf.Name,			// DirName
							xbeName,			// GameName
							dirSize(dirInf),	// Size
							dirInf.FullName,	// FullDir
							1,					// Type (0 = ISO, 1 = XBE)
							"",
							true);				// FileName (set to blank - only used for isos)

						((working)WorkingForm.theform).label1.Text = searchingNextDirs;
						UpdateInfo();
					}

					// Returns at once, so the rest of this folder and all of its subfolders are
					// skipped once an executable is found.
					return;
				}

				if (s.Extension.ToLower() == ".iso")			// ... 'ur an ISO... let's see what we've got.
				{
					string gamenamedat = "";
					((working)WorkingForm.theform).label1.Text="Searching " + s.Name + " (ISO)...";
					// -1 means the image lacks the expected signature or no default.xbe entry was
					// found; the user is told and the next file is tried.
					long xbeLoc = GetXBEOffset(s.FullName);
					if (xbeLoc == -1)
					{
						((working)WorkingForm.theform).label1.Text = searchingNextDirs;
						MessageBox.Show("Error: " + s.Name + " doesn't appear to be an xbox iso image", sError);
						continue;
					}
					
					gamenamedat = GetNameFromXBE(s.FullName, xbeLoc);

					if (xbeLoc >= 0 && !GameInDB(dirInf.Name, gamenamedat))
					{
						// For an ISO the size is the image's own length and FileName holds the
						// image's name, which deletion and renaming need.
						AddGame(
							dirInf.Name,		// DirName
							gamenamedat,		// GameName
							s.Length,			// Size
							dirInf.FullName,	// FullDir
							0,					// Type (0 = ISO, 1 = XBE)
							s.Name,
							true);				// FileName is required for an iso game
						UpdateInfo();
					}
					((working)WorkingForm.theform).label1.Text = searchingNextDirs;
				}

			}
			// Each subfolder path is stored in searchDir just before the recursive call, which
			// reads it on entry.
			if (searchSubDirs.Checked)
			{
				foreach (DirectoryInfo d in dirInf.GetDirectories())
				{
					searchDir = d.FullName;
					readDir();
				}
			}
		}
		
		/// <summary>
		/// Reads up to 80 UTF-16 characters at the name position SeekToName finds and returns the
		/// text before the first NUL character.
		/// </summary>
		private string GetNameFromXBE(string filename, long offset)
		{					// get the actual xbe name

			char[] bufferChar = new char[80];
			FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read);
			StreamReader sr = SeekToName(fs, offset);

			sr.ReadBlock(bufferChar, 0, 80);

			fs.Close();
			sr.Close();

			string temp = new string(bufferChar);
			return temp.Substring(0, temp.IndexOf('\0'));
		}

		/// <summary>
		/// Finds the name from two 32-bit values read 260 and 280 bytes past offset in machine byte
		/// order: the name lies 12 bytes past their difference, e.g. values 65536 and 65912 put it
		/// at offset plus 388.
		/// </summary>
		private StreamReader SeekToName(FileStream fs, long offset)
		{					// seek to the exact place where 'default.xbe' is stored
			byte [] certBytes = new byte [4];
			byte [] baseBytes = new byte [4];
			ulong certaddr = 0;
			ulong baseaddr = 0;

			// Nothing has been read through this reader yet, so its buffer is empty and its first
			// read starts wherever the base stream is left.
			StreamReader sr = new StreamReader(fs, System.Text.Encoding.Unicode);
			sr.BaseStream.Seek(offset, SeekOrigin.Begin);
			sr.BaseStream.Seek(260, SeekOrigin.Current);
			sr.BaseStream.Read(baseBytes, 0, 4);
			sr.BaseStream.Seek(offset, SeekOrigin.Begin);
			sr.BaseStream.Seek(280, SeekOrigin.Current);
			sr.BaseStream.Read(certBytes, 0, 4);

			baseaddr = BitConverter.ToUInt32(baseBytes, 0);
			certaddr = BitConverter.ToUInt32(certBytes, 0);

			ulong name_offset = 12 + (certaddr - baseaddr);
			sr.BaseStream.Seek(offset, SeekOrigin.Begin);
			sr.BaseStream.Seek((long)name_offset, SeekOrigin.Current);

			return sr;
		}

		/// <summary>
		/// Finds the byte position of default.xbe inside an ISO by checking the signature at
		/// 0x10000 and then scanning directory entries; returns 0 for a non-ISO path and -1 when
		/// the image is not recognised or has no such entry.
		/// </summary>
		private long GetXBEOffset(string filename)
		{						// find out exactly where we are going to have to seek in the iso (if we are getting iso name, not XBE)
			if (!filename.ToLower().EndsWith(".iso")) return 0;

			FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Read);
			StreamReader sr = new StreamReader(fs);

			byte[] buffer;
			byte[] name_length = new byte[4];
			byte[] name;
			byte[] blocks = new byte[4];
			byte[] size = new byte[4];
			byte[] sector = new byte[4];
			long xbe_offset, sector_num, blocks_left, bytes_in_buffer;
			string magic = "MICROSOFT*XBOX*MEDIA";

			sr.BaseStream.Seek(0x10000, SeekOrigin.Begin);
			buffer = new byte[21];
			sr.BaseStream.Read(buffer, 0, 20);

			if (System.Text.Encoding.ASCII.GetString(buffer).CompareTo(magic) != 0)
			{	// it should be at byte 0x10000 with the magic data in it.
				sr.Close();
				fs.Close();
				return -1;
			}

			// The two 32-bit values right after the signature are used as the directory's start
			// sector and its byte size.
			sr.BaseStream.Read(blocks, 0, 4);
			sr.BaseStream.Read(size, 0, 4);
			sr.BaseStream.Seek(8, SeekOrigin.Current);
			// 20 + 4 + 4 + 8 + 1992 = 2028 bytes past 0x10000, so the second signature must occupy
			// the last 20 bytes of the 2048-byte header block.
			sr.BaseStream.Seek(1992, SeekOrigin.Current);
			sr.BaseStream.Read(buffer, 0, 20);
			if (System.Text.Encoding.ASCII.GetString(buffer).CompareTo(magic) != 0)
			{	// found a second place where it's stored in the iso...
				sr.Close();
				fs.Close();
				return -1;
			}

			// Sectors are 2048 bytes, so sector 33 starts at byte 67584.
			sr.BaseStream.Seek(BitConverter.ToUInt32(blocks, 0) * 2048, SeekOrigin.Begin);

			blocks_left = BitConverter.ToUInt32(blocks, 0);
			bytes_in_buffer = BitConverter.ToUInt32(size, 0);

			while (true)
			{	// eventually, it will find the default.xbe, or the end of the file.
				// Stops once the position passes the end of the directory, its start sector times
				// 2048 plus its size.
				if (sr.BaseStream.Position > blocks_left * 2048 + bytes_in_buffer)
				{	// end of image
					sr.Close();
					fs.Close();
					return -1;
				}

				// Each entry is read as 4 skipped bytes, a 4-byte start sector, 5 skipped bytes, a
				// 1-byte name length, then the name.
				sr.BaseStream.Seek(4, SeekOrigin.Current);
				sr.BaseStream.Read(sector, 0, 4);			// start sector of this entry
				sector_num = BitConverter.ToInt32(sector, 0);
				xbe_offset = sector_num * 2048;
				sr.BaseStream.Seek(5, SeekOrigin.Current);
				sr.BaseStream.Read(name_length, 0, 1);				// length of this entry's name
				// name_length has four bytes with only the first filled, so ToInt32 yields that
				// single length byte.
				name = new byte[(BitConverter.ToInt32(name_length, 0) + 1)];
				sr.BaseStream.Read(name, 0, BitConverter.ToInt32(name_length, 0));

				if (System.Text.Encoding.ASCII.GetString(name).ToLower().CompareTo("default.xbe") == 0)
				{
					sr.Close();
					fs.Close();
					return xbe_offset;
				}

				// Skips any run of 0xFF bytes after the name, then steps back one so the next
				// entry starts at the first byte that is not 0xFF.
				name = new byte[4];
				sr.BaseStream.Read(name, 3, 1);
				while (name[3] == 255)
				{
					sr.BaseStream.Read(name, 3, 1);
				}
				sr.BaseStream.Seek(-1, SeekOrigin.Current);
			}
		}

		/// <summary>
		/// Overwrites the embedded name in place: zeroes 80 bytes at the name position, seeks back,
		/// and writes the new name's UTF-16 bytes cut to 80, so at most 40 characters.
		/// </summary>
		private bool RenameXBE(string filename, string newName, long offset)

		{									// here's what we came here for...
			FileStream fs = null;
			StreamReader sr = null;

			try
			{
				fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
				sr = SeekToName(fs, offset);
			}
			catch (Exception)
			{
				MessageBox.Show("Cannot access specified file ("+filename+").", sError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (sr != null) sr.Close();
				if (fs != null) fs.Close();
				return false;
			}

			byte[] blank = new byte[80];			// blank out 80 bytes... we're going to write the bytes back in

			sr.BaseStream.Write(blank, 0, 80);

			// Writing moved the stream position, so the name position is found again before the
			// second write.
			sr = SeekToName(fs, offset);			// seek back to the name

			blank = System.Text.Encoding.Unicode.GetBytes(newName);	
													// go into unicode
			try
			{
				sr.BaseStream.Write(blank, 0, (blank.Length > 80 ? 80 : blank.Length));	
													// <= 80 bytes!
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to write to file. Please check permissions ("+filename+").", sError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (sr != null) sr.Close();
				if (fs != null) fs.Close();
				return false;
			}

			// Closing the reader closes the file stream under it as well.
			sr.Close();
			fs.Close();
			return true;
		}

		/// <summary>
		/// Sums every file length in the folder and, recursively, in all of its subfolders.
		/// </summary>
		private long dirSize(DirectoryInfo dirInfo)
		{						// recursively determine a directory's file size

			long ret = 0;

			foreach (FileInfo fi in dirInfo.GetFiles())
			{
				ret += fi.Length;
			}

			foreach (DirectoryInfo di in dirInfo.GetDirectories())
			{
				ret += dirSize(di);
			}

			return ret;
		}


		/// UI CODE


		private void SelectAll_Click(object sender, System.EventArgs e)
		{
			// Only unchecked items are changed; the status bar is redrawn afterwards because its
			// selection totals read CheckedIndices.
			for (int i=0; i<listGames.Items.Count;i++)
			{
				if (!listGames.GetItemChecked(i))
					listGames.SetItemCheckState(i, CheckState.Checked);
			}

			UpdateStatusBar();
		}

		private void DeselectAll_Click(object sender, System.EventArgs e)
		{
			for (int i=0; i<listGames.Items.Count;i++)
			{
				if (listGames.GetItemChecked(i))
					listGames.SetItemCheckState(i, CheckState.Unchecked);
			}

			UpdateStatusBar();
		}

		private void InvertChecked_Click(object sender, System.EventArgs e)
		{
			for (int i=0; i<listGames.Items.Count;i++)
			{
				if (listGames.GetItemChecked(i))
					listGames.SetItemCheckState(i, CheckState.Unchecked);
				else
					listGames.SetItemCheckState(i, CheckState.Checked);
			}

			UpdateStatusBar();
		}

		/// <summary>
		/// Asks for confirmation, naming the game when only one is checked, then runs
		/// ThreadRemoveStuff beside the working dialog and blocks until the dialog closes.
		/// </summary>
		private void RemoveChecked_Click(object sender, System.EventArgs e)
		{									// start thread
			int checkedCount = listGames.CheckedIndices.Count;
			bool OK = false;

			if (checkedCount == 0)
			{
				MessageBox.Show("Please select 1 or more games first.", sError);
				return;
			}
			else if (checkedCount > 1)
			{
				if (MessageBox.Show("Are you sure you want to remove these "+checkedCount+" games?", "Remove Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					OK = true;
			}
			else
			{
				if (MessageBox.Show("Are you sure you want to remove \""+listDT.Rows[listGames.CheckedIndices[0]]["GameName"]+"\" (from "+listDT.Rows[listGames.CheckedIndices[0]]["FullDir"]+")?", "Remove Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					OK = true;
			}

			if (!OK) return;									// he cancelled. 

			Thread LaunchWForm = new Thread(new ThreadStart(ThreadLaunchWorking));
			LaunchWForm.Name = "Launching working form";
			LaunchWForm.Start();
			do {}while (!LaunchWForm.IsAlive || LaunchWForm.ThreadState == ThreadState.Unstarted);
			LaunchWForm.Join(250);

			((working)WorkingForm.theform).label1.Text="Working...";
			((working)WorkingForm.theform).butCancel.Visible=true;

			Thread RemoveIt = new Thread(new ThreadStart(ThreadRemoveStuff));
			RemoveIt.Name = "Removing stuff";
			RemoveIt.Start();
			LaunchWForm.Join();
		}

		/// <summary>
		/// Removes database rows only; files on disk are left alone.
		/// </summary>
		private void ThreadRemoveStuff()
		{
			// Maximum is one more than the number of games, e.g. 3 games give Maximum 4 while the
			// value only reaches 3.
			int checkedCount = listGames.CheckedIndices.Count;
			((working)WorkingForm.theform).progressBar1.Maximum = listGames.CheckedItems.Count + 1;

			((working)WorkingForm.theform).label1.Text = "Removing games...";
																// loop through checked games, 
			foreach (int i in listGames.CheckedIndices)			// user's already been asked if wants to remove...
			{													// so don't ask again.
				((working)WorkingForm.theform).progressBar1.Value += 1;
				// batch is false only when a single game is checked, so only then does RemoveGame
				// show its own notice; listDT is not rebuilt until the loop ends, so the indices
				// stay valid.
				RemoveGame(Convert.ToInt32(listDT.Rows[i]["ID"].ToString()), checkedCount != 1);
				Log("Game removed: " + listDT.Rows[i]["GameName"].ToString() + " (" + listDT.Rows[i]["FullDir"].ToString() + ")");
			}

			((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
			((working)WorkingForm.theform).Close();
			UpdateInfo();
		}

		/// <summary>
		/// Same confirmation and thread pattern as RemoveChecked_Click, but ThreadDeleteStuff also
		/// erases the games from disk.
		/// </summary>
		private void DeleteChecked_Click(object sender, System.EventArgs e)
		{									// ask, start thread
			int checkedCount = listGames.CheckedIndices.Count;
			bool OK = false;

			if (checkedCount == 0)
			{
				MessageBox.Show("Please select 1 or more games first.", sError);
				return;
			}
			else if (checkedCount > 1)
			{								// ask confirmation
				if (MessageBox.Show("Are you sure you want to delete these "+checkedCount+" games from your drive? (This operation is irreversable)", "Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					OK = true;
			}			
			else if (MessageBox.Show("Are you sure you want to delete \""+listDT.Rows[listGames.CheckedIndices[0]]["GameName"]+"\" from your drive? (This operation is irreversable)", "Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					OK = true;

			if (!OK) return;								// he clicked NO

			Thread launchworkingform = new Thread(new ThreadStart(ThreadLaunchWorking));
			launchworkingform.Name = "Launching working window";
			launchworkingform.Start();
			do {}while (!launchworkingform.IsAlive || launchworkingform.ThreadState == ThreadState.Unstarted);
			launchworkingform.Join(250);

			((working)WorkingForm.theform).label1.Text="Working...";
			((working)WorkingForm.theform).butCancel.Visible=true;

			Thread deletestuff = new Thread(new ThreadStart(ThreadDeleteStuff));
			deletestuff.Name = "Deleting stuff";
			deletestuff.Start();
			launchworkingform.Join();
		}

		private void ThreadDeleteStuff()
		{
			int checkedCount = listGames.CheckedIndices.Count;
			((working)WorkingForm.theform).progressBar1.Maximum = listGames.CheckedItems.Count + 1;

			((working)WorkingForm.theform).label1.Text="Deleting...";
																// loop through checked games
			foreach (int i in listGames.CheckedIndices)
			{
				((working)WorkingForm.theform).progressBar1.Value += 1;
																// delete the elements
				if (Convert.ToInt16(listDT.Rows[i]["Type"].ToString()) == 0)
				{						// file (iso)
					// An ISO game, Type 0, deletes only the image file, FullDir joined with its
					// FileName.
					File.Delete(listDT.Rows[i]["FullDir"]+"/"+listDT.Rows[i]["Filename"]);
				}
				else
				{						// dir (default.xbe)
					// An XBE game deletes its whole folder, with every file and subfolder under
					// it.
					Directory.Delete(listDT.Rows[i]["FullDir"].ToString(), true);
				}

				Log("Deleted game: " + listDT.Rows[i]["GameName"]);
																// remove them
				RemoveGame(Convert.ToInt32(listDT.Rows[i]["ID"].ToString()), checkedCount != 1);
				Log("Game removed: " + listDT.Rows[i]["GameName"]);
			}

			((working)WorkingForm.theform).progressBar1.Value = ((working)WorkingForm.theform).progressBar1.Minimum;
			((working)WorkingForm.theform).Close();
			UpdateInfo();
		}

		/// <summary>
		/// CheckOnClick is set, so a click changes the check as well as the selection, and the
		/// totals are redrawn.
		/// </summary>
		private void listGames_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateStatusBar();
		}

		private void XBTForm_Resize(object sender, System.EventArgs e)
		{
			// A minimized window is hidden; double-clicking the tray icon restores it.
			if (this.WindowState == FormWindowState.Minimized)
				Hide();
		}

		/// <summary>
		/// Writes a title in row 1, headers in row 2 and one row per game from row 3, using the
		/// columns named in ExportInfo, then saves XBTExport.xls in the working directory.
		/// </summary>
		private void ExportExcel_Click(object sender, System.EventArgs e)
		{					// export spreadsheet
			Exporting export = new Exporting();
			if (export.ShowDialog(this) != DialogResult.OK)
				return;

			if (ExportInfo == null) return;

			try
			{
				m_objExcel = new Excel.ApplicationClass();
				m_objBooks = m_objExcel.Workbooks;
				m_objBook = m_objBooks.Add(m_objOpt);
			}
			catch (Exception)
			{
				MessageBox.Show("Excel could not start. Make sure you have Office (Excel) XP installed.", sError);
				return;
			}

			m_objSheets = m_objBook.Worksheets;
			m_objSheet = (Excel._Worksheet)(m_objSheets.get_Item(1));

			m_objSheet.get_Range("A1", m_objOpt).RowHeight = 27;

			try
			{
				m_objSheet.get_Range("A1", m_objOpt).Value2 = "My Games";
			}	
			catch (Exception er)
			{
				MessageBox.Show("Excel export (setting 'my games' cell): " + er.Message, sError);
				return;
			}

			int i = 3;
			char column = 'A';
			bool headerWritten = false;
			string txt;

			foreach (DataRow datr in listDT.Rows)
			{
				column = 'A';
				foreach (string expt in ExportInfo)
				{
					// Headers are written only while filling the first game's row.
					if (!headerWritten)
					{			// have to varible it up ( 'column' ) because we access it 2
						// times per loop - once in the header section, once in the actual
						// games section. 
						try
						{
							m_objSheet.get_Range(column + "2", m_objOpt).Value2 = expt;
						}
						catch (Exception er)
						{
							MessageBox.Show("Excel export: " + er.Message + " (iteration " + Convert.ToString(i - 3) + ", row " + i.ToString() + ")", sError);
							return;
						}
					}

					txt = datr[expt].ToString();
					
					// Type 0 is shown as ISO and any other value as XBE.
					if (expt == "Type")
					{
						if (Convert.ToInt32(txt) == 0)
						{
							txt = "ISO";
						}
						else
						{
							txt = "XBE";
						}
					}

					try
					{
						// The column letter advances after each field, e.g. the second field of
						// the first game goes to B3.
						m_objSheet.get_Range(Convert.ToString(column++) + i.ToString(), m_objOpt).Value2 = txt;
					}
					catch (Exception er)
					{
						MessageBox.Show("Excel export (setting iso/xbe cell): " + er.Message, sError);
						return;
					}
				}
				headerWritten = true;
				i++;
			}
			
			// The loop leaves column one past the last field, e.g. D for three fields, so stepping
			// back gives C for the title merge and the bold header row.
			column--;

			m_objSheet.get_Range("A1", column + "1").MergeCells = true;
			m_objSheet.get_Range("A1", m_objOpt).VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;	
			m_objSheet.get_Range("A1", m_objOpt).HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;	
			m_objSheet.get_Range("A1", m_objOpt).Font.Bold = true;
			m_objSheet.get_Range("A1", m_objOpt).Font.Size = 18;
			m_objSheet.get_Range("A1", m_objOpt).Font.ColorIndex = 36;
			m_objSheet.get_Range("A1", m_objOpt).Interior.ColorIndex = 25;

			m_objSheet.get_Range("A1", column + "1").EntireColumn.AutoFit();

			m_objSheet.get_Range("A2", column + "2").Font.Bold = true;

			try
			{
				m_objBook.SaveAs(Directory.GetCurrentDirectory() + "\\XBTExport.xls", 
					m_objOpt, m_objOpt,
					m_objOpt, m_objOpt, m_objOpt,
					Excel.XlSaveAsAccessMode.xlNoChange, 
					m_objOpt, m_objOpt, m_objOpt, 
					m_objOpt, m_objOpt);
			
				MessageBox.Show("XLS exported to XBTExport.xls succesfully. Please note: The spreadsheet may not open properly until you have closed XBThingy. This problem will be resolved in a future version.", sSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception er)
			{
				MessageBox.Show("Excel export (saving XBTExport.xls): " + er.Message, sError);
			}

			GC.Collect();
			GC.WaitForPendingFinalizers();
			m_objBook.Close(false, m_objOpt, m_objOpt);
			m_objBooks.Close();
			m_objExcel.Quit();
			m_objExcel.Application.Quit();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Writes an HTML table with a header row of ExportInfo names and one row per listDT row,
		/// after confirming overwrite of an existing XBTExport.html.
		/// </summary>
		private void ExportHTML_Click(object sender, System.EventArgs e)
		{
			Exporting export = new Exporting();
			if (export.ShowDialog(this) != DialogResult.OK)
				return;

			if (ExportInfo == null) return;

			if (File.Exists("XBTExport.html"))
			{
				if (MessageBox.Show("XBTExport.html already exists. Overwrite?", "File exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;

				File.Delete("XBTExport.html");
			}

			FileStream fs = new FileStream("XBTExport.html", FileMode.Create, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);

			sw.WriteLine("<head>");
			sw.WriteLine("<title>XBTExport</title>");
			sw.WriteLine("");
			sw.WriteLine("<style TYPE=\"text/css\">");
			sw.WriteLine("TD { font-family: Arial; font-size: 9pt; color: #FFFFFF }");
			sw.WriteLine("BODY { font-family: Arial; font-size: 9pt; color: #FFFFFF }");
			sw.WriteLine("A:visited { TEXT-DECORATION: none; color=yellow }");
			sw.WriteLine("A:link { TEXT-DECORATION: none; color=yellow }");
			sw.WriteLine("A:hover { TEXT-DECORATION: none; color=orange }");
			sw.WriteLine("</style>");
			sw.WriteLine("");
			sw.WriteLine("</head>");
			sw.WriteLine("");
			sw.WriteLine("<body bgcolor=black>");
			sw.WriteLine("");
			sw.WriteLine("<center>");
			sw.WriteLine("<table border=0 cellpadding=0 cellspacing=0>");
			sw.WriteLine("  <tr>");
			sw.WriteLine("    <td bgcolor=dimgray>");
			sw.WriteLine("	<table border=0 cellpadding=4 cellspacing=1");
			sw.WriteLine("	  <tr>");

			sw.WriteLine("	  <tr>");
			foreach (string s in ExportInfo)
			{
				sw.WriteLine("	    <td bgcolor=gray>");
				sw.WriteLine("		<center><b>"+s+"</b></center>");
				sw.WriteLine("	    </td>");
			}
			sw.WriteLine("	  </tr>");

			foreach (DataRow datr in listDT.Rows)
			{
				sw.WriteLine("	  <tr>");
				string txt;
				foreach (string expt in ExportInfo)
				{
					txt = datr[expt].ToString();
					
					if (expt == "Type")
					{
						if (Convert.ToInt32(txt) == 0)
						{
							txt = "ISO";
						}
						else
						{
							txt = "XBE";
						}
					}

					// Size cells are right-aligned; each cell's text is HTML-encoded, and an empty
					// value becomes a non-breaking space so the cell still renders.
					if (expt == "GameSize")
						sw.WriteLine("	    <td bgcolor=black align=right>");
					else
						sw.WriteLine("	    <td bgcolor=black>");
					sw.WriteLine("		"+ (txt != "" ? WebUtility.HtmlEncode(txt) : "&nbsp;"));
					sw.WriteLine("	    </td>");
				}
				sw.WriteLine("	  </tr>");

			}

			sw.WriteLine("	</table>");
			sw.WriteLine("    </td>");
			sw.WriteLine("  </tr>");
			sw.WriteLine("</table>");
			sw.WriteLine("</center>");
			sw.WriteLine("");
			sw.WriteLine("</body>");

			sw.Close();
			fs.Close();
			
			MessageBox.Show("HTML exported to XBTExport.html succesfully.", sSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Maps the shown sort choice to the column name that goes into ORDER BY, then rebuilds the
		/// list.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (Convert.ToString(comboBox1.SelectedItem) == "Name")
				SortBy = "GameName";
			else if (Convert.ToString(comboBox1.SelectedItem) == "Size")
				SortBy = "GameSize";
			else if (Convert.ToString(comboBox1.SelectedItem) == "Location")
				SortBy = "FullDir";

			UpdateInfo();
		}

		private void comboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (Convert.ToString(comboBox2.SelectedItem) == "Descending")
				AscDesc = "DESC";
			else if (Convert.ToString(comboBox2.SelectedItem) == "Ascending")
				AscDesc = "ASC";

			UpdateInfo();
		}

		/// <summary>
		/// Decimal units: GB divides by 1000000000, MB by 1000000 and KB by 1000, so 2500000 bytes
		/// show as 2.50M.
		/// </summary>
		private void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (Convert.ToString(comboBox3.SelectedItem) == "GigaBytes (GB)")
			{
				sizeUnits = 1000000000;
				sizeAbbr = "G";
			}
			else if (Convert.ToString(comboBox3.SelectedItem) == "MegaBytes (MB)")
			{
				sizeUnits = 1000000;
				sizeAbbr = "M";
			}
			else if (Convert.ToString(comboBox3.SelectedItem) == "KiloBytes (KB)")
			{
				sizeUnits = 1000;
				sizeAbbr = "K";
			}

			UpdateInfo();
		}

		/// <summary>
		/// Runs the rename dialog on its own thread; cancel and abort both clear RenameTo so the
		/// caller skips the game, while OK leaves whatever value RenameTo then holds.
		/// </summary>
		private void LaunchRenameXBE()					
		{									// a little cheating because we are a thread
			RenameXBE renameDialog = new RenameXBE();
			switch (renameDialog.ShowDialog(this))
			{
				case DialogResult.Abort:
					RenameTo = "";
					break;
				case DialogResult.Cancel:
					RenameTo = "";
					return;						// no thread joining, nothing's happening
				case DialogResult.OK:
					break;
			}
		}

		/// <summary>
		/// For each checked game, shows the rename dialog prefilled with its name, rewrites the
		/// name inside the executable or image, then updates the database row.
		/// </summary>
		private void renameXBE_Click(object sender, System.EventArgs e)
		{									// Rename selected game
			int hit = 0;

			if (listGames.CheckedIndices.Count == 0)
			{
				MessageBox.Show("Please select 1 or more games first.", sError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Copying the checked indices gives a fixed list to loop over.
			foreach (int i in new System.Collections.ArrayList(listGames.CheckedIndices))
			{
				Thread renameForm = new Thread(new ThreadStart(LaunchRenameXBE));
				renameForm.Name = "Launch rename xbe form";
				renameForm.Start();
				do {}while (!renameForm.IsAlive || renameForm.ThreadState == ThreadState.Unstarted);
				// The short join gives the dialog thread time to create the dialog before
				// RenForm.theform is used; the second join waits for the user to close it.
				renameForm.Join(100);

				((RenameXBE)RenForm.theform).textBox1.Text = listDT.Rows[i]["GameName"].ToString();
				renameForm.Join();								// cheating, as explained earlier

				if (RenameTo == "")
				{
					continue;
				}

				if (RenameTo == listDT.Rows[i]["GameName"].ToString())
				{
					continue;
				}

				// Folder games use FullDir\default.xbe and ISO games FullDir\FileName;
				// GetXBEOffset then returns 0 for the first and the image's offset for the second.
				string fileLocation = 	listDT.Rows[i]["FullDir"].ToString() + 
											(listDT.Rows[i]["FileName"].ToString() == "" ? 
													"\\default.xbe" :
													"\\" + listDT.Rows[i]["FileName"].ToString());

				if (RenameXBE(	fileLocation, 
								RenameTo, 
								GetXBEOffset(fileLocation)))
				{
					objConn.Open();

					// The new name goes through a parameter with quotes changed as in AddGame; the
					// ID comes from listDT.
					string query = "UPDATE games SET GameName=? WHERE id=" + listDT.Rows[i]["ID"].ToString();	
															
					OleDbCommand com = new OleDbCommand(query, objConn);
					com.Parameters.AddWithValue("@GameName", RenameTo.Replace("\"", "'"));
					OleDbDataReader dr = null;

					try
					{
						dr = com.ExecuteReader();
					}
					catch(Exception e2)
					{
						MessageBox.Show("RenameXBE DB call: " + e2.Message, sError);
						com.Dispose();
						objConn.Close();
						continue;
					}

					dr.Close();
					objConn.Close();

					Log("'"+listDT.Rows[i]["GameName"]+"' renamed to '"+ RenameTo + "' (" + DateTime.Now.ToString() + ")");			
					hit++;
				}
			}
			// One refresh after all renames, so listDT keeps the old rows and names throughout the
			// loop.
			UpdateInfo();

			if (hit > 0)
			{
				MessageBox.Show(hit + " game" + (hit == 1 ? "" : "s") + " renamed succesfully!", sSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show("No games renamed.", "Rename", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Renames each checked folder game's directory to its game name and records the new path
		/// and folder name; ISO games are passed over.
		/// </summary>
		private void renameDirs_Click(object sender, System.EventArgs e)
		{									// Rename selected game
			int hit = 0;
			string newFullDir;

			if (listGames.CheckedIndices.Count == 0)
			{
				MessageBox.Show("Please select 1 or more games first.", sError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Thread renameForm = new Thread(new ThreadStart(ThreadLaunchWorking));
			renameForm.Name = "Renaming Directories";
			renameForm.Start();
			do {}while (!renameForm.IsAlive || renameForm.ThreadState == ThreadState.Unstarted);
			renameForm.Join(100);

			foreach (int i in new System.Collections.ArrayList(listGames.CheckedIndices))
			{
				((working)WorkingForm.theform).label1.Text = "Renaming to " + listDT.Rows[i]["GameName"].ToString() + "...";

				if (listDT.Rows[i]["FileName"].ToString() == "")
				{
					DirectoryInfo renameDir = new DirectoryInfo(listDT.Rows[i]["FullDir"].ToString());
					try
					{
						// The new path replaces the folder-name text within FullDir with GameName,
						// e.g. D:\games\abc with DirName abc and GameName Racer becomes
						// D:\games\Racer; afterwards renameDir.FullName holds that path.
						renameDir.MoveTo(listDT.Rows[i]["FullDir"].ToString().Replace(listDT.Rows[i]["DirName"].ToString(), listDT.Rows[i]["GameName"].ToString()));
						newFullDir = renameDir.FullName;
					}
					catch (Exception err)
					{
						MessageBox.Show("Renaming directory: " + err.Message, sError, MessageBoxButtons.OK, MessageBoxIcon.Error);
						continue;
					}

					objConn.Open();

					string query = "UPDATE games SET FullDir=?,DirName=? WHERE id=" + listDT.Rows[i]["ID"];	
															
					OleDbCommand com = new OleDbCommand(query, objConn);
					com.Parameters.AddWithValue("@FullDir", newFullDir);
					com.Parameters.AddWithValue("@DirName", listDT.Rows[i]["GameName"].ToString());
					OleDbDataReader dr = null;

					try
					{
						dr = com.ExecuteReader();
					}
					catch(Exception e2)
					{
						MessageBox.Show("RenameDir DB call: " + e2.Message, sError);
						com.Dispose();
						objConn.Close();
						continue;
					}

					dr.Close();
					objConn.Close();

					// listDT still holds the old FullDir here, so the log line shows both the old
					// and the new path.
					Log("'"+listDT.Rows[i]["FullDir"]+"' renamed to '"+ newFullDir + "' (" + DateTime.Now.ToString() + ")");			

					hit++;
				}
			}
			// The list is refreshed before the working dialog is closed and its thread joined.
			UpdateInfo();

			((working)WorkingForm.theform).Close();
			renameForm.Join();

			if (hit > 0)
			{
				MessageBox.Show(hit + " director" + (hit == 1 ? "y" : "ies") + " renamed succesfully!", sSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show("No directories renamed.", "Rename", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
	}
}
