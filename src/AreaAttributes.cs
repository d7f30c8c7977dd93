/*
 * Holds the attributes of one HTML image-map area. It extends the general attribute set with the
 * link target, alt text, access key, tab index and the Shape that supplies the shape and coords
 * values. Attributes parsed from an HTML element are routed through SetNamedAttribute, and
 * ToString turns them back into the attribute text of an area tag.
 */
using System;
using HtmlAgilityPack;
using System.Web;

namespace Imogen
{
	public class AreaAttributes : Attributes, ICloneable
	{
		private Shape _shape;
		private string _href, _altText;
		private char _accessKey;
		private int _tabIndex;

		public string Href {
			get { return _href; }
			set { _href = value; }
		}

		public string AltText {
			get { return _altText; }
			set { _altText = value; }
		}

		public char AccessKey {
			get { return _accessKey; }
			set { _accessKey = value; }
		}

		public int TabIndex {
			get { return _tabIndex;	}
			set { _tabIndex = value; }
		}

		public Shape Shape {
			get { return _shape; }
			set { _shape = value; }
		}

		// not quite a display name, but it's what name we use to refer to this element when we can't draw it.
		public string TextDisplayName {
			// Falls back from alt text to title, treating null and empty alike, and yields
			// "(Untitled)" when both are blank.
			get {
				if (AltText != null && AltText != String.Empty)
					return AltText;

				if (Title != null && Title != String.Empty)
					return Title;

				return "(Untitled)";
			}
		}

		public AreaAttributes(Shape shape) { _shape = shape; }

		public AreaAttributes(HtmlNode element, Shape shape) : this(shape) 
		{
			// Shape and coords are skipped because SetNamedAttribute throws for them; the shape
			// passed in already carries them. Values are HTML-decoded before being stored.
			foreach (HtmlAttribute attr in element.Attributes)
				if (attr.Name.ToLower() != "shape" && attr.Name.ToLower() != "coords")
					SetNamedAttribute(attr.Name, HttpUtility.HtmlDecode(attr.Value));
		}

		public override bool SupportsEvent(string eventName) 
		{
			eventName = eventName.ToLower();
			return (eventName == "onblur" || eventName == "onfocus" || base.SupportsEvent(eventName));
		}

		public override void SetNamedAttribute(string name, string val)
		{
			name = name.ToLower();
			string valLower = val.Trim().ToLower();
			if (name == "shape" || name == "coords")
				throw new NotSupportedException("Use the Shape property to set shape and coords together.");
			else	if (name == "href")
				_href = val;
			else if (name == "nohref")
				_href = null;
			else if (name == "alt")
				_altText = val;
			else if (name == "accesskey") {
				// Only the first character is kept, and only if it is above the space character;
				// otherwise the previous key stays.
				if (val.Length > 0 && IsValidAccessKey(val[0]))
					_accessKey = val[0];
			} else if (name == "tabindex") {
				// Text that is not an integer or is out of range, such as "abc" or "99999999999",
				// leaves the previous tab index in place.
				if (Attributes.IsInt(valLower))
					_tabIndex = Convert.ToInt32(valLower);
			} else if (SupportsEvent(name))
				EventHandlers[name] = val;
			else
				base.SetNamedAttribute(name, val);
		}

		public override string ToString()
		{
			string s = base.ToString();
			if (_shape != null) {
				s += Attributes.BuildAttributeIfNotNull("shape", _shape.AreaTagShapeName);
				s += Attributes.BuildAttributeIfNotNull("coords", _shape.AreaTagCoords);
			} else {
				s += " shape=\"default\"";
			}
			if (_accessKey != '\0') 
				s += Attributes.BuildAttributeIfNotNull("accesskey", _accessKey.ToString());
			// A zero tab index is written unless the settings ask for zeros to be omitted.
			if (_tabIndex != 0 || !MainForm.Settings._omitZeroTabIndexes)
				s += Attributes.BuildAttributeIfNotNull("tabindex", _tabIndex.ToString());
			if (_href != null)
				s += Attributes.BuildAttributeIfNotNull("href", _href);
			else
				s += " nohref";

			// A missing alt text is stored as empty here, so every output carries an alt
			// attribute.
			if (_altText == null)
				_altText = "";
			s += Attributes.BuildAttributeIfNotNull("alt", _altText);
			
			return s.Trim();
		}

		public static bool IsValidAccessKey(char ch)
		{	return ch > 32;	}

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares its Shape and the base class's
		/// event-handler and unknown-attribute tables with the original.
		/// </summary>
		public object Clone()
		{	return MemberwiseClone();	}
		#endregion
	}
}
