/*
 * Drives the main window end to end through App. Ui.Answer answers the modal dialogs that an
 * action opens, one handler per dialog in order, and returns what each dialog showed. The tests
 * check titles, parsed shapes, saved HTML and settings. Settings are static and shared, so a test
 * switches off a message before the open that would show it.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	/// <summary>
	/// Opening images and pages (from disk and from the Web), saving, closing and exiting.
	/// </summary>
	public class FileTests
	{
		/// <summary>
		/// Three areas become shapes and the default area becomes DefaultAreaAttributes. The stray
		/// paragraph inside the map is the non-area content reported when the page opens.
		/// </summary>
		const string ONE_MAP =
			"<html><body>\n<p>Before</p>\n<img src=\"photo.png\" usemap=\"#m1\" alt=\"A photo\">\n" +
			"<map name=\"m1\" title=\"The map\">\n" +
			"<area shape=\"rect\" coords=\"10,10,60,50\" href=\"http://example.com/a\" alt=\"Rect A\" onclick=\"go()\">\n" +
			"<area shape=\"circle\" coords=\"150,100,30\" href=\"b.html\" alt=\"Circle B\" accesskey=\"b\">\n" +
			"<area shape=\"polygon\" coords=\"200,20,280,20,240,80\" nohref alt=\"Tri\" tabindex=\"4\">\n" +
			"<area shape=\"default\" href=\"d.html\">\n<p>Stray</p>\n</map>\n</body></html>\n";

		/// <summary>
		/// Two images each use their own map, so opening this page asks which map to use.
		/// </summary>
		const string TWO_MAPS =
			"<html><body>\n<img src=\"photo.png\" usemap=\"#first\"><map name=\"first\"><area shape=\"rect\" coords=\"1,1,20,20\" href=\"x\"></map>\n" +
			"<img src=\"other.png\" usemap=\"#second\"><map name=\"second\"><area shape=\"circle\" coords=\"50,50,10\" href=\"y\"></map>\n</body></html>\n";

		[Fact]
		public void OpensEachImageFormatFromMenuToolbarRecentFilesAndDrop()
		{
			using (App app = new App())
			{
				string png = Ui.Image(app.Folder, "a.png", 30, 20);
				using (Bitmap b = new Bitmap(png))
				{
					b.Save(Path.Combine(app.Folder, "b.gif"), System.Drawing.Imaging.ImageFormat.Gif);
					b.Save(Path.Combine(app.Folder, "c.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
					b.Save(Path.Combine(app.Folder, "d.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
				}

				// The file dialog opened by the menu is answered with the PNG; the window title
				// then names the opened file.
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpen"), Ui.ChooseFile(png));
				Assert.Equal("Imogen - a.png", app.Form.Text);
				Assert.True(Ui.Get<MenuItem>(app.Form, "mnuFileSave").Enabled);

				Ui.Answer(() => Ui.Call(app.Form, "tbr_ButtonClick", null, new ToolBarButtonClickEventArgs(Ui.Get<ToolBarButton>(app.Form, "tbbOpen"))),
					Ui.ChooseFile(Path.Combine(app.Folder, "b.gif")));
				Assert.Equal("Imogen - b.gif", app.Form.Text);

				Assert.True(app.Open(Path.Combine(app.Folder, "c.jpg")));
				// The map holds the image as 32-bit ARGB even though the file is a JPEG.
				Assert.Equal(System.Drawing.Imaging.PixelFormat.Format32bppArgb, app.Map.Image.PixelFormat);
				// Recent items run newest first: after a.png, b.gif and c.jpg were opened, index 2
				// is a.png.
				Ui.Get<MenuItem[]>(app.Form, "_mnuFileRecentItems")[2].PerformClick();
				Assert.Equal("Imogen - a.png", app.Form.Text);

				DataObject drop = new DataObject(DataFormats.FileDrop, new string[] { Path.Combine(app.Folder, "d.bmp") });
				Ui.Call(app.Form, "pnlMain_DragDrop", null, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
				// The title does not change within the drop handler call, so messages are pumped
				// for up to about one second (100 rounds of 10 ms) until it does.
				for (int i = 0; i < 100 && app.Form.Text != "Imogen - d.bmp"; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal("Imogen - d.bmp", app.Form.Text);
				Assert.Equal(new Size(30, 20), app.Map.Image.Size);
			}
		}

		[Fact]
		public void FileThatIsNotAnImageGetsErrorAndEditorStaysEmpty()
		{
			using (App app = new App())
			{
				string bad = app.Write("bad.png", "not an image");
				// No handler is given; the only dialog is the error box, and its text is seen[0].
				var seen = Ui.Answer(() => Assert.False(app.Open(bad)));
				Assert.Contains("The file is not an image, or its format is not supported.", seen[0]);
				Assert.Null(app.ImageAttrs);
				Assert.Equal("Imogen", app.Form.Text);
				Assert.False(Ui.Get<MenuItem>(app.Form, "mnuFileSave").Enabled);
			}
		}

		[Fact]
		public void OpensPageWithOneMapAsShapesAndWarnsOfNonAreaContent()
		{
			using (App app = new App())
			{
				Ui.Image(app.Folder, "photo.png", 300, 200);
				string page = app.Write("one.html", ONE_MAP);
				string[] lost = null;
				// The handler reads the lines of the non-area content warning, then dismisses it.
				Ui.Answer(() => Assert.True(app.Open(page)), f =>
				{
					lost = Ui.Get<TextBox>(f, "txtContent").Lines;
					Ui.Press("OK")(f);
				});
				Assert.Equal(new[] { "<p>Stray</p>" }, lost);

				Assert.Equal(3, app.Map.ShapeCount);
				Assert.Equal("10,10,60,50", app.Map[0].AreaTagCoords);
				Assert.Equal("150,100,30", app.Map[1].AreaTagCoords);
				// A polygon's coordinates come back closed, repeating the first point:
				// 200,20,280,20,240,80 becomes 200,20,280,20,240,80,200,20.
				Assert.Equal("200,20,280,20,240,80,200,20", app.Map[2].AreaTagCoords);
				AreaAttributes rect = (AreaAttributes) app.Map[0].Attributes;
				Assert.Equal("http://example.com/a", rect.Href);
				Assert.Equal("go()", rect.EventHandlers["onclick"]);
				Assert.Equal('b', ((AreaAttributes) app.Map[1].Attributes).AccessKey);
				Assert.Equal(4, ((AreaAttributes) app.Map[2].Attributes).TabIndex);
				Assert.Equal("d.html", app.Map.DefaultAreaAttributes.Href);
				Assert.Equal("The map", app.Map.Attributes.Title);
				Assert.Equal("A photo", app.ImageAttrs.AltText);
				// The title names the page, then the image in parentheses.
				Assert.Equal("Imogen - one.html (photo.png)", app.Form.Text);

				MainForm.Settings._dontShowAgain[(int) Msg.NonAreaContentWillBeLost] = true;
				// With the message switched off, opening the same page again shows no dialog.
				Assert.Empty(Ui.Answer(() => Assert.True(app.Open(page))));
			}
		}

		[Fact]
		public void PageWithTwoMapsLetsUserChooseOrCancel()
		{
			using (App app = new App())
			{
				Ui.Image(app.Folder, "photo.png", 300, 200);
				Ui.Image(app.Folder, "other.png", 100, 80);
				string page = app.Write("two.html", TWO_MAPS);
				Ui.Answer(() => Assert.True(app.Open(page)), f =>
				{
					// Each item reads as the map name, two spaces and the image source in
					// parentheses.
					ListBox list = Ui.Find<ListBox>(f, l => true);
					list.SelectedIndex = list.FindString("second  (other.png)");
					Ui.Press("OK")(f);
				});
				Assert.Equal("second", app.Map.Attributes.Name);
				// The image is now other.png, the one that uses the chosen map.
				Assert.Equal(new Size(100, 80), app.Map.Image.Size);

				// Cancelling the choice makes Open fail with no image open; the choice dialog is
				// the only one seen.
				var seen = Ui.Answer(() => Assert.False(app.Open(page)), Ui.Press("Cancel"));
				Assert.Equal(new[] { "Choose an Image Map" }, seen);
				Assert.Null(app.ImageAttrs);
			}
		}

		[Fact]
		public void PageWithNoUsableMapGetsErrorBox()
		{
			using (App app = new App())
			{
				// The usemap refers to a map in another document rather than '#m', so the page has
				// no usable map.
				string page = app.Write("none.html", "<html><body><img src=\"a.png\" usemap=\"other.html#m\"><map name=\"m\"></map></body></html>");
				var seen = Ui.Answer(() => Assert.False(app.Open(page)));
				Assert.StartsWith("Imogen cannot open 'none.html'.", seen[0]);
				Assert.Null(app.ImageAttrs);
			}
		}

		[Fact]
		public void OpensPageAndImageFromTheWeb()
		{
			using (App app = new App())
			using (WebServer server = new WebServer(app.Folder))
			{
				Ui.Image(app.Folder, "photo.png", 300, 200);
				app.Write("one.html", ONE_MAP);
				MainForm.Settings._dontShowAgain[(int) Msg.NonAreaContentWillBeLost] = true;

				bool stayedOpen = false;
				// A relative address is rejected. The error box opens inside the first handler's
				// OK press and is answered by the second handler, so its text is seen[1]. The
				// address form, still visible, is then cancelled.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpenWeb"), f =>
				{
					Address("one.html")(f);
					stayedOpen = f.Visible;
					Ui.Press("Cancel")(f);
				}, Ui.Press("OK"));
				Assert.Equal("Type the complete Web address of the page or image, such as 'http://www.example.com/map.html'.", seen[1]);
				Assert.True(stayedOpen);
				Assert.Null(app.ImageAttrs);

				Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpenWeb"), Address(server.Root + "one.html"));
				Assert.Equal(3, app.Map.ShapeCount);
				// The image source is resolved against the page's Web address.
				Assert.Equal(server.Root + "photo.png", app.ImageAttrs.ImageSource.ToString());
				// The page is only a temporary download, so Save asks where to save it.
				string saved = Path.Combine(app.Folder, "saved.html");
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileSave"), Ui.ChooseFile(saved));
				Assert.Contains("coords=\"10,10,60,50\" href=\"http://example.com/a\"", File.ReadAllText(saved));

				Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpenWeb"), Address(server.Root + "photo.png"));
				// Opening an image on its own leaves no shapes from the page before.
				Assert.Equal(0, app.Map.ShapeCount);
				Assert.Equal(new Size(300, 200), app.Map.Image.Size);

				// The address itself is valid, so the form closes; the failed download then shows
				// an error box, answered by the second handler.
				seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpenWeb"), Address(server.Root + "missing.png"), Ui.Press("OK"));
				Assert.StartsWith("The file or resource '" + server.Root + "missing.png' could not be opened.", seen[1]);
			}
		}

		/// <summary>
		/// Builds a handler for the address dialog that types the address and presses OK.
		/// </summary>
		static System.Action<Form> Address(string address)
		{
			return f =>
			{
				Ui.Get<TextBox>(f, "txtAddress").Text = address;
				Ui.Press("OK")(f);
			};
		}

		[Fact]
		public void SavedPageOpensAgainWithTheSameShapes()
		{
			using (App app = new App())
			{
				Ui.Image(app.Folder, "photo.png", 300, 200);
				Assert.True(app.Open(Path.Combine(app.Folder, "photo.png")));
				// Dragging from one point to another draws a rectangle, saved as coords
				// 10,10,50,40.
				Ui.Drag(app.Map, new Point(10, 10), new Point(50, 40));
				AreaAttributes attrs = (AreaAttributes) app.Map[0].Attributes;
				attrs.Href = "http://example.com/";
				attrs.AltText = "Example";
				app.Map.Attributes.Name = "saved";

				string page = Path.Combine(app.Folder, "saved.html");
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileSaveAs"), Ui.ChooseFile(page));
				Assert.False(app.Unsaved);
				string html = File.ReadAllText(page);
				// The saved page holds the image tag naming the map, the area, and a text link for
				// each linked area.
				Assert.Contains("<img style=\"border-style: none;\" src=\"photo.png\" usemap=\"#saved\" alt=\"\" />", html);
				Assert.Contains("<area shape=\"rect\" coords=\"10,10,50,40\" href=\"http://example.com/\" alt=\"Example\">", html);
				Assert.Contains("<!--begin text links--><a href=\"http://example.com/\">Example</a><!--end text links-->", html);
				// The saved page becomes the newest recent file.
				Assert.Equal(page, MainForm.Settings._recentFiles.Files[0]);

				Assert.True(app.Open(page));
				Assert.Equal("saved", app.Map.Attributes.Name);
				Assert.Equal("10,10,50,40", app.Map[0].AreaTagCoords);
				Assert.Equal("Example", ((AreaAttributes) app.Map[0].Attributes).AltText);

				Ui.Drag(app.Map, new Point(100, 100), new Point(120, 120));
				Ui.Click(app.Form, "mnuFileSave");
				// Saving over the opened page adds only the new area before </map>. A shape with
				// no href is written with nohref and an empty alt; the rest of the file matches
				// the first save.
				Assert.Equal(html.Replace("</map>", "<area shape=\"rect\" coords=\"100,100,120,120\" nohref alt=\"\">\r\n</map>"), File.ReadAllText(page));
			}
		}

		[Fact]
		public void FirstSaveOfBitmapImageAdvisesAgainstIt()
		{
			using (App app = new App())
			{
				Assert.True(app.Open(Ui.Image(app.Folder, "photo.bmp", 30, 20)));
				string advice = null;
				// The first handler switches the bitmap advice off; the second cancels the save
				// dialog that follows, so two dialogs are seen.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileSave"), f =>
				{
					advice = Ui.Get<Label>(f, "lblMessage").Text;
					Ui.Get<CheckBox>(f, "chkDontShowAgain").Checked = true;
					Ui.Press("OK")(f);
				}, Ui.Press("Cancel"));
				Assert.Equal("Avoid using bitmap image files on the Web.", advice);
				Assert.Equal(2, seen.Count);
				Assert.True(MainForm.Settings._dontShowAgain[(int) Msg.AvoidBmpFormat]);
				// With the advice off, the next save shows only the save dialog.
				Assert.Single(Ui.Answer(() => Ui.Click(app.Form, "mnuFileSave"), Ui.Press("Cancel")));
			}
		}

		[Fact]
		public void CloseAsksToSaveEdits()
		{
			using (App app = new App())
			{
				string page = app.Write("one.html", ONE_MAP);
				Ui.Image(app.Folder, "photo.png", 300, 200);
				MainForm.Settings._dontShowAgain[(int) Msg.NonAreaContentWillBeLost] = true;
				Assert.True(app.Open(page));
				// Delete All asks for confirmation first.
				Ui.Answer(() => Ui.Click(app.Form, "mnuEditDeleteAll"), Ui.Press("Yes"));

				// Cancel keeps the page open with its edits and the unsaved flag.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileClose"), Ui.Press("Cancel"));
				Assert.Equal("'one.html' has been edited.\n\nDo you want to save the changes?", seen[0]);
				Assert.NotNull(app.ImageAttrs);
				Assert.Equal(0, app.Map.ShapeCount);
				Assert.True(app.Unsaved);

				// Yes saves before closing, so the file no longer has its rect area.
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileClose"), Ui.Press("Yes"));
				Assert.Null(app.ImageAttrs);
				Assert.DoesNotContain("<area shape=\"rect\"", File.ReadAllText(page));

				Assert.True(app.Open(page));
				Ui.Drag(app.Map, new Point(100, 150), new Point(120, 170));
				// No closes without saving, so the new rectangle never reaches the file.
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileClose"), Ui.Press("No"));
				Assert.Null(app.ImageAttrs);
				Assert.False(app.Unsaved);
				Assert.DoesNotContain("<area shape=\"rect\"", File.ReadAllText(page));
			}
		}

		[Fact]
		public void ExitSavesSettingsAndRemovesTemporaryFilesAndNextStartReadsThem()
		{
			string settingsFile = Path.Combine(Application.StartupPath, "Settings.xml");
			using (App app = new App())
			using (WebServer server = new WebServer(app.Folder))
			{
				string image = Ui.Image(app.Folder, "photo.png", 300, 200);
				Assert.True(app.Open(image));
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileOpenWeb"), Address(server.Root + "photo.png"));
				ArrayList temps = Ui.Get<ArrayList>(app.Form, "_tempFiles");
				// The last temporary file is the download just made.
				string download = (string) temps[temps.Count - 1];
				Assert.True(File.Exists(download));
				MainForm.Settings._omitZeroTabIndexes = false;
				app.Form.Size = new Size(600, 400);
				// Moved, not resized, after the last resize.
				app.Form.Location = new Point(120, 90);

				// Closing deletes downloaded temporaries and writes Settings.xml next to the
				// program.
				app.Form.Close();
				Assert.False(File.Exists(download));
				Assert.Contains("<_omitZeroTabIndexes>false</_omitZeroTabIndexes>", File.ReadAllText(settingsFile));

				using (App again = new App())
				{
					// The second App reads the saved size and position.
					Assert.Equal(new Size(600, 400), again.Form.Size);
					Assert.Equal(new Point(120, 90), again.Form.Location);
					Assert.False(MainForm.Settings._omitZeroTabIndexes);
					// The downloaded copy comes first, then the image opened from disk.
					Assert.Equal(image, MainForm.Settings._recentFiles.Files[1]);
					// The menu label is the item's number with an ampersand, then its compacted
					// path, which here begins with '...'.
					Assert.StartsWith("&2 ...", Ui.Get<MenuItem[]>(again.Form, "_mnuFileRecentItems")[1].Text);
				}
			}
		}

		[Fact]
		public void LongRecentFilePathIsCompactedToForty()
		{
			string path = "/home/someone/pictures/holiday/beach/photo123.html";
			Assert.Equal(50, path.Length);
			// A 50-character path drops its first 13 characters and keeps the last 37 after '...',
			// giving 40.
			Assert.Equal("..." + path.Substring(13), Ui.Call(typeof(MainForm), "GetCompactPath", path));
		}
	}
}
