/*
 * Tests drive the Map, Image and Web Page Properties dialogs and the Settings dialog through
 * Ui.Answer. Answer hands each modal dialog, in the order it appears, to the next lambda and
 * returns the texts it saw, so seen[0] is usually the properties form's title. After each dialog
 * the tests check the model (app.Map, app.ImageAttrs, MainForm.Settings,
 * HtmlGenerator.PageTemplate) and the HTML produced from it. PageTemplate is static, so the test
 * that changes it restores it in finally.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	/// <summary>
	/// Map, Image and Web Page Properties, and Settings.
	/// </summary>
	public class PropertiesTests
	{
		/// <summary>
		/// Standard attributes such as title and class live in the nested StandardAttrsBlock field
		/// stdAttrs, so the box is looked up in that block rather than in the form.
		/// </summary>
		static TextBox Std(Form f, string box)
		{
			return Ui.Get<TextBox>(Ui.Get<StandardAttrsBlock>(f, "stdAttrs"), box);
		}

		static string Page(App app)
		{
			// Renders the current map and image attributes with the form's private _htmlTemplate,
			// so assertions see the page as the form would build it.
			return new HtmlGenerator(app.Map, app.ImageAttrs).Generate(app.Folder, Ui.Get<string>(app.Form, "_htmlTemplate"), false, false);
		}

		[Fact]
		public void MapPropertiesEditNameAttributesEventsAndDefaultArea()
		{
			using (App app = new App())
			{
				Assert.True(app.Open(Ui.Image(app.Folder, "photo.png", 300, 200)));
				bool stayedOpen = false;
				string message = null;
				// The answers, in turn, go to the properties form, the name-validation message,
				// the events dialog, an informational message, and the default area dialog.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileMapProps"), f =>
				{
					// A name starting with a digit fails validation: OK shows the error and the
					// form stays open, which stayedOpen records.
					Ui.Get<TextBox>(f, "txtName").Text = "9lives";
					Ui.Press("OK")(f);
					stayedOpen = f.Visible;
					Ui.Get<TextBox>(f, "txtName").Text = "world";
					Std(f, "txtTitle").Text = "Map title";
					Ui.Click(f, "btnEvents");
					Ui.Get<CheckBox>(f, "chkDefaultArea").Checked = true;
					// After the events dialog, the Internet Explorer notice (m) and then the
					// default area dialog (d) appear before the final OK.
					Ui.Click(f, "btnDefaultArea");
					Ui.Press("OK")(f);
				}, Ui.Press("OK"), ShapeTests.Handler("onmouseover", "hi()"), m =>
				{
					message = Ui.Get<Label>(m, "lblMessage").Text;
					Ui.Press("OK")(m);
				}, d =>
				{
					Ui.Get<TextBox>(d, "txtLink").Text = "default.html";
					Ui.Press("OK")(d);
				});
				Assert.Equal("The first character of the name must be an alphabetic letter.", seen[1]);
				Assert.True(stayedOpen);
				Assert.Equal("No default area support in Internet Explorer.", message);
				Assert.True(app.Unsaved);
				string page = Page(app);
				Assert.Contains("usemap=\"#world\"", page);
				Assert.Contains("<map title=\"Map title\" name=\"world\" onmouseover=\"hi()\">", page);
				// The default area is written last inside the map, with shape="default" and the
				// link typed into d.
				Assert.Contains("<area shape=\"default\" href=\"default.html\" alt=\"\">\r\n</map>", page);

				// Cancel must discard both the new name and the unticked default area.
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileMapProps"), f =>
				{
					Ui.Get<TextBox>(f, "txtName").Text = "other";
					Ui.Get<CheckBox>(f, "chkDefaultArea").Checked = false;
					Ui.Press("Cancel")(f);
				});
				Assert.Equal("world", app.Map.Attributes.Name);
				Assert.NotNull(app.Map.DefaultAreaAttributes);
			}
		}

		[Fact]
		public void ImagePropertiesShowAndStoreEveryField()
		{
			using (App app = new App())
			{
				string image = Ui.Image(app.Folder, "photo.png", 300, 200);
				// The image comes from an existing page, so the name "pic" and the source
				// photo.png are read from its img tag.
				string page = app.Write("pic.html", "<html><body><img src=\"photo.png\" name=\"pic\" usemap=\"#m\"><map name=\"m\"></map></body></html>");
				Assert.True(app.Open(page));
				string shownName = null, shownSource = null;
				Ui.Answer(() => Ui.Click(app.Form, "mnuFileImageProps"), f =>
				{
					shownName = Ui.Get<TextBox>(f, "txtName").Text;
					shownSource = Ui.Get<TextBox>(f, "txtImage").Text;
					Ui.Get<TextBox>(f, "txtName").Text = "photo2";
					Ui.Get<TextBox>(f, "txtAltText").Text = "A photo";
					Ui.Get<TextBox>(f, "txtLongDesc").Text = "about.html";
					Ui.Get<TextBox>(f, "txtHeight").Text = "50%";
					Ui.Get<TextBox>(f, "txtWidth").Text = "120";
					Std(f, "txtClass").Text = "wide";
					Ui.Click(f, "btnEvents");
					Ui.Press("OK")(f);
				}, ShapeTests.Handler("onclick", "zoom()"));
				Assert.Equal("pic", shownName);
				// The source box shows the resolved full path, not the relative src in the page.
				Assert.Equal(image, shownSource);
				Assert.True(app.Unsaved);
				// Standard attributes and events come first in the tag, then longdesc, height,
				// width, src, usemap and alt; src stays relative.
				Assert.Contains("<img class=\"wide\" name=\"photo2\" onclick=\"zoom()\" longdesc=\"about.html\" height=\"50%\" width=\"120\" src=\"photo.png\" usemap=\"#m\" alt=\"A photo\" />", Page(app));
			}
		}

		[Fact]
		public void ImageSourceIsCheckedAndASmallerImageAsksFirst()
		{
			using (App app = new App())
			{
				Ui.Image(app.Folder, "photo.png", 300, 200);
				Ui.Image(app.Folder, "small.png", 30, 20);
				Ui.Image(app.Folder, "big.png", 400, 300);
				Assert.True(app.Open(app.Write("pic.html", "<html><body><img src=\"photo.png\" usemap=\"#m\"><map name=\"m\"></map></body></html>")));

				// Each OK in the first lambda raises one message box: the non-numeric height, the
				// missing file, and the smaller-image question. Those boxes are answered OK, OK
				// and No, and seen[0] is the form's title.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFileImageProps"), f =>
				{
					Ui.Get<TextBox>(f, "txtHeight").Text = "tall";
					Ui.Press("OK")(f);
					Ui.Get<TextBox>(f, "txtHeight").Text = "";
					Ui.Get<TextBox>(f, "txtImage").Text = "missing.png";
					Ui.Press("OK")(f);
					Ui.Get<TextBox>(f, "txtImage").Text = "small.png";
					Ui.Press("OK")(f);
				}, Ui.Press("OK"), Ui.Press("OK"), Ui.Press("No"));
				Assert.Equal("Height and width must be whole numbers (possibly followed by a % sign).", seen[1]);
				Assert.Equal("The image file does not exist, or it is not a valid Web address.", seen[2]);
				Assert.StartsWith("The image you have chosen is smaller", seen[3]);
				// Answering No to the smaller image keeps the 300x200 image and its source.
				Assert.Equal(new Size(300, 200), app.Map.Image.Size);
				Assert.EndsWith("/photo.png", app.ImageAttrs.ImageSource.ToString());

				Ui.Answer(() => Ui.Click(app.Form, "mnuFileImageProps"), f =>
				{
					// btnBrowse opens a file dialog that ChooseFile answers; the larger image is
					// accepted without a question and replaces the map's image.
					Ui.Click(f, "btnBrowse");
					Ui.Press("OK")(f);
				}, Ui.ChooseFile(Path.Combine(app.Folder, "big.png")));
				Assert.Equal(new Size(400, 300), app.Map.Image.Size);
				Assert.Equal(Path.Combine(app.Folder, "big.png"), app.ImageAttrs.ImageSource.LocalPath);
			}
		}

		[Fact]
		public void PagePropertiesKeepTheHtmlAndWarnOfMissingPlaceholders()
		{
			// The default page template is static and shared by every test, so it is saved here
			// and put back in finally.
			string template = HtmlGenerator.PageTemplate;
			try
			{
				using (App app = new App())
				{
					Assert.True(app.Open(Ui.Image(app.Folder, "photo.png", 30, 20)));
					string shown = null;
					bool wrapped = false;
					var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuFilePageProps"), f =>
					{
						TextBox current = Ui.Get<TextBox>(f, "txtCurrentHtml");
						shown = current.Text;
						// A current page without %map% draws a warning on OK; after the answer No
						// the form is still open, and the text is fixed there.
						current.Text = "<p>%image%</p>";
						Ui.Press("OK")(f);
						current.Text = "<p>%image%</p>%map%";
						Ui.Get<TextBox>(f, "txtDefaultHtml").Text = "%image% %map% mine";
						Ui.Get<CheckBox>(f, "chkWordWrap").Checked = true;
						// Word wrap applies to the current HTML box at once, before OK, and is
						// kept as _wordWrapHtml.
						wrapped = current.WordWrap;
						Ui.Press("OK")(f);
					}, Ui.Press("No"));
					Assert.StartsWith("Current Page: You have not included the %map% placeholder", seen[1]);
					// The page shown at first holds a centred paragraph and the %map% placeholder.
					Assert.Contains("<p style=\"text-align: center\">", shown);
				Assert.Contains("%map%", shown);
					Assert.True(wrapped);
					Assert.True(MainForm.Settings._wordWrapHtml);
					Assert.Equal("<p>%image%</p>%map%", Ui.Get<string>(app.Form, "_htmlTemplate"));
					Assert.Equal("%image% %map% mine", HtmlGenerator.PageTemplate);
					Assert.True(app.Unsaved);

					string reset = null;
					// btnReset fills in DEFAULT_PAGE_TEMPLATE after a Yes, but Cancel then leaves
					// PageTemplate unchanged.
					Ui.Answer(() => Ui.Click(app.Form, "mnuFilePageProps"), f =>
					{
						Ui.Get<TabControl>(f, "tabctl").SelectedTab = Ui.Get<TabPage>(f, "tabpgDefault");
						Ui.Click(f, "btnReset");
						reset = Ui.Get<TextBox>(f, "txtDefaultHtml").Text;
						Ui.Press("Cancel")(f);
					}, Ui.Press("Yes"));
					Assert.Equal(HtmlGenerator.DEFAULT_PAGE_TEMPLATE, reset);
					Assert.Equal("%image% %map% mine", HtmlGenerator.PageTemplate);

					// A newly opened image is saved with the Default Page.
					Ui.Answer(() => Assert.True(app.Open(Ui.Image(app.Folder, "other.png", 30, 20))), Ui.Press("No"));
					string page = Path.Combine(app.Folder, "other.html");
					// TryToSaveFile is private and is called by reflection; with the default page
					// "%image% %map% mine" the file starts with the img tag and ends with the map
					// and " mine".
					Assert.True((bool) Ui.Call(app.Form, "TryToSaveFile", page));
					Assert.StartsWith("<img ", File.ReadAllText(page));
					Assert.EndsWith("</map> mine", File.ReadAllText(page));
				}
			}
			finally
			{
				HtmlGenerator.PageTemplate = template;
			}
		}

		[Fact]
		public void SettingsAreKeptAndUsedAndResetRestoresDefaults()
		{
			using (App app = new App())
			{
				bool stayedOpen = false;
				// The first OK raises three message boxes, answered Yes, OK and Cancel in turn.
				// The missing-application message is the second (seen[2]); the form stays open and
				// is then cancelled.
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuToolsSettings"), f =>
				{
					Ui.Get<RadioButton>(f, "radWebCustom").Checked = true;
					Ui.Get<TextBox>(f, "txtWebApp").Text = "";
					Ui.Get<TextBox>(f, "txtWebParams").Text = "page";
					Ui.Press("OK")(f);
					stayedOpen = f.Visible;
					Ui.Press("Cancel")(f);
				}, Ui.Press("Yes"), Ui.Press("OK"), Ui.Press("Cancel"));
				Assert.Equal("Please specify the application to be used for previewing Web pages.", seen[2]);
				Assert.True(stayedOpen);
				Assert.False(MainForm.Settings._useCustomBrowser);

				Ui.Answer(() => Ui.Click(app.Form, "mnuToolsSettings"), f =>
				{
					Ui.Get<RadioButton>(f, "radWebCustom").Checked = true;
					Ui.Get<TextBox>(f, "txtWebApp").Text = "/usr/bin/viewer";
					Ui.Get<TextBox>(f, "txtWebParams").Text = "--page %file%";
					// Three recent files means three recent-file menu items. Unticking the first
					// message sets _dontShowAgain[0], as the later assertion of true, false, false
					// shows.
					Ui.Get<NumericUpDown>(f, "updRecent").Value = 3;
					Ui.Get<CheckedListBox>(f, "clbMessages").SetItemChecked(0, false);
					Ui.Get<CheckBox>(f, "chkRelativePath").Checked = false;
					Ui.Get<CheckBox>(f, "chkNoBorder").Checked = false;
					Ui.Get<CheckBox>(f, "chkOmitZeroTabIndexes").Checked = false;
					Ui.Press("OK")(f);
				});
				Settings settings = MainForm.Settings;
				Assert.True(settings._useCustomBrowser);
				Assert.Equal("/usr/bin/viewer", settings._customBrowser);
				Assert.Equal("--page %file%", settings._customParams);
				Assert.Equal(3, Ui.Get<MenuItem[]>(app.Form, "_mnuFileRecentItems").Length);
				Assert.Equal(new[] { true, false, false }, settings._dontShowAgain);

				string image = Ui.Image(app.Folder, "photo.png", 300, 200);
				Assert.True(app.Open(image));
				Ui.Drag(app.Map, new Point(10, 10), new Point(20, 20));
				// With relative paths off, the saved img src is the full image source. With zero
				// tab indexes kept, tabindex="0" is written.
				Assert.True((bool) Ui.Call(app.Form, "TryToSaveFile", Path.Combine(app.Folder, "page.html")));
				string html = File.ReadAllText(Path.Combine(app.Folder, "page.html"));
				Assert.Contains("<img src=\"" + app.ImageAttrs.ImageSource + "\" usemap=", html);
				Assert.Contains("tabindex=\"0\"", html);

				Ui.Answer(() => Ui.Click(app.Form, "mnuToolsSettings"), f =>
				{
					// Reset asks for confirmation (Yes), and OK then stores the defaults: the
					// built-in browser, relative paths favoured, and the default recent-file
					// count.
					Ui.Click(f, "btnReset");
					Ui.Press("OK")(f);
				}, Ui.Press("Yes"));
				Assert.False(MainForm.Settings._useCustomBrowser);
				Assert.True(MainForm.Settings._favourRelativeImagePath);
				Assert.Equal(Settings.DEFAULT_MAX_RECENT_FILES, Ui.Get<MenuItem[]>(app.Form, "_mnuFileRecentItems").Length);
			}
		}
	}
}
