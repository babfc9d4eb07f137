/*
 * Exercises the list exchange over TCP: the built-in server on port 7700, the Connect To dialog
 * that downloads another copy's list into the userlists folder, and a small list server that the
 * test runs itself. The remaining tests cover a client that hangs up, a port already taken, and
 * viewing a downloaded list in place of the local one. Each dialog is answered through
 * Harness.Reply, which fills in the address or picks the list and then clicks the dialog's own
 * button.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XBT.Tests
{
	public class ServerTests
	{
		static bool Listening(XBTForm form)
		{
			return form.ServerPanel.Text == "Server listening on port 7700";
		}

		[Fact]
		public void ConnectToDownloadsTheOtherCopysListIntoUserlists()
		{
			using (XBTForm first = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Harness.WaitFor(() => Listening(first), "the server");
				Harness.Add(first, "Halo", 1024, "/games/Halo");
				// The second copy shares this folder, so a different port keeps it from clashing
				// with the first copy's 7700.
				File.WriteAllText("xbt.ini", "[General]\nLogging=False\n[Connectivity]\nServerPort=7701");	// one folder: only the first copy writes xbt.log
				using (XBTForm second = new XBTForm())
				{
					Harness.Reply = f =>
					{
						if (f is ConnectTo)
						{
							Harness.Get<TextBox>(f, "textAddress").Text = Dns.GetHostName();
							Harness.Get<Button>(f, "butConnect").PerformClick();
						}
						return DialogResult.OK;
					};
					Harness.Click(second, "butConnect_Click");

					// The downloaded file is named after the host and is exactly as long as the
					// first copy's games.mdb.
					Harness.WaitFor(() => Listening(first) && Directory.GetFiles("userlists").Length == 1, "the list sent");
					string list = Directory.GetFiles("userlists")[0];
					Assert.StartsWith(Dns.GetHostName(), Path.GetFileName(list));
					Assert.Equal(new FileInfo("games.mdb").Length, new FileInfo(list).Length);
				}
			}
		}

		[Fact]
		public void AClientThatHangsUpIsLetGo()
		{
			using (XBTForm form = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Harness.WaitFor(() => Listening(form), "the server");
				using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
				{
					client.Connect(Dns.GetHostName(), 7700);
					client.ReceiveTimeout = 10000;
					byte[] got = new byte[1024];
					Assert.StartsWith("SERVER", Encoding.ASCII.GetString(got, 0, client.Receive(got)));
					// After the greeting, ending the client's sending side must make the server
					// hang up rather than keep waiting.
					client.Shutdown(SocketShutdown.Send);
					Assert.Equal(0, client.Receive(got));		// the server closed its end
				}
			}
		}

		// a list server of the test's own: it announces 'name', says the list has 'size' bytes, sends 'sent' of them and hangs up; returns its port
		static int ListServer(string name, int size, int sent)
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint after
			// Start. After each line the server waits for one reply from the client, then sends
			// 'sent' zero bytes and closes.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				using (Socket s = listener.AcceptSocket())
				{
					byte[] got = new byte[1024];
					foreach (string say in new[] { "SERVER " + name, "LISTSIZE " + size, "GETOK" })
					{
						s.Send(Encoding.ASCII.GetBytes(say));
						s.Receive(got);
					}
					s.Send(new byte[sent]);
					if (sent == size) s.Receive(got);	// FILEOK
				}
				listener.Stop();
			}).Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		[Fact]
		public void ADownloadStaysInUserlistsAndOneCutShortIsAnError()
		{
			using (XBTForm form = Harness.Start())
			{
				// The list must land inside userlists, under a name starting with friend, whole at
				// 2048 bytes.
				int port = ListServer("../friend", 2048, 2048);		// a name that points out of userlists
				Harness.Reply = f =>
				{
					if (f is ConnectTo)
					{
						Harness.Get<TextBox>(f, "textAddress").Text = "127.0.0.1";
						Harness.Get<TextBox>(f, "textPort").Text = port.ToString();
						Harness.Get<Button>(f, "butConnect").PerformClick();
					}
					return DialogResult.OK;
				};
				Harness.Click(form, "butConnect_Click");
				Harness.WaitFor(() => new FileInfo(Directory.GetFiles("userlists", "friend*")[0]).Length == 2048, "the list in userlists");

				// Sending 100 of 4096 bytes and then hanging up must show the cut-short error.
				port = ListServer("friend", 4096, 100);
				Harness.Click(form, "butConnect_Click");
				Harness.Saw("The server closed the connection before the whole list was received.");
			}
		}

		[Fact]
		public void ATakenPortTurnsTheServerOffAndExitStillEnds()
		{
			using (XBTForm first = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Harness.WaitFor(() => Listening(first), "the server");
				// The second copy runs on a thread of its own. Within OnNewThread's 30 seconds it
				// must see the bind fail, turn its server off and be disposed.
				Harness.OnNewThread(() =>
				{
					XBTForm second = new XBTForm();
					Harness.Saw("Unable to bind server to port 7700");
					Harness.WaitFor(() => second.ServerPanel.Text == "Server disabled.", "the server off");
					second.Dispose();
				});
			}
		}

		[Fact]
		public void ADownloadedListIsShownWithoutSearchRemoveAndDeleteUntilMyList()
		{
			using (XBTForm form = Harness.Start())
			{
				Harness.Add(form, "Theirs", 1024, "/games/Theirs");
				Directory.CreateDirectory("userlists");
				// This copy holds only Theirs, so the friend list differs from the local one,
				// which also gets Mine.
				File.Copy("games.mdb", "userlists/friend");
				Harness.Add(form, "Mine", 1024, "/games/Mine");
				Button[] buttons = { form.AddDir, form.RemoveChecked, form.DeleteChecked };

				Harness.Reply = f =>
				{							// OK with nothing picked
					if (f is ViewLists) Harness.Get<Button>(f, "butOK").PerformClick();
					return DialogResult.OK;
				};
				Harness.Click(form, "ViewDownloaded_Click");
				Assert.Equal(2, Harness.Items(form).Length);

				Harness.Reply = f =>
				{
					if (f is ViewLists)
					{
						Harness.Get<ListBox>(f, "listLists").SelectedIndex = 0;
						Harness.Get<Button>(f, "butOK").PerformClick();
					}
					return DialogResult.OK;
				};
				// Showing the friend's list must disable searching, removing and deleting, and My
				// List must enable them again.
				Harness.Click(form, "ViewDownloaded_Click");
				Assert.Equal(new[] { "[0.00G] Theirs (/games/Theirs)" }, Harness.Items(form));
				Assert.Equal("List diplayed: friend", form.MainPanel.Text);
				Assert.DoesNotContain(buttons, b => b.Enabled);

				Harness.Click(form, "ViewMyList_Click");
				Assert.Equal(2, Harness.Items(form).Length);
				Assert.Equal("List diplayed: local", form.MainPanel.Text);
				Assert.All(buttons, b => Assert.True(b.Enabled));
			}
		}
	}
}
