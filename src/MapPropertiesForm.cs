/*
 * Edits an ImageMapBox's map element in a modal dialog. Load fills the controls from the map. The
 * Events and Properties buttons open child dialogs. OK validates the input, writes the name and
 * attributes into the map's Attributes object, and sets or clears the default area. OK closes
 * without setting a dialog result, so callers read ChangesMade after the dialog closes rather than
 * the result.
 */
using System;
using System.Windows.Forms;

namespace Imogen
{
	/// <summary>
	/// Edits the map element: its name, standard attributes, event handlers and default area.
	/// </summary>
	public class MapPropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox grpMap;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.CheckBox chkDefaultArea;
		private System.Windows.Forms.Button btnDefaultArea;
		private StandardAttrsBlock stdAttrs;
		private System.Windows.Forms.Button btnEvents;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		private ImageMapBox _map = null;
		/// <summary>
		/// The default area being edited; it reaches the map on OK, while the box is checked.
		/// </summary>
		private AreaAttributes _defaultAreaAttrs = null;
		private bool _cancelled = true;		// default if form box is closed unexpectedly
		/// <summary>
		/// Set when a child dialog changes an object the map already owns, and never reset, so a
		/// single such change is enough for ChangesMade.
		/// </summary>
		private bool _changedChildItems = false;

		public MapPropertiesForm(ImageMapBox map)
		{
			InitializeComponent();

			_map = map;
		}

		public bool ChangesMade
		{
			// Event handler and default area edits are written straight into the map's
			// attributes by the child dialogs, so they count even when this dialog is cancelled.
			get { return !_cancelled || _changedChildItems; }
		}

