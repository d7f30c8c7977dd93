using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Imogen
{
	/// <summary>
	/// A class that represents a Polygon
	/// </summary>
	public class Polygon : Shape
	{
		#region Private Data

		/// <summary>
		/// Pixel tolerance on each axis for a click to count as closing on the first point.
		/// </summary>
		const int CLOSE_ENOUGH = 3;
		public const int MIN_POINTS = 3;

		// Points
		private Point _nextPoint;											// Next point for dragging; don't store in the points array unless they click
		/// <summary>
		/// The closing edge back to the first point is implied and never stored.
		/// </summary>
		private ArrayList _points = new ArrayList();						// All the points of the polygon (doesn't need _origin because it's the first point in _points).

		// Rectangle
		private int _westmost = 0;
		private int _eastmost = 0;
		private int _northmost = 0;
		private int _southmost = 0;

		// Properties
		private bool _closed = false;										// True once the polygon is closed

		#endregion

		#region Construction

		public Polygon(Point origin) : base(origin)
		{
			AddPoint_Internal(origin);
			_nextPoint = origin;
		}

		/// <summary>
		/// Coords are flat x,y pairs as in an area tag; an odd count or fewer than two values
		/// throws IndexOutOfRange.
		/// </summary>
		public Polygon(int [] coords) : this(new Point(coords[0], coords[1]))
		{
			for (int i = 2; i < coords.Length; i += 2)
			{
				Point point = new Point(coords[i], coords[i+1]);

				// Don't add the closing (last) point; that gets calculated based on the origin.
				if ((i < coords.Length - 2) || (point != Origin))
					AddPoint_Internal(point);
			}
			_closed = true;
		}

		#endregion

		#region Window

		public bool Closed
		{
			get {return _closed;}
		}

		public bool CanClose
		{
			// Needs at least three points, e.g. two clicks after the origin.
			get {return !(_closed || (_points.Count < MIN_POINTS));}
		}

		#endregion

		#region AreaTag Attribute Overrides

		public override string AreaTagShapeName
		{
			get { return "poly"; }
		}

		public Point NextPoint
		{
			get { return _nextPoint; }
		}

		public override string AreaTagCoords
		{
			get
			{
				// All points, followed by the first point again to close the shape.
				string retval = String.Empty;

				// Throws if there are no points; the constructors always add the origin, so this
				// holds.
				Point first = (Point)_points[0];

				foreach (Point p in _points)
				      retval += p.X +"," +p.Y +",";
				// The first point is repeated to close the shape: points (0,0),(4,0),(4,4) give
				// "0,0,4,0,4,4,0,0".
				retval += first.X +"," +first.Y;

				return retval;
			}
		}

		public override System.Drawing.Point Origin
		{
			set
			{
				// Move the entire polygon so that the first point is where you just told it to go.

				base.Origin = value;

				// Only if there are points, because this gets called before any points are added.
				if (_points.Count > 0)
				{
					// Bounds are reset so that re-adding the points rebuilds them from the first
					// point.
					_westmost = _eastmost = _northmost = _southmost = 0;

					// Get the delta between the current top-left corner and the new one they just set.
					int xDiff = value.X - ((Point)_points[0]).X;
					int yDiff = value.Y - ((Point)_points[0]).Y;

					ArrayList temp = new ArrayList();
					temp.Add(value);

					// Create the new points array.
					for (int i = 1; i < _points.Count; i++)
					{
						temp.Add(new Point(((Point)_points[i]).X + xDiff, ((Point)_points[i]).Y + yDiff));
					}

					_points.Clear();

					// Now add the points, which must be done using ArrayList to fit how AddPoint_Internal works.
					foreach (Point p in temp)
						AddPoint_Internal(p);
				}
			}
		}

		public Point[] Points
		{
			get {return (Point[])_points.ToArray(typeof(Point));}
		}

		public override string ToString()
		{
			// Counts stored points; for a closed polygon this equals the number of sides.
			return "Polygon with " +_points.Count +" side" +(_points.Count == 1 ? "" : "s");
		}
		#endregion

		#region Overrides

		public override void Finish()
		{
		}

		/// <summary>
		/// Moves the rubber band's free end; with keepRegular it is squared from the last point.
		/// </summary>
		public override void ExtendToPoint(Point p, bool keepRegular)
		{
			if (keepRegular)
				p = ConstrainPointToSquare(p, (Point)_points[_points.Count - 1]);
			_nextPoint = p;
		}

		/// <summary>
		/// Is a point in the polygon?
		/// </summary>
		/// <param name="p">The point to check</param>
		/// <returns>true if yes, false if no</returns>
		public override bool ContainsPoint(Point p)
		{
			// Already know whether the point is in the rectangle that bounds the Polygon.  But is it in the actual Polygon?
			if ((p.X < _westmost) || (p.X > _eastmost) || (p.Y < _northmost) || (p.Y > _southmost))
				return false;

			// Count the number of edges crossed when a line is drawn from an outside point to the point in question.
			// If it's even, then the point is outside the polygon; if it's odd, it's inside the polygon.
			Point outside = ChoosePointOutside();
			int edgeCount = 0;

			// Starting from the last point makes the first edge the implied closing edge.
			Point prev = (Point)_points[_points.Count - 1];
			for (int i = 0; i < _points.Count; i++)
			{
				Point current = (Point)_points[i];
				if (LinesCross(p, outside, prev, current))
					edgeCount++;
				prev = current;
			}
			return (edgeCount % 2 != 0);
		}

		/// <summary>
		/// A polygon is never treated as zero-sized.
		/// </summary>
		public override bool IsZeroSized
		{
			get {return false;}
		}

		#endregion

		#region Private Support Methods

		private Point ChoosePointOutside()
		{
			// Very simple.  Return the point to the northwest of the most western, most northern point.
			return new Point(_westmost - 10, _northmost - 10);
		}

		private bool LinesCross(Point a1, Point a2, Point b1, Point b2)
		{
			int xa = a2.X - a1.X;
			int ya = a2.Y - a1.Y;
			int xb = b2.X - b1.X;
			int yb = b2.Y - b1.Y;

			// Segment intersection by side tests: each segment's end points must lie on opposite
			// sides of the other's line. Each right-hand side is always zero. Collinear or
			// touching cases count as no crossing.
			bool retval = ((((xa * (b1.Y - a1.Y) - ya * (b1.X - a1.X)) < (xa * (a1.Y - a1.Y) - ya * (a1.X - a1.X))) 
				^ ((xa * (b2.Y - a1.Y) - ya * (b2.X - a1.X)) < (xa * (a1.Y - a1.Y) - ya * (a1.X - a1.X)))) 
				& (((xb * (a1.Y - b1.Y) - yb * (a1.X - b1.X)) < (xb * (b1.Y - b1.Y) - yb * (b1.X - b1.X))) 
				^ ((xb * (a2.Y - b1.Y) - yb * (a2.X - b1.X)) < (xb * (b1.Y - b1.Y) - yb * (b1.X - b1.X)))));

			return retval;
		}

		/// <summary>
		/// Adds a point (unsafe; no check to make sure the polygon isn't closed.  Only for internal use, but AddPoint needs to call it.)
		/// </summary>
		/// <param name="p">Point to add</param>
		private void AddPoint_Internal(Point p)
		{
			_points.Add(p);

			// Make sure that the bounding rectangle still contains this point.
			if (_points.Count == 1)
			{
				// Special case for the first point, because the default rect is 0,0,0,0, so clearly the point isn't in the rect. :-)
				_eastmost = _westmost = p.X;
				_northmost = _southmost = p.Y;
			}
			else
			{
				_westmost = Math.Min(_westmost, p.X);
				_eastmost = Math.Max(_eastmost, p.X);
				_northmost = Math.Min(_northmost, p.Y);
				_southmost = Math.Max(_southmost, p.Y);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a point.
		/// </summary>
		/// <param name="p">Point to add</param>
		public void AddPoint(Point p)
		{
			if (_closed)
				throw new System.InvalidOperationException("Cannot add a point to a closed polygon.");

			// If it's close enough to the beginning point (and I know there are >= 3 points), set _closed and return.
			if ((_points.Count >= MIN_POINTS) && NearEnoughToClosePolygon(Origin, p))
			{
				_closed = true;
				return;
			}

			// Don't add a second point if they haven't moved since last time we added.
			if ((_points.Count != 1) || ((Point)_points[0] != p))
				AddPoint_Internal(p);
		}

		/// <summary>
		/// Is a and b near enough to each other to close the polygon if you click on them?
		/// </summary>
		/// <param name="a">Point A</param>
		/// <param name="b">Point B</param>
		/// <returns>True if they are within an acceptable distance of each other.</returns>
		private bool NearEnoughToClosePolygon(Point a, Point b)
		{
			int xdiff = Math.Abs(a.X - b.X);
			int ydiff = Math.Abs(a.Y - b.Y);
			return (xdiff <= CLOSE_ENOUGH) && (ydiff <= CLOSE_ENOUGH);
		}

		/// <summary>
		/// Draws the Polygon onto a graphics surface.
		/// </summary>
		/// <param name="g">Graphics context</param>
		/// <param name="p">Pen to use to draw it.</param>
		public override void Draw(Graphics g, Pen p)
		{
			// Draw the lines between consecutive points.
			if (_points.Count > 1)
			{
				Point [] myPoints = (Point[])_points.ToArray(typeof(Point));
				g.DrawLines(p, myPoints);
			}

			// If it's closed, draw between the last point and the first point.
			Point lastPoint = (Point)_points[_points.Count - 1];

			if (_closed)
				g.DrawLine(p, lastPoint, (Point)_points[0]);
			else
				g.DrawLine(p, lastPoint, _nextPoint);
		}

		#endregion
	}
}
