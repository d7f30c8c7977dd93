/*
 * Smoke tests: the main form opens with 12 toolbar images, a map, a visible status bar and static
 * Settings, and ShowErrorBox's message is captured and answered.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainFormOpensWithToolbarMapAndStatusBar()
		{
			using (App app = new App())
			{
				ToolBar tbr = Ui.Get<ToolBar>(app.Form, "tbr");
				Assert.Equal(12, tbr.ImageList.Images.Count);
				Assert.NotNull(app.Map);
				Assert.True(Ui.Get<StatusBar>(app.Form, "status").Visible);
				Assert.NotNull(MainForm.Settings);
			}
		}

		[Fact]
		public void ErrorBoxIsAnswered()
		{
			// ShowErrorBox is static, so no App is needed; seen holds just the message text.
			var seen = Ui.Answer(() => MainForm.ShowErrorBox("hello there"), Ui.Press("OK"));
			Assert.Equal(new[] { "hello there" }, seen);
		}
	}
}
