/*
 * Shows a modal dialog for editing two HTML page templates: the page for the open image map and
 * the default template stored in HtmlGenerator.PageTemplate. The constructor stores the incoming
 * HTML and whether a file is open, and Load fills both text boxes. OK checks for placeholders,
 * writes the default template back, updates _currentHtml and the word-wrap setting, and clears
 * _cancelled. After the dialog closes, the caller reads Cancelled or ChangesMade and CurrentHtml.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Imogen
{
	public class PagePropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblPlaceholders;
		private System.Windows.Forms.Button btnReset;
		private System.Windows.Forms.TabControl tabctl;
		private System.Windows.Forms.TabPage tabpgCurrent;
		private System.Windows.Forms.TabPage tabpgDefault;
		private System.Windows.Forms.TextBox txtCurrentHtml;
		private System.Windows.Forms.TextBox txtDefaultHtml;
		private System.Windows.Forms.Label lblDefault;
		private System.Windows.Forms.GroupBox grpInfo;
		private System.Windows.Forms.CheckBox chkWordWrap;
		private System.Windows.Forms.HelpProvider help;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		bool _fileOpen = false;
		/// <summary>
		/// Starts true, so closing by Cancel, Escape or the title bar reports a cancellation. Only
		/// btnOk_Click clears it.
		/// </summary>
		bool _cancelled = true;
		/// <summary>
		/// Null means the open map uses the default template. Load then shows the template, and OK
		/// stores null again when the text equals the template.
		/// </summary>
		string _currentHtml = null;

		public PagePropertiesForm(string currentHtml, bool fileOpen)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_fileOpen = fileOpen;
			_currentHtml = currentHtml;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PagePropertiesForm));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.lblPlaceholders = new System.Windows.Forms.Label();
			this.lblInfo = new System.Windows.Forms.Label();
			this.btnReset = new System.Windows.Forms.Button();
			this.txtCurrentHtml = new System.Windows.Forms.TextBox();
			this.tabctl = new System.Windows.Forms.TabControl();
			this.tabpgCurrent = new System.Windows.Forms.TabPage();
			this.tabpgDefault = new System.Windows.Forms.TabPage();
			this.lblDefault = new System.Windows.Forms.Label();
			this.txtDefaultHtml = new System.Windows.Forms.TextBox();
			this.grpInfo = new System.Windows.Forms.GroupBox();
			this.chkWordWrap = new System.Windows.Forms.CheckBox();
			this.help = new System.Windows.Forms.HelpProvider();
			this.tabctl.SuspendLayout();
			this.tabpgCurrent.SuspendLayout();
			this.tabpgDefault.SuspendLayout();
			this.grpInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnCancel, "Closes this window without saving any changes you have made.");
			this.btnCancel.Location = new System.Drawing.Point(304, 448);
			this.btnCancel.Name = "btnCancel";
			this.help.SetShowHelp(this.btnCancel, true);
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnOk, "Closes this window and saves any changes you have made.");
			this.btnOk.Location = new System.Drawing.Point(216, 448);
			this.btnOk.Name = "btnOk";
			this.help.SetShowHelp(this.btnOk, true);
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// lblPlaceholders
			// 
			this.lblPlaceholders.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblPlaceholders.Location = new System.Drawing.Point(16, 40);
			this.lblPlaceholders.Name = "lblPlaceholders";
			this.lblPlaceholders.Size = new System.Drawing.Size(352, 48);
			this.lblPlaceholders.TabIndex = 1;
			this.lblPlaceholders.Text = "<information about placeholders>";
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblInfo.Location = new System.Drawing.Point(16, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(325, 17);
			this.lblInfo.TabIndex = 0;
			this.lblInfo.Text = "Type the HTML code that describes the layout of the Web page.";
			// 
			// btnReset
			// 
			this.btnReset.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnReset, "Restores the default HTML code for a minimal Web page containing an image map.");
			this.btnReset.Location = new System.Drawing.Point(288, 8);
			this.btnReset.Name = "btnReset";
			this.help.SetShowHelp(this.btnReset, true);
			this.btnReset.Size = new System.Drawing.Size(72, 24);
			this.btnReset.TabIndex = 2;
			this.btnReset.Text = "&Reset";
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			// 
			// txtCurrentHtml
			// 
			this.txtCurrentHtml.AcceptsReturn = true;
			this.txtCurrentHtml.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtCurrentHtml.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtCurrentHtml, "Specifies the HTML code for the Web page containing the current image map.  If you" +
				" are creating a new image map based on an image file, this will be the same as th" +
				"e HTML code on the Default Page tab until you make any changes.");
			this.txtCurrentHtml.Location = new System.Drawing.Point(8, 8);
			this.txtCurrentHtml.Multiline = true;
			this.txtCurrentHtml.Name = "txtCurrentHtml";
			this.txtCurrentHtml.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.help.SetShowHelp(this.txtCurrentHtml, true);
			this.txtCurrentHtml.Size = new System.Drawing.Size(352, 288);
			this.txtCurrentHtml.TabIndex = 0;
			this.txtCurrentHtml.Text = "";
			this.txtCurrentHtml.WordWrap = false;
			// 
			// tabctl
			// 
			this.tabctl.Controls.Add(this.tabpgCurrent);
			this.tabctl.Controls.Add(this.tabpgDefault);
			this.tabctl.Location = new System.Drawing.Point(8, 112);
			this.tabctl.Name = "tabctl";
			this.tabctl.SelectedIndex = 0;
			this.tabctl.Size = new System.Drawing.Size(376, 328);
			this.tabctl.TabIndex = 1;
			// 
			// tabpgCurrent
			// 
			this.tabpgCurrent.Controls.Add(this.txtCurrentHtml);
			this.tabpgCurrent.Location = new System.Drawing.Point(4, 22);
			this.tabpgCurrent.Name = "tabpgCurrent";
			this.tabpgCurrent.Size = new System.Drawing.Size(368, 302);
			this.tabpgCurrent.TabIndex = 0;
			this.tabpgCurrent.Text = "Current Page";
			// 
			// tabpgDefault
			// 
			this.tabpgDefault.Controls.Add(this.lblDefault);
			this.tabpgDefault.Controls.Add(this.txtDefaultHtml);
			this.tabpgDefault.Controls.Add(this.btnReset);
			this.tabpgDefault.Location = new System.Drawing.Point(4, 22);
			this.tabpgDefault.Name = "tabpgDefault";
			this.tabpgDefault.Size = new System.Drawing.Size(368, 302);
			this.tabpgDefault.TabIndex = 1;
			this.tabpgDefault.Text = "Default Page";
			// 
			// lblDefault
			// 
			this.lblDefault.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblDefault.Location = new System.Drawing.Point(8, 8);
			this.lblDefault.Name = "lblDefault";
			this.lblDefault.Size = new System.Drawing.Size(248, 32);
			this.lblDefault.TabIndex = 0;
			this.lblDefault.Text = "This &HTML code will be used when you save a new image map based on an image file" +
				".";
			// 
			// txtDefaultHtml
			// 
			this.txtDefaultHtml.AcceptsReturn = true;
			this.txtDefaultHtml.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtDefaultHtml.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtDefaultHtml, "Specifies the HTML code for newly created Web pages.  This code is used when you s" +
				"ave a new Web page based on an existing image.");
			this.txtDefaultHtml.Location = new System.Drawing.Point(8, 48);
			this.txtDefaultHtml.Multiline = true;
			this.txtDefaultHtml.Name = "txtDefaultHtml";
			this.txtDefaultHtml.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.help.SetShowHelp(this.txtDefaultHtml, true);
			this.txtDefaultHtml.Size = new System.Drawing.Size(352, 248);
			this.txtDefaultHtml.TabIndex = 1;
			this.txtDefaultHtml.Text = "";
			this.txtDefaultHtml.WordWrap = false;
			// 
			// grpInfo
			// 
			this.grpInfo.Controls.Add(this.lblInfo);
			this.grpInfo.Controls.Add(this.lblPlaceholders);
			this.grpInfo.Location = new System.Drawing.Point(8, 8);
			this.grpInfo.Name = "grpInfo";
			this.grpInfo.Size = new System.Drawing.Size(376, 96);
			this.grpInfo.TabIndex = 0;
			this.grpInfo.TabStop = false;
			// 
			// chkWordWrap
			// 
			this.chkWordWrap.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkWordWrap.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.chkWordWrap, @"If this box is checked, the HTML code wraps across lines so that you do not need to scroll horizontally.  If it is not checked, the HTML code scrolls in both directions so that you can see where each new line begins.");
			this.chkWordWrap.Location = new System.Drawing.Point(16, 452);
			this.chkWordWrap.Name = "chkWordWrap";
			this.help.SetShowHelp(this.chkWordWrap, true);
			this.chkWordWrap.Size = new System.Drawing.Size(80, 16);
			this.chkWordWrap.TabIndex = 4;
			this.chkWordWrap.Text = "&Word wrap";
			this.chkWordWrap.CheckedChanged += new System.EventHandler(this.chkWordWrap_CheckedChanged);
			// 
			// PagePropertiesForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 480);
			this.Controls.Add(this.chkWordWrap);
			this.Controls.Add(this.grpInfo);
			this.Controls.Add(this.tabctl);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PagePropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web Page Properties";
			this.Load += new System.EventHandler(this.PagePropertiesForm_Load);
			this.tabctl.ResumeLayout(false);
			this.tabpgCurrent.ResumeLayout(false);
			this.tabpgDefault.ResumeLayout(false);
			this.grpInfo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public bool Cancelled
		{
			get { return _cancelled; }
		}

		/// <summary>
		/// This is the inverse of Cancelled, so it is true after OK even if nothing was edited.
		/// </summary>
		public bool ChangesMade
		{
			get { return !_cancelled; }
		}

		public string CurrentHtml
		{
			get { return _currentHtml; }
			set { _currentHtml = value; }
		}

		private void PagePropertiesForm_Load(object sender, System.EventArgs e)
		{
			chkWordWrap.Checked = MainForm.Settings._wordWrapHtml;

			// Set the text of the default page tab to whatever we get from HtmlGenerator
			txtDefaultHtml.Text = HtmlGenerator.PageTemplate;

			// Set the text of the current page tab to _currentHtml, which is set by the constructor
			txtCurrentHtml.Text = _currentHtml;

			// Fill in lblPlaceholders with info on what represents what.
			string MapPlaceholder = "%map%";
			string ImagePlaceholder = "%image%";
			string TextPlaceholder = "%text%";
			lblPlaceholders.Text = "Insert " +MapPlaceholder +" where you want the image map to appear and " +ImagePlaceholder +" where you want the associated image to appear.  To include an alternative set of text-based links, insert " +TextPlaceholder +".";

			// When no file is open, the current box becomes read-only and shows a notice. OK then
			// skips validating it and never copies it into _currentHtml.
			if (_fileOpen)
			{
				// If they have a file open, default to the current page tab.
				//  If they're saving a new file, the current page is the same as the default, so it doesn't matter.
				if (_currentHtml == null)
				{
					// Well, there's not currently an HTML document associated with this image map, so create one.  (By default, it will be the same as DefaultHtml.)
					txtCurrentHtml.Text = HtmlGenerator.PageTemplate;
					// This runs only when a file is open but has no page of its own.
					txtCurrentHtml.Select();
				}
			}
			else
			{
				// No file is open, so you can't modify the current page.
				txtCurrentHtml.ReadOnly = true;
				txtCurrentHtml.Font = this.Font;
				txtCurrentHtml.Text = "(No file is currently open.)";
				tabctl.SelectedTab = tabpgDefault;
				txtDefaultHtml.Select();
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Make sure the current and default texts both have placeholders (or, if they're read-only, it doesn't matter)

			string message = null;
			// The two arrays are parallel: labels[i] is the tab caption that prefixes the warning
			// for controls[i].
			TextBox[] controls = new TextBox[] {txtCurrentHtml, txtDefaultHtml};
			string[] labels = new string[] {tabpgCurrent.Text, tabpgDefault.Text};

			for (int i = 0; i <controls.Length; i++)
			{
				if (!(controls[i].ReadOnly))
				{
					// The message is reset on each pass so a warning about the first box is not
					// shown again for the second.
					message = null;
					// Only %map% and %image% are required, and %text% is optional. If both are
					// missing, only the map warning appears. Answering No (the default button)
					// returns before anything is saved, and the dialog stays open.
					bool haveMapPlaceholder = (controls[i].Text.IndexOf("%map%") >= 0);
					bool haveImagePlaceholder = (controls[i].Text.IndexOf("%image%") >= 0);

					// See if either is missing and give appropriate warnings.
					if (!haveMapPlaceholder)
						message = "You have not included the %map% placeholder, so no image map will be inserted.";
					else if (!haveImagePlaceholder)
						message = "You have not included the %image% placeholder, so no image will be inserted.";
					if (message != null)
						if (DialogResult.Yes != MessageBox.Show(this, labels[i] +": " +message +"\n\nDo you want to continue?", MainForm.APP_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
							return;
				}
			}

			// The template is saved before the comparison below, so the current text is compared
			// with what was just entered on the Default tab. For example, identical text in both
			// boxes leaves _currentHtml null.
			HtmlGenerator.PageTemplate = txtDefaultHtml.Text;
			if (!(txtCurrentHtml.ReadOnly))
			{
				_currentHtml = txtCurrentHtml.Text;

				// If they made the current HTML the same as the default, then just make _currentHtml null.
				if (txtCurrentHtml.Text == HtmlGenerator.PageTemplate)
					_currentHtml = null;
			}
			MainForm.Settings._wordWrapHtml = chkWordWrap.Checked;
			_cancelled = false;
			Close();
		}

		private void btnReset_Click(object sender, System.EventArgs e)
		{
			// Make sure they really want to do it.

			if (DialogResult.Yes != MessageBox.Show(this, "Do you want to restore the default HTML code for a minimal Web page with an image map?\n\nAny changes you have made on this tab will be lost.", MainForm.APP_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
				return;

			// Only the Default tab text changes here. HtmlGenerator.PageTemplate is updated only
			// if OK is pressed later.
			txtDefaultHtml.Text = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">\r\n" +
				"<html>\r\n" +
				"<head>\r\n" +
				"<title>Image Map Preview</title>\r\n" +
				"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">\r\n" +
				"</head>\r\n" +
				"<body>\r\n" +
				"<p style=\"text-align: center\">\r\n" +
				"%image%\r\n" +
				"%map%\r\n" +
				"</p>\r\n" +
				"<p>%text%</p>\r\n" +
				"</body>\r\n" +
				"</html>\r\n";
		}

		private void chkWordWrap_CheckedChanged(object sender, System.EventArgs e)
		{
			// When the saved setting is true, the assignment in Load raises this event, so both
			// boxes start wrapped. A false setting leaves them at their designer default of no
			// wrap.
			txtCurrentHtml.WordWrap = txtDefaultHtml.WordWrap = chkWordWrap.Checked;
		}
	}
}
