/*
 * Dialog that edits the shared MainForm.Settings. On load, PopulateSettings copies the values of
 * _shown into the controls. OK checks the custom-browser choice, then copies every control back
 * into MainForm.Settings and closes, while Cancel closes without writing anything. Reset points
 * _shown at a fresh Settings and repopulates, and OK then clears the shared settings before
 * copying, so fields with no control also return to defaults. In the message list a checked item
 * means the message is shown, the inverse of the stored flag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Imogen
{
      public class SettingsForm : System.Windows.Forms.Form
      {
            /// <summary>
            /// Token the custom application's parameters must contain for the page filename; OK
            /// warns when it is missing, and Settings uses it alone as the default parameters.
            /// </summary>
            public const string PAGE_FILE_PLACEHOLDER = "%file%";

            /// <summary>
            /// Description and pattern for OpenFileDialog, separated by a bar.
            /// </summary>
            private const string FILE_FILTER_APPLICATIONS = "Applications (*.exe)|*.exe";

            private Button btnReset;
            private Button btnCancel;
            private Button btnOk;
            private GroupBox grpPreview;
            private RadioButton radWebDefault;
            private RadioButton radWebCustom;
            private Button btnBrowse;
            private TextBox txtWebApp;
            private Label lblWebParams;
            private TextBox txtWebParams;
            private Label lblWebInfo;
            private Panel pnlWebCustom;
            private Label lblRecent;
            private NumericUpDown updRecent;
            private Label lblMessages;
            private CheckedListBox clbMessages;
            private GroupBox grpInterface;
            private GroupBox grpHtml;
            private CheckBox chkRelativePath;

            private CheckBox chkNoBorder;
            private HelpProvider help;
            private CheckBox chkOmitZeroTabIndexes;
            
            private System.ComponentModel.Container components = null;

            // The settings shown; Reset shows a fresh set, which OK alone applies.
            private Settings _shown = MainForm.Settings;

            public SettingsForm()
            {
                  InitializeComponent();
            }

            protected override void Dispose( bool disposing )
            {
                  if( disposing )
                  {
                        if (components != null)
                        {	
                              components.Dispose();
                        }
                  }
                  base.Dispose( disposing );
            }

            #region Windows Form Designer generated code
            private void InitializeComponent()
            {
                  System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SettingsForm));
                  this.btnReset = new System.Windows.Forms.Button();
                  this.btnCancel = new System.Windows.Forms.Button();
                  this.btnOk = new System.Windows.Forms.Button();
                  this.grpPreview = new System.Windows.Forms.GroupBox();
                  this.pnlWebCustom = new System.Windows.Forms.Panel();
                  this.lblWebInfo = new System.Windows.Forms.Label();
                  this.lblWebParams = new System.Windows.Forms.Label();
                  this.txtWebParams = new System.Windows.Forms.TextBox();
                  this.btnBrowse = new System.Windows.Forms.Button();
                  this.txtWebApp = new System.Windows.Forms.TextBox();
                  this.radWebCustom = new System.Windows.Forms.RadioButton();
                  this.radWebDefault = new System.Windows.Forms.RadioButton();
                  this.grpInterface = new System.Windows.Forms.GroupBox();
                  this.updRecent = new System.Windows.Forms.NumericUpDown();
                  this.lblRecent = new System.Windows.Forms.Label();
                  this.lblMessages = new System.Windows.Forms.Label();
                  this.clbMessages = new System.Windows.Forms.CheckedListBox();
                  this.grpHtml = new System.Windows.Forms.GroupBox();
                  this.chkOmitZeroTabIndexes = new System.Windows.Forms.CheckBox();
                  this.chkNoBorder = new System.Windows.Forms.CheckBox();
                  this.chkRelativePath = new System.Windows.Forms.CheckBox();
                  this.help = new System.Windows.Forms.HelpProvider();
                  this.grpPreview.SuspendLayout();
                  this.pnlWebCustom.SuspendLayout();
                  this.grpInterface.SuspendLayout();
                  ((System.ComponentModel.ISupportInitialize)(this.updRecent)).BeginInit();
                  this.grpHtml.SuspendLayout();
                  this.SuspendLayout();
                  // 
                  // btnReset
                  // 
                  this.btnReset.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.help.SetHelpString(this.btnReset, "Clears these settings to their original default values.");
                  this.btnReset.Location = new System.Drawing.Point(8, 440);
                  this.btnReset.Name = "btnReset";
                  this.help.SetShowHelp(this.btnReset, true);
                  this.btnReset.Size = new System.Drawing.Size(80, 24);
                  this.btnReset.TabIndex = 3;
                  this.btnReset.Text = "&Reset";
                  this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
                  // 
                  // btnCancel
                  // 
                  this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                  this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.help.SetHelpString(this.btnCancel, "Closes this window without saving any changes you have made.");
                  this.btnCancel.Location = new System.Drawing.Point(248, 440);
                  this.btnCancel.Name = "btnCancel";
                  this.help.SetShowHelp(this.btnCancel, true);
                  this.btnCancel.Size = new System.Drawing.Size(80, 24);
                  this.btnCancel.TabIndex = 5;
                  this.btnCancel.Text = "Cancel";
                  this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
                  // 
                  // btnOk
                  // 
                  this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.help.SetHelpString(this.btnOk, "Closes this window and saves any changes you have made.");
                  this.btnOk.Location = new System.Drawing.Point(160, 440);
                  this.btnOk.Name = "btnOk";
                  this.help.SetShowHelp(this.btnOk, true);
                  this.btnOk.Size = new System.Drawing.Size(80, 24);
                  this.btnOk.TabIndex = 4;
                  this.btnOk.Text = "OK";
                  this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
                  // 
                  // grpPreview
                  // 
                  this.grpPreview.Controls.Add(this.pnlWebCustom);
                  this.grpPreview.Controls.Add(this.radWebCustom);
                  this.grpPreview.Controls.Add(this.radWebDefault);
                  this.grpPreview.ForeColor = System.Drawing.Color.Blue;
                  this.grpPreview.Location = new System.Drawing.Point(8, 8);
                  this.grpPreview.Name = "grpPreview";
                  this.grpPreview.Size = new System.Drawing.Size(320, 152);
                  this.grpPreview.TabIndex = 0;
                  this.grpPreview.TabStop = false;
                  this.grpPreview.Text = "Web Page Preview";
                  // 
                  // pnlWebCustom
                  // 
                  this.pnlWebCustom.Controls.Add(this.lblWebInfo);
                  this.pnlWebCustom.Controls.Add(this.lblWebParams);
                  this.pnlWebCustom.Controls.Add(this.txtWebParams);
                  this.pnlWebCustom.Controls.Add(this.btnBrowse);
                  this.pnlWebCustom.Controls.Add(this.txtWebApp);
                  this.pnlWebCustom.Enabled = false;
                  this.pnlWebCustom.Location = new System.Drawing.Point(32, 64);
                  this.pnlWebCustom.Name = "pnlWebCustom";
                  this.pnlWebCustom.Size = new System.Drawing.Size(280, 80);
                  this.pnlWebCustom.TabIndex = 2;
                  // 
                  // lblWebInfo
                  // 
                  this.lblWebInfo.AutoSize = true;
                  this.lblWebInfo.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.lblWebInfo.Location = new System.Drawing.Point(0, 60);
                  this.lblWebInfo.Name = "lblWebInfo";
                  this.lblWebInfo.Size = new System.Drawing.Size(176, 17);
                  this.lblWebInfo.TabIndex = 4;
                  this.lblWebInfo.Text = "<information about placeholders>";
                  // 
                  // lblWebParams
                  // 
                  this.lblWebParams.AutoSize = true;
                  this.lblWebParams.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.lblWebParams.Location = new System.Drawing.Point(0, 32);
                  this.lblWebParams.Name = "lblWebParams";
                  this.lblWebParams.Size = new System.Drawing.Size(61, 17);
                  this.lblWebParams.TabIndex = 2;
                  this.lblWebParams.Text = "&Parameters";
                  // 
                  // txtWebParams
                  // 
                  this.txtWebParams.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.txtWebParams, "Specifies the parameters, or command-line arguments, to be passed to the applicat" +
                        "ion when it is started.");
                  this.txtWebParams.Location = new System.Drawing.Point(64, 32);
                  this.txtWebParams.Name = "txtWebParams";
                  this.help.SetShowHelp(this.txtWebParams, true);
                  this.txtWebParams.Size = new System.Drawing.Size(136, 21);
                  this.txtWebParams.TabIndex = 3;
                  this.txtWebParams.Text = "";
                  // 
                  // btnBrowse
                  // 
                  this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.btnBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.btnBrowse, "Browses for an application on your computer.");
                  this.btnBrowse.Location = new System.Drawing.Point(208, 3);
                  this.btnBrowse.Name = "btnBrowse";
                  this.help.SetShowHelp(this.btnBrowse, true);
                  this.btnBrowse.Size = new System.Drawing.Size(64, 24);
                  this.btnBrowse.TabIndex = 1;
                  this.btnBrowse.Text = "&Browse ...";
                  this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
                  // 
                  // txtWebApp
                  // 
                  this.txtWebApp.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.txtWebApp, "Displays the path to the application that will be used to preview Web pages.");
                  this.txtWebApp.Location = new System.Drawing.Point(0, 4);
                  this.txtWebApp.Name = "txtWebApp";
                  this.txtWebApp.ReadOnly = true;
                  this.help.SetShowHelp(this.txtWebApp, true);
                  this.txtWebApp.Size = new System.Drawing.Size(200, 21);
                  this.txtWebApp.TabIndex = 0;
                  this.txtWebApp.Text = "";
                  // 
                  // radWebCustom
                  // 
                  this.radWebCustom.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.radWebCustom.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.radWebCustom, "Specifies that Imogen\'s Web Page Preview command will open the Web page with an a" +
                        "pplication of your choice.");
                  this.radWebCustom.Location = new System.Drawing.Point(16, 44);
                  this.radWebCustom.Name = "radWebCustom";
                  this.help.SetShowHelp(this.radWebCustom, true);
                  this.radWebCustom.Size = new System.Drawing.Size(224, 16);
                  this.radWebCustom.TabIndex = 1;
                  this.radWebCustom.Text = "Previe&w Web pages in another application";
                  this.radWebCustom.CheckedChanged += new System.EventHandler(this.radWebCustom_CheckedChanged);
                  // 
                  // radWebDefault
                  // 
                  this.radWebDefault.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.radWebDefault.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.radWebDefault, "Specifies that Imogen\'s Web Page Preview command will display the Web page in your" +
                        " default Web browser.");
                  this.radWebDefault.Location = new System.Drawing.Point(16, 24);
                  this.radWebDefault.Name = "radWebDefault";
                  this.help.SetShowHelp(this.radWebDefault, true);
                  this.radWebDefault.Size = new System.Drawing.Size(224, 16);
                  this.radWebDefault.TabIndex = 0;
                  this.radWebDefault.Text = "Pre&view Web pages in my default browser";
                  // 
                  // grpInterface
                  // 
                  this.grpInterface.Controls.Add(this.updRecent);
                  this.grpInterface.Controls.Add(this.lblRecent);
                  this.grpInterface.Controls.Add(this.lblMessages);
                  this.grpInterface.Controls.Add(this.clbMessages);
                  this.grpInterface.ForeColor = System.Drawing.Color.Blue;
                  this.grpInterface.Location = new System.Drawing.Point(8, 280);
                  this.grpInterface.Name = "grpInterface";
                  this.grpInterface.Size = new System.Drawing.Size(320, 152);
                  this.grpInterface.TabIndex = 2;
                  this.grpInterface.TabStop = false;
                  this.grpInterface.Text = "User Interface";
                  // 
                  // updRecent
                  // 
                  this.help.SetHelpString(this.updRecent, "Specifies the number of recently opened files to list on the File menu.  You can " +
                        "select a recently opened file to open it again without having to browse to its " +
                        "location.");
                  this.updRecent.Location = new System.Drawing.Point(216, 22);
                  this.updRecent.Maximum = new decimal(new int[] {
                                                                       15,
                                                                       0,
                                                                       0,
                                                                       0});
                  this.updRecent.Name = "updRecent";
                  this.help.SetShowHelp(this.updRecent, true);
                  this.updRecent.Size = new System.Drawing.Size(40, 21);
                  this.updRecent.TabIndex = 1;
                  // 
                  // lblRecent
                  // 
                  this.lblRecent.AutoSize = true;
                  this.lblRecent.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.lblRecent.Location = new System.Drawing.Point(16, 24);
                  this.lblRecent.Name = "lblRecent";
                  this.lblRecent.Size = new System.Drawing.Size(203, 17);
                  this.lblRecent.TabIndex = 0;
                  this.lblRecent.Text = "Display this many re&cently opened files:";
                  // 
                  // lblMessages
                  // 
                  this.lblMessages.AutoSize = true;
                  this.lblMessages.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.lblMessages.Location = new System.Drawing.Point(16, 48);
                  this.lblMessages.Name = "lblMessages";
                  this.lblMessages.Size = new System.Drawing.Size(269, 17);
                  this.lblMessages.TabIndex = 2;
                  this.lblMessages.Text = "Show the following optional &messages and warnings:";
                  // 
                  // clbMessages
                  // 
                  this.clbMessages.CheckOnClick = true;
                  this.help.SetHelpString(this.clbMessages, "Specifies which optional messages and warnings will be displayed.  These messages" +
                        " can give you useful hints, but you may only want to read them once.");
                  this.clbMessages.Location = new System.Drawing.Point(16, 72);
                  this.clbMessages.Name = "clbMessages";
                  this.help.SetShowHelp(this.clbMessages, true);
                  this.clbMessages.Size = new System.Drawing.Size(288, 68);
                  this.clbMessages.TabIndex = 3;
                  // 
                  // grpHtml
                  // 
                  this.grpHtml.Controls.Add(this.chkOmitZeroTabIndexes);
                  this.grpHtml.Controls.Add(this.chkNoBorder);
                  this.grpHtml.Controls.Add(this.chkRelativePath);
                  this.grpHtml.ForeColor = System.Drawing.Color.Blue;
                  this.grpHtml.Location = new System.Drawing.Point(8, 168);
                  this.grpHtml.Name = "grpHtml";
                  this.grpHtml.Size = new System.Drawing.Size(320, 104);
                  this.grpHtml.TabIndex = 1;
                  this.grpHtml.TabStop = false;
                  this.grpHtml.Text = "HTML Generation";
                  // 
                  // chkOmitZeroTabIndexes
                  // 
                  this.chkOmitZeroTabIndexes.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.chkOmitZeroTabIndexes.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.chkOmitZeroTabIndexes, "If this box is checked, Imogen will only include the tabindex attribute for an ar" +
                        "ea element when its value is not zero.  This shortens the HTML code where you h" +
                        "ave not used tab indexes, but it might change the tab order for an existing ima" +
                        "ge map that used zero as a meaningful value.");
                  this.chkOmitZeroTabIndexes.Location = new System.Drawing.Point(16, 72);
                  this.chkOmitZeroTabIndexes.Name = "chkOmitZeroTabIndexes";
                  this.help.SetShowHelp(this.chkOmitZeroTabIndexes, true);
                  this.chkOmitZeroTabIndexes.Size = new System.Drawing.Size(256, 16);
                  this.chkOmitZeroTabIndexes.TabIndex = 2;
                  this.chkOmitZeroTabIndexes.Text = "Omit shapes\' tab indexes where the value is &zero";
                  // 
                  // chkNoBorder
                  // 
                  this.chkNoBorder.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.chkNoBorder.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.chkNoBorder, "If this box is checked, Imogen will automatically include a CSS (Cascading Style" +
                        " Sheets) style in new image maps that prevents the image from displaying with a" +
                        " highlighted link border.  You can modify this style in Image Properties.");
                  this.chkNoBorder.Location = new System.Drawing.Point(16, 48);
                  this.chkNoBorder.Name = "chkNoBorder";
                  this.help.SetShowHelp(this.chkNoBorder, true);
                  this.chkNoBorder.Size = new System.Drawing.Size(280, 16);
                  this.chkNoBorder.TabIndex = 1;
                  this.chkNoBorder.Text = "Suppress image b&order for newly created image maps";
                  // 
                  // chkRelativePath
                  // 
                  this.chkRelativePath.FlatStyle = System.Windows.Forms.FlatStyle.System;
                  this.chkRelativePath.ForeColor = System.Drawing.SystemColors.ControlText;
                  this.help.SetHelpString(this.chkRelativePath, @"If this box is checked, Imogen uses a relative image source (such as 'images/me.jpg') when saving a page to the same drive on which the image is stored.  This means that the image will still be found and displayed correctly if you move both files to another location or upload them to a Web site.  If the box is not checked, Imogen always uses an absolute image source (such as 'file:///c:/images/me.jpg'), which assumes that the image file will never be moved.");
                  this.chkRelativePath.Location = new System.Drawing.Point(16, 24);
                  this.chkRelativePath.Name = "chkRelativePath";
                  this.help.SetShowHelp(this.chkRelativePath, true);
                  this.chkRelativePath.Size = new System.Drawing.Size(264, 16);
                  this.chkRelativePath.TabIndex = 0;
                  this.chkRelativePath.Text = "Use r&elative path for image source where possible";
                  // 
                  // SettingsForm
                  // 
                  this.AcceptButton = this.btnOk;
                  this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
                  this.CancelButton = this.btnCancel;
                  this.ClientSize = new System.Drawing.Size(338, 472);
                  this.Controls.Add(this.grpHtml);
                  this.Controls.Add(this.grpInterface);
                  this.Controls.Add(this.grpPreview);
                  this.Controls.Add(this.btnReset);
                  this.Controls.Add(this.btnCancel);
                  this.Controls.Add(this.btnOk);
                  this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
                  this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                  this.HelpButton = true;
                  this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
                  this.MaximizeBox = false;
                  this.MinimizeBox = false;
                  this.Name = "SettingsForm";
                  this.ShowInTaskbar = false;
                  this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                  this.Text = "Settings";
                  this.Load += new System.EventHandler(this.SettingsForm_Load);
                  this.grpPreview.ResumeLayout(false);
                  this.pnlWebCustom.ResumeLayout(false);
                  this.grpInterface.ResumeLayout(false);
                  ((System.ComponentModel.ISupportInitialize)(this.updRecent)).EndInit();
                  this.grpHtml.ResumeLayout(false);
                  this.ResumeLayout(false);

            }
            #endregion

            private void btnOk_Click(object sender, System.EventArgs e)
            {
                  // A missing placeholder only warns, and the user may keep going; an empty
                  // application path is checked either way.
                  if (radWebCustom.Checked && txtWebParams.Text.IndexOf(PAGE_FILE_PLACEHOLDER) == -1)
                  {
                        // Button2 makes No the default, so pressing Enter here cancels the OK.
                        if (DialogResult.No == MessageBox.Show(this, "You have not included the " + PAGE_FILE_PLACEHOLDER + " parameter placeholder, so the custom application will be unable to locate the Web page.\n\nDo you want to continue?", "Imogen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                        {
                              return;
                        }
                  }
                  // An empty path opens the browse dialog straight away; the return means the user
                  // must press OK again after choosing.
                  if (radWebCustom.Checked && txtWebApp.Text.Length == 0)
                  {
                        MainForm.ShowInfoBox("Please specify the application to be used for previewing Web pages.");
                        btnBrowse_Click(btnBrowse, EventArgs.Empty);
                        return;
                  }

                  // The two differ only after Reset. Clear also restores fields this form has no
                  // control for, such as the default folder, and replaces the recent-file list
                  // with an empty one.
                  if (_shown != MainForm.Settings)
                        MainForm.Settings.Clear();
                  MainForm.Settings._useCustomBrowser = radWebCustom.Checked;
                  MainForm.Settings._customBrowser = txtWebApp.Text;
                  MainForm.Settings._customParams = txtWebParams.Text;
                  MainForm.Settings._favourRelativeImagePath = chkRelativePath.Checked;
                  MainForm.Settings._noBorderByDefault = chkNoBorder.Checked;
                  MainForm.Settings._omitZeroTabIndexes = chkOmitZeroTabIndexes.Checked;

                  // The control's range is 0 to 15, and the list's Capacity is given the same
                  // number.
                  MainForm.Settings._maxRecentFiles = (int)updRecent.Value;
                  MainForm.Settings._recentFiles.Capacity = MainForm.Settings._maxRecentFiles;

                  // Relies on the list holding one item per flag in Msg order, as PopulateSettings
                  // builds it; an unchecked item 2, for example, stores true in _dontShowAgain[2].
                  for (int i = 0; i < MainForm.Settings._dontShowAgain.Length; i++)
                  {
                        MainForm.Settings._dontShowAgain[i] = !clbMessages.GetItemChecked(i);
                  }

                  Close();
            }

            private void btnCancel_Click(object sender, EventArgs e)
            {
                  Close();
            }

            private void radWebCustom_CheckedChanged(object sender, System.EventArgs e)
            {
                  // Also runs when PopulateSettings sets the radio buttons, so the panel's enabled
                  // state follows the loaded choice.
                  pnlWebCustom.Enabled = radWebCustom.Checked;
            }

            private void SettingsForm_Load(object sender, System.EventArgs e)
            {
                  PopulateSettings();
            }

            private void PopulateSettings()
            {
                  lblWebInfo.Text = "Use " + PAGE_FILE_PLACEHOLDER + " for the Web page filename.";

                  // Setting Value outside the control's 0 to 15 range throws
                  // ArgumentOutOfRangeException.
                  updRecent.Value = _shown._maxRecentFiles;
                  chkRelativePath.Checked = _shown._favourRelativeImagePath;
                  chkNoBorder.Checked = _shown._noBorderByDefault;
                  chkOmitZeroTabIndexes.Checked = _shown._omitZeroTabIndexes;

                  radWebDefault.Checked = !_shown._useCustomBrowser;
                  // Setting both explicitly makes radWebCustom's CheckedChanged fire whenever its
                  // state changes, keeping pnlWebCustom in step.
                  radWebCustom.Checked = !radWebDefault.Checked;
                  txtWebApp.Text = _shown._customBrowser;
                  txtWebParams.Text = _shown._customParams;

                  // Emptied first so that repopulating after Reset does not add the messages
                  // twice.
                  clbMessages.Items.Clear();
                  for (int i = 0; i < _shown._dontShowAgain.Length; i++)
                  {
                        // Treats i as a Msg value, so the enum's values must run 0, 1, 2 and so
                        // on, and each member needs a Description attribute, whose text becomes
                        // the item's label.
                        string name = Enum.GetName(typeof(Msg), i);
                        FieldInfo field = typeof(Msg).GetField(name);

                        DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), true);
                        DescriptionAttribute descAttr = attributes[0];

                        string desc = descAttr.Description;
                        clbMessages.Items.Add(desc, !_shown._dontShowAgain[i]);
                  }
            }

            private void btnBrowse_Click(object sender, System.EventArgs e)
            {
                  using (OpenFileDialog dialog = new OpenFileDialog())
                  {
                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        dialog.Filter = FILE_FILTER_APPLICATIONS;
                        dialog.ShowDialog(this);

                        // A new dialog's FileName is empty unless a file was chosen, so cancelling
                        // leaves the current path in place.
                        if (dialog.FileName.Length > 0)
                        {
                              txtWebApp.Text = dialog.FileName;
                        }
                  }
            }

            private void btnReset_Click(object sender, System.EventArgs e)
            {
                  if (DialogResult.Yes == MessageBox.Show(this, "Do you want to restore the default settings from when Imogen was installed?", "Imogen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                  {
                        // The shared settings are reset only by OK, so Cancel afterwards keeps the
                        // old values.
                        _shown = new Settings();
                        PopulateSettings();
                  }
            }
      }
}
