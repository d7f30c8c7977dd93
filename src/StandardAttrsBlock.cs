/*
 * A user control for editing an element's core attributes (ID, title, CSS class and style) and its
 * language and text direction. On Load it fills the language combo box with every named culture as
 * "DisplayName [code]" and records each code's description in a lookup table. Populate copies an
 * Attributes object into the controls and uses that table to show a stored code as its listed
 * description. ValidateFields checks the ID and language text, and ApplyChanges writes the
 * controls back, turning empty text into null and listed descriptions back into bare codes.
 */
namespace Imogen
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Globalization;

	public enum TextDirection
	{
		Default,
		LeftToRight,
		RightToLeft
	}

	public class StandardAttrsBlock : System.Windows.Forms.UserControl
	{
		const string MSG_INVALID_LANGUAGE = "The language code, if present, must be a sequence of " +
			"tags (up to eight letters long) separated by hyphens.";

		private System.Windows.Forms.GroupBox grpI18n;
		private System.Windows.Forms.Label lblDirection;
		private System.Windows.Forms.Label lblLang;
		private System.Windows.Forms.Panel pnlDir;
		private System.Windows.Forms.RadioButton radDirRtl;
		private System.Windows.Forms.RadioButton radDirDefault;
		private System.Windows.Forms.RadioButton radDirLtr;
		private System.Windows.Forms.GroupBox grpCore;
		private System.Windows.Forms.TextBox txtTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.TextBox txtStyle;
		private System.Windows.Forms.Label lblStyle;
		private System.Windows.Forms.TextBox txtId;
		private System.Windows.Forms.Label lblId;
		private System.Windows.Forms.TextBox txtClass;
		private System.Windows.Forms.Label lblClass;
		private System.Windows.Forms.ComboBox cmbLang;
		private System.Windows.Forms.HelpProvider help;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Maps each culture code to the "DisplayName [code]" string added to the combo box, so
		/// Populate can show a stored code as its description.
		/// </summary>
		private Hashtable _fullStringsForLangCodes = new Hashtable();

		public StandardAttrsBlock()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpI18n = new System.Windows.Forms.GroupBox();
			this.lblDirection = new System.Windows.Forms.Label();
			this.lblLang = new System.Windows.Forms.Label();
			this.pnlDir = new System.Windows.Forms.Panel();
			this.radDirRtl = new System.Windows.Forms.RadioButton();
			this.radDirDefault = new System.Windows.Forms.RadioButton();
			this.radDirLtr = new System.Windows.Forms.RadioButton();
			this.cmbLang = new System.Windows.Forms.ComboBox();
			this.grpCore = new System.Windows.Forms.GroupBox();
			this.txtTitle = new System.Windows.Forms.TextBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.txtStyle = new System.Windows.Forms.TextBox();
			this.lblStyle = new System.Windows.Forms.Label();
			this.txtId = new System.Windows.Forms.TextBox();
			this.lblId = new System.Windows.Forms.Label();
			this.txtClass = new System.Windows.Forms.TextBox();
			this.lblClass = new System.Windows.Forms.Label();
			this.help = new System.Windows.Forms.HelpProvider();
			this.grpI18n.SuspendLayout();
			this.pnlDir.SuspendLayout();
			this.grpCore.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpI18n
			// 
			this.grpI18n.Controls.Add(this.lblDirection);
			this.grpI18n.Controls.Add(this.lblLang);
			this.grpI18n.Controls.Add(this.pnlDir);
			this.grpI18n.Controls.Add(this.cmbLang);
			this.grpI18n.ForeColor = System.Drawing.Color.Blue;
			this.grpI18n.Location = new System.Drawing.Point(0, 144);
			this.grpI18n.Name = "grpI18n";
			this.grpI18n.Size = new System.Drawing.Size(320, 88);
			this.grpI18n.TabIndex = 1;
			this.grpI18n.TabStop = false;
			this.grpI18n.Text = "Internationalisation";
			// 
			// lblDirection
			// 
			this.lblDirection.AutoSize = true;
			this.lblDirection.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblDirection.Location = new System.Drawing.Point(16, 56);
			this.lblDirection.Name = "lblDirection";
			this.lblDirection.Size = new System.Drawing.Size(49, 16);
			this.lblDirection.TabIndex = 2;
			this.lblDirection.Text = "Direction";
			// 
			// lblLang
			// 
			this.lblLang.AutoSize = true;
			this.lblLang.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblLang.Location = new System.Drawing.Point(16, 24);
			this.lblLang.Name = "lblLang";
			this.lblLang.Size = new System.Drawing.Size(55, 16);
			this.lblLang.TabIndex = 0;
			this.lblLang.Text = "Lang&uage";
			// 
			// pnlDir
			// 
			this.pnlDir.Controls.Add(this.radDirRtl);
			this.pnlDir.Controls.Add(this.radDirDefault);
			this.pnlDir.Controls.Add(this.radDirLtr);
			this.pnlDir.Location = new System.Drawing.Point(88, 56);
			this.pnlDir.Name = "pnlDir";
			this.pnlDir.Size = new System.Drawing.Size(224, 20);
			this.pnlDir.TabIndex = 3;
			// 
			// radDirRtl
			// 
			this.radDirRtl.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radDirRtl.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.radDirRtl, "Specifies that text in this element should be rendered right-to-left.");
			this.radDirRtl.Location = new System.Drawing.Point(144, 0);
			this.radDirRtl.Name = "radDirRtl";
			this.help.SetShowHelp(this.radDirRtl, true);
			this.radDirRtl.Size = new System.Drawing.Size(80, 16);
			this.radDirRtl.TabIndex = 2;
			this.radDirRtl.Text = "&Right to left";
			// 
			// radDirDefault
			// 
			this.radDirDefault.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radDirDefault.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.radDirDefault, "Specifies that the text direction of this element is the same as that of its con" +
				"taining element.");
			this.radDirDefault.Location = new System.Drawing.Point(0, 0);
			this.radDirDefault.Name = "radDirDefault";
			this.help.SetShowHelp(this.radDirDefault, true);
			this.radDirDefault.Size = new System.Drawing.Size(56, 16);
			this.radDirDefault.TabIndex = 0;
			this.radDirDefault.Text = "&Default";
			// 
			// radDirLtr
			// 
			this.radDirLtr.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radDirLtr.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.radDirLtr, "Specifies that text in this element should be rendered left-to-right.");
			this.radDirLtr.Location = new System.Drawing.Point(62, 0);
			this.radDirLtr.Name = "radDirLtr";
			this.help.SetShowHelp(this.radDirLtr, true);
			this.radDirLtr.Size = new System.Drawing.Size(80, 16);
			this.radDirLtr.TabIndex = 1;
			this.radDirLtr.Text = "&Left to right";
			// 
			// cmbLang
			// 
			this.help.SetHelpString(this.cmbLang, "Specifies the language of this element\'s content and attribute values.");
			this.cmbLang.Location = new System.Drawing.Point(88, 24);
			this.cmbLang.Name = "cmbLang";
			this.help.SetShowHelp(this.cmbLang, true);
			this.cmbLang.Size = new System.Drawing.Size(216, 21);
			this.cmbLang.Sorted = true;
			this.cmbLang.TabIndex = 1;
			// 
			// grpCore
			// 
			this.grpCore.Controls.Add(this.txtTitle);
			this.grpCore.Controls.Add(this.lblTitle);
			this.grpCore.Controls.Add(this.txtStyle);
			this.grpCore.Controls.Add(this.lblStyle);
			this.grpCore.Controls.Add(this.txtId);
			this.grpCore.Controls.Add(this.lblId);
			this.grpCore.Controls.Add(this.txtClass);
			this.grpCore.Controls.Add(this.lblClass);
			this.grpCore.ForeColor = System.Drawing.Color.Blue;
			this.grpCore.Location = new System.Drawing.Point(0, 0);
			this.grpCore.Name = "grpCore";
			this.grpCore.Size = new System.Drawing.Size(320, 136);
			this.grpCore.TabIndex = 0;
			this.grpCore.TabStop = false;
			this.grpCore.Text = "Core Attributes";
			// 
			// txtTitle
			// 
			this.txtTitle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtTitle, "Specifies advisory information about the element, such as a text description.");
			this.txtTitle.Location = new System.Drawing.Point(88, 48);
			this.txtTitle.Name = "txtTitle";
			this.help.SetShowHelp(this.txtTitle, true);
			this.txtTitle.Size = new System.Drawing.Size(216, 20);
			this.txtTitle.TabIndex = 3;
			this.txtTitle.Text = "";
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTitle.Location = new System.Drawing.Point(16, 48);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(26, 16);
			this.lblTitle.TabIndex = 2;
			this.lblTitle.Text = "&Title";
			// 
			// txtStyle
			// 
			this.txtStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtStyle, "Specifies one or more CSS (Cascading Style Sheets) styles.  These control the vi" +
				"sual formatting of the element.");
			this.txtStyle.Location = new System.Drawing.Point(88, 96);
			this.txtStyle.Name = "txtStyle";
			this.help.SetShowHelp(this.txtStyle, true);
			this.txtStyle.Size = new System.Drawing.Size(216, 20);
			this.txtStyle.TabIndex = 7;
			this.txtStyle.Text = "";
			// 
			// lblStyle
			// 
			this.lblStyle.AutoSize = true;
			this.lblStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblStyle.Location = new System.Drawing.Point(16, 96);
			this.lblStyle.Name = "lblStyle";
			this.lblStyle.Size = new System.Drawing.Size(54, 16);
			this.lblStyle.TabIndex = 6;
			this.lblStyle.Text = "CSS st&yle";
			// 
			// txtId
			// 
			this.txtId.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtId, "Specifies a unique identifier for the element. This enables scripts on the Web " +
				"page to access and manipulate the element.");
			this.txtId.Location = new System.Drawing.Point(88, 24);
			this.txtId.Name = "txtId";
			this.help.SetShowHelp(this.txtId, true);
			this.txtId.Size = new System.Drawing.Size(216, 20);
			this.txtId.TabIndex = 1;
			this.txtId.Text = "";
			// 
			// lblId
			// 
			this.lblId.AutoSize = true;
			this.lblId.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblId.Location = new System.Drawing.Point(16, 24);
			this.lblId.Name = "lblId";
			this.lblId.Size = new System.Drawing.Size(54, 16);
			this.lblId.TabIndex = 0;
			this.lblId.Text = "Unique &ID";
			// 
			// txtClass
			// 
			this.txtClass.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtClass, "Specifies one or more CSS (Cascading Style Sheets) class names.  These control " +
				"the visual formatting of the element, based on the associated style sheet.");
			this.txtClass.Location = new System.Drawing.Point(88, 72);
			this.txtClass.Name = "txtClass";
			this.help.SetShowHelp(this.txtClass, true);
			this.txtClass.Size = new System.Drawing.Size(216, 20);
			this.txtClass.TabIndex = 5;
			this.txtClass.Text = "";
			// 
			// lblClass
			// 
			this.lblClass.AutoSize = true;
			this.lblClass.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblClass.Location = new System.Drawing.Point(16, 72);
			this.lblClass.Name = "lblClass";
			this.lblClass.Size = new System.Drawing.Size(56, 16);
			this.lblClass.TabIndex = 4;
			this.lblClass.Text = "CSS &class";
			// 
			// StandardAttrsBlock
			// 
			this.Controls.Add(this.grpI18n);
			this.Controls.Add(this.grpCore);
			this.Name = "StandardAttrsBlock";
			this.Size = new System.Drawing.Size(336, 248);
			this.Load += new System.EventHandler(this.StandardAttrsBlock_Load);
			this.grpI18n.ResumeLayout(false);
			this.pnlDir.ResumeLayout(false);
			this.grpCore.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Only ASCII letters count, so accented and other Unicode letters fail.
		/// </summary>
		private static bool IsAlpha(char ch) => (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');

		/// <summary>
		/// Needs a letter first, then only letters, digits, hyphens, underscores, colons or full
		/// stops; "map1_a" passes, "1map" fails the first check and "a b" fails on the space.
		/// </summary>
		public static bool IsValidIdOrName(string token, bool isName, out string problem)
		{
			string tokenName = isName ? "name" : "ID";

			problem = null;
			if(!IsAlpha(token[0]))
				problem = "The first character of the " + tokenName + " must be an alphabetic letter.";
			else
			{
				for(int i = 1; i < token.Length; ++i)
				{
					char ch = token[i];
					if(!IsAlpha(ch) && (ch < '0' || ch > '9') && ch != '-' && ch != '_' && ch != ':' && ch != '.')
					{
						problem = "Every character in the " + tokenName + " must be a letter, number, hyphen (-), " +
							"underscore (_), colon (:), or full stop (.).";
						break;
					}
				}
			}

			return (problem == null);
		}

		/// <summary>
		/// Checks only the shape: no empty tag, so no leading, trailing or doubled hyphen, and each
		/// tag at most eight ASCII letters; "en-GB" passes, "en--GB" fails the first test, "en-123"
		/// fails on digits and "abcdefghi" on length.
		/// </summary>
		public static bool IsValidRfc1766Language(string code, out string problem)
		{
			// Broadly, the syntax is mechanical and requires just that a language
			// tag, which consists of tags of a maximum of eight letters separated
			// by hyphens
			problem = null;
			if(code.IndexOf("--") != -1 || code.StartsWith("-") || code.EndsWith("-"))
				problem = MSG_INVALID_LANGUAGE;
			else
			{
				string[] tags = code.Split('-');
				for(int i = 0; i < tags.Length; ++i)
				{
					if(tags[i].Length > 8)
					{
						problem = MSG_INVALID_LANGUAGE;
						break;
					}

					// check just the tags are made up of alphabetic sequences
					for(int j = 0; j < tags[i].Length; ++j)
						if(!IsAlpha(tags[i][j]))
						{
							problem = MSG_INVALID_LANGUAGE;
							break;
						}
				}
			}

			return (problem == null);
		}

		/// <summary>
		/// Reports only the first problem, ID before language; text equal to a listed description
		/// skips the syntax check, since the spaces and brackets in it would fail.
		/// </summary>
		public bool ValidateFields(out string problem)
		{
			problem = null;
			string problemDetail = null;
			MainForm.StripSpacesFromTextBoxes(this);

			// validate the ID field, if present
			if(txtId.Text.Length > 0 && !IsValidIdOrName(txtId.Text, false, out problemDetail))
				problem = problemDetail;

			// and the language field
			else if(cmbLang.Text.Length > 0 && !cmbLang.Items.Contains(cmbLang.Text) && !IsValidRfc1766Language(cmbLang.Text, out problemDetail))
				problem = problemDetail;

			return (problem == null);
		}

		private void StandardAttrsBlock_Load(object sender, System.EventArgs e)
		{
			// be default, select the simple 'Default' text direction
			radDirDefault.Checked = true;

			// populate the langauges combobox with all the culture infos,
			// except for the invariant one
			foreach(CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
			{
				// The invariant culture has an empty name, so it is skipped.
				if(culture.Name == "")
					continue;
				string descrip = culture.DisplayName + " [" + culture.Name + "]";
				cmbLang.Items.Add(descrip);
				_fullStringsForLangCodes[culture.Name] = descrip;
			}
		}

		/// <summary>
		/// Returns the text between the last '[' and the last ']'; for "French [fr]" start is 8 and
		/// end is 9, so Substring(8, 2) gives "fr".
		/// </summary>
		private string ExtractLanguageCodeFromDescrip(string s)
		{
			int start = s.LastIndexOf("[") + 1;
			int end = s.LastIndexOf("]") - 1;
			return s.Substring(start, end - start + 1);
		}

		/// <summary>
		/// Only the exact empty string becomes null; null comes back unchanged.
		/// </summary>
		public static string NullIfEmpty(string s)
		{
			return ((s != String.Empty) ? s : null);
		}

		/// <summary>
		/// Language text matching no listed description is stored as typed; only ValidateFields
		/// checks its syntax.
		/// </summary>
		public void ApplyChanges(Attributes attrs)
		{
			attrs.Id = NullIfEmpty(txtId.Text);
			attrs.Title = NullIfEmpty(txtTitle.Text);
			attrs.CssClass = NullIfEmpty(txtClass.Text);
			attrs.CssStyle = NullIfEmpty(txtStyle.Text);

			// if the language code is in our list, then extract the language
			// string from the [xx] at the end of hte descripter
			if(cmbLang.Items.Contains(cmbLang.Text))
				attrs.LanguageCode = ExtractLanguageCodeFromDescrip(cmbLang.Text);
			else
				attrs.LanguageCode = NullIfEmpty(cmbLang.Text);

			// work out the text direction from the radio buttons
			attrs.TextDirection = TextDirection.Default;
			if(radDirLtr.Checked)
				attrs.TextDirection = TextDirection.LeftToRight;
			else if(radDirRtl.Checked)
				attrs.TextDirection = TextDirection.RightToLeft;
		}

		public void Populate(Attributes attrs)
		{
			// copy in the text items
			txtId.Text = attrs.Id;
			txtTitle.Text = attrs.Title;
			txtClass.Text = attrs.CssClass;
			txtStyle.Text = attrs.CssStyle;

			// select the appropriate radio button for the text direction
			radDirDefault.Checked = true;
			// Default is checked first so it stays selected when neither explicit direction
			// applies; checking either other button clears it, while setting one false changes
			// nothing.
			radDirLtr.Checked = (attrs.TextDirection == TextDirection.LeftToRight);
			radDirRtl.Checked = (attrs.TextDirection == TextDirection.RightToLeft);

			// A code missing from the table, or looked up before Load filled it, is shown as the
			// raw code.
			if(attrs.LanguageCode != null && _fullStringsForLangCodes.ContainsKey(attrs.LanguageCode))
				// the item is in the language list, so lookup the full string we created earlier
				cmbLang.Text = (string)_fullStringsForLangCodes[attrs.LanguageCode];
			else
				cmbLang.Text = attrs.LanguageCode;
		}
	}
}
