/*
 * Shows a modal dialog that edits the script code attached to each event of one image-map element,
 * working on a copy of the caller's handler table. The constructor clones that table and builds a
 * fixed table of event names and descriptions. On load, the event list is filled with the events
 * the element supports and is owner-drawn so that events with code stand out. Choosing an event
 * loads its code, and leaving the code box stores the text back into the copy. Only OK writes the
 * copy back to the caller's table and clears the cancelled flag.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Imogen
{

	/// <summary>
	/// Dialog for setting event handlers for elements, such as
	/// area shapes, on an image map.
	/// </summary>
	public class EventHandlersForm : System.Windows.Forms.Form
	{
		#region Private fields

		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblInfoOverview;
		private System.Windows.Forms.Label lblInfoSupport;
		private System.Windows.Forms.Label lblEvent;
		private System.Windows.Forms.ComboBox cmbEvent;
		private System.Windows.Forms.Label lblDescrip;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label lblCode;
		private System.Windows.Forms.Button btnClearAll;
		private System.Windows.Forms.HelpProvider help;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Fixed assortment of supported event types and their descriptions.
		/// </summary>
		private readonly Hashtable _descripsForEvents = new Hashtable();

		/// <summary>
		/// Original set of event handlers as passed to constructor.
		/// </summary>
		private Hashtable _origHandlers = null;

		/// <summary>
		/// Temporary version of event handlers, for editing.
		/// </summary>
		private Hashtable _tempHandlers = null;

		/// <summary>
		/// Name of element whose event handlers this dialog edits.
		/// </summary>
		private string _elementName = null;

		/// <summary>
		/// Whether element is an area -- influences whether some
		/// events are available.
		/// </summary>
		private bool _isArea = false;

		/// <summary>
		/// True iff user cancelled dialog.
		/// </summary>
		private bool _cancelled = true;

		#endregion

		#region C'tor

		/// <summary>
		/// existingHandlers maps event names to code strings and must not be null, because it is
		/// cloned straight away.
		/// </summary>
		public EventHandlersForm(string elementName,
			bool isArea,
			Hashtable existingHandlers)
		{
			InitializeComponent();

			_origHandlers = existingHandlers;
			// Hashtable.Clone is shallow, but the values are strings, so edits to the copy leave
			// the caller's table alone until OK copies them back.
			_tempHandlers = (Hashtable) existingHandlers.Clone();
			_elementName = elementName;
			_isArea = isArea;

			string[][] events =
				{
					new string[] { "onblur", "The element lost the input focus" },
					new string[] { "onclick", "A pointer button was clicked" },
					new string[] { "ondblclick", "A pointer button was double-clicked" },
					new string[] { "onfocus", "The element got the input focus" },
					new string[] { "onkeydown", "A key was pressed down" },
					new string[] { "onkeypress", "A key was pressed and released" },
					new string[] { "onkeyup", "A key was released" },
					new string[] { "onmousedown", "A pointer button was pressed down" },
					new string[] { "onmousemove", "Pointer was moved within the element" },
					new string[] { "onmouseout", "Pointer was moved away from the element" },
					new string[] { "onmouseover", "Pointer was moved onto the element" },
					new string[] { "onmouseup", "A pointer button was released" },
				};

			foreach (string[] e in events)
			{
				// Add throws on a duplicate key, so each event name may appear only once in the
				// array above.
				_descripsForEvents.Add(e[0], e[1]);
			}
		}

		#endregion

		#region Public fields

		/// <summary>
		/// True iff user cancelled dialog.
		/// </summary>
		public bool Cancelled
		{
			get
			{
				return _cancelled;
			}
		}

		#endregion

		#region Form overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EventHandlersForm));
			this.grpMain = new System.Windows.Forms.GroupBox();
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.lblDescrip = new System.Windows.Forms.Label();
			this.cmbEvent = new System.Windows.Forms.ComboBox();
			this.lblInfoSupport = new System.Windows.Forms.Label();
			this.lblEvent = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.lblInfoOverview = new System.Windows.Forms.Label();
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnClearAll = new System.Windows.Forms.Button();
			this.help = new System.Windows.Forms.HelpProvider();
			this.grpMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpMain
			// 
			this.grpMain.Controls.Add(this.lblCode);
			this.grpMain.Controls.Add(this.txtCode);
			this.grpMain.Controls.Add(this.lblDescrip);
			this.grpMain.Controls.Add(this.cmbEvent);
			this.grpMain.Controls.Add(this.lblInfoSupport);
			this.grpMain.Controls.Add(this.lblEvent);
			this.grpMain.Controls.Add(this.lblName);
			this.grpMain.Controls.Add(this.lblInfoOverview);
			this.grpMain.Controls.Add(this.picIcon);
			this.grpMain.ForeColor = System.Drawing.Color.Blue;
			this.grpMain.Location = new System.Drawing.Point(8, 8);
			this.grpMain.Name = "grpMain";
			this.grpMain.Size = new System.Drawing.Size(312, 296);
			this.grpMain.TabIndex = 0;
			this.grpMain.TabStop = false;
			// 
			// lblCode
			// 
			this.lblCode.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCode.Location = new System.Drawing.Point(16, 168);
			this.lblCode.Name = "lblCode";
			this.lblCode.Size = new System.Drawing.Size(288, 32);
			this.lblCode.TabIndex = 6;
			this.lblCode.Text = "Type a line of &code to be carried out whenever the selected event occurs.";
			// 
			// txtCode
			// 
			this.txtCode.AcceptsReturn = true;
			this.txtCode.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.help.SetHelpString(this.txtCode, "Specifies the code that runs when the selected event occurs for this element.");
			this.txtCode.Location = new System.Drawing.Point(16, 200);
			this.txtCode.Multiline = true;
			this.txtCode.Name = "txtCode";
			this.txtCode.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.help.SetShowHelp(this.txtCode, true);
			this.txtCode.Size = new System.Drawing.Size(280, 80);
			this.txtCode.TabIndex = 7;
			this.txtCode.Text = "";
			this.txtCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCode_KeyPress);
			this.txtCode.Leave += new System.EventHandler(this.txtCode_Leave);
			// 
			// lblDescrip
			// 
			this.lblDescrip.AutoSize = true;
			this.lblDescrip.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.help.SetHelpKeyword(this.lblDescrip, "");
			this.help.SetHelpString(this.lblDescrip, "Displays a description of the selected event.");
			this.lblDescrip.Location = new System.Drawing.Point(72, 144);
			this.lblDescrip.Name = "lblDescrip";
			this.help.SetShowHelp(this.lblDescrip, true);
			this.lblDescrip.Size = new System.Drawing.Size(164, 17);
			this.lblDescrip.TabIndex = 5;
			this.lblDescrip.Text = "<description of selected event>";
			// 
			// cmbEvent
			// 
			this.cmbEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.help.SetHelpString(this.cmbEvent, "Lists the available events for this element.");
			this.cmbEvent.Location = new System.Drawing.Point(72, 120);
			this.cmbEvent.Name = "cmbEvent";
			this.help.SetShowHelp(this.cmbEvent, true);
			this.cmbEvent.Size = new System.Drawing.Size(224, 21);
			this.cmbEvent.Sorted = true;
			this.cmbEvent.TabIndex = 4;
			this.cmbEvent.SelectedIndexChanged += new System.EventHandler(this.cmbEvent_SelectedIndexChanged);
			// 
			// lblInfoSupport
			// 
			this.lblInfoSupport.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblInfoSupport.Location = new System.Drawing.Point(16, 80);
			this.lblInfoSupport.Name = "lblInfoSupport";
			this.lblInfoSupport.Size = new System.Drawing.Size(288, 32);
			this.lblInfoSupport.TabIndex = 2;
			this.lblInfoSupport.Text = "Note: Some users choose to disable scripts, and certain older or text-based browsers cannot run scripts at all.";
			// 
			// lblEvent
			// 
			this.lblEvent.AutoSize = true;
			this.lblEvent.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblEvent.Location = new System.Drawing.Point(16, 120);
			this.lblEvent.Name = "lblEvent";
			this.lblEvent.Size = new System.Drawing.Size(32, 17);
			this.lblEvent.TabIndex = 3;
			this.lblEvent.Text = "&Event";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.help.SetHelpString(this.lblName, "Displays a description of the current item.");
			this.lblName.Location = new System.Drawing.Point(40, 24);
			this.lblName.Name = "lblName";
			this.help.SetShowHelp(this.lblName, true);
			this.lblName.Size = new System.Drawing.Size(104, 17);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "<element name>";
			// 
			// lblInfoOverview
			// 
			this.lblInfoOverview.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblInfoOverview.Location = new System.Drawing.Point(16, 48);
			this.lblInfoOverview.Name = "lblInfoOverview";
			this.lblInfoOverview.Size = new System.Drawing.Size(288, 32);
			this.lblInfoOverview.TabIndex = 1;
			this.lblInfoOverview.Text = "You can use event handlers to run scripts in the Web browser when the user perfor" +
				"ms an action on this item.";
			// 
			// picIcon
			// 
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.Location = new System.Drawing.Point(16, 24);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(16, 16);
			this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picIcon.TabIndex = 3;
			this.picIcon.TabStop = false;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnCancel, "Closes this window without saving any changes you have made.");
			this.btnCancel.Location = new System.Drawing.Point(240, 312);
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
			this.btnOk.Location = new System.Drawing.Point(152, 312);
			this.btnOk.Name = "btnOk";
			this.help.SetShowHelp(this.btnOk, true);
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnClearAll
			// 
			this.btnClearAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpString(this.btnClearAll, "Removes all of the event handlers for this element.");
			this.btnClearAll.Location = new System.Drawing.Point(8, 312);
			this.btnClearAll.Name = "btnClearAll";
			this.help.SetShowHelp(this.btnClearAll, true);
			this.btnClearAll.Size = new System.Drawing.Size(80, 24);
			this.btnClearAll.TabIndex = 1;
			this.btnClearAll.Text = "Cle&ar All";
			this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
			// 
			// EventHandlersForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(328, 344);
			this.Controls.Add(this.btnClearAll);
			this.Controls.Add(this.grpMain);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EventHandlersForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Event Handlers";
			this.Load += new System.EventHandler(this.EventHandlersForm_Load);
			this.grpMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void EventHandlersForm_Load(object sender, System.EventArgs e)
		{
			lblName.Text = "Events for " + _elementName;

			PopulateEventList();

			// Owner drawing is turned on after the list is filled; from then on, every repaint
			// reads the working copy to pick colours.
			cmbEvent.DrawMode = DrawMode.OwnerDrawVariable;
			cmbEvent.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbEvent_DrawItem);
			txtCode.Select();
		}

		/// <summary>
		/// Highlight events that have code in an obvious way, like IE does.
		/// </summary>
		private void cmbEvent_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			e.DrawBackground();
			e.DrawFocusRectangle();

			string eventName = cmbEvent.Items[e.Index].ToString();

			// Events whose stored code is not null are drawn orange-red, or yellow when selected
			// so they still contrast with the highlight background.
			Brush textBrush = ((_tempHandlers[eventName] != null)
				? Brushes.OrangeRed
				: SystemBrushes.WindowText);

			if ((e.State & DrawItemState.Selected) != 0)
			{
				textBrush = ((_tempHandlers[eventName] != null)
					? Brushes.Yellow
					: SystemBrushes.Window);
			}

			// paint string in the specified Brush
			e.Graphics.DrawString(cmbEvent.Items[e.Index].ToString(), 
				cmbEvent.Font, 
				textBrush,
				e.Bounds);
		}

		private void PopulateEventList()
		{
			foreach (string eventType in _descripsForEvents.Keys)
			{
				// An event is listed if generic attributes support it, or if the element is an
				// area and area attributes support it.
				if (
					(_isArea && new AreaAttributes(null).SupportsEvent(eventType))
					||
					(new Attributes().SupportsEvent(eventType))
					)
				{
					cmbEvent.Items.Add(eventType);
				}
			}

			// Because the combo is sorted, index 0 is the alphabetically first supported event.
			// Setting it raises SelectedIndexChanged, which fills the code box and the
			// description.
			cmbEvent.SelectedIndex = 0;
		}

		private void txtCode_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Swallowing Enter keeps each handler on a single line, even though the box is
			// multiline and wraps long code.
			if (e.KeyChar == '\r') // kill return key on this 
				e.Handled = true;  // textbox it's multiline
		}

		private void cmbEvent_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A missing key and a null value both give null, which the TextBox shows as empty.
			txtCode.Text = (string) _tempHandlers[cmbEvent.Text];

			object descrip = _descripsForEvents[cmbEvent.Text];
			if (descrip != null)
				lblDescrip.Text = "(" + descrip + ")";
			else
				lblDescrip.Text = "(No description available)";
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The caller's Hashtable is cleared and refilled in place, so any reference the caller
			// holds sees the new handlers, including keys stored with null values.
			_origHandlers.Clear();
			foreach (string eventType in _tempHandlers.Keys)
				_origHandlers[eventType] = _tempHandlers[eventType];
			
			// The flag starts true, so any way of closing other than OK reports a cancel.
			_cancelled = false;
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnClearAll_Click(object sender, System.EventArgs e)
		{
			if (DialogResult.Yes == MessageBox.Show(this,
				"Do you want to delete all event handlers for this item?",
				"Imogen",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation,
				MessageBoxDefaultButton.Button2))
			{
				// Only the working copy is emptied; the caller's table changes only if OK follows.
				_tempHandlers.Clear();
				txtCode.Text = "";
			}
		}

		private void txtCode_Leave(object sender, System.EventArgs e)
		{
			// Blank or whitespace-only text is stored as null, so it counts as no handler for
			// colouring and on OK. Other text is kept untrimmed under whichever event is selected
			// when focus leaves the box.
			_tempHandlers[cmbEvent.Text] = txtCode.Text.Trim().Length == 0
				? null
				: txtCode.Text;
		}

	}
}
