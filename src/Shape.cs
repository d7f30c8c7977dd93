/*
 * Serves as the base for drawable image-map regions. It keeps an origin point and an attribute
 * set, and leaves hit testing, drawing, extension while dragging and final normalising to
 * subclasses. Static helpers clamp a point into a rectangle, square a drag off an origin and build
 * a normalised rectangle from two corners.
 */
using System;
using System.Drawing;

namespace Imogen
{
	public abstract class Shape
	{
		private Point _origin;
		private Attributes _attrs = new Attributes();

		public abstract bool IsZeroSized 
		{	get;	}

		public abstract string AreaTagShapeName {	get;	}

		public abstract string AreaTagCoords {	get;	}
		
		public Shape(Point origin) 
		{
			_origin = origin;
		}
		
		public virtual Point Origin 
		{
			get { return _origin; }
			set { _origin = value; }
		}

		public virtual Attributes Attributes  {
			get { return _attrs; }
			set { _attrs = value; }
		}

		public abstract bool ContainsPoint(Point p);

		public abstract void Draw(Graphics g, Pen p);

		public abstract void ExtendToPoint(Point p, bool keepRegular);

		public abstract void Finish();

		public virtual bool AllowDrawBeyondEdges 
		{	get { return false;	}}

		/// <summary>
		/// Clamps inclusively, so with r at (0,0) sized 100x50 the point (120,-5) becomes (100,0).
		/// </summary>
		public static Point ConstrainPointToEdge(Point p, Rectangle r) 
		{
			p.X = Math.Min(p.X, r.Left + r.Width);
			p.X = Math.Max(p.X, r.Left);
			p.Y = Math.Min(p.Y, r.Top + r.Height);
			p.Y = Math.Max(p.Y, r.Top);
			return p;
		}

		/// <summary>
		/// Uses the larger axis distance for both axes: origin (10,10) and p (40,20) give (40,40).
		/// An axis with zero distance has sign 0, so that coordinate stays at the origin.
		/// </summary>
		protected static Point ConstrainPointToSquare(Point p, Point origin) 
		{
			int diffX = p.X - origin.X;
			int diffY = p.Y - origin.Y;

			// In which directions do we extend?
			int signX = Math.Sign(diffX);
			int signY = Math.Sign(diffY);

			// Find the new size of the shape during the drags
			int diff = Math.Max(Math.Abs(diffX), Math.Abs(diffY));

			// And return
			return new Point(origin.X + (signX * diff), origin.Y + (signY * diff));
		}

		protected static bool HasPointAsCorner(Rectangle r, Point p) 
		{	return ((p.X == r.Left || p.X == r.Right) && (	p.Y == r.Top || p.Y == r.Bottom));	}

		/// <summary>
		/// Accepts any two opposite corners, so (30,5) and (10,20) give left 10, top 5, right 30,
		/// bottom 20.
		/// </summary>
		protected static Rectangle RectFromCorners(Point a, Point b) 
		{	return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));	}
	}
}
