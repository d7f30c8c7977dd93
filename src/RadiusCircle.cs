using System.Drawing;

namespace Imogen
{
	public class RadiusCircle
	{
		private Point _centre;
		public Point Centre
		{
			get {return _centre;}
		}

		private int _radius = 0;
		public int Radius
		{
			get {return _radius;}
		}

		public RadiusCircle(Point centre, int radius)
		{
			_centre = centre;
			_radius = radius;
		}

		/// <summary>
		/// Assumes the ellipse's bounding box is square; Height is ignored. Width 21 gives radius
		/// 10, as integer division drops the odd pixel.
		/// </summary>
		public RadiusCircle(Ellipse e)
		{
			// This works because the Ellipse always displays as a perfect circle.
			// For a more general usage of an Ellipse, you actually want to do the reverse; convert RadiusCircle to Ellipse.
			_radius = e.Rectangle.Width / 2;
			_centre = e.Origin;
			_centre.Offset(_radius, _radius);
		}

		public Ellipse ToEllipse()
		{
			Point origin = _centre;
			origin.Offset(-_radius, -_radius);
			Point opposite = _centre;
			opposite.Offset(_radius, _radius);
			// Bounding box is centre ± radius, so centre (50,50) radius 10 gives (40,40)-(60,60).
			return new Ellipse(origin, opposite);
		}
	}
}
