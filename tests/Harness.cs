using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using XBT;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace XBT.Tests
{
	// Starts the program in a scratch folder and answers the windows it opens, as a user would.
	public static class Harness
	{
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		static readonly object Lock = new object();
		static readonly List<Form> Answered = new List<Form>();
		public static readonly List<string> Seen = new List<string>();	// each window answered: its type, title and texts
		public static Func<Form, DialogResult> Reply;					// how to answer a window; None: not yet

		static Harness()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread answerer = new Thread(() =>
			{
				try
				{
					IntPtr handle = new Control().Handle;	// Mono's toolkit starts on this thread, which then gets the quit message of every Application.Exit
				}
				finally
				{
					ready.Set();
				}
				Answer();
			});
			answerer.IsBackground = true;
			answerer.Start();
			ready.WaitOne();
		}

		// a new folder with the shipped games.mdb and xbt.ico (and xbt.ini when given), made current, and the program started there
		public static XBTForm Start(string ini = "[Connectivity]\nEnableServer=False", bool database = true)
		{
			string dir = Path.Combine(Path.GetTempPath(), "xbt-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			if (database) File.Copy(Path.Combine(Bin, "games.mdb"), Path.Combine(dir, "games.mdb"));
			File.Copy(Path.Combine(Bin, "xbt.ico"), Path.Combine(dir, "xbt.ico"));
			File.WriteAllText(Path.Combine(dir, "xbt.ini"), "[Sorting]\nSortBy=GameName\nAscDesc=ASC\nsizeAbbr=G\n" + ini);
			Environment.CurrentDirectory = dir;
			lock (Lock) Seen.Clear();
			Reply = f => DialogResult.OK;
			return new XBTForm();
		}

		public static object Call(object target, string method, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static void Click(XBTForm form, string handler)
		{
			Call(form, handler, null, EventArgs.Empty);
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
		}

		// adds a game as a search does, and shows the list again
		public static void Add(XBTForm form, string title, long size, string dir, short type = 1, string file = "")
		{
			Call(form, "AddGame", Path.GetFileName(dir), title, size, dir, type, file, true);
			Call(form, "UpdateInfo");
		}

		// runs 'body' on a thread of its own (Application.Exit ends the message loops of the thread that calls it)
		public static void OnNewThread(Action body)
		{
			Exception error = null;
			Thread thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
			thread.Start();
			if (!thread.Join(30000)) throw new TimeoutException("still running after 30 s");
			if (error != null) throw error;
		}

		// changes games.mdb behind the program's back
		public static void Sql(string sql)
		{
			using (SqliteConnection db = new SqliteConnection("Data Source=games.mdb"))
			{
				db.Open();
				new SqliteCommand(sql, db).ExecuteNonQuery();
			}
		}

		public static string[] Items(XBTForm form)
		{
			CheckedListBox list = Get<CheckedListBox>(form, "listGames");
			string[] items = new string[list.Items.Count];
			list.Items.CopyTo(items, 0);
			return items;
		}

		public static string Status(XBTForm form)
		{
			return Get<StatusBar>(form, "numGames").Text;
		}

		// waits until the list was shown again with 'status' and the database closed, as UpdateInfo leaves them
		public static void Settled(XBTForm form, string status)
		{
			WaitFor(() => Status(form) == status && (System.Data.ConnectionState)Call(Get<object>(form, "objConn"), "get_State") == System.Data.ConnectionState.Closed, status);
		}

		public static void Check(XBTForm form, params int[] indices)
		{
			foreach (int i in indices)
				Get<CheckedListBox>(form, "listGames").SetItemChecked(i, true);
		}

		// waits until a window whose texts hold 'text' was answered
		public static void Saw(string text)
		{
			WaitFor(() => { lock (Lock) return Seen.Exists(s => s.Contains(text)); }, text);
		}

		public static void WaitFor(Func<bool> done, string what)
		{
			for (int i = 0; i < 300; i++, Thread.Sleep(100))
			{
				try
				{
					if (done()) return;
				}
				catch (Exception)
				{								// the list is being filled on another thread
				}
			}
			lock (Lock) throw new Exception("Not seen: " + what + "\nSeen: " + string.Join(" | ", Seen.ToArray()));
		}

		// a default.xbe whose title sits 12 bytes into the certificate
		public static byte[] Xbe(string title)
		{
			byte[] xbe = new byte[1024];
			BitConverter.GetBytes(0x10000).CopyTo(xbe, 0x104);			// base address
			BitConverter.GetBytes(0x10200).CopyTo(xbe, 0x118);			// certificate address
			Encoding.Unicode.GetBytes(title).CopyTo(xbe, 0x200 + 12);
			return xbe;
		}

		public static string FolderGame(string root, string dir, string title)
		{
			string path = Path.Combine(root, dir);
			Directory.CreateDirectory(path);
			File.WriteAllBytes(Path.Combine(path, "default.xbe"), Xbe(title));
			return path;
		}

		// an Xbox image: the magic at 0x10000 and 2028 bytes on, the root directory (sector 34) naming default.xbe at sector 35
		public static string IsoGame(string root, string file, string title)
		{
			byte[] iso = new byte[35 * 2048 + 1024];
			byte[] magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
			magic.CopyTo(iso, 0x10000);
			BitConverter.GetBytes(34).CopyTo(iso, 0x10000 + 20);
			BitConverter.GetBytes(2048).CopyTo(iso, 0x10000 + 24);
			magic.CopyTo(iso, 0x10000 + 2028);
			BitConverter.GetBytes(35).CopyTo(iso, 34 * 2048 + 4);
			iso[34 * 2048 + 13] = 11;
			Encoding.ASCII.GetBytes("default.xbe").CopyTo(iso, 34 * 2048 + 14);
			Xbe(title).CopyTo(iso, 35 * 2048);
			Directory.CreateDirectory(root);
			File.WriteAllBytes(Path.Combine(root, file), iso);
			return Path.Combine(root, file);
		}

		static void Answer()
		{
			List<Form> up = new List<Form>();
			while (true)
			{
				Thread.Sleep(100);
				List<Form> open = new List<Form>();
				try
				{
					foreach (Form form in Application.OpenForms)
						open.Add(form);
				}
				catch (Exception)
				{
					continue;
				}

				lock (Lock)
					Answered.RemoveAll(f => !f.Visible);		// closed: a dialog shown again is answered again
				List<Form> before = up;
				up = open.FindAll(f => f != null && f.IsHandleCreated && f.Visible);
				foreach (Form form in up)
				{
					if (form is XBTForm || form is working || !before.Contains(form))	// answered once it has been up a while, as a user would
						continue;
					lock (Lock)
						if (Answered.Contains(form)) continue;

					Form f = form;
					try
					{
						f.BeginInvoke((MethodInvoker)delegate
						{
							lock (Lock)
							{
								if (Answered.Contains(f)) return;
								Answered.Add(f);
							}
							string shown = Describe(f);
							f.DialogResult = DialogResult.None;		// a dialog shown again keeps its last result
							DialogResult how = Reply(f);
							lock (Lock)
							{
								if (how == DialogResult.None) Answered.Remove(f);
								else Seen.Add(shown);
							}
							if (how != DialogResult.None && f.DialogResult == DialogResult.None) f.DialogResult = how;
						});
					}
					catch (Exception)
					{
					}
				}
			}
		}

		static string Describe(Form form)
		{
			StringBuilder text = new StringBuilder(form.GetType().Name + ": " + form.Text);
			foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				object value = field.GetValue(form);
				if (value is string || value is Label)
					text.Append(" " + (value is Label ? ((Label)value).Text : value));
			}
			return text.ToString();
		}
	}
}
