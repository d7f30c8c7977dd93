using System;
using System.IO;
using System.Web;

namespace Imogen
{
	/// <summary>
	/// Class with utility for converting an image map into an
	/// HTML file with embedded client map.
	/// </summary>
	public class HtmlGenerator
	{
		#region Class fields

		/// <summary>
		/// Placeholder in template file string that will be filled in
		/// with actual map code.
		/// </summary>
		public const string MAP_PLACEHOLDER = "%map%";

		/// <summary>
		/// Placeholder in template file string that will be filled in
		/// with actual image code.
		/// </summary>
		public const string IMAGE_PLACEHOLDER = "%image%";

		/// <summary>
		/// Placeholder in template file string that will be filled in
		/// with actual generated link code.
		/// </summary>
		public const string TEXT_PLACEHOLDER = "%text%";

		/// <summary>
		/// Text to be placed before text link section, to
		/// enable deleting those links.
		/// </summary>
		public const string TEXT_SURROUND_BEFORE = "<!--begin text links-->";

		/// <summary>
		/// Text to be placed after text link section, to
		/// enable deleting those links.
		/// </summary>
		public const string TEXT_SURROUND_AFTER = "<!--end text links-->";

		/// <summary>
		/// Map name set if author didn't supply one -- therefore, used as
		/// a signal to not save the map name in the imagemap data.
		/// </summary>
		public const string DEFAULT_MAP_NAME = "imogen_image_map";

		/// <summary>
		/// Page template used when no other template has been set.
		/// </summary>
		public const string DEFAULT_PAGE_TEMPLATE =
			"<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">" + "\r\n" +
			"<html>" + "\r\n" +
			"<head>" + "\r\n" +
			"<title>Image Map Preview</title>" + "\r\n" +
			"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">" + "\r\n" +
			"</head>" + "\r\n" +
			"<body>" + "\r\n" +
			"<p style=\"text-align: center\">" + "\r\n" +
			IMAGE_PLACEHOLDER + "\r\n" +
			MAP_PLACEHOLDER + "\r\n" +
			"</p>" + "\r\n" +
			"<p>" + TEXT_PLACEHOLDER + "</p>" + "\r\n" +
			"</body>" + "\r\n" +
			"</html>" + "\r\n";

		/// <summary>
		/// Backing field for Template property.
		/// </summary>
		private static string _pageTemplate = DEFAULT_PAGE_TEMPLATE;

		/// <summary>
		/// Template string used for all image conversions that don't
		/// specify another template.
		/// </summary>
		public static string PageTemplate
		{
			get { return _pageTemplate; }
			set { _pageTemplate = value; }
		}

		#endregion

		#region Non-static instance fields

		/// <summary>
		/// Imagemap to be converted.
		/// </summary>
		private readonly ImageMapBox _map = null;

		/// <summary>
		/// HTML image attributes to be included in conversion.
		/// </summary>
		private readonly ImageAttributes _imgAttrs = null;

		#endregion

		#region C'tor

		public HtmlGenerator(ImageMapBox map, ImageAttributes imageAttrs)
		{
			_map = map;
			_imgAttrs = imageAttrs;
		}

		#endregion

		/// <summary>
		/// Performs the actual generation of HTML code from member variables.
		/// </summary>
		/// <param name="htmlPath">Path to HTML file...for relative path determination.
		/// </param>
		/// <param name="overrideHtmlTemplate">Template to use instead of default template...may be null.</param>
		/// <param name="useAbsoluteImageUri">True if the image source should be written as an absolute URI.</param>
		/// <param name="generateTextLinksOnly">True if only text links should be generated.</param>
		/// <returns>Actual HTML to be saved.</returns>
		public string Generate(string htmlPath, string overrideHtmlTemplate, bool useAbsoluteImageUri, bool generateTextLinksOnly)
		{
			// The override applies to this call only; the shared template is left unchanged.
			string pageTemplate = _pageTemplate;
			if (overrideHtmlTemplate != null)
			{
				pageTemplate = overrideHtmlTemplate;
			}

			// get imagemap code--cache image map name in case we change it
			string mapOrigName = _map.Attributes.Name;
			// A nameless map gets the default name just long enough to build the code, and the
			// original null is restored afterwards.
			if (_map.Attributes.Name == null)
			{
				_map.Attributes.Name = DEFAULT_MAP_NAME;
			}

			// add image code
			string imgCode = "<img " + _imgAttrs.ToString(htmlPath, 
				useAbsoluteImageUri) + " />";
			// The map opening tag is built while the temporary name is in place, so it always
			// carries a name.
			string mapCode = "<map " + _map.Attributes.ToString() + ">\r\n";

			// Stays null when no area has an href; the marker comments are still added, giving an
			// empty link section.
			string textCode = null;

			int i;
			for (i = 0; i < _map.ShapeCount; i++)
			{
				// Areas are written in shape order, and the default area always goes last.
				mapCode += "<area " + _map[i].Attributes.ToString() + ">\r\n";
				AreaAttributes areaAttrs = (AreaAttributes) _map[i].Attributes;
				// Only areas with an href produce a text link; each link is followed by " - " as a
				// separator.
				if (areaAttrs.Href != null)
					textCode += "<a href=" +
						Attributes.QuoteValue(
						areaAttrs.Href
						) +
						">" + HttpUtility.HtmlEncode(areaAttrs.TextDisplayName) + "</a>" + " - ";
			}

			if (_map.DefaultAreaAttributes != null)
			{
				AreaAttributes defaultAttrs = _map.DefaultAreaAttributes;
				mapCode += "<area " + defaultAttrs.ToString() + ">\r\n";
				if (defaultAttrs.Href != null)
					textCode += "<a href=" +
						Attributes.QuoteValue(
						defaultAttrs.Href
						) +
						">" + HttpUtility.HtmlEncode(defaultAttrs.TextDisplayName)+ "</a>" + " - ";
			}

			// The name is restored only after the last use of the map attributes, so the temporary
			// default never outlives this call.
			mapCode += "</map>";

			// restore map name
			_map.Attributes.Name = mapOrigName;

			// fix text code if necessary
			if (textCode != null)
				textCode = textCode.TrimEnd(new char[] { ' ', '-' });

			// be extra safe -- surround text link code with our own HTML comments...
			textCode = TEXT_SURROUND_BEFORE + textCode + TEXT_SURROUND_AFTER;

			// modify copy of template
			pageTemplate = pageTemplate.Replace(MAP_PLACEHOLDER, mapCode);
			// Each Replace covers every occurrence, so a placeholder that appears twice is filled
			// twice; a missing one is simply skipped.
			pageTemplate = pageTemplate.Replace(IMAGE_PLACEHOLDER, imgCode);
			pageTemplate = pageTemplate.Replace(TEXT_PLACEHOLDER, textCode);

			// In links-only mode the template is still filled in, but only the marked link section
			// is returned.
			if (generateTextLinksOnly)
				return textCode;
			else
				return pageTemplate;
		}

	}
}
