/*
 * Runs the main window of an image-map editor: it loads an image, or an HTML page holding an image
 * map, into an ImageMapBox, lets the user draw rectangles, circles and polygons on it, and writes
 * the result out as HTML. Opening goes from a menu, toolbar, recent-file or drag-drop handler into
 * TryToOpenFile, then HandleUnsavedChanges, then OpenFile, which downloads web resources, parses
 * HTML with HtmlParser and resets state through OpenFile_Internal. Saving and previewing build
 * markup with HtmlGenerator from the map, the image attributes and the stored page template. The
 * static Settings object is loaded in MainForm_Load and saved when the form closes, and map events
 * keep the _unsavedChanges flag, the status bar and the enabled commands current. EnableCommands
 * is the single place that enables menu items, and the toolbar copies that state and dispatches
 * its clicks to the matching menu handlers.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Resources;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Windows.Forms;

#endregion

namespace Imogen
{
    /// <summary>
    /// Owns the ImageMapBox and every piece of document state. The map box is added to pnlMain only
    /// when the form loads, not in the constructor.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        #region Constants

        // Application constants

        public const string APP_TITLE = "Imogen";

        /// <summary>
        /// These two values are compared with Environment.OSVersion.Platform to set UNIX. Either
        /// match selects the xdg-open launch in StartProcess and the managed path shortening in
        /// GetCompactPath.
        /// </summary>
        private const int PLATF_OLD_MONO = 128;
        private const int PLATF_UNIX = 4;

        // Filenames relative to application startup path

        private const string SETTINGS_FILE = "Settings.xml";
        /// <summary>
        /// Resolved against Application.StartupPath and opened by mnuHelpVersions_Click through
        /// StartProcess with no arguments.
        /// </summary>
        private const string VERSIONS_FILE = "Versions.txt";
        /// <summary>
        /// mnuHelpTopics_Click checks that this file exists before it calls Help.ShowHelp, and it
        /// reports a missing file separately from a failure to open it.
        /// </summary>
        private const string HELP_FILE     = "Imogen.chm";
        
        // Temp filenames

        private const string WEB_PAGE_PREVIEW_FILENAME =
            "Imogen_Preview.html";

        // File filters

        private const string FILE_FILTER_SAVE =
            "Web pages with image maps (*.htm; *.html)|*.htm;*.html";

        /// <summary>
        /// The first entry combines every image and HTML extension, so a new OpenFileDialog starts
        /// with all supported files listed. The image extensions here match _imageFileExtensions,
        /// which decides how a chosen file is opened.
        /// </summary>
        private const string FILE_FILTER_OPEN =
            "All supported files|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.htm;*.html|" +
            "Web pages with image maps (*.htm; *.html)|*.htm;*.html|" +
            "All image files (*.bmp; *.gif; *.jpg; *.jpeg; *.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png|" +
            "Bitmap images (*.bmp)|*.bmp|" + 
            "Graphics Interchange Format (*.gif)|*.gif|" + 
            "JPEG images (*.jpg; *.jpeg)|*.jpg;*.jpeg|" +
            "Portable Network Graphics (*.png)|*.png";

        /// <summary>
        /// An image-only version of FILE_FILTER_OPEN without the HTML entries. It is public, unlike
        /// the other filters.
        /// </summary>
        public const string FILE_FILTER_OPEN_IMAGES = 
            "All image files|*.bmp;*.gif;*.jpg;*.jpeg;*.png|" +
            "Bitmap images (*.bmp)|*.bmp|" +
            "Graphics Interchange Format (*.gif)|*.gif|" +
            "JPEG images (*.jpg; *.jpeg)|*.jpg;*.jpeg|" +
            "Portable Network Graphics (*.png)|*.png";
        
        #endregion
        
        #region Controls/Components

        #region System.Windows.Forms.MainMenu mnu
        private System.Windows.Forms.MainMenu mnu;
        #endregion
        #region System.Windows.Forms.MenuItem mnuHelp
        private System.Windows.Forms.MenuItem mnuHelp;
        #endregion
        #region System.Windows.Forms.MenuItem mnuHelpTopics
        private System.Windows.Forms.MenuItem mnuHelpTopics;
        #endregion
        #region System.Windows.Forms.MenuItem mnuHelpAbout
        private System.Windows.Forms.MenuItem mnuHelpAbout;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFile
        private System.Windows.Forms.MenuItem mnuFile;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEdit
        private System.Windows.Forms.MenuItem mnuEdit;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileExit
        private System.Windows.Forms.MenuItem mnuFileExit;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSep1
        private System.Windows.Forms.MenuItem mnuFileSep1;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileWebPreview
        private System.Windows.Forms.MenuItem mnuFileWebPreview;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSep0
        private System.Windows.Forms.MenuItem mnuFileSep0;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditSep0
        private System.Windows.Forms.MenuItem mnuEditSep0;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditSep1
        private System.Windows.Forms.MenuItem mnuEditSep1;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditNext
        private System.Windows.Forms.MenuItem mnuEditNext;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditModeRect
        private System.Windows.Forms.MenuItem mnuEditModeRect;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditModeCircle
        private System.Windows.Forms.MenuItem mnuEditModeCircle;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditModePoly
        private System.Windows.Forms.MenuItem mnuEditModePoly;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditProperties
        private System.Windows.Forms.MenuItem mnuEditProperties;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditDelete
        private System.Windows.Forms.MenuItem mnuEditDelete;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditDeleteAll
        private System.Windows.Forms.MenuItem mnuEditDeleteAll;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditSep2
        private System.Windows.Forms.MenuItem mnuEditSep2;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileOpen
        private System.Windows.Forms.MenuItem mnuFileOpen;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSave
        private System.Windows.Forms.MenuItem mnuFileSave;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSaveAs
        private System.Windows.Forms.MenuItem mnuFileSaveAs;
        #endregion
        #region System.Windows.Forms.ToolBar tbr
        /// <summary>
        /// Each non-separator button gets a MenuItemClickDelegate in its Tag from
        /// MapToolbarButtonsToMenuCommands. tbr_ButtonClick relies on that tag to run the matching
        /// menu handler.
        /// </summary>
        private System.Windows.Forms.ToolBar tbr;
        #endregion
        #region System.Windows.Forms.StatusBar status
        private System.Windows.Forms.StatusBar status;
        #endregion
        #region System.Windows.Forms.Panel pnlMain
        private System.Windows.Forms.Panel pnlMain;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSep2
        private System.Windows.Forms.MenuItem mnuFileSep2;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileRecent
        /// <summary>
        /// This item stays disabled and is visible only while the recent list is empty.
        /// InitRecentFilesMenu inserts the recent-file items directly after its index.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuFileRecent;
        #endregion
        #region System.Windows.Forms.ImageList imlTools
        private System.Windows.Forms.ImageList imlTools;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbModeRect
        private System.Windows.Forms.ToolBarButton tbbModeRect;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbModeCircle
        private System.Windows.Forms.ToolBarButton tbbModeCircle;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbModePoly
        private System.Windows.Forms.ToolBarButton tbbModePoly;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSep0
        private System.Windows.Forms.ToolBarButton tbbSep0;
        #endregion
        #region System.Windows.Forms.MenuItem mnuHelpVersions
        private System.Windows.Forms.MenuItem mnuHelpVersions;
        #endregion
        #region System.Windows.Forms.MenuItem mnuHelpSep0
        private System.Windows.Forms.MenuItem mnuHelpSep0;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileClose
        private System.Windows.Forms.MenuItem mnuFileClose;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbOpen
        private System.Windows.Forms.ToolBarButton tbbOpen;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSave
        private System.Windows.Forms.ToolBarButton tbbSave;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSep1
        private System.Windows.Forms.ToolBarButton tbbSep1;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbWebPreview
        private System.Windows.Forms.ToolBarButton tbbWebPreview;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSep2
        private System.Windows.Forms.ToolBarButton tbbSep2;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileMapProps
        private System.Windows.Forms.MenuItem mnuFileMapProps;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileSep3
        private System.Windows.Forms.MenuItem mnuFileSep3;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditClosePoly
        private System.Windows.Forms.MenuItem mnuEditClosePoly;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditSep3
        private System.Windows.Forms.MenuItem mnuEditSep3;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSep3
        private System.Windows.Forms.ToolBarButton tbbSep3;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbPropsMap
        private System.Windows.Forms.ToolBarButton tbbPropsMap;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbPropsShape
        private System.Windows.Forms.ToolBarButton tbbPropsShape;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbSep4
        private System.Windows.Forms.ToolBarButton tbbSep4;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbDelete
        private System.Windows.Forms.ToolBarButton tbbDelete;
        #endregion
        #region System.Windows.Forms.MenuItem mnuEditPrev
        private System.Windows.Forms.MenuItem mnuEditPrev;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFilePageProps
        private System.Windows.Forms.MenuItem mnuFilePageProps;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileImageProps
        private System.Windows.Forms.MenuItem mnuFileImageProps;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbPropsImage
        private System.Windows.Forms.ToolBarButton tbbPropsImage;
        #endregion
        #region System.Windows.Forms.MenuItem mnuTools
        private System.Windows.Forms.MenuItem mnuTools;
        #endregion
        #region System.Windows.Forms.MenuItem mnuToolsSettings
        private System.Windows.Forms.MenuItem mnuToolsSettings;
        #endregion
        #region System.Windows.Forms.MenuItem mnuFileOpenWeb
        private System.Windows.Forms.MenuItem mnuFileOpenWeb;
        #endregion
        #region System.Windows.Forms.LinkLabel lklShapeInfo
        /// <summary>
        /// Shows the selected shape's display name. Its Tag holds that shape's href, and
        /// lklShapeInfo_LinkClicked reads the Tag when the link is clicked.
        /// </summary>
        private System.Windows.Forms.LinkLabel lklShapeInfo;
        #endregion
        #region System.Windows.Forms.ToolTip tip
        private System.Windows.Forms.ToolTip tip;
        #endregion
        #region System.Windows.Forms.ToolBarButton tbbOpenWeb
        private System.Windows.Forms.ToolBarButton tbbOpenWeb;
        #endregion
        #region System.Windows.Forms.Timer tmrOpenDraggedItem
        /// <summary>
        /// The drop handler starts this 1 ms timer, so the dropped item is opened on a later
        /// message-loop tick and not inside the DragDrop event.
        /// </summary>
        private System.Windows.Forms.Timer tmrOpenDraggedItem;
        #endregion
        #region System.ComponentModel.IContainer components
        /// <summary>
        /// Holds the image list, tooltip and timer created with it, so Dispose releases them
        /// together.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion
        #endregion

        #region Fields
        
        /// <summary>
        /// Evaluated once when the type initializes, from the running platform id.
        /// </summary>
        public static readonly bool UNIX = ((int) Environment.OSVersion.Platform == PLATF_OLD_MONO || 
                                        Environment.OSVersion.Platform == (PlatformID) PLATF_UNIX);
        /// <summary>
        /// Entries are lowercase and have no leading dot. IsImageFileExtension normalizes its input
        /// to that form before the lookup.
        /// </summary>
        private readonly ArrayList _imageFileExtensions =
            new ArrayList(new string[] {"bmp", "gif", "jpg", "jpeg", "png"});

        private string _htmlFile                            = null;     // Filename of a loaded HTML file, null if none
        private string _htmlTemplate                        = null;     // HTML template without image
        /// <summary>
        /// Set by pnlMain_DragDrop and read by tmrOpenDraggedItem_Tick. _draggedIsUri says whether
        /// it holds a dropped file path or dragged text.
        /// </summary>
        private string _draggedItem                         = null;
        /// <summary>
        /// The array length is the capacity last given to InitRecentFilesMenu.
        /// mnuToolsSettings_Click compares that length with _maxRecentFiles to decide whether to
        /// rebuild the items.
        /// </summary>
        private MenuItem[] _mnuFileRecentItems              = null;     // MenuItems for recent files      

        /// <summary>
        /// Static so the public Settings property and other forms can read it. It is null until
        /// LoadSettings runs in MainForm_Load.
        /// </summary>
        private static Settings _settings                   = null;     // Application settings.

        /// <summary>
        /// The files are removed in MainForm_Closing, and any failure there is ignored.
        /// </summary>
        private ArrayList _tempFiles                        = new ArrayList(); // Temporary files for downloads
        
        /// <summary>
        /// Created in MainForm_Load. Every method that touches it therefore runs only after the
        /// form has loaded.
        /// </summary>
        private ImageMapBox map                             = null;     // The image map control.
        /// <summary>
        /// Null while no image is open. UpdateStatusBar clears its panels and
        /// UpdateTitleFromFilenames shows only the app title in that case.
        /// </summary>
        private ImageAttributes _imgAttrs                   = null;     // The image attributes.

        /// <summary>
        /// Set by shape additions and deletions and by property dialogs that report changes.
        /// Cleared after a successful save, after every open attempt, and when the user discards
        /// changes.
        /// </summary>
        private bool _unsavedChanges                        = false;
        /// <summary>
        /// True only while OpenFile_Internal is closing the map with a null image. Meanwhile
        /// map_ShapeDeleted does not mark deletions as unsaved edits.
        /// </summary>
        private bool _closingMap                            = false;
        /// <summary>
        /// True when _draggedItem came from dragged text, parsed with new Uri. False when it is a
        /// dropped file path, converted with ImageAttributes.GetFileUri.
        /// </summary>
        private bool _draggedIsUri                          = false;

        #endregion
        #region Constructor

        /// <summary>
        /// Builds only the designer controls. The map box, settings, recent-files menu and map
        /// event handlers are set up later in MainForm_Load.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Read-only static access to the loaded settings. It returns null before MainForm_Load has
        /// called LoadSettings.
        /// </summary>
        public static Settings Settings
        {
            get {return _settings;}
        }
        #endregion

        /// <summary>
        /// Releases the designer container only when called from Dispose(), not from a finalizer,
        /// and then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.mnu = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileOpenWeb = new System.Windows.Forms.MenuItem();
            this.mnuFileSave = new System.Windows.Forms.MenuItem();
            this.mnuFileSaveAs = new System.Windows.Forms.MenuItem();
            this.mnuFileClose = new System.Windows.Forms.MenuItem();
            this.mnuFileSep0 = new System.Windows.Forms.MenuItem();
            this.mnuFileWebPreview = new System.Windows.Forms.MenuItem();
            this.mnuFileSep1 = new System.Windows.Forms.MenuItem();
            this.mnuFileMapProps = new System.Windows.Forms.MenuItem();
            this.mnuFileImageProps = new System.Windows.Forms.MenuItem();
            this.mnuFilePageProps = new System.Windows.Forms.MenuItem();
            this.mnuFileSep2 = new System.Windows.Forms.MenuItem();
            this.mnuFileRecent = new System.Windows.Forms.MenuItem();
            this.mnuFileSep3 = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.mnuEditModeRect = new System.Windows.Forms.MenuItem();
            this.mnuEditModeCircle = new System.Windows.Forms.MenuItem();
            this.mnuEditModePoly = new System.Windows.Forms.MenuItem();
            this.mnuEditSep0 = new System.Windows.Forms.MenuItem();
            this.mnuEditClosePoly = new System.Windows.Forms.MenuItem();
            this.mnuEditSep1 = new System.Windows.Forms.MenuItem();
            this.mnuEditDelete = new System.Windows.Forms.MenuItem();
            this.mnuEditDeleteAll = new System.Windows.Forms.MenuItem();
            this.mnuEditSep2 = new System.Windows.Forms.MenuItem();
            this.mnuEditProperties = new System.Windows.Forms.MenuItem();
            this.mnuEditSep3 = new System.Windows.Forms.MenuItem();
            this.mnuEditPrev = new System.Windows.Forms.MenuItem();
            this.mnuEditNext = new System.Windows.Forms.MenuItem();
            this.mnuTools = new System.Windows.Forms.MenuItem();
            this.mnuToolsSettings = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuHelpTopics = new System.Windows.Forms.MenuItem();
            this.mnuHelpVersions = new System.Windows.Forms.MenuItem();
            this.mnuHelpSep0 = new System.Windows.Forms.MenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
            this.tbr = new System.Windows.Forms.ToolBar();
            this.tbbSep0 = new System.Windows.Forms.ToolBarButton();
            this.tbbOpen = new System.Windows.Forms.ToolBarButton();
            this.tbbOpenWeb = new System.Windows.Forms.ToolBarButton();
            this.tbbSave = new System.Windows.Forms.ToolBarButton();
            this.tbbSep1 = new System.Windows.Forms.ToolBarButton();
            this.tbbWebPreview = new System.Windows.Forms.ToolBarButton();
            this.tbbSep2 = new System.Windows.Forms.ToolBarButton();
            this.tbbModeRect = new System.Windows.Forms.ToolBarButton();
            this.tbbModeCircle = new System.Windows.Forms.ToolBarButton();
            this.tbbModePoly = new System.Windows.Forms.ToolBarButton();
            this.tbbSep3 = new System.Windows.Forms.ToolBarButton();
            this.tbbPropsMap = new System.Windows.Forms.ToolBarButton();
            this.tbbPropsImage = new System.Windows.Forms.ToolBarButton();
            this.tbbPropsShape = new System.Windows.Forms.ToolBarButton();
            this.tbbSep4 = new System.Windows.Forms.ToolBarButton();
            this.tbbDelete = new System.Windows.Forms.ToolBarButton();
            this.imlTools = new System.Windows.Forms.ImageList(this.components);
            this.status = new System.Windows.Forms.StatusBar();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lklShapeInfo = new System.Windows.Forms.LinkLabel();
            this.tip = new System.Windows.Forms.ToolTip(this.components);
            this.tmrOpenDraggedItem = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mnu
            // 
            this.mnu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                this.mnuFile,
                                                                                this.mnuEdit,
                                                                                this.mnuTools,
                                                                                this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuFileOpen,
                                                                                    this.mnuFileOpenWeb,
                                                                                    this.mnuFileSave,
                                                                                    this.mnuFileSaveAs,
                                                                                    this.mnuFileClose,
                                                                                    this.mnuFileSep0,
                                                                                    this.mnuFileWebPreview,
                                                                                    this.mnuFileSep1,
                                                                                    this.mnuFileMapProps,
                                                                                    this.mnuFileImageProps,
                                                                                    this.mnuFilePageProps,
                                                                                    this.mnuFileSep2,
                                                                                    this.mnuFileRecent,
                                                                                    this.mnuFileSep3,
                                                                                    this.mnuFileExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = 0;
            this.mnuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuFileOpen.Text = "&Open ...";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            // 
            // mnuFileOpenWeb
            // 
            this.mnuFileOpenWeb.Index = 1;
            this.mnuFileOpenWeb.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftO;
            this.mnuFileOpenWeb.Text = "Open &from the Web ...";
            this.mnuFileOpenWeb.Click += new System.EventHandler(this.mnuFileOpenWeb_Click);
            // 
            // mnuFileSave
            // 
            this.mnuFileSave.Enabled = false;
            this.mnuFileSave.Index = 2;
            this.mnuFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mnuFileSave.Text = "&Save";
            this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
            // 
            // mnuFileSaveAs
            // 
            this.mnuFileSaveAs.Enabled = false;
            this.mnuFileSaveAs.Index = 3;
            this.mnuFileSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
            this.mnuFileSaveAs.Text = "Save &As ...";
            this.mnuFileSaveAs.Click += new System.EventHandler(this.mnuFileSaveAs_Click);
            // 
            // mnuFileClose
            // 
            this.mnuFileClose.Enabled = false;
            this.mnuFileClose.Index = 4;
            this.mnuFileClose.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
            this.mnuFileClose.Text = "&Close";
            this.mnuFileClose.Click += new System.EventHandler(this.mnuFileClose_Click);
            // 
            // mnuFileSep0
            // 
            this.mnuFileSep0.Index = 5;
            this.mnuFileSep0.Text = "-";
            // 
            // mnuFileWebPreview
            // 
            this.mnuFileWebPreview.Enabled = false;
            this.mnuFileWebPreview.Index = 6;
            this.mnuFileWebPreview.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.mnuFileWebPreview.Text = "Web Page Pre&view";
            this.mnuFileWebPreview.Click += new System.EventHandler(this.mnuFileWebPreview_Click);
            // 
            // mnuFileSep1
            // 
            this.mnuFileSep1.Index = 7;
            this.mnuFileSep1.Text = "-";
            // 
            // mnuFileMapProps
            // 
            this.mnuFileMapProps.Enabled = false;
            this.mnuFileMapProps.Index = 8;
            this.mnuFileMapProps.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
            this.mnuFileMapProps.Text = "&Map Properties ...";
            this.mnuFileMapProps.Click += new System.EventHandler(this.mnuFileMapProps_Click);
            // 
            // mnuFileImageProps
            // 
            this.mnuFileImageProps.Enabled = false;
            this.mnuFileImageProps.Index = 9;
            this.mnuFileImageProps.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.mnuFileImageProps.Text = "&Image Properties ...";
            this.mnuFileImageProps.Click += new System.EventHandler(this.mnuFileImageProps_Click);
            // 
            // mnuFilePageProps
            // 
            this.mnuFilePageProps.Index = 10;
            this.mnuFilePageProps.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
            this.mnuFilePageProps.Text = "&Web Page Properties ...";
            this.mnuFilePageProps.Click += new System.EventHandler(this.mnuFilePageProps_Click);
            // 
            // mnuFileSep2
            // 
            this.mnuFileSep2.Index = 11;
            this.mnuFileSep2.Text = "-";
            // 
            // mnuFileRecent
            // 
            this.mnuFileRecent.Enabled = false;
            this.mnuFileRecent.Index = 12;
            this.mnuFileRecent.Text = "(Recent Files)";
            // 
            // mnuFileSep3
            // 
            this.mnuFileSep3.Index = 13;
            this.mnuFileSep3.Text = "-";
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 14;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuEdit
            // 
            this.mnuEdit.Index = 1;
            this.mnuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuEditModeRect,
                                                                                    this.mnuEditModeCircle,
                                                                                    this.mnuEditModePoly,
                                                                                    this.mnuEditSep0,
                                                                                    this.mnuEditClosePoly,
                                                                                    this.mnuEditSep1,
                                                                                    this.mnuEditDelete,
                                                                                    this.mnuEditDeleteAll,
                                                                                    this.mnuEditSep2,
                                                                                    this.mnuEditProperties,
                                                                                    this.mnuEditSep3,
                                                                                    this.mnuEditPrev,
                                                                                    this.mnuEditNext});
            this.mnuEdit.Text = "&Edit";
            // 
            // mnuEditModeRect
            // 
            this.mnuEditModeRect.Index = 0;
            this.mnuEditModeRect.RadioCheck = true;
            this.mnuEditModeRect.Text = "Draw Rec&tangles";
            this.mnuEditModeRect.Click += new System.EventHandler(this.mnuEditModeRect_Click);
            // 
            // mnuEditModeCircle
            // 
            this.mnuEditModeCircle.Index = 1;
            this.mnuEditModeCircle.RadioCheck = true;
            this.mnuEditModeCircle.Text = "Draw C&ircles";
            this.mnuEditModeCircle.Click += new System.EventHandler(this.mnuEditModeCircle_Click);
            // 
            // mnuEditModePoly
            // 
            this.mnuEditModePoly.Index = 2;
            this.mnuEditModePoly.RadioCheck = true;
            this.mnuEditModePoly.Text = "Draw Poly&gons";
            this.mnuEditModePoly.Click += new System.EventHandler(this.mnuEditModePoly_Click);
            // 
            // mnuEditSep0
            // 
            this.mnuEditSep0.Index = 3;
            this.mnuEditSep0.Text = "-";
            // 
            // mnuEditClosePoly
            // 
            this.mnuEditClosePoly.Enabled = false;
            this.mnuEditClosePoly.Index = 4;
            this.mnuEditClosePoly.Text = "Cl&ose Polygon";
            this.mnuEditClosePoly.Click += new System.EventHandler(this.mnuEditClosePoly_Click);
            // 
            // mnuEditSep1
            // 
            this.mnuEditSep1.Index = 5;
            this.mnuEditSep1.Text = "-";
            // 
            // mnuEditDelete
            // 
            this.mnuEditDelete.Enabled = false;
            this.mnuEditDelete.Index = 6;
            this.mnuEditDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.mnuEditDelete.Text = "&Delete Shape";
            this.mnuEditDelete.Click += new System.EventHandler(this.mnuEditDelete_Click);
            // 
            // mnuEditDeleteAll
            // 
            this.mnuEditDeleteAll.Enabled = false;
            this.mnuEditDeleteAll.Index = 7;
            this.mnuEditDeleteAll.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
            this.mnuEditDeleteAll.Text = "De&lete All Shapes";
            this.mnuEditDeleteAll.Click += new System.EventHandler(this.mnuEditDeleteAll_Click);
            // 
            // mnuEditSep2
            // 
            this.mnuEditSep2.Index = 8;
            this.mnuEditSep2.Text = "-";
            // 
            // mnuEditProperties
            // 
            this.mnuEditProperties.Enabled = false;
            this.mnuEditProperties.Index = 9;
            this.mnuEditProperties.Shortcut = System.Windows.Forms.Shortcut.F4;
            this.mnuEditProperties.Text = "Shape P&roperties ...";
            this.mnuEditProperties.Click += new System.EventHandler(this.mnuEditProperties_Click);
            // 
            // mnuEditSep3
            // 
            this.mnuEditSep3.Index = 10;
            this.mnuEditSep3.Text = "-";
            // 
            // mnuEditPrev
            // 
            this.mnuEditPrev.Enabled = false;
            this.mnuEditPrev.Index = 11;
            this.mnuEditPrev.Text = "Pre&vious Shape";
            this.mnuEditPrev.Click += new System.EventHandler(this.mnuEditPrev_Click);
            // 
            // mnuEditNext
            // 
            this.mnuEditNext.Enabled = false;
            this.mnuEditNext.Index = 12;
            this.mnuEditNext.Text = "Ne&xt Shape";
            this.mnuEditNext.Click += new System.EventHandler(this.mnuEditNext_Click);
            // 
            // mnuTools
            // 
            this.mnuTools.Index = 2;
            this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.mnuToolsSettings});
            this.mnuTools.Text = "&Tools";
            // 
            // mnuToolsSettings
            // 
            this.mnuToolsSettings.Index = 0;
            this.mnuToolsSettings.Shortcut = System.Windows.Forms.Shortcut.F12;
            this.mnuToolsSettings.Text = "&Settings ...";
            this.mnuToolsSettings.Click += new System.EventHandler(this.mnuToolsSettings_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 3;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuHelpTopics,
                                                                                    this.mnuHelpVersions,
                                                                                    this.mnuHelpSep0,
                                                                                    this.mnuHelpAbout});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelpTopics
            // 
            this.mnuHelpTopics.Index = 0;
            this.mnuHelpTopics.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.mnuHelpTopics.Text = "&Help Topics";
            this.mnuHelpTopics.Click += new System.EventHandler(this.mnuHelpTopics_Click);
            // 
            // mnuHelpVersions
            // 
            this.mnuHelpVersions.Index = 1;
            this.mnuHelpVersions.Text = "&Version History";
            this.mnuHelpVersions.Click += new System.EventHandler(this.mnuHelpVersions_Click);
            // 
            // mnuHelpSep0
            // 
            this.mnuHelpSep0.Index = 2;
            this.mnuHelpSep0.Text = "-";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Index = 3;
            this.mnuHelpAbout.Text = "&About Imogen";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // tbr
            // 
            this.tbr.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                   this.tbbSep0,
                                                                                   this.tbbOpen,
                                                                                   this.tbbOpenWeb,
                                                                                   this.tbbSave,
                                                                                   this.tbbSep1,
                                                                                   this.tbbWebPreview,
                                                                                   this.tbbSep2,
                                                                                   this.tbbModeRect,
                                                                                   this.tbbModeCircle,
                                                                                   this.tbbModePoly,
                                                                                   this.tbbSep3,
                                                                                   this.tbbPropsMap,
                                                                                   this.tbbPropsImage,
                                                                                   this.tbbPropsShape,
                                                                                   this.tbbSep4,
                                                                                   this.tbbDelete});
            this.tbr.ButtonSize = new System.Drawing.Size(16, 16);
            this.tbr.DropDownArrows = true;
            this.tbr.ImageList = this.imlTools;
            this.tbr.Location = new System.Drawing.Point(0, 0);
            this.tbr.Name = "tbr";
            this.tbr.ShowToolTips = true;
            this.tbr.Size = new System.Drawing.Size(512, 28);
            this.tbr.TabIndex = 1;
            this.tbr.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbr_ButtonClick);
            // 
            // tbbSep0
            // 
            this.tbbSep0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbOpen
            // 
            this.tbbOpen.ImageIndex = 4;
            this.tbbOpen.ToolTipText = "Open";
            // 
            // tbbOpenWeb
            // 
            this.tbbOpenWeb.ImageIndex = 11;
            this.tbbOpenWeb.ToolTipText = "Open from the Web";
            // 
            // tbbSave
            // 
            this.tbbSave.Enabled = false;
            this.tbbSave.ImageIndex = 5;
            this.tbbSave.ToolTipText = "Save";
            // 
            // tbbSep1
            // 
            this.tbbSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbWebPreview
            // 
            this.tbbWebPreview.Enabled = false;
            this.tbbWebPreview.ImageIndex = 6;
            this.tbbWebPreview.ToolTipText = "Web Page Preview";
            // 
            // tbbSep2
            // 
            this.tbbSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbModeRect
            // 
            this.tbbModeRect.ImageIndex = 1;
            this.tbbModeRect.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbModeRect.ToolTipText = "Draw Rectangles";
            // 
            // tbbModeCircle
            // 
            this.tbbModeCircle.ImageIndex = 2;
            this.tbbModeCircle.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbModeCircle.ToolTipText = "Draw Circles";
            // 
            // tbbModePoly
            // 
            this.tbbModePoly.ImageIndex = 3;
            this.tbbModePoly.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbModePoly.ToolTipText = "Draw Polygons";
            // 
            // tbbSep3
            // 
            this.tbbSep3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbPropsMap
            // 
            this.tbbPropsMap.ImageIndex = 7;
            this.tbbPropsMap.ToolTipText = "Map Properties";
            // 
            // tbbPropsImage
            // 
            this.tbbPropsImage.ImageIndex = 10;
            this.tbbPropsImage.ToolTipText = "Image Properties";
            // 
            // tbbPropsShape
            // 
            this.tbbPropsShape.ImageIndex = 8;
            this.tbbPropsShape.ToolTipText = "Shape Properties";
            // 
            // tbbSep4
            // 
            this.tbbSep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbDelete
            // 
            this.tbbDelete.ImageIndex = 9;
            this.tbbDelete.ToolTipText = "Delete";
            // 
            // imlTools
            // 
            this.imlTools.ImageSize = new System.Drawing.Size(16, 16);
            this.imlTools.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTools.ImageStream")));
            this.imlTools.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // status
            // 
            this.status.Location = new System.Drawing.Point(0, 419);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(512, 22);
            this.status.TabIndex = 2;
            // 
            // pnlMain
            // 
            this.pnlMain.AllowDrop = true;
            this.pnlMain.AutoScroll = true;
            this.pnlMain.BackColor = System.Drawing.Color.Gray;
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 28);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(512, 391);
            this.pnlMain.TabIndex = 3;
            this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
            this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
            // 
            // lklShapeInfo
            // 
            this.lklShapeInfo.AutoSize = true;
            this.lklShapeInfo.Location = new System.Drawing.Point(304, 8);
            this.lklShapeInfo.Name = "lklShapeInfo";
            this.lklShapeInfo.Size = new System.Drawing.Size(83, 17);
            this.lklShapeInfo.TabIndex = 4;
            this.lklShapeInfo.TabStop = true;
            this.lklShapeInfo.Text = "<lklShapeInfo>";
            this.lklShapeInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklShapeInfo_LinkClicked);
            // 
            // tmrOpenDraggedItem
            // 
            this.tmrOpenDraggedItem.Interval = 1;
            this.tmrOpenDraggedItem.Tick += new System.EventHandler(this.tmrOpenDraggedItem_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(512, 441);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.lklShapeInfo,
                                                                          this.pnlMain,
                                                                          this.status,
                                                                          this.tbr});
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mnu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = APP_TITLE;
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        #region Entry point

        /// <summary>
        /// Windows Forms dialogs and drag-drop need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            try
            {
                // Any exception that escapes the message loop lands in the catch below. Main then
                // returns and the process ends.
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                // The message includes the exception text and stack trace, so the details survive
                // in the box the user sees.
                string msg = 
                    "Imogen has to close because an unexpected error occurred.\n\n" +
                    "Please send a screenshot of this message to the author " +
                    "and try to explain how it happened.\n\n" +
                    ex.Message + "\n\n" + ex.StackTrace;
                ShowBox(msg, MessageBoxIcon.Stop);
            }
        }

        #endregion

        #region Private methods
        #region UI
        /// <summary>
        /// Builds the caption from the open documents. With nothing open it is just "Imogen". With
        /// a bare image it is "Imogen - name". With an HTML file it is "Imogen - page.html (name)",
        /// where name is the image's display name from ImageAttributes.
        /// </summary>
        private void UpdateTitleFromFilenames()
        {
            string title = MainForm.APP_TITLE;
            string name = null;
            if (_imgAttrs != null)
                name = _imgAttrs.GetImageSourceDisplayName(true);

            if (_htmlFile != null)
                title += " - " + Path.GetFileName(_htmlFile) + " (" + name + ")";
            else if (name != null)
                title += " - " + name;
            
            this.Text = title;
        }

        /// <summary>
        /// Sets the menu radio check and the toggle button together, so exactly one mode shows as
        /// active in both places, and then switches the map box to that mode.
        /// </summary>
        private void EnterMode(ImageMapBox.CommandMode mode)
        {
            mnuEditModeRect.Checked = tbbModeRect.Pushed =
                mode == ImageMapBox.CommandMode.DrawRectangles;
            mnuEditModeCircle.Checked = tbbModeCircle.Pushed =
                mode == ImageMapBox.CommandMode.DrawCircles;
            mnuEditModePoly.Checked = tbbModePoly.Pushed =
                mode == ImageMapBox.CommandMode.DrawPolygons;
            map.EnterMode(mode);
        }

        /// <summary>
        /// Finishes the polygon being drawn. The menu item is enabled only when EnableCommands
        /// finds that the current polygon CanClose.
        /// </summary>
        private void mnuEditClosePoly_Click(object sender, System.EventArgs e)
        {
            this.map.ClosePolygon();
        }

        /// <summary>
        /// Derives the enabled state of every command from three flags: a document is open, a shape
        /// is selected, or a shape is being drawn. Toolbar buttons are then copied from their menu
        /// items, so both always agree. For example, fileOpen true and shapeSelected false leaves
        /// saving and the mode commands on, but Delete and Shape Properties off in both places.
        /// </summary>
        private void EnableCommands(bool fileOpen, bool shapeSelected, bool drawing)
        {
            // With no document open, the shape link label is emptied and its tooltip removed, so
            // no stale shape info stays on screen.
            if (!fileOpen)
            {
                lklShapeInfo.Text = string.Empty;
                tip.SetToolTip(lklShapeInfo, null);
            }

            mnuFileSave.Enabled = mnuFileSaveAs.Enabled =
                mnuFileClose.Enabled = mnuFileMapProps.Enabled =
                mnuFileImageProps.Enabled = mnuFileWebPreview.Enabled =
                fileOpen;
            mnuEditModeRect.Enabled = mnuEditModeCircle.Enabled = 
                mnuEditModePoly.Enabled = fileOpen;
            mnuEditProperties.Enabled = mnuEditDelete.Enabled = shapeSelected;
            // Moving to the next or previous shape needs at least one shape and no drawing in
            // progress.
            mnuEditNext.Enabled = mnuEditPrev.Enabled = 
                (fileOpen && !drawing && map.ShapeCount > 0);
            // Enabled only mid-draw of a polygon that already reports CanClose. The cast is
            // reached only after the is-test succeeds.
            mnuEditClosePoly.Enabled = drawing && map.CurrentShape is Polygon
                && ((Polygon) map.CurrentShape).CanClose;
            // Delete All needs an open document and at least one shape, whether or not a shape is
            // selected.
            mnuEditDeleteAll.Enabled = fileOpen && map.ShapeCount > 0;

            // Every button, separators included, is disabled first. The lines below then enable
            // only the buttons that have a menu counterpart.
            foreach (ToolBarButton tbb in tbr.Buttons)
                tbb.Enabled = false;

            // Re-enables Open, which the loop above had just cleared. The shown code never
            // disables the Open menu item.
            tbbOpen.Enabled = mnuFileOpen.Enabled;
            tbbOpenWeb.Enabled = mnuFileOpenWeb.Enabled;
            tbbSave.Enabled = mnuFileSave.Enabled;
            tbbWebPreview.Enabled = mnuFileWebPreview.Enabled;
            tbbPropsMap.Enabled = mnuFileMapProps.Enabled;
            tbbPropsImage.Enabled = mnuFileImageProps.Enabled;
            tbbPropsShape.Enabled = mnuEditProperties.Enabled;
            tbbDelete.Enabled = mnuEditDelete.Enabled;
            // All three mode buttons follow the rectangle mode item, because EnableCommands sets
            // the three mode menu items together.
            tbbModeRect.Enabled = tbbModeCircle.Enabled =
                tbbModePoly.Enabled = mnuEditModeRect.Enabled;
        }

        #endregion

        #region Events

        /// <summary>
        /// Has the same signature as the menu Click handlers, so a toolbar button's Tag can hold
        /// one of them and call it directly.
        /// </summary>
        private delegate void MenuItemClickDelegate(object sender, System.EventArgs e);
        /// <summary>
        /// Runs the menu handler stored in the clicked button's Tag, passing the toolbar and the
        /// button-click arguments as sender and e. A button without a Tag raises
        /// InvalidOperationException. All eleven non-separator buttons get one in
        /// MapToolbarButtonsToMenuCommands.
        /// </summary>
        private void tbr_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            MenuItemClickDelegate del = (MenuItemClickDelegate) e.Button.Tag;
            if (del != null)
                del.Invoke(sender, e);
            else
                throw new InvalidOperationException(
                    "Toolbar button '" + e.Button.ToolTipText +
                    "' has no associated action.");
        }

        #endregion
        #region File methods

        /// <summary>
        /// Returns true when the caller may go on to replace or close the document. With no unsaved
        /// changes it returns true without asking. Yes saves, and a cancelled or failed save blocks
        /// the caller. No discards the edits by closing the map, and Cancel blocks the caller.
        /// </summary>
        private bool HandleUnsavedChanges()
        {
            bool cancel = false;
            if (_unsavedChanges)
            {
                string name = _htmlFile == null ? "<untitled>" : Path.GetFileName(_htmlFile);
                DialogResult result = MessageBox.Show(this, 
                    "'" + name + "' has been edited.\n\nDo you want to save the changes?",
                    APP_TITLE, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);

                switch (result)
                {
                    case DialogResult.Yes:
                        // An untitled map has no file yet, so the user is asked for a name. A null
                        // result means the save dialog was dismissed.
                        string filename = _htmlFile == null ? PromptForSaveFilename() : _htmlFile;

                        if (filename == null)       // Cancelled.
                            cancel = true;
                        else if (TryToSaveFile(filename))
                        {
                            _htmlFile = filename;
                            UpdateTitleFromFilenames();
                        }
                        else
                            cancel = true;
                        break;
                    case DialogResult.No:
                        // Discarding closes the map right away. A second call, such as the one
                        // TryToOpenFile makes after mnuFileOpenWeb_Click, then sees no changes and
                        // returns true.
                        OpenFile_Internal(null, null);
                        _unsavedChanges = false;
                        break;
                    case DialogResult.Cancel:
                        cancel = true;
                        break;
                }
            }
            return !cancel;
        }

        /// <summary>
        /// Stops the close if the user cancels the unsaved-changes prompt. Otherwise it stores the
        /// window geometry, saves the settings next to the executable and deletes the temporary
        /// files. Failures there are reported or ignored and never stop the close.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!HandleUnsavedChanges())
            {
                e.Cancel = true;
                return;
            }
            else
                try
                {
                    // Calls the resize handler directly to capture the current window state and
                    // bounds into the settings just before they are written.
                    MainForm_Resize(this, EventArgs.Empty);
                    _settings.Save(Path.Combine(Application.StartupPath, SETTINGS_FILE));

                }
                catch (System.Exception ex)
                {
                    ShowErrorBox("Your settings could not be saved.\n\n" + ex.Message);
                }

            // Delete temp files ..

            try
            {
                // Removes the preview page first and then every recorded download. The empty catch
                // ignores any delete that fails.
                File.Delete(Path.Combine(Path.GetTempPath(), WEB_PAGE_PREVIEW_FILENAME));
                foreach (string file in _tempFiles)
                    File.Delete(file);
            }
            catch {}
        }
        
        /// <summary>
        /// Records maximised state every time. Location and size are recorded only while the window
        /// is Normal, so restore bounds are not overwritten by maximised or minimised ones. Does
        /// nothing until settings are loaded.
        /// </summary>
        private void MainForm_Resize(object sender, System.EventArgs e)
        {
            if (_settings != null)
            {
                _settings._windowMaximised = this.WindowState == FormWindowState.Maximized;
                if (this.WindowState == FormWindowState.Normal)
                {
                    _settings._windowLocation = this.Location;
                    _settings._windowSize = this.Size;
                }
            }
        }
        /// <summary>
        /// With arguments, fileOrUri is started as a program. Without them, Unix passes the quoted
        /// file or URI to xdg-open and other platforms hand it to the shell. Any failure is shown
        /// in an error box and not rethrown.
        /// </summary>
        public void StartProcess(string fileOrUri, string args)
        {
            try
            {
                if (args != null)
                    Process.Start(fileOrUri, args);
                else if (UNIX)
                    Process.Start("xdg-open", "\"" + fileOrUri + "\"");
                else
                    Process.Start(fileOrUri);
            }
            catch (Exception ex)
            {
                ShowErrorBox("Failed to open the program, document, or resource.\n" + 
                    ex.Message + "\n\n" + fileOrUri);
            }
        }

        /// <summary>
        /// Accepts an extension with or without dots and in any case. For example, ".JPEG" becomes
        /// "jpeg" and matches. Null matches nothing, and OpenFile then treats the resource as HTML.
        /// </summary>
        private bool IsImageFileExtension(string ext)
        {
            if (ext != null)
                ext = ext.TrimStart('.').ToLower();
            return _imageFileExtensions.Contains(ext);
        }

        private string GetFileExtensionFromUri(Uri resource)
        {
            string uri = resource.ToString();
            string ext = null;
            int dotDelim = uri.LastIndexOf('.');
            if (dotDelim >= 0 && dotDelim < uri.Length - 1)
            {
                ext = uri.Substring(dotDelim + 1);
                if (ContainsInvalidPathChars(ext) || 
                    ext.IndexOf(Path.DirectorySeparatorChar) >= 0 || 
                    ext.IndexOf(Path.AltDirectorySeparatorChar) >= 0)
                    ext = null;
                    
            }
            return ext;
        }

        /// <summary>
        /// Checks each character against Path.InvalidPathChars. An empty string returns false.
        /// </summary>
        private bool ContainsInvalidPathChars(string s)
        {
            string invalidChars = new string(Path.InvalidPathChars);
            for (int a = 0; a < s.Length; a++)
                if (invalidChars.IndexOf(s[a]) >= 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Turns a file or web URI into a local file and opens it as a bare image or as an HTML
        /// page with an image map. It returns true on success, and userCancelled reports that the
        /// user dismissed the map-selection step. A parser exception is rethrown only after the
        /// editor has been reset to the empty state.
        /// </summary>
        private bool OpenFile(Uri resource, out bool userCancelled)
        {
            bool success = false;
            userCancelled = false;
            Exception exception = null;
            // Non-null only for web resources. HtmlParser receives it as the page's location, and
            // it decides below whether the local path is kept as the HTML file to save into.
            Uri reference = resource.IsFile ? null : resource;
            
            string localPath = null;
            string ext = null;

            // Get a local file.  If it's not, download it.

            if (resource.IsFile)
            {
                localPath = resource.LocalPath;
                ext = Path.GetExtension(localPath);
            }
            else
            {
                ext = GetFileExtensionFromUri(resource);
                // A web URI without a usable extension is downloaded with an .html extension and
                // so goes down the HTML path below.
                localPath = DownloadFile(resource, ext == null ? "html" : ext);
            }

            // Open the file as necessary.

            bool isHtml = !IsImageFileExtension(ext);
            // Image path: the image opens as a new untitled map. The local path, a temp download
            // for web images, is added to the recent files.
            if (!isHtml)
            {
                if (success = OpenFile_Internal(
                    ImageAttributes.GetFileUri(localPath), 
                    null))
                    AddToRecentFiles(localPath);
            }
            else
            {
                // HTML path: HtmlParser reads the page and supplies the template, map and image
                // attributes and each area's attributes.
                HtmlParser parser = null;
                try
                {
                    parser = new HtmlParser(localPath, reference);
                } 
                catch (Exception ex)
                {
                    // The exception is kept, not thrown, so the reset at the end still runs before
                    // it propagates to TryToOpenFile.
                    exception = ex;
                    success = false;
                }
                
                if (exception == null)
                {
                    // A null template means no usable map was found, or the user cancelled
                    // choosing one. Only the first case gets an error box.
                    if (parser.HtmlTemplate == null)
                    {
                        userCancelled = parser.UserCancelledMapSelection;
                        if (!userCancelled)
                            ShowErrorBox(
                                "Imogen cannot open '" + Path.GetFileName(localPath) + "'.\n\n" + 
                                "- The HTML code in the file might not contain any image maps.\n" + 
                                "- The image map might have an invalid name.\n" + 
                                "- The image map might have no matching image or refer to an image in another document.  Imogen only supports same-document fragment identifiers, such as '#mymap', in the image's usemap attribute.");
                    }
                    // A page from the Web is kept only as a temporary download, so it has no
                    // file to save into until Save As names one.
                    else if (success = OpenFile_Internal(parser.ImageAttributes.ImageSource, reference == null ? localPath : null))
                    {
                        // Template, map and image attributes and shapes are taken from the parser
                        // only after OpenFile_Internal has loaded the image, because that call
                        // clears the map and the template.
                        AddToRecentFiles(localPath);
                        _htmlTemplate = parser.HtmlTemplate;
                        map.Attributes = parser.MapAttributes;
                        _imgAttrs = parser.ImageAttributes;
                        map.LoadShapesFromAttributeSet(parser.AllAreaAttributes);

                        // Regenerates the map markup from the shapes just loaded. The template
                        // then gets %text% where that markup appears, so a later save can put the
                        // current map there. If the markup is not found verbatim, Replace leaves
                        // the template unchanged.
                        string generated = new HtmlGenerator(map, _imgAttrs).Generate(
                            Path.GetDirectoryName(localPath), _htmlTemplate, !_settings._favourRelativeImagePath, true);
                        _htmlTemplate = _htmlTemplate.Replace(generated, "%text%");

                        // Warns that content inside the map other than areas will not be kept,
                        // unless the user has turned this message off.
                        if (parser.NonAreaContentInMap.Count > 0 && !_settings._dontShowAgain[(int) Msg.NonAreaContentWillBeLost])
                            new MsgNonAreaContentLostForm(parser.NonAreaContentInMap).ShowDialog(this);
                    }
                }
            }

            // On failure the editor is reset to the empty state. The stored parser exception is
            // rethrown for TryToOpenFile to report.
            if (!success)
            {
                OpenFile_Internal(null, null);
                if (exception != null)
                    throw exception;
            }
            else
                if (!userCancelled)
                    _settings._defaultFolder = Path.GetDirectoryName(localPath);

            // Cleared on every outcome, so a freshly opened or reset document starts with no
            // pending edits.
            _unsavedChanges = false;
            return success;
        }

        /// <summary>
        /// A null imageUri closes the document: the map and image attributes are cleared and the
        /// commands disabled. Otherwise it loads the image and creates new ImageAttributes for it.
        /// Both paths first reset _htmlFile and the template, and both refresh the title and the
        /// status bar.
        /// </summary>
        private bool OpenFile_Internal(Uri imageUri, string htmlFile)
        {
            bool success = false;
            // Set before map.Clear so any ShapeDeleted events raised while closing are not counted
            // as edits. It is reset before returning.
            _closingMap = imageUri == null;

            _htmlFile = htmlFile;
            _htmlTemplate = null;
            map.Clear();

            if (_closingMap)
            {
                _imgAttrs = null;
                EnableCommands(false, false, false);
                success = true;
            }
            else
            {
                if (UpdateImageMapFromUri(imageUri, false))
                {
                    _imgAttrs = new ImageAttributes(imageUri, map.Attributes);
                    // Only a map started from a bare image, with no HTML file, gets the
                    // border-less default style when the setting asks for it.
                    if (_htmlFile == null && MainForm.Settings._noBorderByDefault)
                        _imgAttrs.CssStyle = "border-style: none;";
                    EnableCommands(true, false, false);
                    success = true;
                }
            }
            UpdateTitleFromFilenames();
            UpdateStatusBar();

            _closingMap = false;
            return success;
        }

        /// <summary>
        /// Order matters. The map box must exist before OpenFile_Internal and EnterMode use it.
        /// Settings must be loaded before the resize handler and the recent-files menu read them.
        /// The map's event handlers are attached last, after the initial reset.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            pnlMain.Controls.Add(map = new ImageMapBox());

            // These items have no menu Shortcut value, so the keys appear only as tab-separated
            // text in the item caption.
            mnuEditNext.Text += "\tTab";
            mnuEditPrev.Text += "\tShift+Tab";
            mnuEditClosePoly.Text += "\tEnter";

            OpenFile_Internal(null, null);
            EnterMode(ImageMapBox.CommandMode.DrawRectangles);
            LoadSettings(Path.Combine(Application.StartupPath, SETTINGS_FILE));
            MainForm_Resize(this, EventArgs.Empty);
            InitRecentFilesMenu(MainForm.Settings._maxRecentFiles);
            UpdateRecentFilesMenu();

            MapToolbarButtonsToMenuCommands();
            
            map.DrawingFinished += new Imogen.ImageMapBox.DrawingFinishedEventHandler(this.map_DrawingFinished);
            map.DrawingStarted += new Imogen.ImageMapBox.DrawingStartedEventHandler(this.map_DrawingStarted);
            map.MouseMove += new Imogen.ImageMapBox.MouseMoveEventHandler(this.map_MouseMove);
            map.PolygonPointAdded += new Imogen.ImageMapBox.PolygonPointAddedEventHandler(this.map_PolygonPointAdded);
            map.RightClick += new Imogen.ImageMapBox.RightClickEventHandler(this.map_RightClick);
            map.SelectionChanged += new Imogen.ImageMapBox.SelectionChangedEventHandler(this.map_SelectionChanged);
            map.ShapeDeleted += new Imogen.ImageMapBox.ShapeDeletedEventHandler(this.map_ShapeDeleted);
            map.ShapeAdded += new Imogen.ImageMapBox.ShapeAddedEventHandler(this.map_ShapeAdded);
            map.ShapeDoubleClicked += new Imogen.ImageMapBox.ShapeDoubleClickedEventHandler(this.map_ShapeDoubleClicked);
        }

        /// <summary>
        /// Stores each menu Click handler in the Tag of its toolbar button for tbr_ButtonClick to
        /// call. Separators get no Tag and do not raise clicks.
        /// </summary>
        private void MapToolbarButtonsToMenuCommands()
        {
            tbbOpen.Tag = new MenuItemClickDelegate(this.mnuFileOpen_Click);
            tbbOpenWeb.Tag = new MenuItemClickDelegate(this.mnuFileOpenWeb_Click);
            tbbSave.Tag = new MenuItemClickDelegate(this.mnuFileSave_Click);
            tbbWebPreview.Tag = new MenuItemClickDelegate(this.mnuFileWebPreview_Click);

            tbbModeRect.Tag = new MenuItemClickDelegate(this.mnuEditModeRect_Click);
            tbbModeCircle.Tag = new MenuItemClickDelegate(this.mnuEditModeCircle_Click);
            tbbModePoly.Tag = new MenuItemClickDelegate(this.mnuEditModePoly_Click);

            tbbPropsMap.Tag = new MenuItemClickDelegate(this.mnuFileMapProps_Click);
            tbbPropsImage.Tag = new MenuItemClickDelegate(this.mnuFileImageProps_Click);
            tbbPropsShape.Tag = new MenuItemClickDelegate(this.mnuEditProperties_Click);
            tbbDelete.Tag = new MenuItemClickDelegate(this.mnuEditDelete_Click);
        }

        /// <summary>
        /// Removes any earlier recent-file items and inserts capacity new ones right after the
        /// placeholder. With the placeholder at index 12 and capacity 4, they take indices 13 to 16
        /// and push the separator and Exit down. Their text is empty until UpdateRecentFilesMenu
        /// fills it.
        /// </summary>
        private void InitRecentFilesMenu(int capacity)
        {
            // Remove existing MenuItems, if any ..
            if (_mnuFileRecentItems != null)
                foreach (MenuItem m in _mnuFileRecentItems)
                    mnuFile.MenuItems.Remove(m);

            // Init array of MenuItems-as-data-containers and corresponding OnClick handler ..

            _mnuFileRecentItems = new MenuItem[capacity];
            int i = mnuFileRecent.Index + 1;
            for (int a = 0; a < capacity; a++)
            {
                _mnuFileRecentItems[a] = new MenuItem("");
                _mnuFileRecentItems[a].Click += new EventHandler(this.mnuFileRecentItems_Click);
                mnuFile.MenuItems.Add(i++, _mnuFileRecentItems[a]);
            }
        }

        /// <summary>
        /// Shows one numbered item for each stored file and hides the unused slots. The array must
        /// hold at least _maxRecentFiles items, which InitRecentFilesMenu with that value ensures.
        /// </summary>
        private void UpdateRecentFilesMenu()
        {
            mnuFileRecent.Visible = _settings._recentFiles.Size == 0;

            for (int a = 0; a < _settings._maxRecentFiles; a++)
            {
                string file = null;
                if (_settings._recentFiles.Size > a)
                    file = _settings._recentFiles.Files[a];
                
                _mnuFileRecentItems[a].Visible = (file != null);
                if (file != null)
                {
                    string prefix = (a+1).ToString();

                    // Items 1 to 9 get the digit as the keyboard mnemonic, item 10 gets "1&0" so 0
                    // selects it, and items from 11 on have no mnemonic.
                    if (a + 1 < 10)
                        prefix = "&" + prefix;
                    else if (a + 1 == 10)
                        prefix = "1&0";

                    _mnuFileRecentItems[a].Text = 
                        prefix + " " + GetCompactPath(file);
                }
            }
        }

        /// <summary>
        /// A null file is ignored. Otherwise the file is added to the settings list and the menu is
        /// rebuilt at once.
        /// </summary>
        private void AddToRecentFiles(string file)
        {
            if (file != null)
            {
                _settings._recentFiles.Add(file);
                UpdateRecentFilesMenu();
            }
        }

        /// <summary>
        /// Longest displayed path in the recent-files menu, in characters.
        /// </summary>
        private const int MAX_COMPACTED_PATH_LENGTH = 40;

        /// <summary>
        /// Windows API that shortens a path with an ellipsis. cchMax counts the terminating null
        /// character, so callers pass one more than the visible length.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern bool PathCompactPathEx(StringBuilder pszOut, string pszSrc, uint cchMax, uint dwFlags);

        /// <summary>
        /// On Windows the shell function does the shortening. On Unix, paths of up to 40 characters
        /// are returned as they are, and longer ones keep their last 37 characters behind "...".
        /// For example, a 50-character path becomes "..." plus its final 37 characters, 40 in all.
        /// </summary>
        private static string GetCompactPath(string file)
        {
            StringBuilder compactedPath = new StringBuilder(MAX_COMPACTED_PATH_LENGTH);
            if (!UNIX)
                PathCompactPathEx(compactedPath, file, MAX_COMPACTED_PATH_LENGTH + 1, 0);
            else
            {
                if (file.Length <= MAX_COMPACTED_PATH_LENGTH)
                    return file;
                return "..." + file.Substring(file.Length - (MAX_COMPACTED_PATH_LENGTH - "...".Length));
            }
            return compactedPath.ToString();
        }

        /// <summary>
        /// Finds which recent slot raised the click and opens its file. If opening fails and the
        /// user did not cancel, that entry is removed from the list and the menu is rebuilt.
        /// </summary>
        private void mnuFileRecentItems_Click(object sender, System.EventArgs e)
        {
            string file = null; 
            bool success = false, userCancelled = false;

            for (int a = 0; a < _settings._maxRecentFiles; a++)
            {
                if (sender == _mnuFileRecentItems[a])
                {
                    file = _settings._recentFiles.Files[a];
                    success = TryToOpenFile(file, out userCancelled);
                    
                    if (!success && !userCancelled)
                    {
                        _settings._recentFiles.Remove(file);
                        UpdateRecentFilesMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from default settings. If the file exists, it loads it and applies the saved
        /// window state and bounds with manual start positioning. A failing Load keeps the defaults
        /// and only shows a warning.
        /// </summary>
        private void LoadSettings(string file)
        {
            _settings = new Settings();
            if (File.Exists(file))
            {
                try
                {
                    _settings = Settings.Load(file);
                    
                    if (_settings._windowMaximised)
                        this.WindowState = FormWindowState.Maximized;
                       
                    this.StartPosition = FormStartPosition.Manual;
                    this.Location = _settings._windowLocation;
                    this.Size = _settings._windowSize;
                }
                catch (Exception ex)
                {
                    ShowErrorBox("Your saved settings could not be loaded.  Default settings will be used instead.\n\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The dialog result is not checked. An empty FileName is what marks a cancelled dialog
        /// here.
        /// </summary>
        private void mnuFileOpen_Click(object sender, System.EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.InitialDirectory = _settings._defaultFolder;
                ofd.Filter = FILE_FILTER_OPEN;
                ofd.ShowDialog(this);

                if (ofd.FileName.Length > 0)
                {
                    bool userCancelled;
                    TryToOpenFile(ofd.FileName, out userCancelled);
                }
            }
        }

        /// <summary>
        /// Generates the page relative to the target file's folder and writes it. Exceptions are
        /// shown in an error box, and false is returned for the caller to keep its current file
        /// name.
        /// </summary>
        private bool TryToSaveFile(string file)
        {
            bool success = false;
            string htmlFolder = Path.GetDirectoryName(file);
            string html = new HtmlGenerator(map, _imgAttrs).Generate(htmlFolder, _htmlTemplate, !_settings._favourRelativeImagePath, false);

            try
            {
                success = SaveFile(file, html);
            }
            catch (Exception ex)
            {
                ShowErrorBox("The file '" + Path.GetFileName(file) + "' could not be saved.\n\n" + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Converts a local path to a file URI so both overloads share one route.
        /// </summary>
        private bool TryToOpenFile(string file, out bool userCancelled)
        {
            return TryToOpenFile(ImageAttributes.GetFileUri(file), out userCancelled);
        }

        /// <summary>
        /// Gives the user a chance to save or discard changes, then opens the resource. Exceptions
        /// from OpenFile become an error box naming the file, or the full URI for web resources.
        /// Returns false when blocked, cancelled or failed.
        /// </summary>
        private bool TryToOpenFile(Uri resource, out bool userCancelled)
        {
            bool success = false;
            userCancelled = false;

            if (HandleUnsavedChanges())
            {
                try
                {
                    success = OpenFile(resource, out userCancelled);
                }
                catch (Exception ex)
                {
                    string name = resource.ToString();
                    if (resource.IsFile)
                        name = Path.GetFileName(name);
                    ShowErrorBox("The file or resource '" + name + "' could not be opened.\n\n" + ex.Message);
                }
            }
            return success;
        }

        private void mnuFileExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        private void mnuHelpAbout_Click(object sender, System.EventArgs e)
        {
            new AboutForm().ShowDialog(this);
        }
        /// <summary>
        /// Trims every TextBox directly or indirectly inside c, recursing into containers. A
        /// TextBox's own children are not visited.
        /// </summary>
        public static void StripSpacesFromTextBoxes(Control c)
        {
            foreach (Control child in c.Controls)
                if (child is TextBox)
                    child.Text = child.Text.Trim();
                else
                    if (child.HasChildren)  // Recursion
                        StripSpacesFromTextBoxes(child); 
        }

        /// <summary>
        /// Reports a recoverable problem with a warning icon. Main uses ShowBox directly with the
        /// stop icon for fatal errors.
        /// </summary>
        public static void ShowErrorBox(string message)
        {
            ShowBox(message, MessageBoxIcon.Warning);
        }
        public static void ShowInfoBox(string message)
        {
            ShowBox(message, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Passes a null owner, so the box can be shown from static code and before any form
        /// exists.
        /// </summary>
        static void ShowBox(string message, MessageBoxIcon icon)
        {
            MessageBox.Show(null, message, MainForm.APP_TITLE, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Clears the unsaved flag and updates the recent files and the default folder only after
        /// the write has completed. Write errors propagate to TryToSaveFile. When it returns, it
        /// returns true.
        /// </summary>
        private bool SaveFile(string file, string contents)
        {
            using (StreamWriter sw = new StreamWriter(file))
            {
                sw.Write(contents);
                sw.Close();

                _unsavedChanges = false;

                AddToRecentFiles(file);
                _settings._defaultFolder = Path.GetDirectoryName(file);
            }
            return true;
        }

        /// <summary>
        /// An untitled map based on a local .bmp image shows a notice first, unless suppressed. An
        /// untitled map then goes through Save As, and a titled one saves over its file.
        /// </summary>
        private void mnuFileSave_Click(object sender, System.EventArgs e)
        {
            if (_htmlFile == null && !_settings._dontShowAgain[(int) Msg.AvoidBmpFormat] && 
                _imgAttrs.ImageSource.IsFile && _imgAttrs.ImageSource.LocalPath.ToLower().EndsWith(".bmp"))
                new MsgAvoidBmpFormatForm().ShowDialog();

            if (_htmlFile == null)
            {
                mnuFileSaveAs_Click(sender, e);
                return;
            }

            TryToSaveFile(_htmlFile);
        }

        /// <summary>
        /// The new name becomes the current HTML file only when the save succeeds, so a failed Save
        /// As keeps the old title and target.
        /// </summary>
        private void mnuFileSaveAs_Click(object sender, System.EventArgs e)
        {
            string filename = PromptForSaveFilename();

            if ((filename != null) && TryToSaveFile(filename))
            {
                _htmlFile = filename;
                UpdateTitleFromFilenames();
            }
        }

        /// <summary>
        /// Returns null when the dialog is dismissed, detected by the empty FileName.
        /// </summary>
        private string PromptForSaveFilename()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.InitialDirectory = _settings._defaultFolder; 
                sfd.Filter = FILE_FILTER_SAVE;
                sfd.ShowDialog(this);

                return sfd.FileName.Length > 0 ? sfd.FileName : null;
            }
        }
        /// <summary>
        /// Writes the generated page to one fixed temp file, overwritten on each preview, and opens
        /// it. A configured custom browser is used with %file% in its parameters replaced by the
        /// quoted path, and otherwise the system's default handler opens it.
        /// </summary>
        private void mnuFileWebPreview_Click(object sender, System.EventArgs e)
        {
            string html = new HtmlGenerator(map, _imgAttrs).Generate(_htmlFile, _htmlTemplate, true, false);
            string file = Path.Combine(Path.GetTempPath(), WEB_PAGE_PREVIEW_FILENAME);

            try
            {
                using (StreamWriter sw = new StreamWriter(file))
                {
                    sw.Write(html);
                    sw.Close();
                }

                if (_settings._useCustomBrowser)
                {
                    // For example, parameters "-new %file%" become -new "/tmp/Imogen_Preview.html"
                    // when the temp folder is /tmp.
                    string args = _settings._customParams.Replace("%file%", "\"" + file + "\"");
                    StartProcess(_settings._customBrowser, args);
                }
                else
                    StartProcess(file, null);
            }
            catch (System.Exception ex)
            {
                ShowErrorBox("The Web page preview failed.\n" + ex.Message + "\n\n" + file);
            }
        }
        /// <summary>
        /// false moves forward through the shapes and true (in mnuEditPrev_Click) moves back.
        /// </summary>
        private void mnuEditNext_Click(object sender, System.EventArgs e)
        {
            this.map.SelectNextShape(false);
        }

        private void mnuEditPrev_Click(object sender, System.EventArgs e)
        {
            this.map.SelectNextShape(true);
        }

        private void mnuEditModeRect_Click(object sender, System.EventArgs e)
        {
            EnterMode(ImageMapBox.CommandMode.DrawRectangles);
        }

        private void mnuEditModeCircle_Click(object sender, System.EventArgs e)
        {
            EnterMode(ImageMapBox.CommandMode.DrawCircles);
        }

        private void mnuEditModePoly_Click(object sender, System.EventArgs e)
        {
            EnterMode(ImageMapBox.CommandMode.DrawPolygons);
        }

        /// <summary>
        /// Closes only after the user has saved, discarded or had no changes.
        /// </summary>
        private void mnuFileClose_Click(object sender, System.EventArgs e)
        {
            if (HandleUnsavedChanges())
                OpenFile_Internal(null, null);
        }

        /// <summary>
        /// |= keeps earlier unsaved edits when the dialog reports no changes of its own.
        /// </summary>
        private void mnuFileMapProps_Click(object sender, System.EventArgs e)
        {
            using (MapPropertiesForm mpf = new MapPropertiesForm(this.map))
            {
                mpf.ShowDialog(this);
                _unsavedChanges |= mpf.ChangesMade;
            }
        }
        /// <summary>
        /// Asks first, with No as the default button, before removing every shape.
        /// </summary>
        private void mnuEditDeleteAll_Click(object sender, System.EventArgs e)
        {
            if (PromptToDeleteAllShapes())
                this.map.ClearShapes();
        }

        private void mnuHelpVersions_Click(object sender, System.EventArgs e)
        {
            StartProcess(Path.Combine(Application.StartupPath, VERSIONS_FILE), null);
        }

        /// <summary>
        /// Edits the selected shape. Afterwards the map is repainted and the selection handler is
        /// rerun, so the link label shows any new name or href.
        /// </summary>
        private void mnuEditProperties_Click(object sender, System.EventArgs e)
        {
            using (ShapePropertiesForm spf = new ShapePropertiesForm(this.map[this.map.SelectedIndex]))
            {
                spf.ShowDialog(this);
                _unsavedChanges |= spf.ChangesMade;
                map.Invalidate();
                map_SelectionChanged(this.map, new ImageMapBox.SelectionChangedEventArgs(this.map.SelectedIndex));
            }
        }

        /// <summary>
        /// The finished shape is not selected, so the shape-specific commands are turned off.
        /// </summary>
        private void map_DrawingFinished(object sender, ImageMapBox.DrawingFinishedEventArgs e)
        {
            EnableCommands(true, false, false);
            UpdateStatusBar();
        }

        /// <summary>
        /// Refreshes commands and the status bar. With a shape selected, the link label shows its
        /// name with '&amp;' doubled so it prints literally. The whole text is clickable only when
        /// the shape has an href.
        /// </summary>
        private void map_SelectionChanged(object sender, ImageMapBox.SelectionChangedEventArgs e)
        {
            bool shapeSelected = e.Index != -1;
            EnableCommands(true, shapeSelected, false);
            UpdateStatusBar();

            lklShapeInfo.Text = string.Empty;
            if (shapeSelected)
            {
                Shape shape = map[e.Index];
                string text = ((AreaAttributes) shape.Attributes).TextDisplayName;
                text = text.Replace("&", "&&");
                lklShapeInfo.Text = text;
                lklShapeInfo.Tag = ((AreaAttributes) shape.Attributes).Href;
                tip.SetToolTip(lklShapeInfo, (string) lklShapeInfo.Tag);
                
                if (lklShapeInfo.Tag != null)
                    lklShapeInfo.LinkArea = new LinkArea(0, lklShapeInfo.Text.Length);
                else
                    lklShapeInfo.LinkArea = new LinkArea(0, 0);

                lklShapeInfo.TabStop = false;
            }
        }

        /// <summary>
        /// Drawing disables navigation and the shape commands until the shape is finished or a
        /// point changes state.
        /// </summary>
        private void map_DrawingStarted(object sender, System.EventArgs e)
        {
            EnableCommands(true, false, true);
        }

        /// <summary>
        /// Builds a context menu from clones of the Edit menu items. Clones copy the current
        /// enabled and checked state and the Click handlers, so the commands behave as in the main
        /// menu.
        /// </summary>
        private void map_RightClick(object sender, System.EventArgs e)
        {
            status.Panels[0].Text = "";

            ContextMenu mnuContext = new ContextMenu();
            MenuItem[] items = (MenuItem[]) 
                new ArrayList(this.mnuEdit.MenuItems).ToArray(typeof(MenuItem));
            foreach (MenuItem m in items)
                mnuContext.MenuItems.Add(m.CloneMenu());
                
            mnuContext.Show(this, this.PointToClient(Control.MousePosition));
        }
        /// <summary>
        /// The new shape counts as an edit. Commands follow whether the map now has a selection.
        /// </summary>
        private void map_ShapeAdded(object sender, System.EventArgs e)
        {
            _unsavedChanges = true;
            EnableCommands(true, this.map.SelectedIndex != -1, false);
            UpdateStatusBar();
        }

        /// <summary>
        /// Deletions count as edits except while OpenFile_Internal is closing the map.
        /// </summary>
        private void map_ShapeDeleted(object sender, System.EventArgs e)
        {
            if (!_closingMap)
                _unsavedChanges = true;
            EnableCommands(true, false, false);
            UpdateStatusBar();
        }

        /// <summary>
        /// Refreshed on each point so Close Polygon becomes available once the polygon CanClose.
        /// </summary>
        private void map_PolygonPointAdded(object sender, System.EventArgs e)
        {
            EnableCommands(true, false, true);
        }

        /// <summary>
        /// The dialog may change the image source. If the new image cannot be loaded or the user
        /// refuses a smaller one, the previous source is put back so the attributes match the
        /// displayed image.
        /// </summary>
        private void mnuFileImageProps_Click(object sender, System.EventArgs e)
        {
            Uri oldImage = _imgAttrs.ImageSource;
            using (ImagePropertiesForm ipf = new ImagePropertiesForm(_imgAttrs, _htmlFile))
            {
                ipf.ShowDialog();
                _unsavedChanges |= ipf.ChangesMade;

                if (!ipf.Cancelled && !UpdateImageMapFromUri(_imgAttrs.ImageSource, true))
                    _imgAttrs.ImageSource = oldImage;
                    
            }
        }

        private bool PromptToDeleteAllShapes()
        {
            return DialogResult.Yes == MessageBox.Show(this, 
                "Do you really want to delete all of the shapes from this image map?", 
                MainForm.APP_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, 
                MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Warns, with No as the default, before replacing the image with one that is smaller in
        /// either dimension.
        /// </summary>
        private bool PromptToChangeToSmallerImage()
        {
            return DialogResult.Yes == MessageBox.Show(this, 
                "The image you have chosen is smaller than the existing image.  " 
                + "Shapes in the image map will no longer be visible if they fall outside the "
                + "bounds of the new image.\n\nDo you want to continue?", "Imogen", 
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Keeps the temp file's own name. Used for images, which Image.FromFile loads from the
        /// downloaded file whatever its extension.
        /// </summary>
        private string DownloadFile(Uri uri)
        {
            return DownloadFile(uri, null);
        }

        private string DownloadFile(Uri uri, string useExtension)
        {
            // The download goes to a temp path, optionally with the given extension, and is
            // recorded in _tempFiles for deletion on close. The empty file that GetTempFileName
            // creates is recorded too when the download gets another extension.
            string localPath = Path.GetTempFileName();
            if (useExtension != null)
            {
                _tempFiles.Add(localPath);
                localPath = Path.ChangeExtension(localPath, useExtension);
            }

            using (WebClient client = new WebClient())
            {
                client.DownloadFile(uri.ToString(), localPath);
                _tempFiles.Add(localPath);
            }
            return localPath;
        }

        /// <summary>
        /// Loads the image from disk, or from a download for web URIs, and puts it into the map
        /// box. With changingImageOnly set, a smaller image needs confirmation. Errors become an
        /// error box with a readable reason, and the method returns false.
        /// </summary>
        private bool UpdateImageMapFromUri(Uri newImage, bool changingImageOnly)
        {
            bool success = false;
            Image newBitmap = null;
            string reason;
            
            try
            {
                if (newImage.IsFile)
                    newBitmap = Image.FromFile(newImage.LocalPath);
                else
                    newBitmap = Image.FromFile(DownloadFile(newImage));

                if (changingImageOnly)
                {
                    // For example, an existing 400×300 image replaced by one 400×200 prompts,
                    // because the height shrinks.
                    if (newBitmap.Height < this.map.Image.Height || newBitmap.Width < this.map.Image.Width)
                        if (!PromptToChangeToSmallerImage())
                        {
                            newBitmap.Dispose();
                            return false;
                        }
                }

                this.map.Image = newBitmap;
                UpdateTitleFromFilenames();
                success = true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                
                // Image.FromFile reports unreadable or unsupported files as OutOfMemoryException,
                // so that case gets its own message.
                if (ex is OutOfMemoryException) // GDI+/Win32 exceptions have an obsucre Message
                    reason = "The file is not an image, or its format is not supported.";
                else if (ex is FileNotFoundException)   // So does Image.FromFile on silly folder URLs
                    reason = "The file '" + Path.GetFileName(newImage.LocalPath) + "' does not exist.";
                ShowErrorBox("Failed to open or download the image file.\n" + newImage + "\n\n" + reason);
            }

            return success;
        }

        private void map_MouseMove(object sender, ImageMapBox.MouseMoveEventArgs e)
        {
            UpdateStatusBar();
        }

        /// <summary>
        /// Fills three panels: a hint, a coordinate, and a size or count. They are created on first
        /// use and removed when no image is open, so the next call recreates them.
        /// </summary>
        private void UpdateStatusBar()
        {
            Point p = this.map.PointToClient(Control.MousePosition);
            Shape currentShape = this.map.CurrentShape;

            if (status.Panels.Count == 0)
            {
                status.ShowPanels = true;
                status.Panels[status.Panels.Add(new StatusBarPanel())].AutoSize = StatusBarPanelAutoSize.Spring;
                status.Panels[status.Panels.Add(new StatusBarPanel())].Width = 110;
                status.Panels[status.Panels.Add(new StatusBarPanel())].Width = 110;
            }   

            if (_imgAttrs == null)
            {
                status.Panels.Clear();
                return;
            }

            // While drawing, the hint names the shape. A polygon that CanClose also mentions
            // Enter.
            if (currentShape != null)
                status.Panels[0].Text = currentShape.ToString() + " - " +
                    ((currentShape is Polygon && ((Polygon) currentShape).CanClose) ? "Enter finishes, Esc cancels." : "press Esc to cancel.");
            else
                if (this.map.SelectedIndex == -1)
                    status.Panels[0].Text = "Click and drag to start drawing a shape.";
                else
                    status.Panels[0].Text = "Selected: " + this.map[this.map.SelectedIndex].ToString() + ".  Double-click for properties.";
            
            if (currentShape != null)
                if (currentShape is Polygon)
                {
                    Point[] pts = ((Polygon) currentShape).Points;
                    // Shows the last polygon point while drawing, and the origin for other shapes,
                    // instead of the mouse position.
                    Point lastPt = pts[pts.Length-1];
                    status.Panels[1].Text = lastPt.X + "," + lastPt.Y;
                }
                else
                    status.Panels[1].Text = currentShape.Origin.X + "," + currentShape.Origin.Y;

            else
                status.Panels[1].Text = p.X + "," + p.Y;

            // Rectangles and ellipses show width × height while being drawn, and polygons show the
            // mouse position. Idle, it shows the shape count, for example "1 shape" or "0 shapes".
            if (currentShape != null)
            {
                if (currentShape is Rect)
                    status.Panels[2].Text = ((Rect) currentShape).Rectangle.Width + "\u00d7 " + ((Rect) currentShape).Rectangle.Height;
                else if (currentShape is Ellipse)
                    status.Panels[2].Text = ((Ellipse) currentShape).Rectangle.Width + "\u00d7 " + ((Ellipse) currentShape).Rectangle.Height;
                else 
                    status.Panels[2].Text = p.X + "," + p.Y;
            }
            else
                status.Panels[2].Text = map.ShapeCount + " shape" + (map.ShapeCount != 1 ? "s" : "");
        }
        /// <summary>
        /// Deletes the selected shape. The item is enabled only when a shape is selected.
        /// </summary>
        private void mnuEditDelete_Click(object sender, System.EventArgs e)
        {
            this.map.DeleteShape(this.map.SelectedIndex);
        }
        /// <summary>
        /// Edits the page template. Its changes are kept and marked as unsaved only while an image
        /// is open.
        /// </summary>
        private void mnuFilePageProps_Click(object sender, System.EventArgs e)
        {
            using (PagePropertiesForm ppf = new PagePropertiesForm(_htmlTemplate, _imgAttrs != null))
            {
                ppf.ShowDialog(this);
                if (_imgAttrs != null)
                {
                    _unsavedChanges |= ppf.ChangesMade;
                    if (ppf.ChangesMade)
                        _htmlTemplate = ppf.CurrentHtml;
                }
            }
        }

        /// <summary>
        /// Rebuilds the recent-file items only when the maximum count changed. The old count is the
        /// current item array's length.
        /// </summary>
        private void mnuToolsSettings_Click(object sender, System.EventArgs e)
        {
            new SettingsForm().ShowDialog(this);
            int old = _mnuFileRecentItems.Length;

            if (Settings._maxRecentFiles != old)
            {
                InitRecentFilesMenu(Settings._maxRecentFiles);
                UpdateRecentFilesMenu();
            }
        }

        /// <summary>
        /// Opens shape properties only when that command is enabled, that is, when a shape is
        /// selected.
        /// </summary>
        private void map_ShapeDoubleClicked(object sender, Imogen.ImageMapBox.ShapeDoubleClickedEventArgs e)
        {
            if (mnuEditProperties.Enabled)
                mnuEditProperties_Click(mnuEditProperties, EventArgs.Empty);
        }

        /// <summary>
        /// Asks about unsaved changes before showing the URL dialog. TryToOpenFile asks again, but
        /// after a save or discard the flag is clear, so that second check passes silently.
        /// </summary>
        private void mnuFileOpenWeb_Click(object sender, System.EventArgs e)
        {
            if (HandleUnsavedChanges())
            {
                using (OpenWebResourceForm owrf = new OpenWebResourceForm())
                {
                    owrf.ShowDialog(this);
                    if (owrf.Uri != null)
                    {
                        bool userCancelled;
                        TryToOpenFile(owrf.Uri, out userCancelled);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts exactly one dropped file as a copy, or dragged text as a link. Anything else,
        /// including several files, leaves the effect unchanged, so the drop is refused.
        /// </summary>
        private void pnlMain_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
                ((string[]) e.Data.GetData(DataFormats.FileDrop)).Length == 1)
                e.Effect = DragDropEffects.Copy;
            else if (e.Data.GetDataPresent(DataFormats.Text))
                e.Effect = DragDropEffects.Link;
        }

        /// <summary>
        /// Stops the timer first so the dropped item is opened once. Text that is not a valid URI
        /// raises UriFormatException and gets its own message.
        /// </summary>
        private void tmrOpenDraggedItem_Tick(object sender, EventArgs e)
        {
            tmrOpenDraggedItem.Stop();
            Application.EnableVisualStyles();
            Application.DoEvents();
            try
            {
                Uri draggedItemUri = null;
                if (_draggedIsUri)
                    draggedItemUri = new Uri(_draggedItem);
                else
                    draggedItemUri = ImageAttributes.GetFileUri(_draggedItem);

                bool userCancelled;
                TryToOpenFile(draggedItemUri, out userCancelled);
            }
            catch (UriFormatException)
            {
                ShowErrorBox("Imogen cannot open this item.  Try dragging a file from Windows Explorer or a link from your Web browser.");
            }
        }

        /// <summary>
        /// Stores the first dropped file, or else the dragged text, and defers opening to the
        /// timer.
        /// </summary>
        private void pnlMain_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) != null)
            {
                _draggedItem = ((string[]) e.Data.GetData(DataFormats.FileDrop))[0];
                _draggedIsUri = false;
            }
            else
            {
                _draggedItem = (string) e.Data.GetData(DataFormats.Text);
                _draggedIsUri = true;
            }
            tmrOpenDraggedItem.Start();
        }

        /// <summary>
        /// Opens the shape's href only when it is a web or mail link. Anything else is shown in an
        /// error box instead of being launched.
        /// </summary>
        private void lklShapeInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (lklShapeInfo.Tag != null)
            {
                string href = (string) lklShapeInfo.Tag;
                if (IsWebLink(href))
                    StartProcess(href, null);
                else
                    ShowErrorBox("Imogen only opens Web links (http, https, ftp or mailto) from the image map.\n\n" + href);
            }
        }

        /// <summary>
        /// Requires an absolute URI with scheme http, https, ftp or mailto. Relative hrefs such as
        /// "page.html" and other schemes return false.
        /// </summary>
        private static bool IsWebLink(string href)
        {
            Uri uri;
            if (!Uri.TryCreate(href, UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ||
                uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Looks for the help file next to the executable and reports a missing file separately
        /// from one that fails to open.
        /// </summary>
        private void mnuHelpTopics_Click(object sender, System.EventArgs e)
        {
            string helpFilePath = Path.Combine(Application.StartupPath, HELP_FILE);
            if (File.Exists(helpFilePath))
                try
                {
                    Help.ShowHelp(this, helpFilePath);
                }
                catch (Exception ex)
                {
                    ShowErrorBox(helpFilePath + "\n\nThe Help file failed to open.\n\n" + ex.Message);
                }
            else
                ShowErrorBox(helpFilePath + "\n\nThe Help file is missing.");
        }
        #endregion
        #endregion
    }
}
