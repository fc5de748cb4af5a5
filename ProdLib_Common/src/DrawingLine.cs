/*
 * Represents a straight segment between two points, with leader scale and end flags kept as plain
 * properties. Its bounds are the min and max of the two endpoints, ignoring dScaleFactor. Rotate
 * and Translate move both endpoints alike, and ExtendTo moves one endpoint along the line's own
 * direction.
 */
using System;

namespace ProdLib_Common;

public class DrawingLine : DrawingPrimitiveBase
{
	public Point2D StartPoint { get; set; }

	public Point2D EndPoint { get; set; }

	public double LeaderScale { get; set; }

	public bool LeaderStart { get; set; }

	public bool LeaderEnd { get; set; }

	public DrawingLine()
	{
	}

	public DrawingLine(Point2D oStartPoint, Point2D oEndPoint)
	{
		StartPoint = oStartPoint;
		EndPoint = oEndPoint;
	}

	public override double GetMaxX(double dScaleFactor)
	{
		double maxX = StartPoint.x;
		if (EndPoint.x > maxX)
		{
			maxX = EndPoint.x;
		}
		return maxX;
	}

	public override double GetMaxY(double dScaleFactor)
	{
		double maxY = StartPoint.y;
		if (EndPoint.y > maxY)
		{
			maxY = EndPoint.y;
		}
		return maxY;
	}

	public override double GetMinX(double dScaleFactor)
	{
		double minX = StartPoint.x;
		if (EndPoint.x < minX)
		{
			minX = EndPoint.x;
		}
		return minX;
	}

	public override double GetMinY(double dScaleFactor)
	{
		double minY = StartPoint.y;
		if (EndPoint.y < minY)
		{
			minY = EndPoint.y;
		}
		return minY;
	}

	public override void Rotate(double angle, Point2D bypoint)
	{
		// Each endpoint is shifted so the pivot becomes the origin, rotated, and then shifted
		// back.
		Vector2D rotatedStart = (StartPoint - bypoint.AsVector2D()).AsVector2D().rotatedBy(angle);
		StartPoint = rotatedStart.AsPoint2D() + bypoint;
		Vector2D rotatedEnd = (EndPoint - bypoint.AsVector2D()).AsVector2D().rotatedBy(angle);
		EndPoint = rotatedEnd.AsPoint2D() + bypoint;
	}

	public override void Translate(Vector2D translation)
	{
		StartPoint += translation;
		EndPoint += translation;
	}

	public Point2D middlePoint()
	{
		double x = (EndPoint.x + StartPoint.x) / 2.0;
		double y = (EndPoint.y + StartPoint.y) / 2.0;
		return new Point2D(x, y);
	}

	public override bool ExtendTo(Point2D point)
	{
		// The nearer endpoint is the one that moves, and a tie picks EndPoint. It moves only when
		// the point lies on the line through both endpoints, meaning the cross product is within
		// 1E-09. Example: for (0,0)-(10,0), point (-5,0) gives StartPoint (-5,0) and returns true.
		// Point (2,0) also passes and shortens the line to (2,0)-(10,0).
		if (point.distanceTo(StartPoint) < point.distanceTo(EndPoint))
		{
			if (System.Math.Abs((StartPoint - EndPoint).Normal().CrossProduct((point - EndPoint).Normal())) < 1E-09)
			{
				StartPoint = point;
				return true;
			}
		}
		else if (System.Math.Abs((EndPoint - StartPoint).Normal().CrossProduct((point - StartPoint).Normal())) < 1E-09)
		{
			EndPoint = point;
			return true;
		}
		return false;
	}
}
