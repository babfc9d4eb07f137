using System.IO;
using System.Windows.Forms;
using Xunit;

namespace XBT.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheEmptyListAndTheRunningServer()
		{
			using (XBTForm form = Harness.Start("[Connectivity]\nEnableServer=True"))
			{
				Assert.Empty(Harness.Items(form));
				Assert.Equal("0 games in database. (0.00G total)", Harness.Status(form));
				Assert.Equal("List diplayed: local", form.statusBar1.Panels[0].Text);
				Harness.WaitFor(() => form.statusBar1.Panels[1].Text == "Server listening on port 7700", "the server");
				Assert.True(form.ServerIsUp());
			}
		}
	}
}
