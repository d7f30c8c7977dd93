/*
 * Reads a typed address and parses it as an absolute Uri on OK. Text that does not parse shows an
 * error box and keeps the dialog open, so a null Uri after closing means the user cancelled.
 */
using System;
using System.Windows.Forms;

namespace Imogen
{
	/// <summary>
	/// Asks for the Web address of a page or an image to open. Uri stays null unless OK accepts
	/// an absolute address.
	/// </summary>
	public class OpenWebResourceForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAddress;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		private Uri _uri = null;

		public OpenWebResourceForm()
		{
			InitializeComponent();
		}

		public Uri Uri
		{
			get { return _uri; }
		}

		private void InitializeComponent()
		{
			this.lblAddress = new System.Windows.Forms.Label();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Location = new System.Drawing.Point(8, 8);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.TabIndex = 0;
			this.lblAddress.Text = "Type the &Web address of a Web page or an image to open.";
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(8, 32);
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.Size = new System.Drawing.Size(320, 21);
			this.txtAddress.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(160, 64);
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
			this.btnCancel.Location = new System.Drawing.Point(248, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// OpenWebResourceForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 96);
			this.Controls.Add(this.lblAddress);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenWebResourceForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Open from the Web";
			this.ResumeLayout(false);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			MainForm.StripSpacesFromTextBoxes(this);
			// UriKind.Absolute rejects relative text such as 'one.html', which has no scheme.
			if (!Uri.TryCreate(txtAddress.Text, UriKind.Absolute, out _uri))
			{
				MainForm.ShowErrorBox("Type the complete Web address of the page or image, such as 'http://www.example.com/map.html'.");
				return;
			}
			Close();
		}
	}
}
