using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainFormOpensWithToolbarMapAndStatusBar()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				Application.DoEvents();
				Assert.Equal(12, ((ToolBar) form.Controls[3]).ImageList.Images.Count);
			}
		}
	}
}
