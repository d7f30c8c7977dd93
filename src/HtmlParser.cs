using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Windows.Forms;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace Imogen
{
	/// <summary>
	/// Allows us to auto-detect character encoding and return a parsed HTML DOM tree.
	/// </summary>

	public class HtmlParser
	{
		/// <summary>
		/// Maps each selected-candidate map node to the one img node that references it; Parse
		/// replaces it, so it is empty until a page has both images and maps.
		/// </summary>
		private Hashtable _imgNodesForMapNodes = new Hashtable();
		/// <summary>
		/// Filled only for the chosen map, in document order, as raw outer markup; whitespace-only
		/// text nodes are left out.
		/// </summary>
		private ArrayList _nonAreaContentInMap = new ArrayList();

		private Attributes _mapAttrs = null;
		private ImageAttributes _imgAttrs = null;
		private ArrayList _allAreaAttrs = null;

		private string _htmlTemplate = null;     // the contents of the HTML file, including markers for where the map and image go
		private bool _userCancelledMapSelection = false;  // if we have multiple maps and the user presses Cancel, we don't want to display an error that there were no maps found

		private delegate HtmlAgilityPack.HtmlNode SelectMapDelegate(Hashtable imgNodesForMapNodes);

		/// <summary>
		/// Indexes into a coords array. RectOppX shares index 2 with CircleRadius, so RectOppY
		/// becomes 3; for "10,20,30,40" a rect reads 30 and 40 as its opposite corner.
		/// </summary>
		private enum Coord
		{
			OriginX,
			OriginY,
			CircleRadius = 2,
			RectOppX = 2,
			RectOppY,
		}

		/// <summary>
		/// A template of the original HTML passed in (%map% replaces the map, %image% replaces the image).
		/// Save this _htmlTemplate as an HTML file to write the HTML out for the user.
		/// </summary>
		public string HtmlTemplate
		{
			get
			{
				return _htmlTemplate;
			}
		}

		/// <summary>
		/// If we have multiple maps to select between, and the user presses cancel, this is true.
		/// </summary>
		public bool UserCancelledMapSelection
		{
			get
			{
				return _userCancelledMapSelection;
			}
		}

		/// <summary>
		/// Anything in the selected map that isn't an <area> element &mdash; so it's probably going to be lost if we're
		/// rewriting a client-side image map.
		/// </summary>
		public ArrayList NonAreaContentInMap
		{
			get
			{
				return _nonAreaContentInMap;
			}
		}

		/// <summary>
		/// Gets the analog to HTML <map>, including the map's name.
		/// </summary>
		public Attributes MapAttributes
		{
			get
			{
				return _mapAttrs;
			}
		}

		/// <summary>
		/// Gets the analog to HTML <img>.
		/// </summary>
		public ImageAttributes ImageAttributes
		{
			get
			{
				return _imgAttrs;
			}
		}

		/// <summary>
		/// Gets the analog to HTML <area>'s.
		/// </summary>
		public ArrayList AllAreaAttributes
		{
			get
			{
				return _allAreaAttrs;
			}
		}


		/// <summary>
		/// Parses the given HTML file into the analog classes (MapAttributes, ImageAttributes, AreaAttributes).
		/// 
		/// Note that parsing errors will throw exceptions, e.g. for bad usage of HTML/images/maps.
		/// </summary>
		/// <param name="file">The HTML file.</param>
		/// <param name="originalWebUri">The URL the HTML came from, used to resolve relative references.  Pass null if the HTML is a local file.</param>

		public HtmlParser(string file, Uri originalWebUri)
		{
			string path = Path.GetDirectoryName(file);

			HtmlDocument doc = new HtmlDocument();
			doc.DetectEncodingAndLoad(file);
			
			Uri documentBase = originalWebUri;   // web pages already specify their absolute base
			if (originalWebUri == null)
			{
				// A folder path without a trailing separator would make relative image sources
				// resolve against the parent folder, so the separator is added before building the
				// file URI.
				documentBase = ImageAttributes.GetFileUri(ImageAttributes.AddPathSeparatorIfNone(path));   // file references might be relative
			}

			// Parse runs inside the constructor, so a page with several maps shows the selection
			// dialog before construction returns.
			Parse(doc.DocumentNode, new SelectMapDelegate(this.PromptToChooseMap), documentBase);
		}

		/// <summary>
		/// Prompts the user to select a map and returns it, or null.
		/// </summary>
		/// <param name="imgNodesForMapNodes">All maps and their images from the file.</param>
		/// <returns>The selected map or null.</returns>
		
		HtmlNode PromptToChooseMap(Hashtable imgNodesForMapNodes)
		{
			HtmlNode selectedMap = null;

			// Only several candidates need the dialog; with none the result stays null and the
			// cancel flag stays false.
			if (imgNodesForMapNodes.Count > 1)
			{
				using (MapSelectionForm form = new MapSelectionForm(imgNodesForMapNodes))
				{
					form.ShowDialog();
					selectedMap = form.SelectedMap;
					_userCancelledMapSelection = (selectedMap == null);
				}
			}
			else if (imgNodesForMapNodes.Count == 1)
			{
				// A Hashtable has no indexer by position, so the single key is taken by
				// enumerating.
				foreach (HtmlNode mapNode in imgNodesForMapNodes.Keys)
				{
					selectedMap = mapNode;
				}
			}

			return selectedMap;
		}

		void Parse(HtmlNode root, SelectMapDelegate mapSelector, Uri documentBase)
		{
			// SelectNodes returns null rather than an empty collection when nothing matches, hence
			// the null checks below.
			HtmlNodeCollection imgNodes = root.SelectNodes("//img[@src and @usemap]");
			HtmlNodeCollection mapNodes = root.SelectNodes("//map[@name]");

			if (imgNodes != null && mapNodes != null)
			{
				// only maps with img usemaps inside the document are valid (client-side image maps)

				Hashtable imgsByUsemap = GetImageNodesByUsemap(imgNodes);
				// Only maps that some img actually references are kept; a map with no such img is
				// never offered.
				_imgNodesForMapNodes = LinkMapsToImages(mapNodes, imgsByUsemap);

				HtmlNode selectedMap = mapSelector(_imgNodesForMapNodes);
				if (selectedMap != null)
				{
					Uri imageSourceUri = null;

					// The img was selected with a src attribute, so Attributes["src"] is present
					// here.
					string imageSourceRaw = (_imgNodesForMapNodes[selectedMap] as HtmlNode).Attributes["src"].Value;
					try
					{
						// An absolute src ignores documentBase; a relative one, such as
						// "pics/a.gif", resolves against the page's folder or URL.
						imageSourceUri = new Uri(documentBase, imageSourceRaw, true);
					}
					catch
					{
						throw new System.UriFormatException("The image map's image source URI '" + imageSourceRaw + "' is incorrectly formed.");
					}

					// Only direct area children with a shape attribute are read; areas without one
					// are neither shapes nor non-area content.
					HtmlNodeCollection areaNodes = selectedMap.SelectNodes("area[@shape]");

					// get everything in the map that isn't an area &mdash; lose it if we write a client-side map
					foreach (HtmlNode n in selectedMap.ChildNodes)
					{
						if (n.Name != "area")
						{
							if (!(n.Name == HtmlNode.HtmlNodeTypeNameText && n.OuterHtml.Trim().Length == 0))   // exclude whitespace-only "#text" nodes
							{
								_nonAreaContentInMap.Add(n.OuterHtml);
							}
						}
					}

					// save the attributes
					_mapAttrs = new Attributes(selectedMap);
					_imgAttrs = new ImageAttributes(_imgNodesForMapNodes[selectedMap] as HtmlNode, imageSourceUri, _mapAttrs);

					_allAreaAttrs = new ArrayList();
					if (areaNodes != null)
					{
						foreach (HtmlNode areaNode in areaNodes)
						{
							// A null shape from CreateShape stands for the default area shape and
							// is still stored.
							_allAreaAttrs.Add(new AreaAttributes(areaNode, CreateShape(areaNode)));
						}
					}

					// save the HTML template (we don't use a string replace, in case the user typed the map or image's markup into an attribute or somewhere)
					_htmlTemplate = MakeHtmlTemplate(root.OuterHtml, selectedMap, _imgNodesForMapNodes[selectedMap] as HtmlNode);
				}
			}
		}

		/// <summary>
		/// Creates an area shape if the area node defines one, otherwise a default shape.
		/// 
		/// This doesn't handle shapes whose coordinates are outside the image or are otherwise invalid; only HTML-conformance issues.
		/// </summary>
		/// <param name="areaNode">A node guaranteed to contain a shape attribute, e.g. <area shape="rect" .../>.</param>
		/// <returns>A shape, or null for the default shape.</returns>
		Shape CreateShape(HtmlNode areaNode)
		{
			Shape shape = null;

			// Only "polygon" is folded into "poly"; any other unknown shape name passes every
			// check below and yields a null shape, like "default".
			string shapeTypeName = areaNode.Attributes["shape"].Value.ToLower();
			if (shapeTypeName == "polygon")
			{
				shapeTypeName = "poly";			// to make everything (checking for different types / numbers of coords) easier
			}

			if (shapeTypeName != "default")		// leave shape at null
			{
				HtmlAttribute coordAttr = areaNode.Attributes["coords"];
				if (coordAttr == null)
				{
					throw new ArgumentException("A shaped area element in the image map is invalid because it has no coordinates.\n" + areaNode.OuterHtml);
				}

				int[] coords = ParseCoords(coordAttr.Value);
				if (coords == null)
				{
					throw new ArgumentException("An area element in the image map has an invalid set of coordinates.  The coords attribute should be a comma-separated list of numbers.\n" + areaNode.OuterHtml);
				}

				// The precedence groups as (rect check) or (circle check) or (poly odd-count) or
				// (poly fewer than three points), so a poly needs an even count of at least 6.
				if ( (shapeTypeName == "rect" && coords.Length != 4) || (shapeTypeName == "circle" && coords.Length != 3) ||
					(shapeTypeName == "poly" && (coords.Length % 2 != 0) || (shapeTypeName == "poly" && coords.Length/2 < 3)) )
				{
					throw new ArgumentException("An area element in the image map has the wrong number of coordinates for its shape type.\n" + areaNode.OuterHtml);
				}

				if (shapeTypeName == "rect")
				{
					// HTML rect coords are two corners, not a size, so these are the right and
					// bottom edges.
					int right = coords[(int)Coord.RectOppX];
					int bottom = coords[(int)Coord.RectOppY];
					System.Drawing.Point leftTop = new System.Drawing.Point(coords[(int)Coord.OriginX], coords[(int)Coord.OriginY]);

					shape = new Rect(leftTop, new System.Drawing.Point(right, bottom));
				}
				else if (shapeTypeName == "circle")
				{
					System.Drawing.Point center = new System.Drawing.Point(coords[(int)Coord.OriginX], coords[(int)Coord.OriginY]);
					// For "50,50,-10" the circle gets radius 10.
					int r = Math.Abs(coords[(int)Coord.CircleRadius]);			// radius can't be negative

					shape = new RadiusCircle(center, r).ToEllipse();
				}
				else if (shapeTypeName == "poly")
				{
					shape = new Polygon(coords);
				}
			}

			return shape;
		}

		/// <summary>
		/// Parses an HTML comma-separated coord list, e.g. "1, 2, 3".
		/// </summary>
		/// <returns>
		/// The coordinates or null, e.g., if the string doesn't contain numbers.
		/// </returns>

		int[] ParseCoords(string coordsString)
		{
			ArrayList coords = new ArrayList();

			// HTML allows whitespace around the comma-separated list
			
			coordsString = coordsString.Replace(", ", ",");
			// Any remaining space becomes a separator too; the empty pieces this produces, as in
			// "1 ,2", are skipped below.
			coordsString = coordsString.Replace(" ", ",");

			foreach (string coordString in coordsString.Split(','))
			{
				if (coordString != string.Empty)
				{
					// One non-integer entry discards the whole list, so "1,2,x" yields null rather
					// than a partial array.
					if (Attributes.IsInt(coordString))
					{
						coords.Add(Convert.ToInt32(coordString));
					}
					else
					{
						coords = null;
						break;
					}
				}
			}

			// An attribute of only commas or spaces yields no numbers and returns null, which
			// CreateShape reports as invalid.
			if (coords != null && coords.Count > 0)
				return (int[])coords.ToArray(typeof(int));

			return null;
		}

		/// <summary>
		/// Converts an HTML contents as a string into a template for regeneration, the parts that changed replaced with markers.
		/// </summary>

		static string MakeHtmlTemplate(string html, HtmlNode map, HtmlNode img)
		{
			int htmlMapPosInFile = map.StreamPosition;
			// The map is replaced first; the img position is searched afterwards in the already
			// edited string, so the search tolerates the shifted offsets.
			int mapHtmlLength = map.OuterHtml.Length;
			// StreamPosition may not match an offset in the re-serialised OuterHtml, so the
			// nearest exact copy of the markup is used instead.
			htmlMapPosInFile = FindClosestSubstring(htmlMapPosInFile, html, map.OuterHtml);
			html = html.Remove(htmlMapPosInFile, mapHtmlLength).Insert(htmlMapPosInFile, "%map%");

			int htmlImgPosInFile = img.StreamPosition;
			int imgHtmlLength = img.OuterHtml.Length;
			htmlImgPosInFile = FindClosestSubstring(htmlImgPosInFile, html, img.OuterHtml);
			html = html.Remove(htmlImgPosInFile, imgHtmlLength).Insert(htmlImgPosInFile, "%image%");

			return html;
		}

		/// <summary>
		/// Finds the occurrence of lookFor in lookIn that is closest to the position closeTo.
		/// </summary>
		/// <param name="closeTo">The position the occurrence should be near.</param>
		/// <param name="lookIn">The string to search.</param>
		/// <param name="lookFor">The string to look for.</param>
		/// <returns>The index of the closest occurrence, or -1 if there is none.</returns>

		static int FindClosestSubstring(int closeTo, string lookIn, string lookFor)
		{
			int location = 0;
			int closestLocation = -1;

			int closestDistance = int.MaxValue;
			// Occurrences come in ascending order, so once one lies past closeTo and is no closer,
			// all later ones are farther.
			while ((location = lookIn.IndexOf(lookFor, location)) != -1)
			{
				int distance = Math.Abs(location - closeTo);
				if (distance < closestDistance)
				{
					closestLocation = location;
					closestDistance = distance;
				}
				else if (location > closeTo)	// found and was farther away than prev, so give up
				{
					break;
				}

				// Advancing by one rather than by the match length also finds overlapping
				// occurrences.
				++location;
			}

			return closestLocation;
		}

		/// <summary>
		/// Get all the image nodes that use an image map as a hashtable of the image map's name to the image node.
		/// </summary>
		/// <param name="imgNodes">The image nodes of the document.</param>
		/// <returns>The image nodes keyed by their usemap value (including the "#").</returns>

		static Hashtable GetImageNodesByUsemap(HtmlNodeCollection imgNodes)
		{
			Hashtable imgsByUsemap = new Hashtable();

			foreach (HtmlNode imgNode in imgNodes)
			{
				HtmlAttribute usemapRef = imgNode.Attributes["usemap"];
				if (usemapRef != null)
				{
					string usemap = usemapRef.Value;
					if (usemap.StartsWith("#"))
					{
						string maybeId = usemap.TrimStart('#');
						bool isName = true;
						string problem = null;
						// Only usemap values naming a valid id or name are kept; if several images
						// use the same map, the last one in document order wins.
						if (StandardAttrsBlock.IsValidIdOrName(maybeId, isName, out problem))
							imgsByUsemap[usemap] = imgNode;   // store with "#" because we look up with the pound sign
					}
				}
			}

			return imgsByUsemap;
		}

		/// <summary>
		/// Given a set of map nodes and image nodes that use them, returns a set of all the maps that have images pointing somewhere to them.
		/// </summary>
		/// <param name="mapNodes">The map nodes of the document.</param>
		/// <param name="imgNodesByUsemap">The image nodes keyed by their usemap value.</param>
		/// <returns>The image nodes keyed by their map nodes.</returns>

		static Hashtable LinkMapsToImages(HtmlNodeCollection mapNodes, Hashtable imgNodesByUsemap)
		{
			Hashtable imgsForMapNodes = new Hashtable();

			foreach (HtmlNode mapNode in mapNodes)
			{
				HtmlAttribute nameAttr = mapNode.Attributes["name"];
				if (nameAttr != null)
				{
					// Keys keep the leading "#", as usemap values are stored that way.
					HtmlNode img = imgNodesByUsemap["#" + nameAttr.Value] as HtmlNode;
					if (img != null)
					{
						imgsForMapNodes[mapNode] = img;
					}
				}
			}

			return imgsForMapNodes;
		}
	}
}
