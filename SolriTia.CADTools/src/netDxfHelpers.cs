/*
 * Converts between DXF files, read and written through netDxf, and drawing primitives. Import
 * walks every entity and turns it into zero or more primitives, splitting polylines into one line
 * or arc per segment. Each result is then given the entity's layer name and a colour from the
 * seven-entry index table. Export writes one entity per primitive, writes ellipses as sampled
 * polylines and skips other kinds. Arc angles are radians on the primitive side and degrees on the
 * DXF side.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using ProdLib_Common;
using WpfColor = System.Windows.Media.Color;
using WpfColors = System.Windows.Media.Colors;

namespace SolriTia.CADTools
{
    /// <summary>
    /// Drawing primitives to and from DXF files through netDxf: lines, arcs, circles, polylines
    /// (as lines and arcs) and texts; ellipses are written as polylines.
    /// </summary>
    public static class netDxfHelpers
    {
        // The AutoCAD colour indexes 1 to 7; 7 is drawn black on white.
        private static readonly WpfColor[] AciColors = { WpfColors.Red, WpfColors.Yellow, WpfColors.Lime, WpfColors.Cyan, WpfColors.Blue, WpfColors.Magenta, WpfColors.Black };

        /// <summary>
        /// Returns null when the file cannot be read as a DXF.
        /// </summary>
        public static List<DrawingPrimitiveBase> ImportDXFFile(string filepath)
        {
            // A null document ends the import with null rather than an empty list, so callers can
            // tell an unreadable file from an empty drawing.
            DxfDocument doc = DxfDocument.Load(filepath);
            if (doc == null)
            {
                return null;
            }
            List<DrawingPrimitiveBase> primitives = new List<DrawingPrimitiveBase>();
            foreach (EntityObject entity in doc.Entities)
            {
                // Each entity fills its own list first, so the layer and colour step below applies
                // once to everything the entity produced. Entity kinds with no branch leave the
                // list empty and add nothing.
                List<DrawingPrimitiveBase> made = new List<DrawingPrimitiveBase>();
                if (entity is Line line)
                {
                    made.Add(new DrawingLine(P(line.StartPoint), P(line.EndPoint)));
                }
                else if (entity is Arc arc)
                {
                    // Degrees become radians here, and ExportDXFFile converts them back.
                    made.Add(new DrawingArc { CenterPoint = P(arc.Center), Radius = arc.Radius, StartAngle = arc.StartAngle * Math.PI / 180, EndAngle = arc.EndAngle * Math.PI / 180 });
                }
                else if (entity is Circle circle)
                {
                    made.Add(new DrawingCircle { CenterPoint = P(circle.Center), Radius = circle.Radius });
                }
                else if (entity is Polyline polyline)
                {
                    // An open polyline of n vertices has n - 1 segments; a closed one has n, and
                    // the modulo joins the last vertex back to the first. Example: 4 closed
                    // vertices give 0-1, 1-2, 2-3 and 3-0.
                    int count = polyline.IsClosed ? polyline.Vertexes.Count : polyline.Vertexes.Count - 1;
                    for (int i = 0; i < count; i++)
                    {
                        made.Add(Segment(polyline.Vertexes[i], polyline.Vertexes[(i + 1) % polyline.Vertexes.Count]));
                    }
                }
                else if (entity is Text text)
                {
                    // Horizontal code 2 maps to Right, codes 1 and 4 to Center, and any other code
                    // to Left. Vertical code 3 maps to Top, 2 to Center, and any other code to
                    // Bottom. Height and rotation are taken over unchanged.
                    made.Add(new DrawingText
                    {
                        Text = text.Value,
                        InsertionPoint = P(text.Position),
                        FontSize = text.Height,
                        RotationAngle = text.Rotation,
                        YAxisUp = true,
                        IsHeightInModelUnits = true,
                        HorizontalTextAlignment = text.HorizontalAlignment == 2 ? DrawingText.HorizontalTextAlignments.Right : text.HorizontalAlignment == 1 || text.HorizontalAlignment == 4 ? DrawingText.HorizontalTextAlignments.Center : DrawingText.HorizontalTextAlignments.Left,
                        VerticalTextAlignment = text.VerticalAlignment == 3 ? DrawingText.VerticalTextAlignments.Top : text.VerticalAlignment == 2 ? DrawingText.VerticalTextAlignments.Center : DrawingText.VerticalTextAlignments.Bottom
                    });
                }
                foreach (DrawingPrimitiveBase primitive in made)
                {
                    primitive.Layer = new clsDrawingLayer { Name = entity.Layer.Name };
                    // Indexes 1 to 7 pick from AciColors at index minus one; any other index
                    // becomes black.
                    primitive.Color = entity.Color >= 1 && entity.Color <= 7 ? AciColors[entity.Color - 1] : WpfColors.Black;
                    primitives.Add(primitive);
                }
            }
            return primitives;
        }

        public static void ExportDXFFile(string filepath, List<DrawingPrimitiveBase> primitives)
        {
            DxfDocument doc = new DxfDocument();
            foreach (DrawingPrimitiveBase primitive in primitives ?? new List<DrawingPrimitiveBase>())
            {
                EntityObject entity = null;
                if (primitive is DrawingLine line)
                {
                    entity = new Line(V(line.StartPoint), V(line.EndPoint));
                }
                else if (primitive is DrawingArc arc)
                {
                    entity = new Arc(V(arc.CenterPoint), arc.Radius, arc.StartAngle * 180 / Math.PI, arc.EndAngle * 180 / Math.PI);
                }
                else if (primitive is DrawingCircle circle)
                {
                    entity = new Circle(V(circle.CenterPoint), circle.Radius);
                }
                else if (primitive is DrawingEllipse ellipse)
                {
                    Polyline polyline = new Polyline();
                    // The polyline is not marked closed, but a full ellipse closes anyway, because
                    // its last sampled vertex repeats its first.
                    polyline.Vertexes.AddRange(IGraphicsHelpers.EllipsePoints(ellipse).Select(p => new PolylineVertex(V(p))));
                    entity = polyline;
                }
                else if (primitive is DrawingText text)
                {
                    // Top and Center are written as codes 3 and 2, and every other vertical
                    // alignment as 0; these are the codes the import reads back.
                    entity = new Text(text.Text, V(text.InsertionPoint), text.FontSize)
                    {
                        Rotation = text.RotationAngle,
                        HorizontalAlignment = (int)text.HorizontalTextAlignment,
                        VerticalAlignment = text.VerticalTextAlignment == DrawingText.VerticalTextAlignments.Top ? 3 : text.VerticalTextAlignment == DrawingText.VerticalTextAlignments.Center ? 2 : 0
                    };
                }
                if (entity == null)
                {
                    continue;
                }
                // Without a layer name, the entity keeps the layer netDxf gives it by default.
                if (primitive.Layer != null && !string.IsNullOrEmpty(primitive.Layer.Name))
                {
                    entity.Layer = new Layer(primitive.Layer.Name);
                }
                // IndexOf compares colours by value, so only an exact table colour is written, as
                // its position plus one (Blue, at position 4, is written as 5). Any other colour
                // leaves the entity's default.
                int aci = Array.IndexOf(AciColors, primitive.Color);
                if (aci >= 0)
                {
                    entity.Color = (short)(aci + 1);
                }
                doc.AddEntity(entity);
            }
            doc.Save(filepath);
        }

        /// <summary>
        /// Adds one left-aligned text of the given height at position to the file.
        /// </summary>
        public static void AddTextToDXFFile(string filepath, Point2D position, string text, double height)
        {
            // The file is loaded, appended to and saved in place, so its existing contents remain.
            // Unlike ImportDXFFile, an unreadable file throws an exception here.
            DxfDocument doc = DxfDocument.Load(filepath);
            if (doc == null)
            {
                throw new Exception("'" + filepath + "' is not a DXF file");
            }
            doc.AddEntity(new Text(text, V(position), height));
            doc.Save(filepath);
        }

        /// <summary>
        /// A straight segment, or for a bulge (tan of a quarter of the included angle, positive
        /// counterclockwise) the arc between the two vertices.
        /// </summary>
        private static DrawingPrimitiveBase Segment(PolylineVertex from, PolylineVertex to)
        {
            Point2D p1 = P(from.Position), p2 = P(to.Position);
            double b = from.Bulge;
            // A zero bulge means a straight segment, and returning here also keeps b out of the
            // division below.
            if (b == 0)
            {
                return new DrawingLine(p1, p2);
            }
            // c is the cotangent of half the included angle, so the centre lies c times half the
            // chord from the chord's midpoint, on its left for positive b. Example: p1 (0,0), p2
            // (2,0) and b = 1 give c = 0, centre (1,0) and radius 1.
            double c = (1 / b - b) / 2;
            Point2D center = new Point2D((p1.x + p2.x) / 2 - c * (p2.y - p1.y) / 2, (p1.y + p2.y) / 2 + c * (p2.x - p1.x) / 2);
            double a1 = Math.Atan2(p1.y - center.y, p1.x - center.x), a2 = Math.Atan2(p2.y - center.y, p2.x - center.x);
            // A negative bulge turns clockwise, so its ends are swapped to keep the arc
            // counterclockwise from StartAngle to EndAngle. In the example, a1 = π and a2 = 0, so
            // the arc runs from π through (1,-1) to 0.
            return new DrawingArc { CenterPoint = center, Radius = center.distanceTo(p1), StartAngle = b > 0 ? a1 : a2, EndAngle = b > 0 ? a2 : a1 };
        }

        private static Point2D P(Vector2 v)
        {
            return new Point2D(v.X, v.Y);
        }

        private static Vector2 V(Point2D p)
        {
            return new Vector2(p.x, p.y);
        }
    }
}
