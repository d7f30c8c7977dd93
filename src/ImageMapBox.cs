namespace Imogen
{
	using System;
	using System.IO.IsolatedStorage;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.Reflection;

	using System.ComponentModel;
	using System.Windows.Forms;
		
	/// <summary>
	/// A picture box on which image map areas can be drawn and selected.
	/// </summary>
	public class ImageMapBox : System.Windows.Forms.UserControl
	{
        #region Members
		
		private const char CH_ENTER = (char)13;
		private const char CH_ESCAPE = (char)27;

		//members
		private System.Windows.Forms.PictureBox pic;

        //bitmap brushes used for drawing
        private readonly Pen _penTemporary;
        private readonly Pen _penPermanent;
        private readonly Pen _penSelected;

        private readonly TextureBrush _brushTemporary;
        private readonly TextureBrush _brushPermanent;
        private readonly TextureBrush _brushSelected;

        //used for loading embedded image resources
        private static readonly Assembly _myAssembly = Assembly.GetAssembly(typeof(ImageMapBox));
        private static readonly ArrayList _myResourceNames = new ArrayList(_myAssembly.GetManifestResourceNames());

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        #region Properties

        //default (the HTML) attributes of this map
        private Attributes _mapAttributes = new Attributes();

        //default attributes of an image map area element
        private AreaAttributes _defaultAreaAttrs = null;

        //event handlers to attach to new shapes (from HTML)
        private Hashtable _defaultAreaEventHandlers = new Hashtable();

        //array list of shapes being kept in this map
	    private ArrayList _shapes = new ArrayList();
        public Shape this[int i]
        {
            get
            {
                // An index past the end returns null instead of throwing. Negative indices are not
                // checked here.
                if (_shapes.Count <= i)
                    return null;
                else
                    return (Shape)_shapes[i];
            }
        }

        //the current shape being drawn (only one exists at any time)
        private Shape _curShape = null;

        //the current shape being hovered over
        private int _hovered = -1;

        //the currently selected shape
        private int _selected = -1;
        public int SelectedIndex
        {
            get { return _selected; }
        }

        /// <summary>
        /// The default drawing mode
        /// </summary>
        public enum CommandMode
        {
            DrawRectangles,
            DrawCircles,
            DrawPolygons
        }

        //the current mode
        private CommandMode _mode = CommandMode.DrawRectangles;
        public CommandMode Mode
        {
            get { return _mode; }

            //enter (and leave) this commmand mode
            set { EnterMode(value); }
        }

        /// <summary>
        /// Gets the count of shapes in this map.
        /// </summary>
        public int ShapeCount
        {
            get { return _shapes.Count; }
        }

        /// <summary>
        /// Gets the shape being currently drawn (if any)
        /// </summary>
        public Shape CurrentShape
        {
            get { return _curShape; }
        }

        /// <summary>
        /// Get/sets the map's (HTML) attributes.
        /// </summary>
        public Attributes Attributes
        {
            get { return _mapAttributes; }

            set
            {
                _mapAttributes = value;
            }
        }

        /// <summary>
        /// Gets/sets the default attributes of new image map areas created.  These are the attributes of the default (last) <area> tag.
        /// </summary>
        public AreaAttributes DefaultAreaAttributes
        {
            get { return _defaultAreaAttrs; }

            set
            {
                _defaultAreaAttrs = value;
            }
        }

        /// <summary>
        /// Gets the hashtable describing the default event handlers to attach to new image map areas created.
        /// </summary>
        public Hashtable DefaultAreaEventHandlers
        {
            get { return _defaultAreaEventHandlers; }
        }

        /// <summary>
        /// Gets/sets the map's background image.
        /// </summary>
        public Image Image
        {
            get { return this.pic.Image; }

            set
            {
                // Mono's X11 drawing shows nothing for a 24-bit image (JPEG, most BMPs), so the
                // picture holds a 32-bit copy.
                this.pic.Image = value == null ? null : new Bitmap(value);

                // The control takes the size of the auto-sized picture so the whole image is
                // shown; with no image it collapses to 0 by 0.
                if (value != null)
                    this.Size = pic.Size;
                else
                    this.Size = new Size(0, 0);

                this.Invalidate();
            }
        }

        #endregion

        #endregion

        #region Events

        #region SelectionChanged

        public class SelectionChangedEventArgs : System.EventArgs
        {
            private int _index;
            public int Index { get { return _index; } }

            public SelectionChangedEventArgs(int index)
            {
                this._index = index;
            }
        }

	    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// The selection changed.
        /// </summary>
	    protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
	    {
	        if (this.SelectionChanged != null)
                this.SelectionChanged(this, e);
	    }

        #endregion

        #region PolygonPointAdded

	    public delegate void PolygonPointAddedEventHandler(object sender, System.EventArgs e);
        public event PolygonPointAddedEventHandler PolygonPointAdded;

        /// <summary>
        /// A polygon point was added.
        /// </summary>
	    protected virtual void OnPolygonPointAdded(System.EventArgs e)
	    {
	        if (this.PolygonPointAdded != null)
                this.PolygonPointAdded(this, e);
	    }

        #endregion

        #region DrawingStarted

	    public delegate void DrawingStartedEventHandler(object sender, System.EventArgs e);
        public event DrawingStartedEventHandler DrawingStarted;

        /// <summary>
        /// Drawing started.
        /// </summary>
	    protected virtual void OnDrawingStarted(System.EventArgs e)
	    {
	        if (this.DrawingStarted != null)
                this.DrawingStarted(this, e);
	    }

        #endregion

        #region DrawingFinished

        public class DrawingFinishedEventArgs : System.EventArgs
        {
            public bool Cancelled
            {
                get { return _cancelled; }
            }

            private bool _cancelled = false;

            public DrawingFinishedEventArgs(bool cancelled)
            {
                this._cancelled = cancelled;
            }
        }

        public delegate void DrawingFinishedEventHandler(object sender, DrawingFinishedEventArgs e);
        public event DrawingFinishedEventHandler DrawingFinished;

        /// <summary>
        /// Drawing finished.
        /// </summary>
	    protected virtual void OnDrawingFinished(DrawingFinishedEventArgs e)
	    {
	        if (this.DrawingFinished != null)
                this.DrawingFinished(this, e);
	    }

        #endregion

        #region ShapeAdded

        public delegate void ShapeAddedEventHandler(object sender, System.EventArgs e);
        public event ShapeAddedEventHandler ShapeAdded;

        /// <summary>
        /// A shape was placed.
        /// </summary>
	    protected virtual void OnShapeAdded(System.EventArgs e)
	    {
	        if (this.ShapeAdded != null)
                this.ShapeAdded(this, e);
	    }

        #endregion

        #region ShapeDeleted

	    public delegate void ShapeDeletedEventHandler(object sender, System.EventArgs e);
        public event ShapeDeletedEventHandler ShapeDeleted;

        /// <summary>
        /// A shape was deleted.
        /// </summary>
	    protected virtual void OnShapeDeleted(System.EventArgs e)
	    {
	        if (this.ShapeDeleted != null)
                this.ShapeDeleted(this, e);
	    }

        #endregion

        #region ShapeDoubleClicked

        public class ShapeDoubleClickedEventArgs : System.EventArgs
        {
            private int _index;
            public int Index { get { return _index; } }

            public ShapeDoubleClickedEventArgs(int index)
            {
                this._index = index;
            }
        }

        public delegate void ShapeDoubleClickedEventHandler(object sender, ShapeDoubleClickedEventArgs e);
        public event ShapeDoubleClickedEventHandler ShapeDoubleClicked;

        /// <summary>
        /// Double-clicked on a shape.
        /// </summary>
	    protected virtual void OnShapeDoubleClicked(ShapeDoubleClickedEventArgs e)
	    {
	        if (this.ShapeDoubleClicked != null)
                this.ShapeDoubleClicked(this, e);
	    }

        #endregion

        #region RightClick

	    public delegate void RightClickEventHandler(object sender, System.EventArgs e);
        public event RightClickEventHandler RightClick;

        /// <summary>
        /// Right-click.
        /// </summary>
	    protected virtual void OnRightClick(System.EventArgs e)
	    {
	        if (this.RightClick != null)
                this.RightClick(this, e);
	    }

        #endregion

        #region MouseMove

        public class MouseMoveEventArgs : System.EventArgs
        {
            private Point _position;
            private Shape _curShape;

            public Shape CurrentShape
            {
                get { return _curShape; }
            }

            public Point MousePosition
            {
                get { return _position; }
            }

            public MouseMoveEventArgs(Point position, Shape curShape)
            {
                this._position = position;
                this._curShape = curShape;
            }
        }

	    public delegate void MouseMoveEventHandler(object sender, MouseMoveEventArgs e);
        public event MouseMoveEventHandler MouseMove;

        /// <summary>
        /// Mouse moved, hand off mouse event to parent
        /// </summary>
	    protected virtual void OnMouseMove(MouseMoveEventArgs e)
	    {
	        if (this.MouseMove != null)
                this.MouseMove(this, e);
	    }

        #endregion

        #endregion // Events

		/// <summary>
        /// Initialize the image map box.
		/// </summary>
		public ImageMapBox()
		{
			InitializeComponent();

		    //load bitmap brushes
		    if (!this.DesignMode) {

                // Get embedded bitmaps.
                Bitmap bmpTemporary = (Bitmap) Image.FromStream(_myAssembly.GetManifestResourceStream(BuildResourceName("tex_temporary.png")));
                Bitmap bmpPermanent = (Bitmap) Image.FromStream(_myAssembly.GetManifestResourceStream(BuildResourceName("tex_permanent.png")));
                Bitmap bmpSelected = (Bitmap) Image.FromStream(_myAssembly.GetManifestResourceStream(BuildResourceName("tex_selected.png")));

                _brushTemporary = new TextureBrush(bmpTemporary);
                _brushPermanent = new TextureBrush(bmpPermanent);
                _brushSelected = new TextureBrush(bmpSelected);

                _penTemporary = new Pen(_brushTemporary);
                _penPermanent = new Pen(_brushPermanent);
                _penSelected = new Pen(_brushSelected);

                // The brushes hold their own copies of the images.
                bmpTemporary.Dispose();
                bmpPermanent.Dispose();
                bmpSelected.Dispose();
		    }
		}

        private string BuildResourceName(string filename)
	    {
	        // Embedded resources are named by the assembly name followed by the file name, for
	        // example "Imogen.tex_selected.png" for an assembly named Imogen.
	        return _myAssembly.GetName().Name + "." + filename;
	    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // Dispose brushes
			    foreach (System.IDisposable i in new System.IDisposable[] {this._penTemporary, this._brushTemporary, this._penPermanent, this._brushPermanent, this._penSelected, this._brushSelected})
			        i.Dispose();

				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    this.pic = new System.Windows.Forms.PictureBox();
		    this.SuspendLayout();
		    // 
		    // pic
		    // 
		    this.pic.BackColor = System.Drawing.SystemColors.Control;
		    this.pic.Location = new System.Drawing.Point(0, 0);
		    this.pic.Name = "pic";
		    this.pic.Size = new System.Drawing.Size(100, 100);
		    this.pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		    this.pic.TabIndex = 0;
		    this.pic.TabStop = false;
		    this.pic.Paint += new System.Windows.Forms.PaintEventHandler(this.pic_Paint);
		    this.pic.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pic_MouseUp);
		    this.pic.DoubleClick += new System.EventHandler(this.pic_DoubleClick);
		    this.pic.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pic_MouseMove);
		    this.pic.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pic_MouseDown);
		    // 
		    // ImageMapBox
		    // 
		    this.BackColor = System.Drawing.SystemColors.ControlDark;
		    this.Controls.Add(this.pic);
		    this.Name = "ImageMapBox";
		    this.Size = new System.Drawing.Size(312, 288);
		    this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ImageMapBox_KeyPress);
		    this.Load += new System.EventHandler(this.ImageMapBox_Load);
		    this.Paint += new System.Windows.Forms.PaintEventHandler(this.ImageMapBox_Paint);
		    this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ImageMapBox_KeyUp);
		    this.ResumeLayout(false);

		}
		#endregion

		private void ImageMapBox_Load(object sender, System.EventArgs e)
		{
		    // Loading resets the image, the attributes and all shapes before the first mode is
		    // entered.
		    Clear();
		    EnterMode(CommandMode.DrawRectangles);
		}

        /// <summary>
        /// Enter an area drawing mode.
        /// </summary>
        /// <param name="newMode">The new mode.</param>
        public void EnterMode(CommandMode newMode)
		{
            LeaveMode(_mode);

            this._mode = newMode;
            this.Cursor = Cursors.Cross;

		    this.Invalidate();
		}

        /// <summary>
        /// Clears the shape being drawn currently.
        /// </summary>
        /// <param name="shapeCancelled">Whether the drawing was cancelled or whether a shape was added.</param>
        private void ClearShapeBeingDrawn(bool shapeCancelled)
        {
            // DrawingFinished fires only when a shape was actually in progress, so calling this
            // repeatedly is harmless.
            if (_curShape != null)
                OnDrawingFinished(new DrawingFinishedEventArgs(shapeCancelled));

            _curShape = null;
        }

        /// <summary>
        /// Leave an area drawing mode.
        /// </summary>
        /// <param name="oldMode">The old mode.</param>
		private void LeaveMode(CommandMode oldMode)
		{
            // Changing mode always cancels any half-drawn shape and clears hover and selection.
            // SelectionChanged fires with -1 even if nothing was selected before.
            ClearShapeBeingDrawn(true);

		    this._hovered = this._selected = -1;
            OnSelectionChanged(new SelectionChangedEventArgs(_selected));

		    this.Invalidate();
		}

        /// <summary>
        /// Clear all the shapes in the Image Map box.
        /// </summary>
        public void ClearShapes()
        {
            // ShapeDeleted is raised only if there were shapes to remove, and SelectionChanged only
            // if one was selected. Clearing an empty map raises only DrawingFinished, and that
            // only when a shape was being drawn.
            bool fire = _shapes.Count > 0;
            bool deselect = _selected != -1;

            this._shapes.Clear();

            ClearShapeBeingDrawn(true);
            this._hovered = _selected = -1;

            if (deselect)
                OnSelectionChanged(new SelectionChangedEventArgs(_selected));
            if (fire)
                OnShapeDeleted(EventArgs.Empty);

            this.Invalidate();
        }

        /// <summary>
        /// Delete a shape from the Image Map box.
        /// </summary>
        /// <param name="index">Index to the shape.</param>
        public void DeleteShape(int index)
        {
            bool fire = false;

            // Only an exact match on hover or selection is reset. Indices of shapes after the
            // removed one are shifted down once it is gone.
            if (_hovered == index)
                this._hovered = -1;

            // Deleting the selected shape clears the selection, then selects the shape before it
            // after removal, counting back from the deleted index. The wrap in SelectNextShape
            // moves the selection to the last shape when index 0 is deleted.
            if (_selected == index)
            {
                fire = true;

                this._selected = -1;
                OnSelectionChanged(new SelectionChangedEventArgs(this._selected));
            }

            // RemoveAt throws if the index is out of range. By then the hover and selection for
            // that index have already been cleared.
            this._shapes.RemoveAt(index);
            if (_hovered > index)
                this._hovered--;
            if (_selected > index)
                this._selected--;

            OnShapeDeleted(EventArgs.Empty);

            if (fire)
            {
                this._selected = index;
                SelectNextShape(true);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Select a shape in the Image Map box.
        /// </summary>
        /// <param name="which">Index to the shape.</param>
        public void SelectShape(int which)
        {
            this._selected = which;
            OnSelectionChanged(new SelectionChangedEventArgs(this._selected));

            this.Invalidate();
        }

        /// <summary>
        /// Select the next shape in the Image Map box.
        /// </summary>
        /// <param name="previous">Go to the previous shape?</param>
        public void SelectNextShape(bool previous)
        {
            int which = -1;

            if (_shapes.Count > 0)
            {
                // Selection wraps in both directions. With 3 shapes, going forward from 2 gives 0,
                // and going back from 0 gives 2. With nothing selected (-1), forward gives 0 and
                // back gives -2, which the check below turns into 2. With no shapes the selection
                // becomes -1.
                which = this._selected + (previous ? -1 : 1);

                if (which == _shapes.Count)
                    which = 0;
                else if (which < 0)
                    which = _shapes.Count - 1;
            }

            SelectShape(which);
        }

        /// <summary>
        /// Clear the image map box and reset parameters like the background image, selected shapes, etc.
        /// </summary>
        public void Clear()
        {
            // Setting Image to null also resizes the control to 0 by 0.
            Image = null;

            this._mapAttributes = new Attributes();

            this._defaultAreaAttrs = null;
            // The event-handler table is cleared in place rather than replaced, so any reference a
            // caller got from DefaultAreaEventHandlers still sees the current table.
            this._defaultAreaEventHandlers.Clear();

            ClearShapes();
        }

		private void pic_DoubleClick(object sender, System.EventArgs e)
		{
		    if (DesignMode)
                return;

		    // Double-click reports the selected shape only when not drawing. A double-click while
		    // a polygon is in progress adds points and does not open the shape.
		    if (_curShape == null && _selected != -1)
                OnShapeDoubleClicked(new ShapeDoubleClickedEventArgs(_selected));
		}

        /// <summary>
        /// Processes mouse clicks.  Selects the hovered shape (or clears the selection over empty space),
        /// starts a new shape with the left mouse button when not already drawing and nothing is selected,
        /// and raises RightClick for the right mouse button.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Mouse event parameters.</param>
		private void pic_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		    if (DesignMode)
                return;
            this.Focus();

		    // Hit-testing runs first so that _hovered reflects the pressed point. Without it, a
		    // click with no mouse movement since the last redraw would act on a stale hover index.
		    pic_MouseMove(sender, e);

            // select the hovered shape if not drawing
            // don't select ones for empty space
            if (_curShape == null && _hovered != -1)
            {
                _selected = _hovered;
                _hovered = -1;

                OnSelectionChanged(new SelectionChangedEventArgs(_selected));
                this.Invalidate();
            }
            // deselect shapes
            else if (_hovered == -1)
            {
                this._selected = -1;
                OnSelectionChanged(new SelectionChangedEventArgs(_selected));

                this.Invalidate();
            }

            if (e.Button == MouseButtons.Left)
			{
                // if drawing already, don't do anything!
				if (_curShape == null && _selected == -1)
				{
					Point p = new Point(e.X, e.Y);

					switch(_mode)
					{
						case CommandMode.DrawRectangles:
							_curShape = new Rect(p, p); //new rectangle
							break;
						case CommandMode.DrawCircles:
							_curShape = new Ellipse(p, p); //new ellipse
							break;
						default:
							_curShape = new Polygon(p); //new polygon only has a start point
							break;
					}

                    // Every new shape gets its own attribute set bound to it before DrawingStarted
                    // fires, so handlers can read CurrentShape.Attributes straight away.
                    _curShape.Attributes = new AreaAttributes(_curShape);

					OnDrawingStarted(EventArgs.Empty);
				}
			}
            else if (e.Button == MouseButtons.Right)
                OnRightClick(EventArgs.Empty);
		}

        /// <summary>
        /// Processes mouse moves.  Checks if the mouse is hovering over an existing shape.  Also redraws the mouse if 
        /// there is a shape being drawn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Mouse event parameter.</param>
		private void pic_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		    if (DesignMode)
                return;

		    this.Cursor = Cursors.Cross;
		    this._hovered = -1;

		    for (int i = 0; i < _shapes.Count; i++)
		    {
		        Shape shape = (Shape) _shapes[i];

		        if (shape.ContainsPoint(new Point(e.X, e.Y)))
		        {
		            this.Cursor = Cursors.Hand;
		            this._hovered = i;
		            break;
		        }
		    }

			if (_curShape != null)
                this.Invalidate();

            OnMouseMove(new MouseMoveEventArgs(new Point(e.X, e.Y), _curShape));
		}

        /// <summary>
        /// Check whether the left mouse button released has completed the shape drawing.  In the case of
        /// ellipses and rectangles this is almost immediately.  In polygons, it is after a point is added
        /// then when its closed.
        /// </summary>
        /// <param name="p">The point released at.</param>
        private void HandleLeftMouseUp(Point p)
        {
            bool complete = false;

            if (_curShape is Polygon)
            {
                Polygon poly = (Polygon)_curShape;
                poly.AddPoint(p);

                OnPolygonPointAdded(EventArgs.Empty);

                // A polygon is finished only when it is closed and not zero-sized. A rectangle or
                // ellipse is finished on the first release that leaves it with a size, so a click
                // without a drag keeps drawing until a later release.
                complete = poly.Closed && !poly.IsZeroSized;
            }
            else
                complete = !_curShape.IsZeroSized;

            if (complete)
            {
                _curShape.Finish();

                // ArrayList.Add returns the new index, so the finished shape becomes the
                // selection. SelectShape already raises SelectionChanged; a second
                // SelectionChanged follows after DrawingFinished.
                this.SelectShape(_shapes.Add(_curShape));

                // This must come after the shape is stored and selected. It raises DrawingFinished
                // with cancelled = false only while _curShape is still set, then clears it.
                ClearShapeBeingDrawn(false);

                OnSelectionChanged(new SelectionChangedEventArgs(_selected));
                OnShapeAdded(EventArgs.Empty);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Processes the mouse up event - activated as long as the shape is drawn.  This checks whether
        /// this is the release of the left mouse button when drawing a shape.  It then hands off to HandleLeftMouseUp.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Mouse event argument.</param>
		private void pic_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		    if (DesignMode)
                return;

            if ((e.Button == MouseButtons.Left) && (_curShape != null))
            {
                Point location = new Point(e.X, e.Y);

                // For polygons the released point comes from the polygon's NextPoint rather than
                // the raw mouse position. HandleLeftMouseUp then adds it as a vertex.
                if (_curShape is Polygon)
                    location = ((Polygon)_curShape).NextPoint;

                HandleLeftMouseUp(location);
            }
		}

        /// <summary>
        /// Process the paint event.  Draws all the shapes (with selection taken into account),
        /// draws the current shape being drawn as well.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Paint event.</param>
        private void pic_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (DesignMode)
                return;

            // The live mouse position is read here instead of a stored one, so the shape being
            // drawn follows the cursor on every repaint. pic_MouseMove invalidates while drawing
            // to drive this.
            System.Drawing.Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);

            // Shapes that don't allow drawing beyond the edges have the cursor point clamped to
            // the picture's bounds before they are extended.
            if (_curShape != null && !_curShape.AllowDrawBeyondEdges)
                p = Shape.ConstrainPointToEdge(p, new Rectangle(pic.Location, pic.Size));

            //draw the shapes
            for (int i = 0; i < _shapes.Count; i++)
            {
                // The selected shape is drawn with the selection pen and all others with the
                // permanent pen. An index of -1 matches none.
                Pen pen = (_selected == i) ? _penSelected : _penPermanent;
                ((Shape)_shapes[i]).Draw(e.Graphics, pen);
            }

            //if the user is currently drawing, update the current object
            if (_curShape != null)
            {
                // Shift is passed to ExtendToPoint as its second argument while the current shape
                // is being dragged.
                bool bShift = ((Control.ModifierKeys & Keys.Shift) != Keys.None);

                // The shape being drawn is extended during painting, not in mouse handling, so its
                // geometry is updated on each repaint.
                _curShape.ExtendToPoint(p, bShift);
                _curShape.Draw(e.Graphics, _penTemporary);
            }
        }

        /// <summary>
        /// Load the shapes from an arraylist of AreaAttributes describing
        /// the areas of the image map.  Does not validate values.  Each
        /// AreaAttributes is put into its shape's attributes; one without
        /// a shape becomes the default area attributes.
        /// </summary>
        /// <param name="areaAttrs">An ArrayList of AreaAttributes</param>
        public void LoadShapesFromAttributeSet(ArrayList areaAttrs)
        {
            bool fire = false;

            // An entry with no shape is kept as the default area attributes; if there are several,
            // the last one wins. ShapeAdded fires once for the whole batch, and only if the list
            // is not empty, even when every entry is a default.
            foreach (AreaAttributes currentArea in areaAttrs)
            {
                //default area will be null shape
                if (currentArea.Shape != null)
                {
                    currentArea.Shape.Attributes = currentArea;
                    _shapes.Add(currentArea.Shape);
                }
                else
                    _defaultAreaAttrs = currentArea;

                fire = true;
            }

            if (fire)
                OnShapeAdded(EventArgs.Empty);
        }

        /// <summary>
        /// Closes the shape being drawn currently if it is a polygon.
        /// </summary>
        public void ClosePolygon()
		{
		    // Enter closes the polygon by releasing at its origin, so closing goes through the
		    // same completion path as a mouse release. Nothing happens unless the polygon reports
		    // CanClose.
		    if ((_curShape is Polygon) && ((Polygon)_curShape).CanClose)
                HandleLeftMouseUp(_curShape.Origin);
		}

        /// <summary>
        /// Processes the KeyPress event.  Escape cancels the shape being drawn currently,
        /// Enter closes a polygon.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Key press event.</param>
        private void ImageMapBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == CH_ESCAPE)
			{
			    ClearShapeBeingDrawn(true);
                this.Invalidate();
			}
            else if (e.KeyChar == CH_ENTER)
                ClosePolygon();
		}

        /// <summary>
        /// Processes the KeyUp event - tab cycles the current selection, shift plus tab cycles it backwards.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Key event.</param>
        private void ImageMapBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            // Drawing a shape currently, all bets are off
		    if (e.KeyCode == Keys.Tab && _curShape == null)
            {
                // Tab is handled on key release. Shift+Tab moves the selection backwards, and Tab
                // is ignored while a shape is being drawn.
                bool bShift = ((Control.ModifierKeys & Keys.Shift) != Keys.None);

                SelectNextShape(bShift);
            }
		}

		private void ImageMapBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		    // Repainting this control also repaints the picture box, because the shapes are
		    // painted on the picture box's surface.
		    this.pic.Invalidate();
		}
	}
}
