using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace XBT.Tests
{
	public class ServerTests
	{
		static bool Listening(XBTForm form)
		{
			return form.statusBar1.Panels[1].Text == "Server listening on port 7700";
		}

		[Fact]
		public void ConnectToDownloadsTheOtherCopysListIntoUserlists()
		{
			using (XBTForm first = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Harness.WaitFor(() => Listening(first), "the server");
				Harness.Add(first, "Halo", 1024, "/games/Halo");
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

					Harness.WaitFor(() => Listening(first) && Directory.GetFiles("userlists").Length == 1, "the list sent");
					string list = Directory.GetFiles("userlists")[0];
					Assert.StartsWith(Dns.GetHostName(), Path.GetFileName(list));
					Assert.Equal(new FileInfo("games.mdb").Length, new FileInfo(list).Length);
				}
			}
		}

		[Fact]
		public void ATakenPortTurnsTheServerOffAndExitStillEnds()
		{
			using (XBTForm first = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Harness.WaitFor(() => Listening(first), "the server");
				Harness.OnNewThread(() =>
				{
					XBTForm second = new XBTForm();
					Harness.Saw("Unable to bind server to port 7700");
					Harness.WaitFor(() => second.statusBar1.Panels[1].Text == "Server disabled.", "the server off");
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
				File.Copy("games.mdb", "userlists/friend");
				Harness.Add(form, "Mine", 1024, "/games/Mine");
				Button[] buttons = { form.AddDir, form.RemoveChecked, form.DeleteChecked };

				Harness.Reply = f =>
				{							// OK with nothing picked
					if (f is ViewLists) Harness.Get<Button>(f, "butOK").PerformClick();
					return DialogResult.OK;
				};
				Harness.Click(form, "menuItem5_Click");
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
				Harness.Click(form, "menuItem5_Click");
				Assert.Equal(new[] { "[0.00G] Theirs (/games/Theirs)" }, Harness.Items(form));
				Assert.Equal("List diplayed: friend", form.statusBar1.Panels[0].Text);
				Assert.DoesNotContain(buttons, b => b.Enabled);

				Harness.Click(form, "menuItem21_Click");
				Assert.Equal(2, Harness.Items(form).Length);
				Assert.Equal("List diplayed: local", form.statusBar1.Panels[0].Text);
				Assert.All(buttons, b => Assert.True(b.Enabled));
			}
		}
	}
}
