/*
 * Represents a circle by its centre and radius, plus a fill flag. Its bounds are the axis-aligned
 * square at centre ± radius. Rotate and Translate move only the centre, so the radius never
 * changes. ToPoints samples the outline as a ring of points.
 */
using System.Collections.Generic;
using ProdLib_Common.Drawing;

namespace ProdLib_Common;

public class DrawingCircle : DrawingPrimitiveBase
{
	private Point2D _oCenterPoint;

	private double _nRadius;

	private bool _bFill;

	public Point2D CenterPoint
	{
		get
		{
			return _oCenterPoint;
		}
		set
		{
			_oCenterPoint = value;
		}
	}

	public double Radius
	{
		get
		{
			return _nRadius;
		}
		set
		{
			_nRadius = value;
		}
	}

	public bool Fill
	{
		get
		{
			return _bFill;
		}
		set
		{
			_bFill = value;
		}
	}

	/// <summary>
	/// dScaleFactor is ignored by all four bound methods. Example: centre (10,5) with radius 2
	/// gives x from 8 to 12 and y from 3 to 7.
	/// </summary>
	public override double GetMaxX(double dScaleFactor)
	{
		return _oCenterPoint.x + _nRadius;
	}

	public override double GetMaxY(double dScaleFactor)
	{
		return _oCenterPoint.y + _nRadius;
	}

	public override double GetMinX(double dScaleFactor)
	{
		return _oCenterPoint.x - _nRadius;
	}

	public override double GetMinY(double dScaleFactor)
	{
		return _oCenterPoint.y - _nRadius;
	}

	public override void Rotate(double angle, Point2D bypoint)
	{
		// The centre's offset from the pivot is rotated, then the pivot is added back.
		Vector2D vector2D = (CenterPoint - bypoint.AsVector2D()).AsVector2D().rotatedBy(angle);
		CenterPoint = vector2D.AsPoint2D() + bypoint;
	}

	public override void Translate(Vector2D translation)
	{
		CenterPoint += translation;
	}

	public List<Point2D> ToPoints(int n = -1)
	{
		// An n of -1, or anything below 4, becomes 4, so at least four points come back. n = 8
		// gives angles stepping by π/4, starting at centre + (Radius, 0).
		if (n == -1)
		{
			n = 0;
		}
		List<Point2D> list = new List<Point2D>();
		n = System.Math.Max(n, 4);
		for (int i = 0; i < n; i++)
		{
			double dAngleRadians = DrawingTools.Normalize_0_2PI(i * 2.0 * 3.1415926535897931 / (double)n);
			Vector2D vector2D = new Vector2D(Radius, 0.0);
			vector2D.rotateBy(dAngleRadians);
			Point2D item = CenterPoint + vector2D;
			list.Add(item);
		}
		return list;
	}
}
