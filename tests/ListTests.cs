/*
 * Works the game list through the main form's own handlers and controls, in a fresh folder from
 * Harness.Start, then checks the list, the status bar, the disk, the database table or an exported
 * file. Games go in through Harness.Add, which calls AddGame and then UpdateInfo. Dialogs are
 * answered on the harness's thread by Harness.Reply, which a test sets before the click that opens
 * them. Sorting and selection are checked at once; work that reports through dialogs or other
 * threads is waited for with Harness.Saw or Harness.Settled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace XBT.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Takes the second space-separated word of an item such as "[3.00G] Beta (/c/Beta)", so a
		/// title with a space gives only its first word.
		/// </summary>
		static string[] Names(XBTForm form)
		{
			return Harness.Items(form).Select(item => item.Split(' ')[1]).ToArray();
		}

		[Fact]
		public void SortsByNameSizeAndLocationBothWaysInEachUnit()
		{
			using (XBTForm form = Harness.Start())
			{
				Harness.Add(form, "Beta", 3000000000, "/c/Beta");
				Harness.Add(form, "Alpha", 2500000, "/b/Alpha");
				Harness.Add(form, "Gamma", 40000, "/a/Gamma");
				Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Names(form));
				// Index 1 of comboBox1 sorts by size and index 2 by location, index 1 of comboBox2
				// reverses the order, and comboBox3 picks G, M or K.
				Harness.Get<ComboBox>(form, "comboBox1").SelectedIndex = 1;
				Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, Names(form));
				Harness.Get<ComboBox>(form, "comboBox2").SelectedIndex = 1;
				Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, Names(form));
				Harness.Get<ComboBox>(form, "comboBox1").SelectedIndex = 2;
				Harness.Get<ComboBox>(form, "comboBox2").SelectedIndex = 0;
				Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, Names(form));

				// Units are powers of 1000: 3000000000 shows as 3.00G, and the total 3000000000 +
				// 2500000 + 40000 = 3002540000 shows as 3.00G here and as 3002.54M below.
				Assert.Equal("[3.00G] Beta (/c/Beta)", Harness.Items(form)[2]);
				Assert.Equal("3 games in database. (3.00G total)", Harness.Status(form));
				Harness.Get<ComboBox>(form, "comboBox3").SelectedIndex = 1;
				Assert.Equal("[2.50M] Alpha (/b/Alpha)", Harness.Items(form)[1]);
				Assert.Equal("3 games in database. (3002.54M total)", Harness.Status(form));
				Harness.Get<ComboBox>(form, "comboBox3").SelectedIndex = 2;
				Assert.Equal("[40.00K] Gamma (/a/Gamma)", Harness.Items(form)[0]);
			}
		}

		[Fact]
		public void AListThatCannotBeReadIsShownAgainOnceItCanBe()
		{
			using (XBTForm form = Harness.Start())
			{
				Harness.Add(form, "Halo", 1024, "/games/Halo");
				// With the table renamed, the reload that the next sort change triggers fails and
				// shows an error dialog, which the default reply closes with OK.
				Harness.Sql("ALTER TABLE games RENAME TO gone");
				Harness.Get<ComboBox>(form, "comboBox1").SelectedIndex = 1;
				Harness.Saw("UpdateDataList: SQLite error");
				Harness.Sql("ALTER TABLE gone RENAME TO games");
				Harness.Get<ComboBox>(form, "comboBox1").SelectedIndex = 0;
				Assert.Equal(new[] { "[0.00G] Halo (/games/Halo)" }, Harness.Items(form));
			}
		}

		[Fact]
		public void SelectDeselectAndInvertCountTheSelection()
		{
			using (XBTForm form = Harness.Start())
			{
				Harness.Add(form, "Alpha", 1000000000, "/a");
				Harness.Add(form, "Beta", 2000000000, "/b");
				Harness.Add(form, "Gamma", 3000000000, "/c");
				Harness.Click(form, "SelectAll_Click");
				Assert.Equal("3 games in database. (6.00G total) - 3 selected (6.00G)", Harness.Status(form));
				Harness.Click(form, "DeselectAll_Click");
				Assert.Equal("3 games in database. (6.00G total)", Harness.Status(form));
				// Index 0 is Alpha (1G) in name order, so inverting checks Beta and Gamma: 2
				// selected, 2G + 3G = 5.00G.
				Harness.Check(form, 0);
				Harness.Click(form, "InvertChecked_Click");
				Assert.Equal("3 games in database. (6.00G total) - 2 selected (5.00G)", Harness.Status(form));
			}
		}

		[Fact]
		public void RemoveCheckedTakesGamesOffTheListAndLeavesTheirFiles()
		{
			using (XBTForm form = Harness.Start())
			{
				string halo = Harness.FolderGame(Environment.CurrentDirectory, "halo_dir", "Halo");
				Harness.Add(form, "Halo", 1024, halo);
				Harness.Add(form, "Fable", 1024, "/games/Fable");
				Harness.Add(form, "Jade", 1024, "/games/Jade");
				Harness.Click(form, "RemoveChecked_Click");
				Harness.Saw("Please select 1 or more games first.");

				// Indices 0 and 1 are Fable and Halo in name order; Yes confirms, and Settled
				// waits for the list to be shown again and the database closed.
				Harness.Check(form, 0, 1);
				Harness.Reply = f => DialogResult.Yes;
				Harness.Click(form, "RemoveChecked_Click");
				Harness.Saw("Are you sure you want to remove these 2 games?");
				Harness.Settled(form, "1 game in database. (0.00G total)");
				Assert.Equal(new[] { "[0.00G] Jade (/games/Jade)" }, Harness.Items(form));
				// Removing only takes the rows off the list, so Halo's folder and default.xbe stay
				// on the disk.
				Assert.True(File.Exists(Path.Combine(halo, "default.xbe")));
			}
		}

		// a folder game and an ISO game on the disk, in the list and checked
		static string[] TwoCheckedGames(XBTForm form)
		{
			string dir = Environment.CurrentDirectory;
			string halo = Harness.FolderGame(dir, "halo_dir", "Halo");
			string iso = Harness.IsoGame(dir, "jade.iso", "Jade");
			Harness.Add(form, "Halo", 1024, halo);
			// The image is 35 * 2048 + 1024 = 72704 bytes; type 0 with a file name adds it as an
			// ISO located at its folder. Name order puts Halo at 0 and Jade at 1.
			Harness.Add(form, "Jade", 72704, dir, 0, "jade.iso");
			Harness.Check(form, 0, 1);
			return new[] { halo, iso };
		}

		[Fact]
		public void DeleteCheckedTakesFolderAndIsoGamesOffTheDisk()
		{
			using (XBTForm form = Harness.Start())
			{
				string[] games = TwoCheckedGames(form);
				Harness.Reply = f => DialogResult.Yes;
				Harness.Click(form, "DeleteChecked_Click");
				Harness.Saw("Are you sure you want to delete these 2 games from your drive?");
				Harness.Settled(form, "0 games in database. (0.00G total)");
				Assert.Empty(Harness.Items(form));
				Assert.False(Directory.Exists(games[0]));
				Assert.False(File.Exists(games[1]));
			}
		}

		// makes the database refuse the renames' updates
		const string ReadOnly = "CREATE TRIGGER readonly BEFORE UPDATE OF GameName, DirName ON games BEGIN SELECT RAISE(ABORT, 'read-only'); END";

		/// <summary>
		/// Reads the title where Harness.Xbe puts it, 0x200 + 12 = 0x20C bytes into the XBE: 80
		/// bytes, or 40 UTF-16 characters, with the zero padding trimmed. 'at' is where the XBE
		/// starts, 0 in a folder game or sector 35 in an image.
		/// </summary>
		static string Title(string file, int at)
		{
			byte[] bytes = File.ReadAllBytes(file);
			return Encoding.Unicode.GetString(bytes, at + 0x20C, 80).TrimEnd('\0');
		}

		[Fact]
		public void RenameXbeWritesTheNewTitlesIntoFolderAndIsoGames()
		{
			using (XBTForm form = Harness.Start())
			{
				string[] games = TwoCheckedGames(form);
				// Answers each RenameXBE dialog by appending " 2" to its title and clicking its
				// own OK; None leaves the dialog to be answered on a later pass.
				Harness.Reply = f =>
				{
					RenameXBE rename = f as RenameXBE;
					if (rename == null) return DialogResult.OK;
					if (rename.textBox1.Text == "") return DialogResult.None;		// the old title is not filled in yet
					rename.textBox1.Text += " 2";
					Harness.Get<Button>(rename, "butOK").PerformClick();
					return DialogResult.OK;
				};

				Harness.Click(form, "renameXBE_Click");
				Harness.Saw("2 games renamed succesfully!");
				Assert.Equal(new[] { "[0.00G] Halo 2 (" + games[0] + ")", "[0.00G] Jade 2 (" + Environment.CurrentDirectory + ")" }, Harness.Items(form));
				Assert.Equal("Halo 2", Title(Path.Combine(games[0], "default.xbe"), 0));
				Assert.Equal("Jade 2", Title(games[1], 35 * 2048));

				// Once the trigger refuses the updates, the rename must report the database error
				// and then that no game was renamed.
				Harness.Sql(ReadOnly);
				Harness.Click(form, "renameXBE_Click");
				Harness.Saw("RenameXBE DB call: ");
				Harness.Saw("No games renamed.");
			}
		}

		[Fact]
		public void RenameDirsNamesFoldersAfterTheirTitles()
		{
			using (XBTForm form = Harness.Start())
			{
				string dir = Environment.CurrentDirectory;
				Harness.Add(form, "Halo", 1024, Harness.FolderGame(dir, "halo_dir", "Halo"));
				Harness.Add(form, "Fable", 1024, Harness.FolderGame(dir, "fable_dir", "Fable"));
				Harness.Check(form, 0, 1);
				// Each checked folder takes its game's title as name, and listDT must follow in
				// DirName and in the last part of FullDir, which may end in a slash.
				Harness.Click(form, "renameDirs_Click");
				Harness.Saw("2 directories renamed succesfully!");
				Assert.True(File.Exists(Path.Combine(dir, "Halo", "default.xbe")));
				Assert.True(File.Exists(Path.Combine(dir, "Fable", "default.xbe")));
				Assert.False(Directory.Exists(Path.Combine(dir, "halo_dir")));
				var rows = Harness.Get<System.Data.DataTable>(form, "listDT").Rows.Cast<System.Data.DataRow>();
				Assert.Equal(new[] { "Fable", "Halo" }, rows.Select(r => r["DirName"]));
				Assert.Equal(new[] { "Fable", "Halo" }, rows.Select(r => Path.GetFileName(r["FullDir"].ToString().TrimEnd('/'))));

				Harness.Add(form, "Jade", 1024, Harness.FolderGame(dir, "jade_dir", "Jade"));
				Harness.Click(form, "DeselectAll_Click");
				Harness.Check(form, 2);
				Harness.Sql(ReadOnly);
				Harness.Click(form, "renameDirs_Click");
				Harness.Saw("RenameDir DB call: ");
				Harness.Saw("No directories renamed.");
			}
		}

		// answers the Exporting dialog with the columns named
		static DialogResult Columns(Form dialog, params string[] names)
		{
			// Ticks just the named columns, unticking the rest, then clicks the dialog's OK; any
			// other window gets OK.
			if (!(dialog is Exporting)) return DialogResult.OK;
			foreach (CheckBox column in Harness.Get<CheckBox[]>(dialog, "columns"))
				column.Checked = names.Contains(column.Text);
			Harness.Get<Button>(dialog, "butOK").PerformClick();
			return DialogResult.OK;
		}

		// a folder game and an ISO game in the list, exported by 'handler' with the columns named
		static XBTForm ExportTwoGames(string handler, params string[] names)
		{
			XBTForm form = Harness.Start();
			Harness.Add(form, "Halo", 1024, "/games/Halo");
			Harness.Add(form, "Jade", 72704, "/games", 0, "jade.iso");
			Harness.Reply = f => Columns(f, names);
			Harness.Click(form, handler);
			return form;
		}

		[Fact]
		public void HtmlExportHoldsTheChosenColumnsOfEveryGame()
		{
			using (XBTForm form = ExportTwoGames("ExportHTML_Click", "GameName", "Type"))
			{
				string html = File.ReadAllText("XBTExport.html");
				// Keeps only the header cells and the chosen values, in order: both headers, then
				// each game's row. No path appears, since the location column was not chosen.
				string[] cells = html.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("<center><b>") || l == "Halo" || l == "Jade" || l == "XBE" || l == "ISO").ToArray();
				Assert.Equal(new[] { "<center><b>GameName</b></center>", "<center><b>Type</b></center>", "Halo", "XBE", "Jade", "ISO" }, cells);
				Assert.DoesNotContain("/games", html);

				Harness.Add(form, "<i>Fable</i>", 1024, "/games/Fable");
				File.Delete("XBTExport.html");
				Harness.Click(form, "ExportHTML_Click");
				Assert.Contains("&lt;i&gt;Fable&lt;/i&gt;", File.ReadAllText("XBTExport.html"));

				File.Delete("XBTExport.html");
				// With no column ticked, no export is made and ExportInfo is left null.
				Harness.Reply = f => Columns(f);
				Harness.Click(form, "ExportHTML_Click");
				Assert.Null(form.ExportInfo);
				Assert.False(File.Exists("XBTExport.html"));
			}
		}

		[Fact]
		public void ExcelExportHoldsTheChosenColumnsOfEveryGame()
		{
			using (XBTForm form = ExportTwoGames("ExportExcel_Click", "GameSize", "Type"))
			{
				// The sheet is read once the success dialog was answered. It holds a "My Games"
				// row, the headers, then each game's values as string cells, with sizes in bytes.
				Harness.Saw("XLS exported to XBTExport.xls succesfully.");
				ISheet sheet;
				using (FileStream xls = File.OpenRead("XBTExport.xls"))
					sheet = new HSSFWorkbook(xls).GetSheetAt(0);
				string[][] rows = Enumerable.Range(0, 4).Select(r => sheet.GetRow(r).Cells.Select(c => c.StringCellValue).ToArray()).ToArray();
				Assert.Equal(new[] { new[] { "My Games" }, new[] { "GameSize", "Type" }, new[] { "1024", "XBE" }, new[] { "72704", "ISO" } }, rows);
			}
		}
	}
}
