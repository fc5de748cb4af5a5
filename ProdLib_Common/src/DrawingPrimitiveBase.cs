using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ProdLib_Common;

/// <summary>
/// Default extents are all zero. GetExtents treats that as "no extents".
/// </summary>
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

	/// <summary>
	/// The GUID is 32 hex digits without dashes ("N" format) and serves as the dictionary key.
	/// </summary>
	public DrawingPrimitiveBase()
	{
		GUID = Guid.NewGuid().ToString("N");
		IsZoomedExtents = true;
	}

	/// <summary>
	/// Always measures at scale 1.0 and orders min and max, so a reversed override still yields a
	/// valid box. Returns false only when all four raw values are exactly 0, even if the outs are
	/// filled.
	/// </summary>
	public bool GetExtents(out double minX, out double minY, out double maxX, out double maxY)
	{
		double minX2 = GetMinX(1.0);
		double minY2 = GetMinY(1.0);
		double maxX2 = GetMaxX(1.0);
		double maxY2 = GetMaxY(1.0);
		minX = System.Math.Min(minX2, maxX2);
		maxX = System.Math.Max(minX2, maxX2);
		minY = System.Math.Min(minY2, maxY2);
		maxY = System.Math.Max(minY2, maxY2);
		if (minX2 == 0.0 && maxX2 == 0.0 && minY2 == 0.0 && maxY2 == 0.0)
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

	/// <summary>
	/// Even-odd ray cast to the left of testPoint. Each edge crossing toggles the result. The
	/// half-open y test keeps a vertex shared by two edges from being counted twice. Points on an
	/// edge may land either side.
	/// </summary>
	public bool IsPointInPolygon(clsPolygon2D polygon, Point2D testPoint)
	{
		bool result = false;
		// Starts with the closing edge from the last vertex to the first. An empty polygon gives
		// -1 here, the loop never runs, and the result is false.
		int index = polygon.Points.Count - 1;
		for (int i = 0; i < polygon.Points.Count; i++)
		{
			if (((polygon.Points[i].y < testPoint.y && polygon.Points[index].y >= testPoint.y) || (polygon.Points[index].y < testPoint.y && polygon.Points[i].y >= testPoint.y)) && polygon.Points[i].x + (testPoint.y - polygon.Points[i].y) / (polygon.Points[index].y - polygon.Points[i].y) * (polygon.Points[index].x - polygon.Points[i].x) < testPoint.x)
			{
				result = !result;
			}
			index = i;
		}
		return result;
	}

	/// <summary>
	/// Cuts one line against the DrawingLine elements of cutArea. The polygon is built from each
	/// segment's start and end in sequence, so shared corners appear twice.
	/// </summary>
	public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, DrawingLine lineToCut)
	{
		List<DrawingPrimitiveBase> list = new List<DrawingPrimitiveBase>();
		List<clsLine2D> list2 = new List<clsLine2D>();
		List<Point2D> list3 = new List<Point2D>();
		clsLine2D item = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
		List<Point2D> list4 = new List<Point2D>();
		// The polygon wraps list3, which is filled by the loop below. It is read only after that.
		clsPolygon2D item2 = new clsPolygon2D(list3);
		foreach (DrawingLine item3 in cutArea.OfType<DrawingLine>())
		{
			list2.Add(new clsLine2D(item3.StartPoint, item3.EndPoint));
			list3.Add(item3.StartPoint);
			list3.Add(item3.EndPoint);
		}
		for (int i = 0; i < list2.Count; i++)
		{
			Point2D intersectionWith = list2[i].getIntersectionWith(item, true, true);
			if (intersectionWith != null)
			{
				list4.Add(intersectionWith);
			}
		}
		// Pieces are kept only if both ends of the line are outside. The intersections are sorted
		// along the line, and each piece between them is kept when its midpoint lies outside.
		if (list4.Count > 1)
		{
			list4 = list4.OrderBy(x => new Vector2D(lineToCut.StartPoint, x).Length()).ToList();
			for (int j = 0; j < list4.Count + 1; j++)
			{
				if (!IsPointInPolygon(item2, lineToCut.StartPoint) && !IsPointInPolygon(item2, lineToCut.EndPoint))
				{
					Point2D pieceStart = (j == 0) ? lineToCut.StartPoint : list4[j - 1];
					Point2D pieceEnd = (j == list4.Count) ? lineToCut.EndPoint : list4[j];
					if (!IsPointInPolygon(item2, new DrawingLine(pieceStart, pieceEnd).middlePoint()))
					{
						list.Add(new DrawingLine(pieceStart, pieceEnd));
					}
				}
			}
		}
		else if (list4.Count == 0)
		{
			if (!IsPointInPolygon(item2, lineToCut.StartPoint) && !IsPointInPolygon(item2, lineToCut.EndPoint))
			{
				list.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		else if (!IsPointInPolygon(item2, lineToCut.StartPoint) && IsPointInPolygon(item2, lineToCut.EndPoint))
		{
			list.Add(new DrawingLine(lineToCut.StartPoint, list4[0]));
		}
		else
		{
			list.Add(new DrawingLine(lineToCut.EndPoint, list4[0]));
		}
		return list;
	}

	/// <summary>
	/// Cuts each line against a closed polygon. The edges include the wrap from the last point to
	/// the first. An empty obounds throws on Last().
	/// </summary>
	public List<DrawingPrimitiveBase> lineSplit(clsPolygon2D obounds, List<DrawingPrimitiveBase> linesToCut)
	{
		List<DrawingPrimitiveBase> list = new List<DrawingPrimitiveBase>();
		List<clsLine2D> list2 = new List<clsLine2D>();
		for (int i = 0; i < obounds.Points.Count - 1; i++)
		{
			list2.Add(new clsLine2D(obounds.Points[i], obounds.Points[i + 1]));
		}
		list2.Add(new clsLine2D(obounds.Points.Last(), obounds.Points.First()));
		foreach (DrawingPrimitiveBase item in linesToCut)
		{
			DrawingLine lineToCut = (DrawingLine)item;
			List<Point2D> list3 = new List<Point2D>();
			clsLine2D item2 = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
			for (int j = 0; j < list2.Count; j++)
			{
				Point2D intersectionWith = list2[j].getIntersectionWith(item2, true, true);
				if (intersectionWith != null)
				{
					list3.Add(intersectionWith);
				}
			}
			// Sorting by distance from the start orders the cut points along the line. That lets
			// consecutive points bound the pieces below.
			list3 = list3.OrderBy((Point2D x) => new Vector2D(lineToCut.StartPoint, new Point2D(x.x, x.y)).Length()).ToList();
			if (list3.Count > 1)
			{
				Point2D startPoint = lineToCut.StartPoint;
				Point2D endPoint = new Point2D();
				// With m cut points this makes m+1 pieces: start to p0, p0 to p1, ... p(m-1) to
				// end. A piece is kept when its midpoint is outside. For example, with 2 cuts it
				// tests 3 midpoints.
				for (int k = 0; k < list3.Count + 1; k++)
				{
					if (k >= list3.Count)
					{
						endPoint = lineToCut.EndPoint;
					}
					else
					{
						endPoint = list3[k];
					}
					if (k > 0)
					{
						startPoint = list3[k - 1];
					}
					if (!IsPointInPolygon(obounds, new DrawingLine(startPoint, endPoint).middlePoint()))
					{
						list.Add(new DrawingLine(startPoint, endPoint));
					}
				}
				continue;
			}
			// One crossing: keep the outside part. If the start is not the outside end, the end is
			// assumed to be.
			if (list3.Count == 1)
			{
				if (!IsPointInPolygon(obounds, lineToCut.StartPoint) && IsPointInPolygon(obounds, lineToCut.EndPoint))
				{
					list.Add(new DrawingLine(lineToCut.StartPoint, list3[0]));
				}
				else
				{
					list.Add(new DrawingLine(lineToCut.EndPoint, list3[0]));
				}
				continue;
			}
			// No crossings: the line is kept whole only if both ends are outside.
			if (!IsPointInPolygon(obounds, lineToCut.StartPoint) && !IsPointInPolygon(obounds, lineToCut.EndPoint))
			{
				list.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		return list;
	}

	/// <summary>
	/// Same as the polygon overload, but the boundary comes from cutArea lines. It is rebuilt for
	/// every line to cut.
	/// </summary>
	public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, List<DrawingPrimitiveBase> linesToCut)
	{
		List<DrawingPrimitiveBase> list = new List<DrawingPrimitiveBase>();
		foreach (DrawingPrimitiveBase item in linesToCut)
		{
			DrawingLine lineToCut = (DrawingLine)item;
			List<clsLine2D> list2 = new List<clsLine2D>();
			List<Point2D> list3 = new List<Point2D>();
			List<Point2D> list4 = new List<Point2D>();
			clsLine2D item2 = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
			clsPolygon2D item3 = new clsPolygon2D(list3);
			foreach (DrawingLine item4 in cutArea)
			{
				list2.Add(new clsLine2D(item4.StartPoint, item4.EndPoint));
				list3.Add(item4.StartPoint);
				list3.Add(item4.EndPoint);
			}
			for (int i = 0; i < list2.Count; i++)
			{
				Point2D intersectionWith = list2[i].getIntersectionWith(item2, true, true);
				if (intersectionWith != null)
				{
					list4.Add(intersectionWith);
				}
			}
			list4 = list4.OrderBy((Point2D x) => new Vector2D(lineToCut.StartPoint, new Point2D(x.x, x.y)).Length()).ToList();
			if (list4.Count > 1)
			{
				Point2D startPoint = lineToCut.StartPoint;
				Point2D endPoint = new Point2D();
				for (int j = 0; j < list4.Count + 1; j++)
				{
					if (j >= list4.Count)
					{
						endPoint = lineToCut.EndPoint;
					}
					else
					{
						endPoint = list4[j];
					}
					if (j > 0)
					{
						startPoint = list4[j - 1];
					}
					if (!IsPointInPolygon(item3, new DrawingLine(startPoint, endPoint).middlePoint()))
					{
						list.Add(new DrawingLine(startPoint, endPoint));
					}
				}
			}
			else if (list4.Count == 1)
			{
				if (!IsPointInPolygon(item3, lineToCut.StartPoint) && IsPointInPolygon(item3, lineToCut.EndPoint))
				{
					list.Add(new DrawingLine(lineToCut.StartPoint, list4[0]));
				}
				else
				{
					list.Add(new DrawingLine(lineToCut.EndPoint, list4[0]));
				}
			}
			else if (!IsPointInPolygon(item3, lineToCut.StartPoint) && !IsPointInPolygon(item3, lineToCut.EndPoint))
			{
				list.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
			}
		}
		return list;
	}
}
