using System.Collections.Generic;
using System.Linq;
using ProdLib_Common.Drawing;

namespace ProdLib_Common;

/// <summary>
/// A circular arc from StartAngle to EndAngle, counterclockwise, angles in radians from +x about
/// the centre.
/// </summary>
public class DrawingArc : DrawingPrimitiveBase
{
	public Point2D CenterPoint { get; set; }

	public double Radius { get; set; }

	public double StartAngle { get; set; }

	public double EndAngle { get; set; }

	/// <summary>
	/// The counterclockwise sweep from start to end, in (0, 2π]; equal angles give a full circle.
	/// </summary>
	public double SweepAngle
	{
		get
		{
			double sweep = DrawingTools.Normalize_0_2PI(EndAngle - StartAngle);
			return sweep == 0.0 ? 2.0 * System.Math.PI : sweep;
		}
	}

	public override double GetMaxX(double dScaleFactor)
	{
		return ToPoints(72).Max((Point2D p) => p.x);
	}

	public override double GetMaxY(double dScaleFactor)
	{
		return ToPoints(72).Max((Point2D p) => p.y);
	}

	public override double GetMinX(double dScaleFactor)
	{
		return ToPoints(72).Min((Point2D p) => p.x);
	}

	public override double GetMinY(double dScaleFactor)
	{
		return ToPoints(72).Min((Point2D p) => p.y);
	}

	public override void Rotate(double angle, Point2D bypoint)
	{
		Vector2D vector2D = (CenterPoint - bypoint.AsVector2D()).AsVector2D().rotatedBy(angle);
		CenterPoint = vector2D.AsPoint2D() + bypoint;
		StartAngle += angle;
		EndAngle += angle;
	}

	public override void Translate(Vector2D translation)
	{
		CenterPoint += translation;
	}

	/// <summary>
	/// Returns n + 1 points from the start to the end of the arc, n segments of equal angle. With
	/// n = -1 there is one segment per 10 degrees of sweep; fewer than 4 is raised to 4.
	/// </summary>
	public List<Point2D> ToPoints(int n = -1)
	{
		double sweep = SweepAngle;
		if (n == -1)
		{
			n = (int)System.Math.Ceiling(sweep / (System.Math.PI / 18.0));
		}
		n = System.Math.Max(n, 4);
		List<Point2D> list = new List<Point2D>();
		for (int i = 0; i <= n; i++)
		{
			Vector2D vector2D = new Vector2D(Radius, 0.0);
			vector2D.rotateBy(StartAngle + sweep * i / n);
			list.Add(CenterPoint + vector2D);
		}
		return list;
	}
}
