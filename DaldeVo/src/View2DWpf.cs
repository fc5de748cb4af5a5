using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ProdLib_Common;

namespace DaldeVo
{
    /// <summary>
    /// A 2D view of drawing primitives, y up. RefreshItems makes a WPF element for each object,
    /// ZoomExtents fits them all into the view, DrawGraphics lays them out at the current zoom.
    /// </summary>
    public class View2DWpf : Canvas
    {
        /// <summary>
        /// Screen pixels per model unit.
        /// </summary>
        private double _scale = 1.0;
        /// <summary>
        /// The model point shown at the view's top-left corner.
        /// </summary>
        private Point2D _origin = new Point2D(0, 0);

        /// <summary>
        /// Every view of this program turns mouse zoom and pan off; the view takes no mouse input.
        /// </summary>
        public bool MouseActionsEnabled { get; set; }

        /// <summary>
        /// Draws a primitive whose line type is named (other than "CONTINUOUS" or "BYLAYER")
        /// dashed; otherwise every line is solid.
        /// </summary>
        public bool DisplayLineTypes { get; set; } = true;

        public DrawingObjectDictionary Objects { get; set; } = new DrawingObjectDictionary();

        public View2DWpf()
        {
            ClipToBounds = true;
            Background = Brushes.White;
        }

        public void RefreshItems()
        {
            // Children and each primitive's WpfObjects are rebuilt together, so every primitive's
            // element is the one in the canvas.
            Children.Clear();
            Objects.ClearWpfReferences();
            foreach (DrawingPrimitiveBase primitive in Objects.Values)
            {
                FrameworkElement element;
                if (primitive is DrawingText text)
                {
                    element = new TextBlock { Text = text.Text, FontFamily = new FontFamily(text.FontFamily), Foreground = new SolidColorBrush(text.Color) };
                }
                else
                {
                    Path path = new Path { Stroke = new SolidColorBrush(primitive.Color), StrokeThickness = primitive.LineWidth };
                    if (primitive is DrawingCircle circle && circle.Fill)
                    {
                        // A filled circle uses its stroke brush as its fill.
                        path.Fill = path.Stroke;
                    }
                    // Line type names compare case-insensitively. A missing type or name leaves
                    // the line solid.
                    string lineType = primitive.LineType?.Name?.ToUpperInvariant();
                    if (DisplayLineTypes && !string.IsNullOrEmpty(lineType) && lineType != "CONTINUOUS" && lineType != "BYLAYER")
                    {
                        // WPF measures dashes in stroke thicknesses: 6 on, 3 off.
                        path.StrokeDashArray = new DoubleCollection { 6, 3 };
                    }
                    element = path;
                }
                // DrawGraphics reads only WpfObjects[0].
                primitive.WpfObjects = new List<FrameworkElement> { element };
                Children.Add(element);
            }
        }

        public void ZoomExtents(bool redraw = true)
        {
            // The extents start inverted. If no primitive reports extents, minX stays above maxX
            // and the zoom is left unchanged.
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (DrawingPrimitiveBase primitive in Objects.Values)
            {
                double x1, y1, x2, y2;
                if (primitive.GetExtents(out x1, out y1, out x2, out y2))
                {
                    minX = Math.Min(minX, x1); minY = Math.Min(minY, y1);
                    maxX = Math.Max(maxX, x2); maxY = Math.Max(maxY, y2);
                }
            }
            if (minX > maxX)
            {
                return;
            }
            double width = ViewWidth, height = ViewHeight;
            // A tenth of the view is left free around the drawing.
            _scale = Math.Min(maxX > minX ? 0.9 * width / (maxX - minX) : double.MaxValue, maxY > minY ? 0.9 * height / (maxY - minY) : double.MaxValue);
            // Both spans are zero (all extents at one point), so scale 1 is used.
            if (_scale == double.MaxValue)
            {
                _scale = 1.0;
            }
            // This centres the drawing. Example: x 0..100, y 0..50 in a 200×200 view gives scale
            // min(1.8, 3.6) = 1.8, origin (50 − 55.6, 25 + 55.6) = (−5.6, 80.6).
            _origin = new Point2D((minX + maxX) / 2 - width / 2 / _scale, (minY + maxY) / 2 + height / 2 / _scale);
            if (redraw)
            {
                DrawGraphics();
            }
        }

        public void DrawGraphics()
        {
            foreach (DrawingPrimitiveBase primitive in Objects.Values)
            {
                if (primitive.WpfObjects == null || primitive.WpfObjects.Count == 0)
                {
                    continue;
                }
                FrameworkElement element = primitive.WpfObjects[0];
                if (element is TextBlock block && primitive is DrawingText text)
                {
                    // Heights in model units follow the zoom, other heights are kept. Either way
                    // the size is at least 1.
                    block.FontSize = Math.Max(1.0, text.IsHeightInModelUnits ? text.FontSize * _scale : text.FontSize);
                    Point at = ToScreen(text.InsertionPoint);
                    SetLeft(block, at.X);
                    // The block's top is placed one font size above the insertion point. The
                    // rotation below turns about that same point.
                    SetTop(block, at.Y - block.FontSize);
                    // The angle is taken as degrees and negated because screen y grows downward.
                    block.RenderTransform = new RotateTransform(-text.RotationAngle, 0, block.FontSize);
                }
                else if (element is Path path)
                {
                    path.Data = ToGeometry(primitive);
                }
            }
        }

        private double ViewWidth
        {
            // ActualWidth is 0 before layout. The fallback is Width, or 100 when Width is unset
            // (NaN).
            get { return ActualWidth > 0 ? ActualWidth : double.IsNaN(Width) ? 100 : Width; }
        }

        private double ViewHeight
        {
            get { return ActualHeight > 0 ? ActualHeight : double.IsNaN(Height) ? 100 : Height; }
        }

        private Point ToScreen(Point2D p)
        {
            // y is flipped: model y grows up, screen y grows down.
            return new Point((p.x - _origin.x) * _scale, (_origin.y - p.y) * _scale);
        }

        private Geometry ToGeometry(DrawingPrimitiveBase primitive)
        {
            if (primitive is DrawingLine line)
            {
                return new LineGeometry(ToScreen(line.StartPoint), ToScreen(line.EndPoint));
            }
            if (primitive is DrawingArc arc)
            {
                // The arc is drawn as its point list. Polyline needs at least one point.
                List<Point2D> points = arc.ToPoints();
                return Polyline(points);
            }
            if (primitive is DrawingCircle circle)
            {
                return new EllipseGeometry(ToScreen(circle.CenterPoint), circle.Radius * _scale, circle.Radius * _scale);
            }
            if (primitive is DrawingEllipse ellipse)
            {
                EllipseGeometry geometry = new EllipseGeometry(ToScreen(ellipse.CenterPoint), ellipse.MajorAxis / 2 * _scale, ellipse.MinorAxis / 2 * _scale);
                Point center = ToScreen(ellipse.CenterPoint);
                // Rotation is in radians, converted to degrees and negated for the flipped y, and
                // turns about the ellipse's screen centre.
                geometry.Transform = new RotateTransform(-ellipse.Rotation * 180 / Math.PI, center.X, center.Y);
                return geometry;
            }
            // Other primitive types draw nothing.
            return Geometry.Empty;
        }

        private Geometry Polyline(List<Point2D> points)
        {
            PathFigure figure = new PathFigure { StartPoint = ToScreen(points[0]) };
            figure.Segments.Add(new PolyLineSegment(points.Skip(1).Select(ToScreen), true));
            return new PathGeometry(new[] { figure });
        }
    }
}
