/*
 * Tests draw and edit shapes on a 300x200 image by feeding mouse and key events to the
 * ImageMapBox's private handlers. They then check each shape's area-tag coordinates, the selection
 * index, and the main form's status bar and shape-info link. OpenImage, Key and Polygon are shared
 * helpers, and Handler builds the events-dialog answer that PropertiesTests also uses. Rectangles
 * are drawn unless a test first picks circle or polygon mode from a menu or the toolbar.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Imogen.Tests
{
	/// <summary>
	/// Drawing, selecting, deleting and editing shapes on an open image.
	/// </summary>
	public class ShapeTests
	{
		/// <summary>
		/// Returns a new App with a 300x200 photo.png open; the caller owns and disposes it.
		/// </summary>
		internal static App OpenImage()
		{
			App app = new App();
			Assert.True(app.Open(Ui.Image(app.Folder, "photo.png", 300, 200)));
			return app;
		}

		static void Key(ImageMapBox map, char ch)
		{
			// Sends a key press straight to the map's handler: '\r' finishes a polygon and 27
			// (Escape) cancels the shape being drawn.
			Ui.Call(map, "ImageMapBox_KeyPress", map, new KeyPressEventArgs(ch));
		}

		static void Polygon(ImageMapBox map, params int[] xy)
		{
			// Each x,y pair becomes a click (a drag whose ends are equal) that places one vertex,
			// so xy must have an even length.
			for (int i = 0; i < xy.Length; i += 2)
				Ui.Drag(map, new Point(xy[i], xy[i + 1]), new Point(xy[i], xy[i + 1]));
		}

		[Fact]
		public void DragsRectangleAndCircleWithStatusBar()
		{
			using (App app = OpenImage())
			{
				// Dragging up and to the left still gives the top-left corner first: 60,50 to
				// 10,20 yields 10,20,60,50.
				Ui.Drag(app.Map, new Point(60, 50), new Point(10, 20));
				Assert.Equal("rect", app.Map[0].AreaTagShapeName);
				Assert.Equal("10,20,60,50", app.Map[0].AreaTagCoords);
				Assert.Equal("Selected: Rectangle.  Double-click for properties.", Ui.Get<StatusBar>(app.Form, "status").Panels[0].Text);
				Assert.True(app.Unsaved);

				Ui.Click(app.Form, "mnuEditModeCircle");
				// The longer side, 30, sets a square from 100,100, so the centre is 115,115 and
				// the radius 15.
				Ui.Drag(app.Map, new Point(100, 100), new Point(130, 110));
				Assert.Equal("115,115,15", app.Map[1].AreaTagCoords);
				// Panel 2 of the status bar shows the shape count.
				Assert.Equal("2 shapes", Ui.Get<StatusBar>(app.Form, "status").Panels[2].Text);
			}
		}

		[Fact]
		public void PolygonClosesByClickNearStartByEnterAndByMenu()
		{
			using (App app = OpenImage())
			{
				// Mono's toolbar takes the focus when clicked; a press on the map takes it back.
				Ui.Call(app.Form, "tbr_ButtonClick", null, new ToolBarButtonClickEventArgs(Ui.Get<ToolBarButton>(app.Form, "tbbModePoly")));
				Ui.Get<ToolBar>(app.Form, "tbr").Focus();
				// The last click, 12,11, is near the start, so the polygon closes there and its
				// final vertex becomes 10,10.
				Polygon(app.Map, 10, 10, 50, 10, 50, 50, 12, 11);
				Assert.True(app.Map.Focused);
				Assert.Equal("10,10,50,10,50,50,10,10", app.Map[0].AreaTagCoords);

				Polygon(app.Map, 100, 100, 150, 100);
				// Close Polygon stays disabled while the polygon has only two points.
				Assert.False(Ui.Get<MenuItem>(app.Form, "mnuEditClosePoly").Enabled);
				Polygon(app.Map, 150, 150);
				// A move with no button pressed refreshes the status text for the polygon being
				// drawn.
				Ui.Mouse(app.Map, "pic_MouseMove", MouseButtons.None, new Point(120, 140), 0);
				Assert.Equal("Polygon with 3 sides - Enter finishes, Esc cancels.", Ui.Get<StatusBar>(app.Form, "status").Panels[0].Text);
				// Enter finishes the open polygon, making it the second shape.
				Key(app.Map, '\r');
				Assert.Equal(2, app.Map.ShapeCount);

				Polygon(app.Map, 200, 100, 250, 100, 250, 150);
				Ui.Click(app.Form, "mnuEditClosePoly");
				Assert.Equal(3, app.Map.ShapeCount);
				Assert.True(((Polygon) app.Map[2]).Closed);
				// Once the menu closes the polygon, no shape is left in progress.
				Assert.Null(app.Map.CurrentShape);
			}
		}

		[Fact]
		public void EscapeCancelsTheShapeBeingDrawn()
		{
			using (App app = OpenImage())
			{
				Ui.Click(app.Form, "mnuEditModePoly");
				Polygon(app.Map, 10, 10, 50, 10);
				// Escape after two points discards the polygon; the move that follows must neither
				// start a shape nor change the drawing prompt.
				Key(app.Map, (char) 27);
				Ui.Mouse(app.Map, "pic_MouseMove", MouseButtons.None, new Point(80, 80), 0);
				Assert.Null(app.Map.CurrentShape);
				Assert.Equal(0, app.Map.ShapeCount);
				Assert.Equal("Click and drag to start drawing a shape.", Ui.Get<StatusBar>(app.Form, "status").Panels[0].Text);
			}
		}

		[Fact]
		public void ClickTabAndMenusMoveTheSelection()
		{
			using (App app = OpenImage())
			{
				Ui.Drag(app.Map, new Point(10, 10), new Point(40, 40));
				Ui.Drag(app.Map, new Point(100, 10), new Point(140, 40));
				Ui.Drag(app.Map, new Point(200, 10), new Point(240, 40));

				Ui.Mouse(app.Map, "pic_MouseDown", MouseButtons.Left, new Point(20, 20), 1);
				Assert.Equal(0, app.Map.SelectedIndex);
				// A press on empty space clears the selection (-1) and starts a new shape, which
				// the following Escape cancels.
				Ui.Mouse(app.Map, "pic_MouseDown", MouseButtons.Left, new Point(80, 150), 1);
				Assert.Equal(-1, app.Map.SelectedIndex);
				Assert.NotNull(app.Map.CurrentShape);
				Ui.Call(app.Map, "ImageMapBox_KeyPress", app.Map, new KeyPressEventArgs((char) 27));

				// Tab with nothing selected selects the first shape. Prev from index 0 wraps to
				// the last (2), and Next from the last wraps back to 0.
				Ui.Call(app.Map, "ImageMapBox_KeyUp", app.Map, new KeyEventArgs(Keys.Tab));
				Assert.Equal(0, app.Map.SelectedIndex);
				Ui.Click(app.Form, "mnuEditPrev");
				Assert.Equal(2, app.Map.SelectedIndex);
				Ui.Click(app.Form, "mnuEditNext");
				Assert.Equal(0, app.Map.SelectedIndex);
			}
		}

		[Fact]
		public void RightClickMenuAndShapeInfoLink()
		{
			using (App app = OpenImage())
			{
				Ui.Drag(app.Map, new Point(10, 10), new Point(40, 40));
				AreaAttributes attrs = (AreaAttributes) app.Map[0].Attributes;
				attrs.AltText = "Home & away";
				attrs.Href = "home.html";
				Ui.Click(app.Form, "mnuEditNext");
				LinkLabel link = Ui.Get<LinkLabel>(app.Form, "lklShapeInfo");
				// The ampersand is doubled in the label, so it shows as "&" and does not become a
				// mnemonic.
				Assert.Equal("Home && away", link.Text);

				// A relative link such as home.html is not opened; a message box explains why.
				var seen = Ui.Answer(() => Ui.Call(app.Form, "lklShapeInfo_LinkClicked", link, null));
				Assert.StartsWith("Imogen only opens Web links", seen[0]);

				// The right press shows the context menu, which PopUpMenu captures and closes; it
				// has 13 items, rectangle mode first, and item 6 is enabled here.
				Menu menu = Ui.PopUpMenu(() => Ui.Mouse(app.Map, "pic_MouseDown", MouseButtons.Right, new Point(20, 20), 1));
				Assert.Equal(13, menu.MenuItems.Count);
				Assert.Equal("Draw Rec&tangles", menu.MenuItems[0].Text);
				Assert.True(menu.MenuItems[6].Enabled);
			}
		}

		[Fact]
		public void DeletingSelectedShapeSelectsTheOneBefore()
		{
			using (App app = OpenImage())
			{
				for (int i = 0; i < 4; i++)
					Ui.Drag(app.Map, new Point(10 + 50 * i, 10), new Point(40 + 50 * i, 40));
				// Deleting index 1 of four selects the one before it, 0. The toolbar then deletes
				// that first shape, and the selection wraps to the last shape, index 1.
				// DeleteShape(0) removes the shape in front of the selected one, so the selected
				// index drops from 1 to 0.
				app.Map.SelectShape(1);
				Ui.Click(app.Form, "mnuEditDelete");
				Assert.Equal(3, app.Map.ShapeCount);
				Assert.Equal(0, app.Map.SelectedIndex);

				Ui.Call(app.Form, "tbr_ButtonClick", null, new ToolBarButtonClickEventArgs(Ui.Get<ToolBarButton>(app.Form, "tbbDelete")));
				Assert.Equal(2, app.Map.ShapeCount);
				Assert.Equal(1, app.Map.SelectedIndex);

				app.Map.DeleteShape(0);
				Assert.Equal(0, app.Map.SelectedIndex);
			}
		}

		[Fact]
		public void DeleteAllAsksFirst()
		{
			using (App app = OpenImage())
			{
				Ui.Drag(app.Map, new Point(10, 10), new Point(40, 40));
				((AreaAttributes) app.Map[0].Attributes).AltText = "Home";
				Ui.Click(app.Form, "mnuEditNext");
				// No keeps the shape; Yes removes every shape and clears the info link's text.
				Ui.Answer(() => Ui.Click(app.Form, "mnuEditDeleteAll"), Ui.Press("No"));
				Assert.Equal(1, app.Map.ShapeCount);
				var seen = Ui.Answer(() => Ui.Click(app.Form, "mnuEditDeleteAll"), Ui.Press("Yes"));
				Assert.Equal("Do you really want to delete all of the shapes from this image map?", seen[0]);
				Assert.Equal(0, app.Map.ShapeCount);
				Assert.Equal("", Ui.Get<LinkLabel>(app.Form, "lklShapeInfo").Text);
			}
		}
			/// <summary>Sets an event handler in the events dialog and presses OK.</summary>
		internal static System.Action<Form> Handler(string eventName, string code)
		{
			// Picks the event by exact name and types the code. It then calls txtCode_Leave
			// directly, as leaving the box would, before pressing OK.
			return f =>
			{
				ComboBox events = Ui.Get<ComboBox>(f, "cmbEvent");
				events.SelectedIndex = events.FindStringExact(eventName);
				Ui.Get<TextBox>(f, "txtCode").Text = code;
				Ui.Call(f, "txtCode_Leave", null, System.EventArgs.Empty);
				Ui.Press("OK")(f);
			};
		}

		[Fact]
		public void ShapePropertiesAreShownAndWrittenAfterOkButNotAfterCancel()
		{
			using (App app = OpenImage())
			{
				Ui.Drag(app.Map, new Point(10, 10), new Point(20, 20));
				decimal shownX = 0;
				Ui.Answer(() => Ui.Click(app.Form, "mnuEditProperties"), f =>
				{
					// The dialog shows the drag's origin x, 10. The new origin 50,50 and size
					// 10,10 give coords 50,50,60,60.
					shownX = Ui.Get<NumericUpDown>(f, "updOriginX").Value;
					Ui.Get<NumericUpDown>(f, "updOriginX").Value = 50;
					Ui.Get<NumericUpDown>(f, "updOriginY").Value = 50;
					Ui.Get<NumericUpDown>(f, "updSizeX").Value = 10;
					Ui.Get<NumericUpDown>(f, "updSizeY").Value = 10;
					Ui.Get<TextBox>(f, "txtLink").Text = "http://example.com/";
					Ui.Get<TextBox>(f, "txtAltText").Text = "Example";
					Ui.Get<ComboBox>(f, "cmbAccessKey").Text = "K";
					Ui.Get<NumericUpDown>(f, "updTabIndex").Value = 3;
					Ui.Get<TextBox>(Ui.Get<StandardAttrsBlock>(f, "stdAttrs"), "txtTitle").Text = "Shape title";
					Ui.Click(f, "btnEvents");
					Ui.Press("OK")(f);
				}, Handler("onclick", "go()"));
				Assert.Equal(10, shownX);
				Assert.Equal("50,50,60,60", app.Map[0].AreaTagCoords);
				// Standard attributes and events come first, then shape, coords, accesskey,
				// tabindex, href and alt.
				Assert.Equal("title=\"Shape title\" onclick=\"go()\" shape=\"rect\" coords=\"50,50,60,60\" accesskey=\"K\" tabindex=\"3\" href=\"http://example.com/\" alt=\"Example\"",
					app.Map[0].Attributes.ToString());
				Assert.Equal("Example", Ui.Get<LinkLabel>(app.Form, "lklShapeInfo").Text);
				Assert.True(app.Unsaved);

				// Double-clicking the map opens the same dialog; after Cancel the link and coords
				// stay as they were.
				Ui.Answer(() => Ui.Call(app.Map, "pic_DoubleClick", null, System.EventArgs.Empty), f =>
				{
					Ui.Get<TextBox>(f, "txtLink").Text = "other.html";
					Ui.Get<NumericUpDown>(f, "updOriginX").Value = 0;
					Ui.Press("Cancel")(f);
				});
				Assert.Equal("http://example.com/", ((AreaAttributes) app.Map[0].Attributes).Href);
				Assert.Equal("50,50,60,60", app.Map[0].AreaTagCoords);
			}
		}

		[Fact]
		public void CircleMovedBeyondItsOldBoxKeepsTheGivenCentre()
		{
			using (App app = OpenImage())
			{
				Ui.Click(app.Form, "mnuEditModeCircle");
				Ui.Drag(app.Map, new Point(20, 20), new Point(40, 40));
				Assert.Equal("30,30,10", app.Map[0].AreaTagCoords);
				Ui.Answer(() => Ui.Click(app.Form, "mnuEditProperties"), f =>
				{
					// The new centre, 100,120, lies outside the old 20..40 box, yet it is kept
					// exactly, with radius 5.
					Ui.Get<NumericUpDown>(f, "updOriginX").Value = 100;
					Ui.Get<NumericUpDown>(f, "updOriginY").Value = 120;
					Ui.Get<NumericUpDown>(f, "updRadius").Value = 5;
					Ui.Press("OK")(f);
				});
				Assert.Equal("100,120,5", app.Map[0].AreaTagCoords);
			}
		}
	}
}
