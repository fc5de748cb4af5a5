// Stand-in for netDxf's entities (line, arc, circle, polyline, text): only the members SolriTia.CADTools calls.
using System.Collections.Generic;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");

        /// <summary>
        /// The AutoCAD colour index; 256 is "by layer".
        /// </summary>
        public short Color { get; set; } = 256;
    }

    public class Line : EntityObject
    {
        public Line(Vector2 startPoint, Vector2 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Vector2 StartPoint { get; set; }

        public Vector2 EndPoint { get; set; }
    }

    public class Circle : EntityObject
    {
        public Circle(Vector2 center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Vector2 Center { get; set; }

        public double Radius { get; set; }
    }

    /// <summary>
    /// Counterclockwise from StartAngle to EndAngle, in degrees.
    /// </summary>
    public class Arc : Circle
    {
        public Arc(Vector2 center, double radius, double startAngle, double endAngle) : base(center, radius)
        {
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public double StartAngle { get; set; }

        public double EndAngle { get; set; }
    }

    public class PolylineVertex
    {
        public PolylineVertex(Vector2 position)
        {
            Position = position;
        }

        public Vector2 Position { get; set; }

        /// <summary>
        /// The tangent of a quarter of the arc's angle to the next vertex; 0 for a straight segment.
        /// </summary>
        public double Bulge { get; set; }
    }

    public class Polyline : EntityObject
    {
        public List<PolylineVertex> Vertexes { get; } = new List<PolylineVertex>();

        public bool IsClosed { get; set; }
    }

    /// <summary>
    /// Rotation in degrees; alignments as DXF codes 72 (0 left, 1 center, 2 right) and 73
    /// (0 baseline, 1 bottom, 2 middle, 3 top).
    /// </summary>
    public class Text : EntityObject
    {
        public Text(string value, Vector2 position, double height)
        {
            Value = value;
            Position = position;
            Height = height;
        }

        public string Value { get; set; }

        public Vector2 Position { get; set; }

        public double Height { get; set; }

        public double Rotation { get; set; }

        public int HorizontalAlignment { get; set; }

        public int VerticalAlignment { get; set; }
    }
}
