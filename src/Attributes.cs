/*
 * Stores the common HTML attributes of an element (id, name, title, class, style, lang, dir, event
 * handlers and any others) and writes them back as attribute text. Input arrives through
 * SetNamedAttribute, which lowercases names, validates some values and files each into a field or
 * one of two hashtables. ToString and the static quoting helpers produce the output, and
 * subclasses override both to add their own attributes.
 */
using System;
using System.Collections;
using System.Web;

namespace Imogen
{
	public class Attributes
	{
		private const string HTML_DOUBLE_QUOTE_ENTITY = "&quot;";

		private string _id, _name, _title, _cssClass, _cssStyle, _language;
		private TextDirection _direction = TextDirection.Default;
		/// <summary>
		/// Keyed by lowercased attribute name; a repeated name overwrites the earlier value.
		/// </summary>
		private Hashtable _eventHandlers = new Hashtable();
		private Hashtable _unknownAttrs = new Hashtable();

		// The events supported by every element except <base>, <basefont>, <head> <html>, <meta>, <param>, <script>, <style>, and <title>
		private static readonly string[] SUPPORTED_EVENTS = {
  		"onclick",
  		"ondblclick",
  		"onfocus",
  		"onkeydown",
			"onkeypress",
			"onkeyup",
  		"onmousedown",
  		"onmousemove",
  		"onmouseout",
  		"onmouseover",
  		"onmouseup"
      };

		public TextDirection TextDirection  {
			get { return _direction; }
			set { _direction = value; }
		}
		
		public string Id  {
			get { return _id; }
			set { _id = value; }
		}

		public string Name  {
			get { return _name; }
			set { _name = value; }
		}

		public string Title  {
			get { return _title; }
			set { _title = value; }
		}

		public string CssClass  {
			get { return _cssClass; }
			set { _cssClass = value; }
		}

		public string CssStyle  {
			get { return _cssStyle; }
			set { _cssStyle = value; }
		}

		public string LanguageCode  {
			get { return _language; }
			set { _language = value; }
		}

		public Hashtable EventHandlers  {
			get { return _eventHandlers; }
		}

		public Hashtable UnknownAttributes  {
			// Returns a copy of the table, so changes to the result do not reach the stored
			// unknown attributes; EventHandlers, by contrast, exposes the live table.
			get { return (Hashtable) _unknownAttrs.Clone(); }
		}

		public Attributes() 
		{
		}

		public Attributes(HtmlAgilityPack.HtmlNode element)
			: this()
		{
			foreach (HtmlAgilityPack.HtmlAttribute attr in element.Attributes)
				SetNamedAttribute(attr.Name, HttpUtility.HtmlDecode(attr.Value));
		}

		/// <summary>
		/// val must not be null, since it is trimmed before the name is examined. Invalid id, name
		/// or lang values are ignored and the earlier value is kept, while any dir other than ltr
		/// or rtl resets the direction to Default.
		/// </summary>
		public virtual void SetNamedAttribute(string name, string val)
		{
			name = name.ToLower();
			string valLower = val.Trim().ToLower();
			if (name == "dir") {
				if (valLower == "ltr")
					_direction = TextDirection.LeftToRight;
				else if (valLower == "rtl") 
					_direction = TextDirection.RightToLeft;
				else
					_direction = TextDirection.Default;
			} else if (name == "id") {
				string reason;
				if (StandardAttrsBlock.IsValidIdOrName(val, false, out reason))
					_id = val;
			} else if (name == "name") {
				string reason;
				if (StandardAttrsBlock.IsValidIdOrName(val, true, out reason))
					_name = val;
			} else if (name == "title") {
				_title = val;
			} else if (name == "class") {
				_cssClass = val;
			} else if (name == "style") {
				_cssStyle = val;
			} else if (name == "lang") {
				string reason;
				if (StandardAttrsBlock.IsValidRfc1766Language(val.Trim(), out reason))
					_language = val.Trim();
			} else if (SupportsEvent(name)) {
				_eventHandlers[name] = val;
			} else {
				_unknownAttrs[name] = val;
			}
		}

		/// <summary>
		/// Treats any exception from the conversion as "not an integer", so text that overflows an
		/// Int32 also returns false.
		/// </summary>
		public static bool IsInt(string s) 
		{
			try {
				Convert.ToInt32(s);
				return true;
			} catch {
				return false;
			}
		}

		public virtual bool SupportsEvent(string eventName) 
		{
			eventName = eventName.ToLower();
			foreach (string e in SUPPORTED_EVENTS) {
				if (e == eventName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returning null lets callers append the result unconditionally, since concatenating null
		/// adds nothing.
		/// </summary>
		protected static string BuildAttributeIfNotNull(string attrName, string attrValue)
		{
			if (attrValue == null)
				return null;
			return " " + attrName + "=" + QuoteValue(attrValue);
		}

		/// <summary>
		/// The double quotes restored after encoding decide the delimiter. A value with none is
		/// wrapped in double quotes, one with only double quotes goes in single quotes (as in 'say
		/// "hi"'), and one with both has its double quotes turned back into &amp;quot; inside
		/// double quotes.
		/// </summary>
		public static string QuoteValue(string attrValue)
		{
			attrValue = HttpUtility.HtmlEncode(attrValue);
			attrValue = attrValue.Replace(HTML_DOUBLE_QUOTE_ENTITY, "\"");

			bool containsSingle = !(attrValue.IndexOf("'") == -1);
			bool containsDouble = !(attrValue.IndexOf("\"") == -1);
			
			// No quotes?  Use double
			if (containsDouble == false)
				return "\"" + attrValue + "\"";
			// Value has only doubles? Use single quotes
			else if (containsSingle == false)
				return "'" + attrValue + "'";
			
			return "\"" + attrValue.Replace("\"", HTML_DOUBLE_QUOTE_ENTITY) + "\"";
		}

		public override string ToString()
		{
			string s = String.Empty;
			s += BuildAttributeIfNotNull("id", _id);
			s += BuildAttributeIfNotNull("title", _title);
			s += BuildAttributeIfNotNull("class", _cssClass);
			s += BuildAttributeIfNotNull("style", _cssStyle);
			s += BuildAttributeIfNotNull("lang", _language);

			// Area elements leave name out of their output.
			if (!(this is AreaAttributes))
				s += BuildAttributeIfNotNull("name", _name);
			
			if (_direction == TextDirection.LeftToRight)
				s += " dir=\"ltr\"";
			else if (_direction == TextDirection.RightToLeft)
				s += " dir=\"rtl\"";

			foreach (string key in _eventHandlers.Keys) 
				s += BuildAttributeIfNotNull(key, (string) _eventHandlers[key]);

			foreach (string key in _unknownAttrs.Keys)
				s += BuildAttributeIfNotNull(key, (string) _unknownAttrs[key]);

			// Each built attribute starts with a space, so trimming removes only the leading one.
			return s.Trim();
		}
	}
}
