using System;
using System.IO;
using System.Web;		// for HttpUtility.HtmlDecode
using HtmlAgilityPack;

namespace Imogen
{
	/// <summary>
	/// The analog to HTML <img>.
	/// ISMAP is not exposed; USEMAP is generated from the map's name.
	/// </summary>

	public class ImageAttributes : Attributes
	{
		private Uri _imageSource;
		private string _altText;
		private string _height;
		private string _width;
		private string _longDescUri;
		private Attributes _mapAttrs;

		/// <summary>
		/// The image source from the HTML file, resolved against the document's base.
		/// </summary>
		public Uri ImageSource
		{
			get
			{
				return _imageSource;
			}
			set
			{
				_imageSource = value;
			}
		}

		public string AltText
		{
			get
			{
				return _altText;
			}
			set
			{
				_altText = value;
			}
		}

		public string LongDescUri
		{
			get
			{
				return _longDescUri;
			}
			set
			{
				_longDescUri = value;
			}
		}

		/// <summary>
		/// Don't use this directly... the setter doesn't validate, so use SetNamedAttribute().
		/// </summary>
		public string Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		/// <summary>
		/// Don't use this directly... the setter doesn't validate, so use SetNamedAttribute().
		/// </summary>
		public string Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		public ImageAttributes(Uri imageSource, Attributes mapAttrs)
		{
			_mapAttrs = mapAttrs;
			_imageSource = imageSource;
		}

		public ImageAttributes(HtmlNode element, Uri imageSource, Attributes mapAttrs)
			: this(imageSource, mapAttrs)
		{
			foreach (HtmlAttribute attr in element.Attributes)
			{
				// The src attribute is never copied here, so SetNamedAttribute, which rejects
				// "src", is not reached with it.
				if (attr.Name.ToLower() != "src")		// special props that are handled via other fields (usemap is created/replaced on output)
				{
					SetNamedAttribute(attr.Name, HttpUtility.HtmlDecode(attr.Value));
				}
			}
		}

		/// <summary>
		/// Sets an attribute by its HTML name, e.g. SetNamedAttribute("height", "5").
		/// 
		/// Attributes this class doesn't handle itself, and invalid heights and widths, are passed on to the base implementation.
		/// </summary>

		public override void SetNamedAttribute(string name, string val)
		{
			name = name.ToLower();

			if (name == "src")
			{
				throw new NotSupportedException("Use the constructor to set the image source.");
			}
			else if (name == "ismap")
			{
				// this is not supported (on purpose), since we might split up or reorganize the image map
			}
			else if (name == "usemap")
			{
				// this is not supported (it's also done on purpose)
			}
			else if (name == "longdesc")
			{
				_longDescUri = val;
			}
			else if (name == "alt")
			{
				_altText = val;
			}
			else if (name == "height")
			{
				string problem = null;
				if (IsValidHtmlLength(val, out problem))
				{
					_height = val;
				}
				else
				{
					// A height that is not a valid HTML length is still kept, as a generic
					// attribute in the base class rather than in _height.
					base.SetNamedAttribute(name, val);
				}
			}
			else if (name == "width")
			{
				string problem = null;
				if (IsValidHtmlLength(val, out problem))
				{
					_width = val;
				}
				else
				{
					base.SetNamedAttribute(name, val);
				}
			}
			else
			{
				base.SetNamedAttribute(name, val);
			}
		}

		/// <summary>
		/// Returns true if the string is a valid HTML length type.
		/// </summary>

		public static bool IsValidHtmlLength(string s, out string problem)
		{
			problem = null;

			// Only one trailing "%" is stripped, so "50%" and "50" are valid but "50%%" is not.
			if (s.EndsWith("%"))
			{
				s = s.Substring(0, s.Length - 1);
			}

			try
			{
				// Convert.ToInt32 accepts surrounding whitespace and a sign; "-5" parses but is
				// then rejected as negative, "" or "5px" throw and are caught.
				int length = Convert.ToInt32(s);
				if (length < 0)
				{
					problem = "Height and width should not be negative.";
				}
			}
			catch
			{
				problem = "Height and width must be whole numbers (possibly followed by a % sign).";
			}

			return (problem == null);	// if no problems, valid
		}

		public string GetImageSourceDisplayName(bool filenameOnlyIfFile)
		{
			string displayName = _imageSource.ToString();
			if (_imageSource.IsFile)
			{
				displayName = _imageSource.LocalPath;

				if (filenameOnlyIfFile)
				{
					displayName = Path.GetFileName(displayName);
				}
			}
			return displayName;
		}

