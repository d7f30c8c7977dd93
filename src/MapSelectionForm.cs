/*
 * Lists each image map of a page and returns the chosen map node. The constructor fills the list
 * box and _mapNodes from one pass over the same table, so a list index also finds its node. OK
 * stores that node and closes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using HtmlAgilityPack;

namespace Imogen
{
	/// <summary>
	/// Lets the user pick one of a page's image maps, each listed by its name and the source of
	/// the image that uses it. SelectedMap stays null unless OK is pressed with a map chosen.
	/// </summary>
	public class MapSelectionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ListBox lstMaps;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// The map nodes in the order of the list's items.
		/// </summary>
		private ArrayList _mapNodes = new ArrayList();
		private HtmlNode _selectedMap = null;

		public MapSelectionForm(Hashtable imgNodesForMapNodes)
		{
			InitializeComponent();

			foreach (DictionaryEntry entry in imgNodesForMapNodes)
			{
				HtmlNode map = (HtmlNode) entry.Key;
				_mapNodes.Add(map);
				// Each key needs a name attribute and each value a src attribute, as both are read
				// without checks.
				lstMaps.Items.Add(map.Attributes["name"].Value + "  (" + ((HtmlNode) entry.Value).Attributes["src"].Value + ")");
			}
			// The table must hold at least one entry, since the first item is selected.
			lstMaps.SelectedIndex = 0;
		}

		public HtmlNode SelectedMap
		{
			get { return _selectedMap; }
		}

		private void InitializeComponent()
		{
			this.lblInfo = new System.Windows.Forms.Label();
			this.lstMaps = new System.Windows.Forms.ListBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.Location = new System.Drawing.Point(8, 8);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.TabIndex = 0;
			this.lblInfo.Text = "This Web page has several image maps.  Choose the &map to open.";
			// 
			// lstMaps
			// 
			this.lstMaps.Location = new System.Drawing.Point(8, 32);
			this.lstMaps.Name = "lstMaps";
			this.lstMaps.Size = new System.Drawing.Size(320, 121);
			this.lstMaps.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(160, 160);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(248, 160);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// MapSelectionForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 192);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lstMaps);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MapSelectionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Choose an Image Map";
			this.ResumeLayout(false);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if (lstMaps.SelectedIndex != -1)
			{
				_selectedMap = (HtmlNode) _mapNodes[lstMaps.SelectedIndex];
				Close();
			}
		}
	}
}
