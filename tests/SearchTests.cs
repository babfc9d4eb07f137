using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XBT.Tests
{
	public class SearchTests
	{
		// "Search a directory" on 'dir', picked in the folder dialog
		static void Search(XBTForm form, string dir, bool subdirs)
		{
			Harness.Get<CheckBox>(form, "searchSubDirs").Checked = subdirs;
			Harness.Get<FolderBrowserDialog>(Harness.Get<DirectoryBrowser>(form, "dirBrowse"), "folderBrowser").SelectedPath = dir;
			Harness.Click(form, "AddDir_Click");
		}

		[Fact]
		public void SearchFindsFolderAndIsoGamesWithTheirTitlesAndSizesOnce()
		{
			using (XBTForm form = Harness.Start())
			{
				string root = Path.Combine(Environment.CurrentDirectory, "games");
				Harness.FolderGame(root, "halo_dir", "Halo");
				Harness.FolderGame(Path.Combine(root, "sub"), "fable_dir", "Fable");
				Harness.IsoGame(root, "jade.iso", "Jade Empire");
				File.WriteAllBytes(Path.Combine(root, "bad.iso"), new byte[70000]);
				Harness.Get<ComboBox>(form, "comboBox3").SelectedIndex = 2;

				Search(form, root, false);
				Harness.Saw("Error: bad.iso doesn't appear to be an xbox iso image");
				Harness.Saw("Completed searching. Added 1 game!");
				Search(form, root, true);
				Harness.Saw("Game \"Jade Empire\" already in database!");
				Harness.Saw("Completed searching. Added 2 games!");

				Harness.WaitFor(() => Harness.Items(form).Length == 3, "three games");
				Assert.Equal(new[] {
					"[1.02K] Fable (" + Path.Combine(root, "sub", "fable_dir") + ")",
					"[1.02K] Halo (" + Path.Combine(root, "halo_dir") + ")",
					"[72.70K] Jade Empire (" + root + ")" }, Harness.Items(form));
				Assert.Equal("3 games in database. (74.75K total)", Harness.Status(form));
			}
		}

		[Fact]
		public void CancelStopsTheSearchThatRuns()
		{
			using (XBTForm form = Harness.Start())
			{
				string root = Path.Combine(Environment.CurrentDirectory, "games");
				for (int i = 0; i < 300; i++)
					Harness.FolderGame(root, "game" + i, "Game " + i);
				Thread user = new Thread(() =>
				{							// Cancel once the search has found a few games
					Harness.WaitFor(() => Harness.Items(form).Length > 2, "a few games");
					working work = (working)WorkingForm.theform;
					work.Invoke((MethodInvoker)delegate { work.butCancel.PerformClick(); });
				});
				user.Start();

				Search(form, root, true);
				user.Join();
				Harness.Saw("Canceled searching. Added ");
				Harness.WaitFor(() => !form.rThread.IsAlive && !form.oThread.IsAlive, "the search stopped");
				Harness.Call(form, "UpdateInfo");
				int found = Harness.Items(form).Length;
				Thread.Sleep(500);
				Harness.Call(form, "UpdateInfo");
				Assert.Equal(found, Harness.Items(form).Length);
				Assert.InRange(found, 3, 299);
				Assert.DoesNotContain(Harness.Seen, s => s.Contains("Completed searching"));
			}
		}
	}
}
