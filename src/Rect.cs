/*
 * Defines an axis-aligned rectangle area, stored as Origin plus an opposite corner and written as
 * a "rect" tag with coordinates x1,y1,x2,y2. ExtendToPoint moves the opposite corner freely while
 * dragging. Finish then reorders the corners so Origin is top-left, which ContainsPoint assumes.
 */
using System.Drawing;

namespace Imogen
{
	public class Rect : Shape
	{
		private Point _opposite;
		public Point Opposite
		{
			get {return _opposite;}
			set {_opposite = value;}
		}

		public override string AreaTagShapeName
		{
			get { return "rect";}   
		}

		public override string AreaTagCoords
		{
			get { return Origin.X +"," +Origin.Y +"," +_opposite.X +"," +_opposite.Y;}
		}

		public System.Drawing.Rectangle Rectangle
		{
			get { return RectFromCorners(Origin, Opposite); }
		}

		public override System.Drawing.Point Origin
		{
			set
			{
				base.Origin = value;
				Finish();
			}
		}

		public override bool IsZeroSized
		{
			get {return (Origin == _opposite);}
		}

		public override bool ContainsPoint(Point p)
		{
			return ((p.X >= Origin.X) && (p.X <= _opposite.X) && (p.Y >= Origin.Y) && (p.Y <= _opposite.Y));
		}

		public override string ToString()
		{
			return "Rectangle";
		}

		public override void Finish()
		{
			// Get a normalized rect so that the origin is the top-left corner.  Move `opposite' accordingly.
			Rectangle rect = Rectangle;
			// Uses base.Origin because the overridden Origin setter calls Finish and would
			// recurse.
			base.Origin = new Point(rect.Left, rect.Top);
			Opposite = new Point(rect.Right, rect.Bottom);
		}

		public Rect(Point origin, Point opposite) : base(origin)
		{
			Opposite = opposite;
		}

		public override void ExtendToPoint(Point p, bool keepRegular)
		{
			if (keepRegular)
				p = ConstrainPointToSquare(p, Origin);
			_opposite = p;
		}

		public override void Draw(Graphics g, Pen p)
		{
			g.DrawRectangle(p, Rectangle);
		}
	}
}
