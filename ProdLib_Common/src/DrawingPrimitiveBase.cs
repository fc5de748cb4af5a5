/*
 * Provides the base for drawing primitives: a GUID, style settings, a layer, and virtual bounds,
 * Rotate, Translate and ExtendTo that default to zero or to doing nothing. GetExtents turns the
 * four bound methods into an ordered box. The lineSplit overloads cut DrawingLine objects against
 * a closed area. They collect each line's crossings with the area's edges, sort them by distance
 * from the line's start, and keep the pieces whose midpoints IsPointInPolygon reports as outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ProdLib_Common;

public class DrawingPrimitiveBase
{
	private clsDrawingLayer p_oLayer;

	private double _nLineWidth = 1.0;

	private bool _bScaleWidth;

	private Color _oColor = Colors.Black;

	public string GUID { get; set; }

	public bool IsZoomedExtents { get; set; }

	public clsDrawingLineType LineType { get; set; }

	public DrawingObjectDictionary Children { get; set; }

	public clsDrawingLayer Layer
	{
		get
		{
			return p_oLayer;
		}
		set
		{
			p_oLayer = value;
		}
	}

	public List<FrameworkElement> WpfObjects { get; set; }

	public double LineWidth
	{
		get
		{
			return _nLineWidth;
		}
		set
		{
			_nLineWidth = value;
		}
	}

	public bool ScaleWidth
	{
		get
		{
			return _bScaleWidth;
		}
		set
		{
			_bScaleWidth = value;
		}
	}

	public Color Color
	{
		get
		{
			return _oColor;
		}
		set
		{
			_oColor = value;
		}
	}

	public DrawingPrimitiveBase()
	{
		// Format "N" gives 32 hex digits without hyphens, and this value is the key
		// DrawingObjectDictionary uses.
		GUID = Guid.NewGuid().ToString("N");
		IsZoomedExtents = true;
	}

	public bool GetExtents(out double minX, out double minY, out double maxX, out double maxY)
	{
		double rawMinX = GetMinX(1.0);
		double rawMinY = GetMinY(1.0);
		double rawMaxX = GetMaxX(1.0);
		double rawMaxY = GetMaxY(1.0);
		// A subclass may return a min that is above its max, so each pair is sorted here.
		minX = System.Math.Min(rawMinX, rawMaxX);
		maxX = System.Math.Max(rawMinX, rawMaxX);
		minY = System.Math.Min(rawMinY, rawMaxY);
		maxY = System.Math.Max(rawMinY, rawMaxY);
		// All four raw values being exactly zero is read as having no extents. That is what the
		// base defaults return, and also what a zero-radius circle at the origin returns.
		if (rawMinX == 0.0 && rawMaxX == 0.0 && rawMinY == 0.0 && rawMaxY == 0.0)
		{
			return false;
		}
		return true;
	}

	public virtual double GetMaxX(double dScaleFactor)
	{
		return 0.0;
	}

	public virtual double GetMaxY(double dScaleFactor)
	{
		return 0.0;
	}

	public virtual double GetMinX(double dScaleFactor)
	{
		return 0.0;
	}

	public virtual double GetMinY(double dScaleFactor)
	{
		return 0.0;
	}

	public virtual void Rotate(double angle, Point2D bypoint)
	{
	}

	public virtual void Translate(Vector2D translation)
	{
	}

	public virtual bool ExtendTo(Point2D point)
	{
		return false;
	}

	public bool IsPointInPolygon(clsPolygon2D polygon, Point2D testPoint)
	{
		// This is an even-odd ray test. Each edge from previousIndex to i that straddles
		// testPoint.y, with one end strictly below and the other at or above, has its crossing x
		// interpolated. If that x is left of testPoint.x, the result flips. The half-open test
		// keeps horizontal edges out, so the denominator is never zero. Example: the square
		// (0,0),(2,0),(2,2),(0,2) with point (1,1) flips once, at x = 0, giving true. An empty
		// polygon gives false.
		bool result = false;
		// Starting at the last point makes the first edge tested the closing edge, from the last
		// vertex to the first.
		int previousIndex = polygon.Points.Count - 1;
		for (int i = 0; i < polygon.Points.Count; i++)
		{
			if (((polygon.Points[i].y < testPoint.y && polygon.Points[previousIndex].y >= testPoint.y) || (polygon.Points[previousIndex].y < testPoint.y && polygon.Points[i].y >= testPoint.y)) && polygon.Points[i].x + (testPoint.y - polygon.Points[i].y) / (polygon.Points[previousIndex].y - polygon.Points[i].y) * (polygon.Points[previousIndex].x - polygon.Points[i].x) < testPoint.x)
			{
				result = !result;
			}
			previousIndex = i;
		}
		return result;
	}

	/// <summary>
	/// Cuts one line against the DrawingLine elements of cutArea. The polygon is built from each
	/// segment's start and end in sequence, so shared corners appear twice.
	/// </summary>
	public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, DrawingLine lineToCut)
	{
		List<DrawingPrimitiveBase> result = new List<DrawingPrimitiveBase>();
		List<clsLine2D> cutAreaEdges = new List<clsLine2D>();
		List<Point2D> polygonPoints = new List<Point2D>();
		clsLine2D lineToCut2D = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
		List<Point2D> crossingPoints = new List<Point2D>();
		// The polygon wraps polygonPoints, which is filled by the loop below. It is read only after that.
		clsPolygon2D cutAreaPolygon = new clsPolygon2D(polygonPoints);
		foreach (DrawingLine cutAreaLine in cutArea.OfType<DrawingLine>())
		{
			cutAreaEdges.Add(new clsLine2D(cutAreaLine.StartPoint, cutAreaLine.EndPoint));
			polygonPoints.Add(cutAreaLine.StartPoint);
			polygonPoints.Add(cutAreaLine.EndPoint);
		}
		for (int i = 0; i < cutAreaEdges.Count; i++)
		{
			Point2D intersectionWith = cutAreaEdges[i].getIntersectionWith(lineToCut2D, true, true);
			if (intersectionWith != null)
			{
				crossingPoints.Add(intersectionWith);
			}
		}
		// Pieces are kept only if both ends of the line are outside. The intersections are sorted
		// along the line, and each piece between them is kept when its midpoint lies outside.
		if (crossingPoints.Count > 1)
		{
			// Example: line (0,0)-(10,0) across a square spanning x from 3 to 6 gives crossings at
			// 3 and 6. The pieces are 0-3, 3-6 and 6-10, with midpoints 1.5, 4.5 and 8. The middle
			// midpoint is inside, so that piece is dropped.
			crossingPoints = crossingPoints.OrderBy(x => new Vector2D(lineToCut.StartPoint, x).Length()).ToList();
			for (int j = 0; j < crossingPoints.Count + 1; j++)
			{
				if (!IsPointInPolygon(cutAreaPolygon, lineToCut.StartPoint) && !IsPointInPolygon(cutAreaPolygon, lineToCut.EndPoint))
				{
					Point2D pieceStart = (j == 0) ? lineToCut.StartPoint : crossingPoints[j - 1];
					Point2D pieceEnd = (j == crossingPoints.Count) ? lineToCut.EndPoint : crossingPoints[j];
					if (!IsPointInPolygon(cutAreaPolygon, new DrawingLine(pieceStart, pieceEnd).middlePoint()))
					{
						result.Add(new DrawingLine(pieceStart, pieceEnd));
					}
				}
			}
		}
		else if (crossingPoints.Count == 0)
		{
			// With no crossings, the line is kept whole only when both of its ends are outside.
			// Otherwise nothing is returned for it.
			if (!IsPointInPolygon(cutAreaPolygon, lineToCut.StartPoint) && !IsPointInPolygon(cutAreaPolygon, lineToCut.EndPoint))
			{
				result.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		else if (!IsPointInPolygon(cutAreaPolygon, lineToCut.StartPoint) && IsPointInPolygon(cutAreaPolygon, lineToCut.EndPoint))
		{
			// With exactly one crossing, when the start is outside and the end is inside, the
			// piece kept runs from the start to the crossing.
			result.Add(new DrawingLine(lineToCut.StartPoint, crossingPoints[0]));
		}
		else
		{
			// This covers every other one-crossing case, such as start inside and end outside. The
			// new line starts at EndPoint, so it points the opposite way to the original.
			result.Add(new DrawingLine(lineToCut.EndPoint, crossingPoints[0]));
		}
		return result;
	}

	public List<DrawingPrimitiveBase> lineSplit(clsPolygon2D obounds, List<DrawingPrimitiveBase> linesToCut)
	{
		List<DrawingPrimitiveBase> result = new List<DrawingPrimitiveBase>();
		List<clsLine2D> boundsEdges = new List<clsLine2D>();
		// Edges join consecutive points, and the closing edge from the last point to the first is
		// added after the loop. Last() throws on an empty Points list.
		for (int i = 0; i < obounds.Points.Count - 1; i++)
		{
			boundsEdges.Add(new clsLine2D(obounds.Points[i], obounds.Points[i + 1]));
		}
		boundsEdges.Add(new clsLine2D(obounds.Points.Last(), obounds.Points.First()));
		foreach (DrawingPrimitiveBase primitiveToCut in linesToCut)
		{
			// The cast throws InvalidCastException for any element that is not a DrawingLine.
			DrawingLine lineToCut = (DrawingLine)primitiveToCut;
			List<Point2D> crossingPoints = new List<Point2D>();
			clsLine2D lineToCut2D = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
			for (int j = 0; j < boundsEdges.Count; j++)
			{
				Point2D intersectionWith = boundsEdges[j].getIntersectionWith(lineToCut2D, true, true);
				if (intersectionWith != null)
				{
					crossingPoints.Add(intersectionWith);
				}
			}
			crossingPoints = crossingPoints.OrderBy((Point2D x) => new Vector2D(lineToCut.StartPoint, new Point2D(x.x, x.y)).Length()).ToList();
			// Unlike the single-line overload, pieces here are judged only by their midpoints,
			// with no check on the line's own ends.
			if (crossingPoints.Count > 1)
			{
				Point2D startPoint = lineToCut.StartPoint;
				Point2D endPoint = new Point2D();
				// startPoint carries the previous crossing into the next piece. k = 0 runs from
				// the line start to the first crossing, and the last k runs from the final
				// crossing to the line end.
				for (int k = 0; k < crossingPoints.Count + 1; k++)
				{
					if (k >= crossingPoints.Count)
					{
						endPoint = lineToCut.EndPoint;
					}
					else
					{
						endPoint = crossingPoints[k];
					}
					if (k > 0)
					{
						startPoint = crossingPoints[k - 1];
					}
					if (!IsPointInPolygon(obounds, new DrawingLine(startPoint, endPoint).middlePoint()))
					{
						result.Add(new DrawingLine(startPoint, endPoint));
					}
				}
				continue;
			}
			// One crossing follows the single-line overload's rule, so a line running from inside
			// to outside comes back starting at its EndPoint.
			if (crossingPoints.Count == 1)
			{
				if (!IsPointInPolygon(obounds, lineToCut.StartPoint) && IsPointInPolygon(obounds, lineToCut.EndPoint))
				{
					result.Add(new DrawingLine(lineToCut.StartPoint, crossingPoints[0]));
				}
				else
				{
					result.Add(new DrawingLine(lineToCut.EndPoint, crossingPoints[0]));
				}
				continue;
			}
			// With no crossings, the line is kept whole only if both of its ends are outside.
			if (!IsPointInPolygon(obounds, lineToCut.StartPoint) && !IsPointInPolygon(obounds, lineToCut.EndPoint))
			{
				result.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		return result;
	}

	public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, List<DrawingPrimitiveBase> linesToCut)
	{
		List<DrawingPrimitiveBase> result = new List<DrawingPrimitiveBase>();
		foreach (DrawingPrimitiveBase primitiveToCut in linesToCut)
		{
			// Cuts the same way as the polygon overload, but the area is rebuilt from cutArea for
			// every line. The foreach below casts each cutArea element to DrawingLine, so any
			// other type throws InvalidCastException.
			DrawingLine lineToCut = (DrawingLine)primitiveToCut;
			List<clsLine2D> cutAreaEdges = new List<clsLine2D>();
			List<Point2D> polygonPoints = new List<Point2D>();
			List<Point2D> crossingPoints = new List<Point2D>();
			clsLine2D lineToCut2D = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
			clsPolygon2D cutAreaPolygon = new clsPolygon2D(polygonPoints);
			foreach (DrawingLine cutAreaLine in cutArea)
			{
				cutAreaEdges.Add(new clsLine2D(cutAreaLine.StartPoint, cutAreaLine.EndPoint));
				polygonPoints.Add(cutAreaLine.StartPoint);
				polygonPoints.Add(cutAreaLine.EndPoint);
			}
			for (int i = 0; i < cutAreaEdges.Count; i++)
			{
				Point2D intersectionWith = cutAreaEdges[i].getIntersectionWith(lineToCut2D, true, true);
				if (intersectionWith != null)
				{
					crossingPoints.Add(intersectionWith);
				}
			}
			crossingPoints = crossingPoints.OrderBy((Point2D x) => new Vector2D(lineToCut.StartPoint, new Point2D(x.x, x.y)).Length()).ToList();
			if (crossingPoints.Count > 1)
			{
				Point2D startPoint = lineToCut.StartPoint;
				Point2D endPoint = new Point2D();
				for (int j = 0; j < crossingPoints.Count + 1; j++)
				{
					if (j >= crossingPoints.Count)
					{
						endPoint = lineToCut.EndPoint;
					}
					else
					{
						endPoint = crossingPoints[j];
					}
					if (j > 0)
					{
						startPoint = crossingPoints[j - 1];
					}
					if (!IsPointInPolygon(cutAreaPolygon, new DrawingLine(startPoint, endPoint).middlePoint()))
					{
						result.Add(new DrawingLine(startPoint, endPoint));
					}
				}
			}
			else if (crossingPoints.Count == 1)
			{
				if (!IsPointInPolygon(cutAreaPolygon, lineToCut.StartPoint) && IsPointInPolygon(cutAreaPolygon, lineToCut.EndPoint))
				{
					result.Add(new DrawingLine(lineToCut.StartPoint, crossingPoints[0]));
				}
				else
				{
					result.Add(new DrawingLine(lineToCut.EndPoint, crossingPoints[0]));
				}
			}
			else if (!IsPointInPolygon(cutAreaPolygon, lineToCut.StartPoint) && !IsPointInPolygon(cutAreaPolygon, lineToCut.EndPoint))
			{
				result.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		return result;
	}
}
