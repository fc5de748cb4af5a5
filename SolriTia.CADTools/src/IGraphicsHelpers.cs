/*
 * Draws drawing primitives onto an SvgNet IGraphics in two separate passes.
 * AddDrawingPrimitivesToGraph first gathers the extents of every non-text shape, then draws each
 * one through X and Y mappings that share one scale and centre the drawing on a start point.
 * AddTextToGraph draws texts at their own coordinates without that scaling. EllipsePoints turns an
 * ellipse into 73 sampled points, which serve both for its extents and for its drawing, and
 * netDxfHelpers reuses them when exporting.
 */
using SvgNet.SvgGdi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ProdLib_Common;

namespace SolriTia.CADTools
{
    /// <summary>
    /// Draws drawing primitives through SvgNet's IGraphics, so the same routine writes SVG
    /// (SvgGraphics) and bitmaps (GdiGraphics).
    /// </summary>
    public static class IGraphicsHelpers
    {
        /// <summary>
        /// Each text at its own insertion point and font size, with y turned downwards (the graph
        /// is not flipped yet when texts are drawn).
        /// </summary>
        public static void AddTextToGraph(List<DrawingPrimitiveBase> primitives, IGraphics graph)
        {
            foreach (DrawingText text in (primitives ?? new List<DrawingPrimitiveBase>()).OfType<DrawingText>())
            {
                // Negating y moves a y-up insertion point onto the downward y of the unflipped
                // graph.
                float x = (float)text.InsertionPoint.x, y = (float)-text.InsertionPoint.y, size = (float)text.FontSize;
                // Translate, then rotate, so the text is drawn at the origin and turns about its
                // insertion point. Both steps are undone in reverse order below, so each text
                // starts from the same transform.
                graph.TranslateTransform(x, y);
                graph.RotateTransform((float)-text.RotationAngle);
                using (Font font = new Font(text.FontFamily ?? "Arial", size > 0 ? size : 1f, GraphicsUnit.Pixel))
                using (Brush brush = new SolidBrush(ToGdiColor(text.Color)))
                {
                    // An offset of -size lifts the text's top one font height above the insertion
                    // point, which leaves the text standing on it.
                    graph.DrawString(text.Text ?? "", font, brush, 0, -size);
                }
                graph.RotateTransform((float)text.RotationAngle);
                graph.TranslateTransform(-x, -y);
            }
        }

