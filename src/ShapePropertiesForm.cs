/*
 * Shows a modal dialog for editing one image-map shape, or the default area when no shape is
 * given, and writes the edits back only when OK passes validation. On load, the area attributes
 * and the shape's geometry fill the controls, and only the geometry controls that fit the shape's
 * type are enabled. OK checks the standard-attributes block and the access key, then writes the
 * geometry, the link, the alt text, the access key, the tab index and the standard attributes.
 * Callers read Cancelled and ChangesMade after the dialog closes; ChangesMade also counts edits
 * accepted in the events dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Imogen
{
	/// <summary>
	/// Dialog for editing the attributes of an existing shape in a client-side image map.
	/// </summary>
	public class ShapePropertiesForm :
		Form
	{
		#region Constants

		/// <summary>
		/// The icon strip in picShapes is 64 pixels wide and sits inside the 16-pixel pnlShape, so
		/// each multiple of this width moves a different 16-pixel icon into view.
		/// </summary>
		private const int SHAPE_ICON_WIDTH = 16;

		#endregion

		#region Fields

		/// <summary>
		/// Null means the dialog edits the default area, which has attributes but no geometry.
		/// </summary>
		private Shape _shape = null;
		private AreaAttributes _attrs = null;
		/// <summary>
		/// Starts true, so closing by Cancel, Escape or the title bar reports a cancel; only a
		/// successful OK sets it false.
		/// </summary>
		private bool _cancelled = true;

		/// <summary>
		/// Set once any events dialog is accepted, and never reset for the life of this form.
		/// </summary>
		private bool _changedChildItems = false;

		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox grpShape;
		private System.Windows.Forms.PictureBox picShapes;
		private System.Windows.Forms.Panel pnlShape;
		private System.Windows.Forms.Label lblShape;
		private System.Windows.Forms.Label lblOrigin;
		private System.Windows.Forms.TextBox txtLink;
		private System.Windows.Forms.Label lblInfoPixels;
		private System.Windows.Forms.NumericUpDown updOriginX;
		private System.Windows.Forms.NumericUpDown updOriginY;
		private System.Windows.Forms.NumericUpDown updRadius;
		private System.Windows.Forms.Label lblRadius;
		private System.Windows.Forms.Button btnEvents;
		private Imogen.StandardAttrsBlock stdAttrs;
		private System.Windows.Forms.Label lblLink;
		private System.Windows.Forms.Label lblAltText;
		private System.Windows.Forms.TextBox txtAltText;
		private System.Windows.Forms.Label lblAccessKey;
		private System.Windows.Forms.ComboBox cmbAccessKey;
		private System.Windows.Forms.Label lblTabIndex;
		private System.Windows.Forms.NumericUpDown updTabIndex;
		private System.Windows.Forms.NumericUpDown updSizeY;
		private System.Windows.Forms.NumericUpDown updSizeX;
		private System.Windows.Forms.Label lblSize;
		private System.Windows.Forms.HelpProvider help;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		#region Ctors and Dispose

		/// <summary>
		/// Kept private so every instance is built through a constructor that supplies attributes.
		/// </summary>
		private ShapePropertiesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the ShapePropertiesForm class, editing the properties
		/// of an existing shape.
		/// </summary>
		public ShapePropertiesForm(Shape shape) : this()
		{
			this._shape = shape;
			// The cast throws if the shape's attributes are not AreaAttributes.
			this._attrs = (AreaAttributes) shape.Attributes;
		}

		/// <summary>
		/// Initializes a new instance of the ShapePropertiesForm class, to select the properties
		/// of the default area.
		/// </summary>
		public ShapePropertiesForm(AreaAttributes attrs) : this()
		{
			this._shape = null;
			this._attrs = attrs;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Methods

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ShapePropertiesForm));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpShape = new System.Windows.Forms.GroupBox();
			this.updTabIndex = new System.Windows.Forms.NumericUpDown();
			this.lblTabIndex = new System.Windows.Forms.Label();
			this.cmbAccessKey = new System.Windows.Forms.ComboBox();
			this.lblAccessKey = new System.Windows.Forms.Label();
			this.lblAltText = new System.Windows.Forms.Label();
			this.txtAltText = new System.Windows.Forms.TextBox();
			this.lblLink = new System.Windows.Forms.Label();
			this.updRadius = new System.Windows.Forms.NumericUpDown();
			this.lblRadius = new System.Windows.Forms.Label();
			this.updSizeY = new System.Windows.Forms.NumericUpDown();
			this.updSizeX = new System.Windows.Forms.NumericUpDown();
			this.lblSize = new System.Windows.Forms.Label();
			this.updOriginY = new System.Windows.Forms.NumericUpDown();
			this.updOriginX = new System.Windows.Forms.NumericUpDown();
			this.lblInfoPixels = new System.Windows.Forms.Label();
			this.lblOrigin = new System.Windows.Forms.Label();
			this.lblShape = new System.Windows.Forms.Label();
			this.pnlShape = new System.Windows.Forms.Panel();
			this.picShapes = new System.Windows.Forms.PictureBox();
			this.txtLink = new System.Windows.Forms.TextBox();
			this.btnEvents = new System.Windows.Forms.Button();
			this.stdAttrs = new Imogen.StandardAttrsBlock();
			this.help = new System.Windows.Forms.HelpProvider();
			this.grpShape.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.updTabIndex)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updRadius)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updSizeY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updSizeX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updOriginY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updOriginX)).BeginInit();
			this.pnlShape.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnOk, "Closes this window and saves any changes you have made.");
			this.btnOk.Location = new System.Drawing.Point(160, 496);
			this.btnOk.Name = "btnOk";
			this.help.SetShowHelp(this.btnOk, true);
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnCancel, "Closes this window without saving any changes you have made.");
			this.btnCancel.Location = new System.Drawing.Point(248, 496);
			this.btnCancel.Name = "btnCancel";
			this.help.SetShowHelp(this.btnCancel, true);
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// grpShape
			// 
			this.grpShape.Controls.Add(this.updTabIndex);
			this.grpShape.Controls.Add(this.lblTabIndex);
			this.grpShape.Controls.Add(this.cmbAccessKey);
			this.grpShape.Controls.Add(this.lblAccessKey);
			this.grpShape.Controls.Add(this.lblAltText);
			this.grpShape.Controls.Add(this.txtAltText);
			this.grpShape.Controls.Add(this.lblLink);
			this.grpShape.Controls.Add(this.updRadius);
			this.grpShape.Controls.Add(this.lblRadius);
			this.grpShape.Controls.Add(this.updSizeY);
			this.grpShape.Controls.Add(this.updSizeX);
			this.grpShape.Controls.Add(this.lblSize);
			this.grpShape.Controls.Add(this.updOriginY);
			this.grpShape.Controls.Add(this.updOriginX);
			this.grpShape.Controls.Add(this.lblInfoPixels);
			this.grpShape.Controls.Add(this.lblOrigin);
			this.grpShape.Controls.Add(this.lblShape);
			this.grpShape.Controls.Add(this.pnlShape);
			this.grpShape.Controls.Add(this.txtLink);
			this.grpShape.ForeColor = System.Drawing.Color.Blue;
			this.grpShape.Location = new System.Drawing.Point(8, 8);
			this.grpShape.Name = "grpShape";
			this.grpShape.Size = new System.Drawing.Size(320, 240);
			this.grpShape.TabIndex = 0;
			this.grpShape.TabStop = false;
			this.grpShape.Text = "Shape";
			// 
			// updTabIndex
			// 
			this.help.SetHelpString(this.updTabIndex, "Specifies the shape\'s position in the tab order, which is the sequence in which sha" +
				"pes are activated when the user steps through them in the Web browser (typically" +
				" by pressing the Tab key).");
			this.updTabIndex.Location = new System.Drawing.Point(248, 208);
			this.updTabIndex.Maximum = new System.Decimal(new int[] {
																		99999,
																		0,
																		0,
																		0});
			this.updTabIndex.Name = "updTabIndex";
			this.help.SetShowHelp(this.updTabIndex, true);
			this.updTabIndex.Size = new System.Drawing.Size(54, 21);
			this.updTabIndex.TabIndex = 19;
			// 
			// lblTabIndex
			// 
			this.lblTabIndex.AutoSize = true;
			this.lblTabIndex.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTabIndex.Location = new System.Drawing.Point(184, 212);
			this.lblTabIndex.Name = "lblTabIndex";
			this.lblTabIndex.Size = new System.Drawing.Size(53, 17);
			this.lblTabIndex.TabIndex = 18;
			this.lblTabIndex.Text = "Ta&b index";
			// 
			// cmbAccessKey
			// 
			this.help.SetHelpString(this.cmbAccessKey, "Specifies a key on the keyboard that can be used to navigate to this shape in a We" +
				"b browser (usually in combination with the Alt key).");
			this.cmbAccessKey.Location = new System.Drawing.Point(88, 208);
			this.cmbAccessKey.MaxLength = 1;
			this.cmbAccessKey.Name = "cmbAccessKey";
			this.help.SetShowHelp(this.cmbAccessKey, true);
			this.cmbAccessKey.Size = new System.Drawing.Size(56, 21);
			this.cmbAccessKey.TabIndex = 17;
			this.cmbAccessKey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbAccessKey_KeyPress);
			// 
			// lblAccessKey
			// 
			this.lblAccessKey.AutoSize = true;
			this.lblAccessKey.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblAccessKey.Location = new System.Drawing.Point(16, 208);
			this.lblAccessKey.Name = "lblAccessKey";
			this.lblAccessKey.Size = new System.Drawing.Size(58, 17);
			this.lblAccessKey.TabIndex = 16;
			this.lblAccessKey.Text = "&Access key";
			// 
			// lblAltText
			// 
			this.lblAltText.AutoSize = true;
			this.lblAltText.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblAltText.Location = new System.Drawing.Point(16, 184);
			this.lblAltText.Name = "lblAltText";
			this.lblAltText.Size = new System.Drawing.Size(43, 17);
			this.lblAltText.TabIndex = 14;
			this.lblAltText.Text = "Alt. te&xt";
			// 
			// txtAltText
			// 
			this.txtAltText.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtAltText, "Specifies alternate text for the shape.  This text is displayed on browsers that " +
				"do not support graphics, such as screen-readers for the partially sighted.");
			this.txtAltText.Location = new System.Drawing.Point(88, 184);
			this.txtAltText.Name = "txtAltText";
			this.help.SetShowHelp(this.txtAltText, true);
			this.txtAltText.Size = new System.Drawing.Size(216, 21);
			this.txtAltText.TabIndex = 15;
			this.txtAltText.Text = "";
			// 
			// lblLink
			// 
			this.lblLink.AutoSize = true;
			this.lblLink.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblLink.Location = new System.Drawing.Point(16, 160);
			this.lblLink.Name = "lblLink";
			this.lblLink.Size = new System.Drawing.Size(58, 17);
			this.lblLink.TabIndex = 12;
			this.lblLink.Text = "Lin&k target";
			// 
			// updRadius
			// 
			this.updRadius.Enabled = false;
			this.help.SetHelpString(this.updRadius, "Specifies the radius of the circle, which is the distance from the centre to any" +
				" point on the circumference.");
			this.updRadius.Location = new System.Drawing.Point(88, 136);
			this.updRadius.Maximum = new System.Decimal(new int[] {
																	  99999,
																	  0,
																	  0,
																	  0});
			this.updRadius.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.updRadius.Name = "updRadius";
			this.help.SetShowHelp(this.updRadius, true);
			this.updRadius.Size = new System.Drawing.Size(56, 21);
			this.updRadius.TabIndex = 11;
			this.updRadius.Value = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			// 
			// lblRadius
			// 
			this.lblRadius.AutoSize = true;
			this.lblRadius.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblRadius.Location = new System.Drawing.Point(16, 136);
			this.lblRadius.Name = "lblRadius";
			this.lblRadius.Size = new System.Drawing.Size(37, 17);
			this.lblRadius.TabIndex = 10;
			this.lblRadius.Text = "Radiu&s";
			// 
			// updSizeY
			// 
			this.updSizeY.Enabled = false;
			this.help.SetHelpString(this.updSizeY, "Specifies the shape\'s height.");
			this.updSizeY.Location = new System.Drawing.Point(152, 112);
			this.updSizeY.Maximum = new System.Decimal(new int[] {
																	 99999,
																	 0,
																	 0,
																	 0});
			this.updSizeY.Minimum = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.updSizeY.Name = "updSizeY";
			this.help.SetShowHelp(this.updSizeY, true);
			this.updSizeY.Size = new System.Drawing.Size(56, 21);
			this.updSizeY.TabIndex = 9;
			this.updSizeY.Value = new System.Decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			// 
			// updSizeX
			// 
			this.updSizeX.Enabled = false;
			this.help.SetHelpString(this.updSizeX, "Specifies the shape\'s width.");
			this.updSizeX.Location = new System.Drawing.Point(88, 112);
			this.updSizeX.Maximum = new System.Decimal(new int[] {
																	 99999,
																	 0,
																	 0,
																	 0});
			this.updSizeX.Minimum = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.updSizeX.Name = "updSizeX";
			this.help.SetShowHelp(this.updSizeX, true);
			this.updSizeX.Size = new System.Drawing.Size(56, 21);
			this.updSizeX.TabIndex = 8;
			this.updSizeX.Value = new System.Decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			// 
			// lblSize
			// 
			this.lblSize.AutoSize = true;
			this.lblSize.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblSize.Location = new System.Drawing.Point(16, 112);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(24, 17);
			this.lblSize.TabIndex = 7;
			this.lblSize.Text = "Si&ze";
			// 
			// updOriginY
			// 
			this.updOriginY.Enabled = false;
			this.help.SetHelpString(this.updOriginY, @"Specifies the vertical component of the shape's start point.  For a rectangle, this is the top left-hand corner; for a circle, it is the centre; and for a polygon, it is the point where you started drawing.");
			this.updOriginY.Location = new System.Drawing.Point(152, 88);
			this.updOriginY.Maximum = new System.Decimal(new int[] {
																	   99999,
																	   0,
																	   0,
																	   0});
			this.updOriginY.Minimum = new System.Decimal(new int[] {
																	   99999,
																	   0,
																	   0,
																	   -2147483648});
			this.updOriginY.Name = "updOriginY";
			this.help.SetShowHelp(this.updOriginY, true);
			this.updOriginY.Size = new System.Drawing.Size(56, 21);
			this.updOriginY.TabIndex = 5;
			// 
			// updOriginX
			// 
			this.updOriginX.Enabled = false;
			this.help.SetHelpString(this.updOriginX, @"Specifies the horizontal component of the shape's start point.  For a rectangle, this is the top left-hand corner; for a circle, it is the centre; and for a polygon, it is the point where you started drawing.");
			this.updOriginX.Location = new System.Drawing.Point(88, 88);
			this.updOriginX.Maximum = new System.Decimal(new int[] {
																	   99999,
																	   0,
																	   0,
																	   0});
			this.updOriginX.Minimum = new System.Decimal(new int[] {
																	   99999,
																	   0,
																	   0,
																	   -2147483648});
			this.updOriginX.Name = "updOriginX";
			this.help.SetShowHelp(this.updOriginX, true);
			this.updOriginX.Size = new System.Drawing.Size(56, 21);
			this.updOriginX.TabIndex = 4;
			// 
			// lblInfoPixels
			// 
			this.lblInfoPixels.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblInfoPixels.Location = new System.Drawing.Point(16, 48);
			this.lblInfoPixels.Name = "lblInfoPixels";
			this.lblInfoPixels.Size = new System.Drawing.Size(280, 32);
			this.lblInfoPixels.TabIndex = 2;
			this.lblInfoPixels.Text = "All measurements are in pixels (screen dots), with 0,0 being the left-hand top co" +
				"rner of the image.";
			// 
			// lblOrigin
			// 
			this.lblOrigin.AutoSize = true;
			this.lblOrigin.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblOrigin.Location = new System.Drawing.Point(16, 88);
			this.lblOrigin.Name = "lblOrigin";
			this.lblOrigin.Size = new System.Drawing.Size(66, 17);
			this.lblOrigin.TabIndex = 3;
			this.lblOrigin.Text = "<origi&n/ctr>";
			// 
			// lblShape
			// 
			this.lblShape.AutoSize = true;
			this.lblShape.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblShape.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblShape.Location = new System.Drawing.Point(40, 24);
			this.lblShape.Name = "lblShape";
			this.lblShape.Size = new System.Drawing.Size(85, 17);
			this.lblShape.TabIndex = 1;
			this.lblShape.Text = "<shape type>";
			// 
			// pnlShape
			// 
			this.pnlShape.Controls.Add(this.picShapes);
			this.pnlShape.ForeColor = System.Drawing.SystemColors.ControlText;
			this.pnlShape.Location = new System.Drawing.Point(16, 22);
			this.pnlShape.Name = "pnlShape";
			this.pnlShape.Size = new System.Drawing.Size(16, 16);
			this.pnlShape.TabIndex = 0;
			// 
			// picShapes
			// 
			this.picShapes.Image = ((System.Drawing.Image)(resources.GetObject("picShapes.Image")));
			this.picShapes.Location = new System.Drawing.Point(0, 0);
			this.picShapes.Name = "picShapes";
			this.picShapes.Size = new System.Drawing.Size(64, 16);
			this.picShapes.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picShapes.TabIndex = 4;
			this.picShapes.TabStop = false;
			// 
			// txtLink
			// 
			this.txtLink.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.txtLink, "Specifies the address of the page or resource that this shape links to.  Clickin" +
				"g the shape in a Web browser will navigate to this address.");
			this.txtLink.Location = new System.Drawing.Point(88, 160);
			this.txtLink.Name = "txtLink";
			this.help.SetShowHelp(this.txtLink, true);
			this.txtLink.Size = new System.Drawing.Size(216, 21);
			this.txtLink.TabIndex = 13;
			this.txtLink.Text = "";
			// 
			// btnEvents
			// 
			this.btnEvents.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEvents.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.btnEvents, "Opens a window where you can view and edit the scripted events associated with th" +
				"is item.");
			this.btnEvents.Location = new System.Drawing.Point(8, 496);
			this.btnEvents.Name = "btnEvents";
			this.help.SetShowHelp(this.btnEvents, true);
			this.btnEvents.Size = new System.Drawing.Size(80, 24);
			this.btnEvents.TabIndex = 2;
			this.btnEvents.Text = "&Events ...";
			this.btnEvents.Click += new System.EventHandler(this.btnEvents_Click);
			// 
			// stdAttrs
			// 
			this.stdAttrs.Location = new System.Drawing.Point(8, 256);
			this.stdAttrs.Name = "stdAttrs";
			this.stdAttrs.Size = new System.Drawing.Size(320, 232);
			this.stdAttrs.TabIndex = 1;
			// 
			// ShapePropertiesForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 528);
			this.Controls.Add(this.stdAttrs);
			this.Controls.Add(this.grpShape);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnEvents);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShapePropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Shape Properties";
			this.Load += new System.EventHandler(this.ShapePropertiesForm_Load);
			this.grpShape.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.updTabIndex)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updRadius)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updSizeY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updSizeX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updOriginY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updOriginX)).EndInit();
			this.pnlShape.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Populates the form's GUI with values from the shape.
		/// </summary>
		private void ShapePropertiesForm_Load(object sender, System.EventArgs e)
		{
			// Offers 36 entries: the letters A to Z, then the digits 0 to 9.
			for (char ch = 'A' ; ch <= 'Z' ; ch++)
			{
				cmbAccessKey.Items.Add(ch.ToString());
			}
			for (int n = 0 ; n < 10 ; n++)
			{
				cmbAccessKey.Items.Add(n.ToString());
			}

			// Runs before the attribute fields are filled, so the shape's label, icon and enabled
			// geometry controls are set first.
			ConfigureForShapeTypeAndDimensions(_shape);
			txtLink.Text = _attrs.Href;
			txtAltText.Text = _attrs.AltText;
			cmbAccessKey.Text = _attrs.AccessKey.ToString();
			// Clamps the stored tab index to the widget's range of 0 to 99999.
			ShapePropertiesForm.SetUpDownValue(updTabIndex, _attrs.TabIndex);
			stdAttrs.Populate(_attrs);

			txtLink.Select();
		}

		/// <summary>
		/// Sets the value of a numeric up-down widget, clamping it to the allowed range.
		/// </summary>
		/// <param name="upd">The NumericUpDown widget to set.</param>
		/// <param name="val">The value to set, before clamping.</param>
		/// <returns></returns>
		public static decimal SetUpDownValue(NumericUpDown upd, decimal val)
		{
			// For example, 0 on updRadius (minimum 1) becomes 1, and 200000 becomes 99999.
			val = System.Math.Max(upd.Minimum, val);
			val = System.Math.Min(upd.Maximum, val);
			// Returns the clamped value that the widget now holds.
			return upd.Value = val;
		}

		/// <summary>
		/// Configures the user interface for the current shape types and dimensions.
		/// </summary>
		/// <param name="sh"></param>
		private void ConfigureForShapeTypeAndDimensions(Shape sh)
		{
			lblShape.Text = (sh == null) ? "Default area" : sh.ToString();
			lblOrigin.Text = (sh is Ellipse) ? "Ce&ntre" : "Origi&n";
			
			if (sh != null)
			{
				updOriginX.Enabled = updOriginY.Enabled = true;
				// For an ellipse these values are overwritten with the centre just below.
				SetUpDownValue(updOriginX, sh.Origin.X);
				SetUpDownValue(updOriginY, sh.Origin.Y);
			}

			if (sh is Ellipse)
			{
				picShapes.Left = 0;
				updRadius.Enabled = true;
				RadiusCircle rc = ((Ellipse) sh).GetRadiusCircle();
				SetUpDownValue(updOriginX, rc.Centre.X);
				SetUpDownValue(updOriginY, rc.Centre.Y);
				SetUpDownValue(updRadius, rc.Radius);
			}
			else if (sh is Rect)
			{
				// Rectangles, polygons, ellipses and the default area each shift the strip by a
				// different number of icon widths.
				picShapes.Left = -(SHAPE_ICON_WIDTH * 2);
				updSizeX.Enabled = updSizeY.Enabled = true;
				SetUpDownValue(updSizeX, ((Rect) sh).Rectangle.Width);
				SetUpDownValue(updSizeY, ((Rect) sh).Rectangle.Height);
			}
			else if (sh is Polygon)
			{
				picShapes.Left = -SHAPE_ICON_WIDTH;
			}
			else
			{
				picShapes.Left = -(SHAPE_ICON_WIDTH * 3);
			}
		}

		/// <summary>
		/// Validates the attributes block controls.
		/// </summary>
		/// <param name="problem">When the method returns false, this parameter contains
		/// an error message describing why the validation failed.</param>
		/// <returns></returns>
		public bool ValidateFields(out string problem)
		{
			string prob = null;
			problem = null;
			// Checks the standard block first, so only its message is reported when both the block
			// and the access key are invalid.
			if (!stdAttrs.ValidateFields(out prob))
			{
				problem = prob;
			}
			else if (cmbAccessKey.Text.Length > 0
				&& !AreaAttributes.IsValidAccessKey(cmbAccessKey.Text[0]))
			{
				problem = "The access key '" + cmbAccessKey.Text + "' is not valid.";
			}
			// Null means every check passed.
			return (problem == null);
		}

		/// <summary>
		/// Copies the values from the GUI to the shape's dimension values.
		/// </summary>
		private void ApplyShapeDimensions()
		{
			if (_shape != null)
			{
				// Rect and Ellipse renormalise against Opposite whenever Origin is set, so the new
				// opposite corner is stored first and the origin last.
				Point origin = new Point((int) updOriginX.Value, (int) updOriginY.Value);

				if (_shape is Rect)
				{
					// The right edge is origin plus width. An origin of (10,20) with a size of
					// 30x40 gives an opposite corner of (40,60).
					int right = origin.X + (int) updSizeX.Value;
					int bottom = origin.Y + (int) updSizeY.Value;
					((Rect) _shape).Opposite = new Point(right, bottom);
				}
				else if (_shape is Ellipse)
				{
					// The centre and radius are turned back into an ellipse, whose Origin replaces
					// the centre before it is stored below.
					RadiusCircle rc = new RadiusCircle(origin, (int) updRadius.Value);
					Ellipse elli = rc.ToEllipse();
					origin = elli.Origin;
					((Ellipse) _shape).Opposite = elli.Opposite;
				}
				_shape.Origin = origin;
			}
		}

		/// <summary>
		/// Accepts any changes to this shape's attributes and closes the dialog.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			string errMsg = null;
			if (!ValidateFields(out errMsg))
			{
				// The dialog stays open and _cancelled stays true, so the user can correct the
				// field.
				MainForm.ShowErrorBox(errMsg);
				return;
			}

			// Geometry is written before the attributes, but only after validation, so a rejected
			// OK changes nothing.
			ApplyShapeDimensions();
			_attrs.AltText = StandardAttrsBlock.NullIfEmpty(txtAltText.Text);
			_attrs.Href = StandardAttrsBlock.NullIfEmpty(txtLink.Text);
			// An empty box stores the null character as "no access key".
			_attrs.AccessKey = (cmbAccessKey.Text.Length == 0) ? '\0' : cmbAccessKey.Text[0];
			_attrs.TabIndex = (int) updTabIndex.Value;
			stdAttrs.ApplyChanges(_attrs);
			_cancelled = false;
			// Closes without setting DialogResult; callers learn the outcome from Cancelled.
			this.Close();
		}

		/// <summary>
		/// Discards any changes to this shape's attributes and closes the dialog.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Leaves _cancelled at its initial true value.
			this.Close();
		}

		/// <summary>
		/// Opens a dialog containing the scripted event handlers for this shape.
		/// </summary>
		private void btnEvents_Click(object sender, System.EventArgs e)
		{
			string title = (_shape != null) ? _shape.ToString() : "Default area";
			using (EventHandlersForm frm = new EventHandlersForm(title, true, _attrs.EventHandlers))
			{
				frm.ShowDialog(this);
				// The |= keeps an earlier accepted edit even if a later events dialog is
				// cancelled.
				_changedChildItems |= !frm.Cancelled;
			}
		}

		/// <summary>
		/// Accepts access key letters only from a list (which the user can override), or no-entry.
		/// </summary>
		private void cmbAccessKey_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (AreaAttributes.IsValidAccessKey(e.KeyChar))
			{
				// A valid key replaces the whole text and puts the caret after it, so the box
				// holds one character.
				cmbAccessKey.Text = e.KeyChar.ToString();
				cmbAccessKey.Select(1, 0);
			}
			else if (e.KeyChar == ' ' || e.KeyChar == 8)
			{
				// Clear selection
				cmbAccessKey.Text = string.Empty;
				// Space and backspace (character 8) clear the key and are kept from the control.
				e.Handled = true;
			}
			else
			{
				// Any other key is swallowed, so typing cannot enter an invalid key.
				e.Handled = true;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a flag value, indicating whether the user cancelled the form.
		/// </summary>
		public bool Cancelled
		{
			get { return _cancelled; }
		}

		/// <summary>
		/// Gets a flag value, indicating whether any attributes whatsoever were changed:
		/// na&iuml;vely, this returns the negation of <see cref="Cancelled"/>, but it also
		/// returns a true value if some child items have changed as well.
		/// </summary>
		public bool ChangesMade
		{
			// This is true after OK, or after the events dialog was accepted even when this dialog
			// was then cancelled.
			get { return !_cancelled || _changedChildItems; }
		}

		#endregion
	}
}
