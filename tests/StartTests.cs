/*
 * Checks what a start brings up and what an exit keeps: the empty list and the server, checked
 * games, options, sort and unit choices, opacity, export columns and the last connect address. One
 * form writes each of these when it is disposed or exits, and a new form in the same folder reads
 * them back. Exits that go through Application.Exit run inside Harness.OnNewThread.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace XBT.Tests
{
	public class StartTests
	{
		const string WithServer = "[Connectivity]\nEnableServer=True";

		static bool Listening(XBTForm form, int port)
		{
			return form.ServerPanel.Text == "Server listening on port " + port;
		}

		[Fact]
		public void StartShowsTheEmptyListAndTheRunningServer()
		{
			using (XBTForm form = Harness.Start(WithServer))
			{
				Assert.Empty(Harness.Items(form));
				Assert.Equal("0 games in database. (0.00G total)", Harness.Status(form));
				Assert.Equal("List diplayed: local", form.MainPanel.Text);
				Harness.WaitFor(() => Listening(form, 7700), "the server");
			}
		}

		[Fact]
		public void CheckedGamesComeBackAfterAnExitAndAStart()
		{
			XBTForm form = Harness.Start();
			Harness.Add(form, "Alpha", 1000000000, "/games/Alpha");
			Harness.Add(form, "Beta", 2000000000, "/games/Beta");
			Harness.Check(form, 1);
			// The new form is made in the same current folder, so it reads the games.mdb and
			// xbt.ini that this one leaves.
			form.Dispose();

			using (form = new XBTForm())
			{
				Assert.Equal("2 games in database. (3.00G total)", Harness.Status(form));
				Assert.Equal(new[] { 1 }, Harness.Get<CheckedListBox>(form, "listGames").CheckedIndices.Cast<int>());
			}
		}

		[Fact]
		public void ADatabaseThatCannotBeOpenedShowsMDAC()
		{
			// Without games.mdb the constructor must throw and show the MDAC error;
			// SuppressFinalize keeps GetForm.theform from being finalized.
			Assert.ThrowsAny<Exception>(() => Harness.Start(database: false));
			GC.SuppressFinalize(GetForm.theform);
			Harness.Saw("MDAC: " + XBTForm.sError + " The games database (games.mdb) could not be opened.");
		}

		static DialogResult Options(Form dialog, bool server, int port)
		{
			if (!(dialog is options)) return DialogResult.OK;
			Harness.Get<CheckBox>(dialog, "checkDupe").Checked = false;
			Harness.Get<CheckBox>(dialog, "checkTray").Checked = true;
			Harness.Get<CheckBox>(dialog, "checkServer").Checked = server;
			Harness.Get<NumericUpDown>(dialog, "serverPort").Value = port;
			Harness.Get<Button>(dialog, "butOK").PerformClick();
			return DialogResult.OK;
		}

		[Fact]
		public void OptionsAndSettingsSurviveAnExitAndAStart()
		{
			XBTForm form = Harness.Start(WithServer);
			Harness.Reply = f => Options(f, true, 7705);
			// Options that keep the server on but give a new port must move it at once, without a
			// restart.
			Harness.Click(form, "FileOptions_Click");
			Harness.WaitFor(() => Listening(form, 7705), "the server moved to 7705");
			Harness.Get<ComboBox>(form, "comboBox1").SelectedIndex = 2;
			Harness.Get<ComboBox>(form, "comboBox2").SelectedIndex = 1;
			Harness.Get<ComboBox>(form, "comboBox3").SelectedIndex = 2;
			Harness.Click(form, "Opacity70_Click");
			form.ExportInfo = new[] { "GameName", "GameSize" };
			form.ConnectToAddr = "otherbox";
			form.Dispose();

			using (form = new XBTForm())
			{
				Assert.False(form.PromptOnDupe);
				Assert.True(form.XBTray.Visible);
				Harness.WaitFor(() => Listening(form, 7705), "the server on 7705");
				Assert.Equal(new[] { 2, 1, 2 }, new[] { "comboBox1", "comboBox2", "comboBox3" }.Select(c => Harness.Get<ComboBox>(form, c).SelectedIndex));
				Assert.Equal(0.7, form.Opacity, 2);
				Assert.Equal(new[] { "GameName", "GameSize" }, form.ExportInfo);
				Assert.Equal("otherbox", form.ConnectToAddr);

				// Turning the server off in Options must take effect right away.
				Harness.Reply = f => Options(f, false, 7705);
				Harness.Click(form, "FileOptions_Click");
				Assert.Equal("Server disabled.", form.ServerPanel.Text);
				Assert.False(form.ServerIsUp());
			}
		}

		[Fact]
		public void FileExitWritesTheSettingsAndTheLogOnce()
		{
			// The exit goes through Application.Exit, so it runs on a thread of its own;
			// afterwards the log must say "shutting down" exactly once.
			Harness.OnNewThread(() =>
			{
				XBTForm form = Harness.Start(WithServer);
				Harness.WaitFor(() => Listening(form, 7700), "the server");
				form.Show();
				Harness.Click(form, "FileExit_Click");
				Assert.True(form.IsDisposed);
			});
			Assert.Contains("EnableServer=True", File.ReadAllText("xbt.ini"));
			Assert.Single(Regex.Matches(File.ReadAllText("xbt.log"), "shutting down"));
		}

		[Fact]
		public void OpacityAboutAndTheTrayIconsShowAndExit()
		{
			Harness.OnNewThread(() =>
			{
				XBTForm form = Harness.Start();
				Harness.Click(form, "Opacity50_Click");
				Assert.Equal(0.5, form.Opacity, 2);
				Harness.Click(form, "HelpAbout_Click");
				Harness.Saw("help: About XBThingy! v0.7.1");
				Harness.Click(form, "ContextShow_Click");
				Assert.True(form.Visible);
				Harness.Click(form, "ContextExit_Click");
				Assert.True(form.IsDisposed);
			});
			// The opacity that was chosen must be in xbt.ini once the tray's exit has ended.
			Assert.Contains("Opacity=0.5", File.ReadAllText("xbt.ini"));
		}
	}
}