		/// <summary>
		/// Slashes local paths and adds a the file:// protocol to it.
		/// A relative URI is NOT returned.
		/// </summary>

		public static Uri GetFileUri(string file)
		{
			// Backslashes become slashes so a path such as C:\site\ forms a file URI; the path
			// must already be absolute.
			return new Uri("file://" + file.Replace('\\', '/'), true);
		}

		/// <summary>
		/// Given an absolute path to a folder, and the URI to a file, returns a relative path from the folder.
		/// If basePath is null or newPath isn't a file URI, newPath.ToString() is returned 
		/// unchanged so the result can still be used safely for other purposes.
		/// </summary>
		/// <param name="basePath">An absolute path.</param>
		/// <param name="newPath">An absolute path (URI), maybe-located in basePath.</param>
		/// <returns>A relative path or newPath.ToString(), e.g. "../foo.gif" or c:\foo\test.bar.</returns>
	
		public static string MakeRelativeIfPossible(string basePath, Uri newPath)
		{
			string result = newPath.ToString();
			if (basePath != null && newPath.IsFile)		// fall back on the full path is there are no saved attributes (basePath == null) or the image source path isn't a file path
			{
				Uri baseUri = GetFileUri(basePath);
				// MakeRelative gives "pics/a.gif" for an image under the folder, or a "../" path
				// when it sits elsewhere on the same drive.
				result = baseUri.MakeRelative(newPath);
			}
			return result;
		}

		/// <summary>
		/// .NET's Path class, for some reason, doesn't have an AddDirectorySeparatorIfNone()-type method.
		/// </summary>
		/// <param name="pathToFolder">A path to a folder.</param>
		/// <returns>The path with the directory separator appended if neither directory separator is the last char of the string.</returns>

		public static string AddPathSeparatorIfNone(string pathToFolder)
		{
			if (!pathToFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				if (!pathToFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				{
					pathToFolder += Path.DirectorySeparatorChar;
				}
			}
			return pathToFolder;
		}

		/// <summary>
		/// This method doesn't make sense, so it's marked obsolete (compiler error) and noop'ed.
		/// </summary>
		/// <returns>Nothing.</returns>

		[Obsolete("Use ToString(htmlPath, useAbsoluteImageUri) instead", true)]
		public override string ToString()
		{
			// The true flag on Obsolete makes any call through ImageAttributes a compile error;
			// calls through a base reference still reach this and get null.
			return null;
		}

		/// <summary>
		/// Given the path to the HTML to which this image map will be written, returns the markup that represents the HTML image.
		/// 
		/// NOTE: If the image has no alt text, an empty alt tag is created, because the W3C (accessibility) requires it.
		/// 
		/// User-entered URIs are not sanitized for javascript URIs or XSS.
		/// </summary>
		/// <param name="htmlPath">The absolute path to the HTML file to which we're writing this as an image (it might not end in a directory separator).</param>
		/// <param name="useAbsoluteImageUri">Set true to use the original image source, false to make it relative to htmlPath.</param>
		/// <returns>A string of HTML markup.</returns>
		
		public string ToString(string htmlPath, bool useAbsoluteImageUri)
		{
			string html = base.ToString();

			html += BuildAttributeIfNotNull("longdesc", _longDescUri);
			html += BuildAttributeIfNotNull("height", _height);
			html += BuildAttributeIfNotNull("width", _width);

			string src = _imageSource.ToString();
			if (!useAbsoluteImageUri)
			{
				// Without the trailing separator the last folder name would be treated as a file,
				// making relative paths one level off.
				htmlPath = AddPathSeparatorIfNone(htmlPath);
				src = MakeRelativeIfPossible(htmlPath, _imageSource);
			}
			html += BuildAttributeIfNotNull("src", src);

			// usemap is always rebuilt from the map's current name, never from the parsed value,
			// so renaming the map keeps the link intact.
			html += " usemap=\"#" + _mapAttrs.Name + "\"";

			if (_altText == null)
			{
				// This writes back into the field, so after the first call AltText reads as ""
				// rather than null.
				_altText = "";		// HTML accessibility - always leave an empty alt
			}
			html += BuildAttributeIfNotNull("alt", _altText);

			return html.Trim();
		}
	}
}