        /// <summary>
        /// The lines, arcs, circles and ellipses, scaled alike in x and y so that their extents
        /// fit par_scaleX by par_scaleY, centred on par_startPoint, y up. Texts are left to
        /// AddTextToGraph.
        /// </summary>
        public static void AddDrawingPrimitivesToGraph(List<DrawingPrimitiveBase> primitives, IGraphics graph, float par_scaleX, float par_scaleY, Point par_startPoint)
        {
            // Texts are dropped first, so they neither widen the extents nor pass through the
            // scaled mapping.
            List<DrawingPrimitiveBase> shapes = (primitives ?? new List<DrawingPrimitiveBase>()).Where(p => !(p is DrawingText)).ToList();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (DrawingPrimitiveBase p in shapes)
            {
                double x1, y1, x2, y2;
                p.GetExtents(out x1, out y1, out x2, out y2);
                // An ellipse's bounds come from the same sampled points that are drawn, so the fit
                // matches the lines on the graph.
                if (p is DrawingEllipse ellipse)
                {
                    List<Point2D> points = EllipsePoints(ellipse);
                    x1 = points.Min(q => q.x); x2 = points.Max(q => q.x);
                    y1 = points.Min(q => q.y); y2 = points.Max(q => q.y);
                }
                minX = Math.Min(minX, x1); minY = Math.Min(minY, y1);
                maxX = Math.Max(maxX, x2); maxY = Math.Max(maxY, y2);
            }
            // With no shapes the bounds still hold their start values, so drawing stops here
            // before they reach the scale.
            if (shapes.Count == 0)
            {
                return;
            }
            // One factor serves both axes, so shapes keep their proportions, and an axis of zero
            // size sets no limit. Example: extents of 200 by 50 with a 90 by 90 target give
            // min(0.45, 1.8) = 0.45.
            double scale = Math.Min(maxX > minX ? par_scaleX / (maxX - minX) : double.MaxValue, maxY > minY ? par_scaleY / (maxY - minY) : double.MaxValue);
            // Reached only when both axes have zero size, as for a single point; the drawing is
            // then left unscaled.
            if (scale == double.MaxValue)
            {
                scale = 1;
            }
            // The middle of the extents maps onto par_startPoint. Example: x from 0 to 200, scale
            // 0.45 and start X 0 put x = 200 at (200 - 100) * 0.45 = 45.
            double midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            Func<double, float> X = x => (float)((x - midX) * scale + par_startPoint.X);
            Func<double, float> Y = y => (float)((y - midY) * scale + par_startPoint.Y);
            foreach (DrawingPrimitiveBase p in shapes)
            {
                // With ScaleWidth the pen widens along with the drawing; otherwise LineWidth is
                // used as given.
                using (Pen pen = new Pen(ToGdiColor(p.Color), (float)(p.ScaleWidth ? p.LineWidth * scale : p.LineWidth)))
                {
                    if (p is DrawingLine line)
                    {
                        graph.DrawLine(pen, X(line.StartPoint.x), Y(line.StartPoint.y), X(line.EndPoint.x), Y(line.EndPoint.y));
                    }
                    else if (p is DrawingArc arc)
                    {
                        float r = (float)(arc.Radius * scale);
                        graph.DrawArc(pen, X(arc.CenterPoint.x) - r, Y(arc.CenterPoint.y) - r, 2 * r, 2 * r, (float)(arc.StartAngle * 180 / Math.PI), (float)(arc.SweepAngle * 180 / Math.PI));
                    }
                    else if (p is DrawingCircle circle)
                    {
                        float r = (float)(circle.Radius * scale);
                        if (circle.Fill)
                        {
                            using (Brush brush = new SolidBrush(pen.Color))
                            {
                                graph.FillEllipse(brush, X(circle.CenterPoint.x) - r, Y(circle.CenterPoint.y) - r, 2 * r, 2 * r);
                            }
                        }
                        else
                        {
                            graph.DrawEllipse(pen, X(circle.CenterPoint.x) - r, Y(circle.CenterPoint.y) - r, 2 * r, 2 * r);
                        }
                    }
                    else if (p is DrawingEllipse ellipse)
                    {
                        List<Point2D> points = EllipsePoints(ellipse);
                        for (int i = 0; i + 1 < points.Count; i++)
                        {
                            graph.DrawLine(pen, X(points[i].x), Y(points[i].y), X(points[i + 1].x), Y(points[i + 1].y));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points along the ellipse (MajorAxis and MinorAxis are full lengths, Rotation and the
        /// angles in radians), closed when IsFullEllipse.
        /// </summary>
        internal static List<Point2D> EllipsePoints(DrawingEllipse ellipse)
        {
            // A full ellipse sweeps a whole turn from zero; otherwise the sweep is the
            // end-minus-start difference passed through Normalize_0_2PI.
            double start = ellipse.IsFullEllipse ? 0 : ellipse.StartAngle;
            double sweep = ellipse.IsFullEllipse ? 2 * Math.PI : ProdLib_Common.Drawing.DrawingTools.Normalize_0_2PI(ellipse.EndAngle - ellipse.StartAngle);
            double cos = Math.Cos(ellipse.Rotation), sin = Math.Sin(ellipse.Rotation);
            List<Point2D> points = new List<Point2D>();
            // 73 samples at equal steps, with both ends included; for a full ellipse the last
            // sample (t = 2π) repeats the first, so the joined lines close the outline.
            for (int i = 0; i <= 72; i++)
            {
                double t = start + sweep * i / 72;
                // The axes are halved because they are full lengths, then the point is rotated by
                // Rotation and shifted to the centre. Example: MajorAxis 10, Rotation 0 and t = 0
                // give the point 5 to the right of the centre.
                double u = ellipse.MajorAxis / 2 * Math.Cos(t), v = ellipse.MinorAxis / 2 * Math.Sin(t);
                points.Add(new Point2D(ellipse.CenterPoint.x + u * cos - v * sin, ellipse.CenterPoint.y + u * sin + v * cos));
            }
            return points;
        }

        internal static Color ToGdiColor(System.Windows.Media.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
