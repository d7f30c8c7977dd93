using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Imogen
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblDescrip;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.LinkLabel lklWeb;
		private System.Windows.Forms.Label lblWeb;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.GroupBox grpInfo;
		private System.Windows.Forms.Label lblHtmlAgility;
		private System.Windows.Forms.Label lblThanks;
		private System.Windows.Forms.Label lblBuildType;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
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
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutForm));
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblDescrip = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.grpInfo = new System.Windows.Forms.GroupBox();
			this.lblThanks = new System.Windows.Forms.Label();
			this.lblHtmlAgility = new System.Windows.Forms.Label();
			this.lblWeb = new System.Windows.Forms.Label();
			this.lklWeb = new System.Windows.Forms.LinkLabel();
			this.btnOk = new System.Windows.Forms.Button();
			this.lblBuildType = new System.Windows.Forms.Label();
			this.grpInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// picIcon
			// 
			this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
			this.picIcon.Location = new System.Drawing.Point(0, 16);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(48, 48);
			this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picIcon.TabIndex = 0;
			this.picIcon.TabStop = false;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTitle.ForeColor = System.Drawing.Color.MediumVioletRed;
			this.lblTitle.Location = new System.Drawing.Point(40, 36);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(105, 32);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.Text = "Imogen";
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(144, 49);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(56, 17);
			this.lblVersion.TabIndex = 2;
			this.lblVersion.Text = "<version>";
			// 
			// lblDescrip
			// 
			this.lblDescrip.AutoSize = true;
			this.lblDescrip.Location = new System.Drawing.Point(16, 16);
			this.lblDescrip.Name = "lblDescrip";
			this.lblDescrip.Size = new System.Drawing.Size(181, 17);
			this.lblDescrip.TabIndex = 3;
			this.lblDescrip.Text = "A free HTML image map generator.";
			// 
			// lblCopyright
			// 
			this.lblCopyright.AutoSize = true;
			this.lblCopyright.Location = new System.Drawing.Point(16, 40);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(67, 17);
			this.lblCopyright.TabIndex = 5;
			this.lblCopyright.Text = "<copyright>";
			// 
			// grpInfo
			// 
			this.grpInfo.Controls.Add(this.lblThanks);
			this.grpInfo.Controls.Add(this.lblHtmlAgility);
			this.grpInfo.Controls.Add(this.lblCopyright);
			this.grpInfo.Controls.Add(this.lblWeb);
			this.grpInfo.Controls.Add(this.lklWeb);
			this.grpInfo.Controls.Add(this.lblDescrip);
			this.grpInfo.Location = new System.Drawing.Point(8, 72);
			this.grpInfo.Name = "grpInfo";
			this.grpInfo.Size = new System.Drawing.Size(256, 152);
			this.grpInfo.TabIndex = 4;
			this.grpInfo.TabStop = false;
			// 
			// lblThanks
			// 
			this.lblThanks.AutoSize = true;
			this.lblThanks.Location = new System.Drawing.Point(16, 124);
			this.lblThanks.Name = "lblThanks";
			this.lblThanks.Size = new System.Drawing.Size(221, 17);
			this.lblThanks.TabIndex = 9;
			this.lblThanks.Text = "Thanks to Ellis Harrow for geometry help.";
			// 
			// lblHtmlAgility
			// 
			this.lblHtmlAgility.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblHtmlAgility.Location = new System.Drawing.Point(16, 88);
			this.lblHtmlAgility.Name = "lblHtmlAgility";
			this.lblHtmlAgility.Size = new System.Drawing.Size(216, 32);
			this.lblHtmlAgility.TabIndex = 8;
			this.lblHtmlAgility.Text = "This program incorporates the .NET HTML Agility Pack by Simon Mourier.";
			// 
			// lblWeb
			// 
			this.lblWeb.AutoSize = true;
			this.lblWeb.Location = new System.Drawing.Point(16, 64);
			this.lblWeb.Name = "lblWeb";
			this.lblWeb.Size = new System.Drawing.Size(52, 17);
			this.lblWeb.TabIndex = 6;
			this.lblWeb.Text = "Web site:";
			// 
			// lklWeb
			// 
			this.lklWeb.AutoSize = true;
			this.lklWeb.Location = new System.Drawing.Point(68, 64);
			this.lklWeb.Name = "lklWeb";
			this.lklWeb.Size = new System.Drawing.Size(80, 17);
			this.lklWeb.TabIndex = 7;
			this.lklWeb.TabStop = true;
			this.lklWeb.Tag = "http://www.mapmaker.example/";
			this.lklWeb.Text = "www.mapmaker.example";
			this.lklWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklWeb_LinkClicked);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(184, 232);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 24);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// lblBuildType
			// 
			this.lblBuildType.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBuildType.Location = new System.Drawing.Point(160, 8);
			this.lblBuildType.Name = "lblBuildType";
			this.lblBuildType.Size = new System.Drawing.Size(104, 17);
			this.lblBuildType.TabIndex = 9;
			this.lblBuildType.Text = "<build type>";
			this.lblBuildType.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// AboutForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(274, 264);
			this.Controls.Add(this.lblBuildType);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.grpInfo);
			this.Controls.Add(this.picIcon);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About Imogen";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			this.grpInfo.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs as the form loads, after InitializeComponent has built the placeholder labels, so
		/// the texts set here overwrite them.
		/// </summary>
		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			lblBuildType.Text = "Release Build";
			lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			lblCopyright.Text = ((AssemblyCopyrightAttribute) Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute))).Copyright;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The address opened comes from the link's Tag, not its visible text. The form must be
		/// shown with a MainForm as its Owner for the cast to succeed.
		/// </summary>
		private void lklWeb_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			((MainForm) Owner).StartProcess(lklWeb.Tag.ToString(), null);
		}
	}
}
