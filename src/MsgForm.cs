/*
 * Shows an optional message whose text is the DescriptionAttribute of a Msg enum field, with any
 * content lines in a read-only box. OK writes the checkbox into the shared _dontShowAgain array at
 * the Msg's index, which callers check before creating the form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Imogen
{
	/// <summary>
	/// An optional message: shows a Msg value's Description text, and any content it concerns,
	/// with a box that switches the message off through Settings._dontShowAgain.
	/// </summary>
	public class MsgForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.TextBox txtContent;
		private System.Windows.Forms.CheckBox chkDontShowAgain;
		private System.Windows.Forms.Button btnOk;

		private Msg _msg;

		public MsgForm(Msg msg, ArrayList content)
		{
			InitializeComponent();

			_msg = msg;
			// Reflection finds the enum field named by msg.ToString() and reads its Description; a
			// period is added, so descriptions are written without one.
			lblMessage.Text = ((DescriptionAttribute) Attribute.GetCustomAttribute(
				typeof(Msg).GetField(msg.ToString()), typeof(DescriptionAttribute))).Description + ".";
			// Without content the text box is hidden and the rest moves up into its place.
			if (content == null)
			{
				txtContent.Visible = false;
				// The checkbox and button are anchored to the bottom, so they follow: the client
				// height of 200 becomes 80.
				this.Height -= txtContent.Height;
			}
			else
				txtContent.Lines = (string[]) content.ToArray(typeof(string));
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.txtContent = new System.Windows.Forms.TextBox();
			this.chkDontShowAgain = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(8, 8);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(320, 32);
			this.lblMessage.TabIndex = 0;
			// 
			// txtContent
			// 
			this.txtContent.Location = new System.Drawing.Point(8, 40);
			this.txtContent.Multiline = true;
			this.txtContent.Name = "txtContent";
			this.txtContent.ReadOnly = true;
			this.txtContent.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtContent.Size = new System.Drawing.Size(320, 120);
			this.txtContent.TabIndex = 1;
			this.txtContent.WordWrap = false;
			// 
			// chkDontShowAgain
			// 
			this.chkDontShowAgain.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.chkDontShowAgain.Location = new System.Drawing.Point(8, 168);
			this.chkDontShowAgain.Name = "chkDontShowAgain";
			this.chkDontShowAgain.Size = new System.Drawing.Size(232, 24);
			this.chkDontShowAgain.TabIndex = 2;
			this.chkDontShowAgain.Text = "&Don't show this message again";
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(248, 168);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// MsgForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(338, 200);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.txtContent);
			this.Controls.Add(this.chkDontShowAgain);
			this.Controls.Add(this.btnOk);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MsgForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = MainForm.APP_TITLE;
			this.ResumeLayout(false);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// CancelButton is also btnOk, so Escape records the checkbox too.
			MainForm.Settings._dontShowAgain[(int) _msg] = chkDontShowAgain.Checked;
			Close();
		}
	}
}
