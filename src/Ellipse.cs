using System;
using System.Drawing;

namespace Imogen
{

	public class Ellipse : Shape
	{
		private Point _opposite;

		public Point Opposite {
			get { return _opposite; }
			set { _opposite = value; }
		}

		public override string AreaTagShapeName {	get { return "circle";	}}

		public override string AreaTagCoords {
			get {
				RadiusCircle circ = new RadiusCircle(this);
				return circ.Centre.X + "," + circ.Centre.Y + "," + circ.Radius;
			}
		}

		/// <summary>
		/// Zero-sized only when both corners coincide. A flat ellipse does not count.
		/// </summary>
		public override bool IsZeroSized {	get { return Origin == _opposite; }}

		public Rectangle Rectangle {	get {	return RectFromCorners(Origin, Opposite);	}	}
		
		// Also ensure that the _opposite field is updated, otherwise it won't work
		public override Point Origin 
		{
			set 
			{
				base.Origin = value;
				Finish();
			}
		}

		// Override! So that we can draw beyond page edges, necessary for circles
		public override bool AllowDrawBeyondEdges 
		{	get { return true; }}

		public Ellipse(Point origin, Point opposite) : base(origin) 
		{
			Opposite = opposite;
		}

		public RadiusCircle GetRadiusCircle() 
		{	return new RadiusCircle(this); }

		public override string ToString() 
		{	return "Circle";	}

		/// <summary>
		/// Reorders the corners so that Origin is the top-left and Opposite is the bottom-right. It
		/// uses the normalised rectangle's Right and Bottom.
		/// </summary>
		public override void Finish() 
		{
			Rectangle R = Rectangle;
			base.Origin = new Point(R.Left, R.Top);
			Opposite = new Point(R.Right, R.Bottom);
		}
			
		/// <summary>
		/// Truncating the distance to an int makes the edge slightly inclusive. A point at 5.9 from
		/// the centre counts for radius 5. The products can overflow for very large coordinates.
		/// </summary>
		public override bool ContainsPoint(Point p) 
		{
			// Don't cache -- this might be changed after creating the shape
			RadiusCircle circ = new RadiusCircle(this);

			int diffX = Math.Abs( p.X - circ.Centre.X );
			int diffY = Math.Abs( p.Y - circ.Centre.Y );
			int sums = diffX*diffX + diffY*diffY;
			int distance = (int) Math.Sqrt( sums );

			return (circ.Radius >= distance);
		}
		/// <summary>
		/// Drags always stay square, so the bounding box describes a true circle that the area
		/// tag's centre and radius can express.
		/// </summary>
		public override void ExtendToPoint(Point p, bool keepRegular) 
		{
			// Always force keepRegular on, since we need to overwrite the image regardless
			keepRegular = true;

			// Handle regularity constraint, the reason we're keeping this through two methods
			if (keepRegular)
				p = ConstrainPointToSquare(p, Origin);

			// We could constrain X and Y separately here, but this would make it nonregular,
			// since the circle dimensions would also then have to be held the same
			_opposite = p;
		}

		public override void Draw(Graphics g, Pen p) 
		{
			g.DrawEllipse(p, Rectangle);
		}
	}
}