		private void InitializeComponent()
		{
			this.grpMap = new System.Windows.Forms.GroupBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.chkDefaultArea = new System.Windows.Forms.CheckBox();
			this.btnDefaultArea = new System.Windows.Forms.Button();
			this.stdAttrs = new StandardAttrsBlock();
			this.btnEvents = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpMap.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpMap
			// 
			this.grpMap.Controls.Add(this.lblName);
			this.grpMap.Controls.Add(this.txtName);
			this.grpMap.Controls.Add(this.chkDefaultArea);
			this.grpMap.Controls.Add(this.btnDefaultArea);
			this.grpMap.ForeColor = System.Drawing.Color.Blue;
			this.grpMap.Location = new System.Drawing.Point(8, 8);
			this.grpMap.Name = "grpMap";
			this.grpMap.Size = new System.Drawing.Size(320, 88);
			this.grpMap.TabIndex = 0;
			this.grpMap.TabStop = false;
			this.grpMap.Text = "Image map";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblName.Location = new System.Drawing.Point(16, 26);
			this.lblName.Name = "lblName";
			this.lblName.TabIndex = 0;
			this.lblName.Text = "&Name";
			// 
			// txtName
			// 
			this.txtName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtName.Location = new System.Drawing.Point(88, 24);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(216, 21);
			this.txtName.TabIndex = 1;
			// 
			// chkDefaultArea
			// 
			this.chkDefaultArea.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkDefaultArea.Location = new System.Drawing.Point(16, 54);
			this.chkDefaultArea.Name = "chkDefaultArea";
			this.chkDefaultArea.Size = new System.Drawing.Size(176, 24);
			this.chkDefaultArea.TabIndex = 2;
			this.chkDefaultArea.Text = "&Default area";
			this.chkDefaultArea.CheckedChanged += new System.EventHandler(this.chkDefaultArea_CheckedChanged);
			// 
			// btnDefaultArea
			// 
			this.btnDefaultArea.Enabled = false;
			this.btnDefaultArea.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDefaultArea.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnDefaultArea.Location = new System.Drawing.Point(200, 54);
			this.btnDefaultArea.Name = "btnDefaultArea";
			this.btnDefaultArea.Size = new System.Drawing.Size(104, 24);
			this.btnDefaultArea.TabIndex = 3;
			this.btnDefaultArea.Text = "&Properties ...";
			this.btnDefaultArea.Click += new System.EventHandler(this.btnDefaultArea_Click);
			// 
			// stdAttrs
			// 
			this.stdAttrs.Location = new System.Drawing.Point(8, 104);
			this.stdAttrs.Name = "stdAttrs";
			this.stdAttrs.Size = new System.Drawing.Size(320, 232);
			this.stdAttrs.TabIndex = 1;
			// 
			// btnEvents
			// 
			this.btnEvents.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnEvents.Location = new System.Drawing.Point(8, 344);
			this.btnEvents.Name = "btnEvents";
			this.btnEvents.Size = new System.Drawing.Size(80, 24);
			this.btnEvents.TabIndex = 2;
			this.btnEvents.Text = "&Events ...";
			this.btnEvents.Click += new System.EventHandler(this.btnEvents_Click);
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(160, 344);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(248, 344);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// MapPropertiesForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 376);
			this.Controls.Add(this.grpMap);
			this.Controls.Add(this.stdAttrs);
			this.Controls.Add(this.btnEvents);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MapPropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map Properties";
			this.Load += new System.EventHandler(this.MapPropertiesForm_Load);
			this.grpMap.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void MapPropertiesForm_Load(object sender, System.EventArgs e)
		{
			txtName.Text = _map.Attributes.Name;
			stdAttrs.Populate(_map.Attributes);
			// Set before the box, so an existing default area does not show the message.
			_defaultAreaAttrs = _map.DefaultAreaAttributes;
			// The box's handler enables the Properties button. A map with no default area leaves
			// the box unchecked and the button disabled.
			chkDefaultArea.Checked = _defaultAreaAttrs != null;
			txtName.Select();
		}

		private void chkDefaultArea_CheckedChanged(object sender, System.EventArgs e)
		{
			btnDefaultArea.Enabled = chkDefaultArea.Checked;
			// Unchecking keeps _defaultAreaAttrs, so checking again brings back the same edits.
			// Only the first check on a map without a default area creates a new object.
			if (chkDefaultArea.Checked && _defaultAreaAttrs == null)
			{
				_defaultAreaAttrs = new AreaAttributes(null);
				if (!MainForm.Settings._dontShowAgain[(int) Msg.DefaultArea])
					new MsgForm(Msg.DefaultArea, null).ShowDialog(this);
			}
		}

		private void btnDefaultArea_Click(object sender, System.EventArgs e)
		{
			using (ShapePropertiesForm form = new ShapePropertiesForm(_defaultAreaAttrs))
			{
				form.ShowDialog(this);
				// A default area created by the checkbox is not on the map yet, so its edits count
				// only if OK later assigns it. Comparing with the map's current default area
				// leaves the flag unchanged in that case.
				_changedChildItems |= form.ChangesMade && _defaultAreaAttrs == _map.DefaultAreaAttributes;
			}
		}

		private void btnEvents_Click(object sender, System.EventArgs e)
		{
			using (EventHandlersForm form = new EventHandlersForm("Image map", false, _map.Attributes.EventHandlers))
			{
				form.ShowDialog(this);
				_changedChildItems |= !form.Cancelled;
			}
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			string problem = null;
			MainForm.StripSpacesFromTextBoxes(this);
			// The name is checked only when present. Either failure leaves its message in problem
			// and keeps the dialog open with nothing written.
			if (!stdAttrs.ValidateFields(out problem) ||
				(txtName.Text.Length > 0 && !StandardAttrsBlock.IsValidIdOrName(txtName.Text, true, out problem)))
			{
				MainForm.ShowErrorBox(problem);
				return;
			}

			// The map's own Attributes object is changed in place, as the image's usemap is
			// written from it.
			_map.Attributes.Name = StandardAttrsBlock.NullIfEmpty(txtName.Text);
			stdAttrs.ApplyChanges(_map.Attributes);
			// Unchecked clears any default area the map had; checked assigns the object edited
			// here.
			_map.DefaultAreaAttributes = chkDefaultArea.Checked ? _defaultAreaAttrs : null;
			_cancelled = false;
			Close();
		}
	}
}
