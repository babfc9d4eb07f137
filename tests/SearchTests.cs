/*
 * Runs the directory search through the form's AddDir handler on game folders and images built by
 * the harness, and waits for the dialogs that the search threads raise. One test checks which
 * games a flat search and a recursive search add, and at what sizes. The other cancels a search
 * that is held up on a named pipe.
 */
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
			// Presets the path that the folder dialog hands to the search.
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

				// A flat search adds only jade.iso from the root's own files, since halo_dir is a
				// subfolder, and it reports bad.iso, whose zeros hold no image magic. The
				// recursive search then meets Jade again and adds Halo and Fable.
				Search(form, root, false);
				Harness.Saw("Error: bad.iso doesn't appear to be an xbox iso image");
				Harness.Saw("Completed searching. Added 1 game!");
				Search(form, root, true);
				Harness.Saw("Game \"Jade Empire\" already in database!");
				Harness.Saw("Completed searching. Added 2 games!");

				// Each XBE is 1024 bytes, which shows as 1.02K, and the image is 72704 bytes; the
				// total 1024 + 1024 + 72704 = 74752 shows as 74.75K.
				Harness.Settled(form, "3 games in database. (74.75K total)");
				Assert.Equal(new[] {
					"[1.02K] Fable (" + Path.Combine(root, "sub", "fable_dir") + ")",
					"[1.02K] Halo (" + Path.Combine(root, "halo_dir") + ")",
					"[72.70K] Jade Empire (" + root + ")" }, Harness.Items(form));
			}
		}

		[Fact]
		public void CancelStopsTheSearchThatRuns()
		{
			using (XBTForm form = Harness.Start())
			{								// the search waits on an image that nothing writes yet
				string root = Path.Combine(Environment.CurrentDirectory, "games");
				Directory.CreateDirectory(root);
				string fifo = Path.Combine(root, "slow.iso");
				// Opening a FIFO for reading blocks until a writer opens it, so the search stays
				// on slow.iso.
				System.Diagnostics.Process.Start("mkfifo", fifo).WaitForExit();
				bool shown = false;			// the whole button inside the window's client area, where a user sees it
				Thread user = new Thread(() =>
				{
					Harness.WaitFor(() => ((working)WorkingForm.theform).label1.Text == "Searching slow.iso (ISO)...", "the search waiting");
					working work = (working)WorkingForm.theform;
					work.BeginInvoke((MethodInvoker)delegate
					{
						shown = work.butCancel.Visible && work.RectangleToScreen(work.ClientRectangle).Contains(work.butCancel.RectangleToScreen(work.butCancel.ClientRectangle));
						work.butCancel.PerformClick();
					});
				});
				user.Start();

				Search(form, root, true);
				Harness.Saw("Canceled searching. No games found.");
				// Opening the pipe read-write releases the blocked reader, so both search threads
				// can end.
				new FileStream(fifo, FileMode.Open, FileAccess.ReadWrite).Dispose();
				Harness.WaitFor(() => !form.readDirThread.IsAlive && !form.searchThread.IsAlive, "the search stopped");
				Assert.True(shown);
				Assert.Empty(Harness.Items(form));
				Assert.DoesNotContain(Harness.Seen, s => s.Contains("Completed searching"));
			}
		}
	}
}
