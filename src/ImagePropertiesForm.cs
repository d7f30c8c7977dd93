/*
 * A modal dialog that edits an ImageAttributes object. On Load it copies the attribute values into
 * its text boxes and into the StandardAttrsBlock. OK runs ValidateFields, writes each field back
 * through NullIfEmpty, calls stdAttrs.ApplyChanges and clears _cancelled before closing. The
 * Events button opens EventHandlersForm on the same handler collection, and ChangesMade reports an
 * accepted OK or an accepted events dialog. Relative image paths are resolved against the folder
 * of the existing HTML file; when there is none, only absolute paths or web addresses pass.
 */
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace Imogen
{
	/// <summary>
	/// Represents a dialog box that allows a user to edit all the pertinent information
	/// about the image on which an image map is based.
	/// </summary>
	public class ImagePropertiesForm : System.Windows.Forms.Form
	{
		private StandardAttrsBlock stdAttrs;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnEvents;
		private System.Windows.Forms.GroupBox grpImage;
		private System.Windows.Forms.Label lblImage;
		private System.Windows.Forms.TextBox txtImage;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Label lblAltText;
		private System.Windows.Forms.TextBox txtAltText;
		private System.Windows.Forms.Label lblLongDesc;
		private System.Windows.Forms.TextBox txtLongDesc;
		private System.Windows.Forms.Label lblHeight;
		private System.Windows.Forms.TextBox txtHeight;
		private System.Windows.Forms.Label lblWidth;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.HelpProvider help;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ImageAttributes _attrs = null;
		private string _existingHtmlFile = null;
		/// <summary>
		/// Only btnOk_Click sets this to false, and only after validation succeeds.
		/// </summary>
		private bool _cancelled = true;		// default if form box is closed unexpectedly
		/// <summary>
		/// Once set, this stays true even if this dialog is later cancelled.
		/// </summary>
		private bool _changedChildItems = false;
		public ImagePropertiesForm(ImageAttributes attrs, string existingHtmlFile)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_attrs = attrs;
			// May be null when the image map has not been saved yet. ValidateFields then has no
			// base folder, so relative file paths fail.
			_existingHtmlFile = existingHtmlFile;
		}

		public bool Cancelled
		{
			get { return _cancelled; }
		}

		public bool ChangesMade
		{
			// True when OK was accepted or the events dialog was accepted at least once, so a
			// caller can see changes even when Cancelled is true.
			get { return !_cancelled || _changedChildItems; }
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImagePropertiesForm));
			this.grpImage = new System.Windows.Forms.GroupBox();
			this.lblWidth = new System.Windows.Forms.Label();
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.lblHeight = new System.Windows.Forms.Label();
			this.txtHeight = new System.Windows.Forms.TextBox();
			this.lblAltText = new System.Windows.Forms.Label();
			this.txtAltText = new System.Windows.Forms.TextBox();
			this.lblLongDesc = new System.Windows.Forms.Label();
			this.txtLongDesc = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.lblImage = new System.Windows.Forms.Label();
			this.txtImage = new System.Windows.Forms.TextBox();
			this.stdAttrs = new StandardAttrsBlock();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnEvents = new System.Windows.Forms.Button();
			this.help = new System.Windows.Forms.HelpProvider();
			this.grpImage.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpImage
			// 
			this.grpImage.Controls.Add(this.lblWidth);
			this.grpImage.Controls.Add(this.txtWidth);
			this.grpImage.Controls.Add(this.lblHeight);
			this.grpImage.Controls.Add(this.txtHeight);
			this.grpImage.Controls.Add(this.lblAltText);
			this.grpImage.Controls.Add(this.txtAltText);
			this.grpImage.Controls.Add(this.lblLongDesc);
			this.grpImage.Controls.Add(this.txtLongDesc);
			this.grpImage.Controls.Add(this.lblName);
			this.grpImage.Controls.Add(this.txtName);
			this.grpImage.Controls.Add(this.btnBrowse);
			this.grpImage.Controls.Add(this.lblImage);
			this.grpImage.Controls.Add(this.txtImage);
			this.grpImage.ForeColor = System.Drawing.Color.Blue;
			this.grpImage.Location = new System.Drawing.Point(8, 8);
			this.grpImage.Name = "grpImage";
			this.grpImage.Size = new System.Drawing.Size(320, 192);
			this.grpImage.TabIndex = 0;
			this.grpImage.TabStop = false;
			this.grpImage.Text = "Image";
			// 
			// lblWidth
			// 
			this.lblWidth.AutoSize = true;
			this.lblWidth.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblWidth.Location = new System.Drawing.Point(208, 162);
			this.lblWidth.Name = "lblWidth";
			this.lblWidth.Size = new System.Drawing.Size(33, 17);
			this.lblWidth.TabIndex = 11;
			this.lblWidth.Text = "&Width";
			// 
			// txtWidth
			// 
			this.txtWidth.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtWidth, "Specifies the width of the image, in pixels or as a percentage of the original.  " +
				"Leave this blank to use the image\'s actual width.");
			this.txtWidth.Location = new System.Drawing.Point(248, 160);
			this.txtWidth.Name = "txtWidth";
			this.help.SetShowHelp(this.txtWidth, true);
			this.txtWidth.Size = new System.Drawing.Size(56, 21);
			this.txtWidth.TabIndex = 12;
			this.txtWidth.Text = "";
			// 
			// lblHeight
			// 
			this.lblHeight.AutoSize = true;
			this.lblHeight.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblHeight.Location = new System.Drawing.Point(88, 162);
			this.lblHeight.Name = "lblHeight";
			this.lblHeight.Size = new System.Drawing.Size(37, 17);
			this.lblHeight.TabIndex = 9;
			this.lblHeight.Text = "&Height";
			// 
			// txtHeight
			// 
			this.txtHeight.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtHeight, "Specifies the height of the image, in pixels or as a percentage of the original.  " +
				"Leave this blank to use the image\'s actual height.");
			this.txtHeight.Location = new System.Drawing.Point(136, 160);
			this.txtHeight.Name = "txtHeight";
			this.help.SetShowHelp(this.txtHeight, true);
			this.txtHeight.Size = new System.Drawing.Size(56, 21);
			this.txtHeight.TabIndex = 10;
			this.txtHeight.Text = "";
			// 
			// lblAltText
			// 
			this.lblAltText.AutoSize = true;
			this.lblAltText.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblAltText.Location = new System.Drawing.Point(16, 104);
			this.lblAltText.Name = "lblAltText";
			this.lblAltText.Size = new System.Drawing.Size(43, 17);
			this.lblAltText.TabIndex = 5;
			this.lblAltText.Text = "Alt. te&xt";
			// 
			// txtAltText
			// 
			this.txtAltText.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtAltText, "Specifies alternate text for the image.  This text is displayed on browsers that " +
				"do not support graphics, such as screen-readers for the partially sighted, and ma" +
				"y also appear as a placeholder while the image is being downloaded.");
			this.txtAltText.Location = new System.Drawing.Point(88, 104);
			this.txtAltText.Name = "txtAltText";
			this.help.SetShowHelp(this.txtAltText, true);
			this.txtAltText.Size = new System.Drawing.Size(216, 21);
			this.txtAltText.TabIndex = 6;
			this.txtAltText.Text = "";
			// 
			// lblLongDesc
			// 
			this.lblLongDesc.AutoSize = true;
			this.lblLongDesc.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblLongDesc.Location = new System.Drawing.Point(16, 128);
			this.lblLongDesc.Name = "lblLongDesc";
			this.lblLongDesc.Size = new System.Drawing.Size(65, 17);
			this.lblLongDesc.TabIndex = 7;
			this.lblLongDesc.Text = "Descrip. lin&k";
			// 
			// txtLongDesc
			// 
			this.txtLongDesc.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtLongDesc, "Specifies the address of a resource providing more information about the image.");
			this.txtLongDesc.Location = new System.Drawing.Point(88, 128);
			this.txtLongDesc.Name = "txtLongDesc";
			this.help.SetShowHelp(this.txtLongDesc, true);
			this.txtLongDesc.Size = new System.Drawing.Size(216, 21);
			this.txtLongDesc.TabIndex = 8;
			this.txtLongDesc.Text = "";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblName.Location = new System.Drawing.Point(16, 80);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(33, 17);
			this.lblName.TabIndex = 3;
			this.lblName.Text = "&Name";
			// 
			// txtName
			// 
			this.txtName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtName, "Specifies a name for the image.  This enables scripts on the Web page to access " +
				"and manipulate the image; however, new scripts should use the unique ID for this" +
				" purpose instead.");
			this.txtName.Location = new System.Drawing.Point(88, 80);
			this.txtName.Name = "txtName";
			this.help.SetShowHelp(this.txtName, true);
			this.txtName.Size = new System.Drawing.Size(216, 21);
			this.txtName.TabIndex = 4;
			this.txtName.Text = "";
			// 
			// btnBrowse
			// 
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.btnBrowse, "Browses for a file on your computer.");
			this.btnBrowse.Location = new System.Drawing.Point(240, 46);
			this.btnBrowse.Name = "btnBrowse";
			this.help.SetShowHelp(this.btnBrowse, true);
			this.btnBrowse.Size = new System.Drawing.Size(64, 24);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "&Browse ...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// lblImage
			// 
			this.lblImage.AutoSize = true;
			this.lblImage.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblImage.Location = new System.Drawing.Point(16, 24);
			this.lblImage.Name = "lblImage";
			this.lblImage.Size = new System.Drawing.Size(281, 17);
			this.lblImage.TabIndex = 0;
			this.lblImage.Text = "Type the filena&me or Web address of the image to use.";
			// 
			// txtImage
			// 
			this.txtImage.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtImage, "Specifies the filename or Web address of the image on which the image map is base" +
				"d.");
			this.txtImage.Location = new System.Drawing.Point(16, 48);
			this.txtImage.Name = "txtImage";
			this.help.SetShowHelp(this.txtImage, true);
			this.txtImage.Size = new System.Drawing.Size(216, 21);
			this.txtImage.TabIndex = 1;
			this.txtImage.Text = "";
			// 
			// stdAttrs
			// 
			this.stdAttrs.Location = new System.Drawing.Point(8, 208);
			this.stdAttrs.Name = "stdAttrs";
			this.stdAttrs.Size = new System.Drawing.Size(320, 232);
			this.stdAttrs.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnCancel, "Closes this window without saving any changes you have made.");
			this.btnCancel.Location = new System.Drawing.Point(248, 448);
			this.btnCancel.Name = "btnCancel";
			this.help.SetShowHelp(this.btnCancel, true);
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnOk, "Closes this window and saves any changes you have made.");
			this.btnOk.Location = new System.Drawing.Point(160, 448);
			this.btnOk.Name = "btnOk";
			this.help.SetShowHelp(this.btnOk, true);
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnEvents
			// 
			this.btnEvents.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEvents.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.btnEvents, "Opens a window where you can view and edit the scripted events associated with t" +
				"his item.");
			this.btnEvents.Location = new System.Drawing.Point(8, 448);
			this.btnEvents.Name = "btnEvents";
			this.help.SetShowHelp(this.btnEvents, true);
			this.btnEvents.Size = new System.Drawing.Size(80, 24);
			this.btnEvents.TabIndex = 2;
			this.btnEvents.Text = "&Events ...";
			this.btnEvents.Click += new System.EventHandler(this.btnEvents_Click);
			// 
			// ImagePropertiesForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 480);
			this.Controls.Add(this.grpImage);
			this.Controls.Add(this.stdAttrs);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnEvents);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImagePropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Image Properties";
			this.Load += new System.EventHandler(this.ImagePropertiesForm_Load);
			this.grpImage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void ImagePropertiesForm_Load(object sender, System.EventArgs e)
		{
			txtImage.Text = _attrs.GetImageSourceDisplayName(false);
			txtAltText.Text = _attrs.AltText;
			txtLongDesc.Text = _attrs.LongDescUri;
			txtHeight.Text = _attrs.Height;
			txtWidth.Text = _attrs.Width;
			txtName.Text = _attrs.Name;
			// The shared standard attributes are filled from the same object that btnOk_Click
			// later passes to ApplyChanges.
			stdAttrs.Populate(_attrs);
			txtName.Select();	// highlight initial focus
		}

		public bool ValidateFields(out string problem)
		{
			string probTmp, fullFilePath;
			problem = null;
			fullFilePath = null;

			// Null here makes IsFileOrValidUri accept only absolute file paths or non-file URIs.
			string basePath = _existingHtmlFile == null ? null : Path.GetDirectoryName(_existingHtmlFile);

			MainForm.StripSpacesFromTextBoxes(this);

			// The checks run in a fixed order, and only the first failure's message is kept. Name,
			// height and width are checked only when not blank.
			if (!stdAttrs.ValidateFields(out probTmp))
				problem = probTmp;
			else
				if (txtName.Text.Length > 0 && !StandardAttrsBlock.IsValidIdOrName(txtName.Text, true, out probTmp))
					problem = probTmp;
				else
					if ((txtHeight.Text.Length > 0 && !ImageAttributes.IsValidHtmlLength(txtHeight.Text, out probTmp))
						|| (txtWidth.Text.Length > 0 && !ImageAttributes.IsValidHtmlLength(txtWidth.Text, out probTmp)))
							problem = probTmp;
					else
						if (!IsFileOrValidUri(basePath, txtImage.Text, out fullFilePath))
						{
							problem = "The image file does not exist, or it is not a valid Web address.";
							if (_existingHtmlFile == null)
								problem += "\n\nBecause the current image map has not been saved yet, it"
									+ " does not have a location on disk and you cannot specify"
									+ " a relative file path (one that does not start with a drive letter)."
									+ " Use the Browse button to select a file.";
						}
			
			// This is non-null only when basePath combined with the typed text named an existing
			// file. The box then holds the full path, which btnOk_Click turns into a Uri.
			if (fullFilePath != null)
				txtImage.Text = fullFilePath;
			
			return problem == null;
		}

		/// <summary>
		/// If basePath is passed, then check to see if the given filename
		/// exists relative to that path.
		/// 
		/// If basePath is null, then return false if the given filename
		/// is an existing file with a relative path; otherwise return true
		/// if it's an existing file or a valid absolute URI that is not a file.
		/// </summary>
		/// <param name="basePath">Path to look in; null to accept only an absolute path.</param>
		/// <param name="s">Relative (if basePath is not null) path/file to check.</param>
		/// <param name="fullFilePathIfFile">On return, will receive the complete file path if s refers to an image within basePath</param>
		/// <returns>true if the given file/Uri exists, is absolute, and is valid</returns>
		private bool IsFileOrValidUri(string basePath, string s, out string fullFilePathIfFile)
		{
			fullFilePathIfFile = null;
			if (basePath != null)
				fullFilePathIfFile= Path.Combine(basePath, s);
			if (!File.Exists(	fullFilePathIfFile == null ? s : fullFilePathIfFile))
			{
				// There is no file, so no full path is reported back to the caller.
				fullFilePathIfFile = null;
				try
				{
					// Uri constructor can be quite slow...
					if (new Uri(s, true).IsFile)
						return false;
				}
				catch
				{
					return false;
				}
			}
			else
				// the path is a file and it exists; return false if it starts with a directory separator
				// where paths have drive letters (on Unix that is every absolute path);
				// also return false if basePath is null and the path is valid but relative.
				if ((!MainForm.UNIX && (s.StartsWith("" + Path.DirectorySeparatorChar) || s.StartsWith("" + Path.AltDirectorySeparatorChar)))
						|| (basePath == null && !IsAbsoluteFilePath(s)))
					return false;
			return true;
		}

		private bool IsAbsoluteFilePath(string file)
		{
			// this is a trick to find the behavior of the current OS on what an absolute path is
			string absPath = @"x:\somewhere\over\the\rainbow";
			// Path.Combine returns its second argument as-is when that argument is rooted.
			// "C:\a.gif" comes back unchanged and counts as absolute, while "a.gif" becomes
			// "x:\somewhere\over\the\rainbow\a.gif" and does not.
			if (file != Path.Combine(absPath, file))
				return false;
			return true;
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// Show an Open dialog box where the user may change the name of the file.
			using(OpenFileDialog f = new OpenFileDialog())
			{
				f.InitialDirectory = MainForm.Settings._defaultFolder;
				f.Filter = "All image files|*.bmp;*.gif;*.jpg;*.jpeg;*.png"
					+ "|Bitmap images (*.bmp)|*.bmp"
					+ "|Graphics Interchange Format (*.gif)|*.gif"
					+ "|JPEG images (*.jpg; *.jpeg)|*.jpg;*.jpeg"
					+ "|Portable Network Graphics (*.png)|*.png";
				f.ShowDialog(this);
				// The dialog result is ignored. An empty FileName means nothing was chosen, which
				// leaves the box and the remembered folder unchanged.
				if (f.FileName.Length > 0)
				{
					txtImage.Text = f.FileName;
					// The chosen folder becomes the starting folder for the next browse.
					MainForm.Settings._defaultFolder = Path.GetDirectoryName(f.FileName);
				}
			}
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			string s = null;
			if (!ValidateFields(out s))
			{
				MainForm.ShowErrorBox(s);
				return;
			}

			// Validation has already replaced a relative path with the combined full path where
			// one was found.
			_attrs.ImageSource = new Uri(txtImage.Text, true);
			_attrs.AltText = StandardAttrsBlock.NullIfEmpty(txtAltText.Text);
			_attrs.LongDescUri = StandardAttrsBlock.NullIfEmpty(txtLongDesc.Text);
			_attrs.Height = StandardAttrsBlock.NullIfEmpty(txtHeight.Text);
			_attrs.Width = StandardAttrsBlock.NullIfEmpty(txtWidth.Text);
			_attrs.Name = StandardAttrsBlock.NullIfEmpty(txtName.Text);

			stdAttrs.ApplyChanges(_attrs);
			_cancelled = false;
			Close();
		}

		private void btnEvents_Click(object sender, System.EventArgs e)
		{
			using(EventHandlersForm form = new EventHandlersForm("Entire image", false, _attrs.EventHandlers))
			{
				form.ShowDialog(this);
				// This is OR-ed in, so a later cancelled visit cannot clear an earlier accepted
				// one.
				_changedChildItems |= !form.Cancelled;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// _cancelled stays true, so callers see a cancellation.
			Close();
		}
	}
}
