/*
 * Tests check that Web Page Preview writes a temporary HTML page and hands it to the desktop
 * opener or to a custom program, that Help Topics, Version History and About pass on their file or
 * link, and that a shape's Web link opens. Each test uses Ui.Recorder to put a recording script,
 * named after the program expected, first on PATH. It then triggers a menu or link handler and
 * reads the arguments back with Ui.Recorded. Recorder changes PATH for the whole process, so the
 * class saves PATH on construction and restores it in Dispose, which xUnit calls after each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	/// <summary>
	/// Web Page Preview, the Help menu, and Web links handed to the desktop's opener.
	/// </summary>
	public class PreviewHelpTests : IDisposable
	{
		/// <summary>
		/// PATH as it was before the test; it is captured at construction, before any Recorder call
		/// prepends a bin folder.
		/// </summary>
		readonly string _path = Environment.GetEnvironmentVariable("PATH");

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PATH", _path);
		}

		static string PreviewFile
		{
			// The fixed preview page in the temp folder; the first test expects it to be gone once
			// the form closes.
			get { return Path.Combine(Path.GetTempPath(), "Imogen_Preview.html"); }
		}

		[Fact]
		public void PreviewWritesThePageAndOpensItInTheDefaultBrowser()
		{
			using (App app = ShapeTests.OpenImage())
			{
				// The recorder named xdg-open catches the desktop opener call, so no real browser
				// starts.
				string opened = Ui.Recorder(app.Folder, "xdg-open");
				// One rectangle with no href, so the page holds an area tag with these coords and
				// nohref.
				Ui.Drag(app.Map, new Point(10, 10), new Point(20, 20));
				Ui.Click(app.Form, "mnuFileWebPreview");
				Assert.Equal(new[] { PreviewFile }, Ui.Recorded(opened));
				Assert.Contains("<area shape=\"rect\" coords=\"10,10,20,20\" nohref alt=\"\">", File.ReadAllText(PreviewFile));
				Assert.Contains("src=\"file://" + app.Folder + "/photo.png\"", File.ReadAllText(PreviewFile));

				// Closing with unsaved shapes asks first; after No the form closes and the preview
				// file must be deleted.
				Ui.Answer(() => app.Form.Close(), Ui.Press("No"));
				Assert.False(File.Exists(PreviewFile));
			}
		}

		[Fact]
		public void PreviewOpensInTheCustomApplicationWithTheQuotedPage()
		{
			using (App app = new App())
			{
				string viewer = Ui.Recorder(app.Folder, "viewer");
				MainForm.Settings._useCustomBrowser = true;
				MainForm.Settings._customBrowser = "viewer";
				// %file% is replaced by the preview page's path, so the viewer records "--page "
				// followed by that path.
				MainForm.Settings._customParams = "--page %file%";
				Assert.True(app.Open(Ui.Image(app.Folder, "photo.png", 30, 20)));
				Ui.Click(app.Form, "mnuFileWebPreview");
				Assert.Equal(new[] { "--page " + PreviewFile }, Ui.Recorded(viewer));
			}
		}

		[Fact]
		public void HelpTopicsHandsTheHelpFileToTheViewer()
		{
			string chm = Path.Combine(Application.StartupPath, "Imogen.chm");
			using (App app = new App())
			{
				// No Imogen.chm sits beside the program yet, so the menu shows a message starting
				// with the expected path.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuHelpTopics"));
				Assert.Equal(chm + "\n\nThe Help file is missing.", seen[0]);

				string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Imogen.chm");
				// The copy in the test output folder must be a real compiled help file, which
				// starts with the ITSF signature.
				Assert.Equal("ITSF", File.ReadAllText(built).Substring(0, 4));
				File.Copy(built, chm, true);
				try
				{
					string viewer = Ui.Recorder(app.Folder, "viewer");
					// With MONO_HELP_VIEWER naming the recorder, Help Topics shows no dialog and
					// launches viewer with the chm path.
					Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", "viewer");
					Assert.Empty(Ui.Answer(() => Ui.Click(app.Form, "mnuHelpTopics")));
					Assert.Equal(new[] { chm }, Ui.Recorded(viewer));
				}
				finally
				{
					// Runs even when an assertion fails, so the next test again finds no help file
					// beside the program.
					Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
					File.Delete(chm);
				}
			}
		}

		[Fact]
		public void VersionHistoryOpensTheVersionFileBesideTheProgram()
		{
			using (App app = new App())
			{
				string opened = Ui.Recorder(app.Folder, "xdg-open");
				Ui.Click(app.Form, "mnuHelpVersions");
				Assert.Equal(new[] { Path.Combine(Application.StartupPath, "Versions.txt") }, Ui.Recorded(opened));
				string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Versions.txt");
				// The Versions.txt shipped beside the tests must mention the assembly version in
				// three parts, for example 1.0.0 for 1.0.0.0.
				Assert.Contains(typeof(MainForm).Assembly.GetName().Version.ToString(3), File.ReadAllText(built));
			}
		}

		[Fact]
		public void AboutShowsVersionAndCopyrightAndOpensTheWebSite()
		{
			using (App app = new App())
			{
				string opened = Ui.Recorder(app.Folder, "xdg-open");
				string version = null, copyright = null;
				// The About dialog's answer reads both labels, calls the link handler directly,
				// and then presses OK.
				Ui.Answer(() => Ui.Click(app.Form, "mnuHelpAbout"), f =>
				{
					version = Ui.Get<Label>(f, "lblVersion").Text;
					copyright = Ui.Get<Label>(f, "lblCopyright").Text;
					LinkLabel web = Ui.Get<LinkLabel>(f, "lklWeb");
					Ui.Call(f, "lklWeb_LinkClicked", web, null);
					Ui.Press("OK")(f);
				});
				Assert.Equal("1.0.0.0", version);
				Assert.StartsWith("Copyright", copyright);
				Assert.Equal(new[] { "http://www.mapmaker.example/" }, Ui.Recorded(opened));
			}
		}

		[Fact]
		public void ShapeInfoLinkOpensAWebLink()
		{
			using (App app = ShapeTests.OpenImage())
			{
				string opened = Ui.Recorder(app.Folder, "xdg-open");
				Ui.Drag(app.Map, new Point(10, 10), new Point(20, 20));
				((AreaAttributes) app.Map[0].Attributes).Href = "http://example.com/page";
				Ui.Click(app.Form, "mnuEditNext");
				LinkLabel link = Ui.Get<LinkLabel>(app.Form, "lklShapeInfo");
				Ui.Call(app.Form, "lklShapeInfo_LinkClicked", link, null);
				Assert.Equal(new[] { "http://example.com/page" }, Ui.Recorded(opened));
			}
		}
	}
}
