/*
 * Represents a 2D point with tolerant equality, vector arithmetic, an even-odd inside test and
 * conversion to and from Clipper's scaled integer points. Coordinates live in public fields that
 * the properties, the operators and Vector2D read directly. Operators return new points;
 * FromIntPoint is the one member that overwrites this instance.
 */
using System;

namespace ProdLib_Common
{
    /// <summary>
    /// A 2D point. Two points are equal when their coordinates differ by less than Tolerance, so
    /// == compares values, not references.
    /// </summary>
    public class Point2D
    {
        /// <summary>
        /// An absolute bound per coordinate, whatever the size of the numbers.
        /// </summary>
        public const double Tolerance = 1e-9;
        // Clipper works on integers: coordinates are scaled by this factor on the way in and out.
        public const double IntPointScale = 1000.0;

        public double m_x;
        public double m_y;

        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public double x { get { return m_x; } set { m_x = value; } }
        public double y { get { return m_y; } set { m_y = value; } }

        /// <summary>
        /// Straight-line distance, e.g. from (0,0) to (3,4) it is 5.
        /// </summary>
        public double distanceTo(Point2D other)
        {
            return Math.Sqrt((other.m_x - m_x) * (other.m_x - m_x) + (other.m_y - m_y) * (other.m_y - m_y));
        }

        public Vector2D AsVector2D()
        {
            return new Vector2D(m_x, m_y);
        }

        /// <summary>
        /// Even-odd test against the outline made of the start vertices of the shape's segments.
        /// </summary>
        public bool IsInside(clsVertexShape2D shape)
        {
            var points = shape.AsPolygon2D().Points;
            bool result = false;
            // j trails i by one, so each pass tests the edge from points[j] to points[i], starting
            // with the closing edge; an empty outline gives false.
            int j = points.Count - 1;
            for (int i = 0; i < points.Count; i++)
            {
                // An edge counts when one end is strictly below the point's y and the other is at
                // or above it, which also keeps the divisor from being zero. It flips the result
                // when its crossing x lies left of the point. For the square
                // (0,0),(2,0),(2,2),(0,2) and the point (1,1), only the left edge crosses, at x 0
                // < 1, so the point is inside.
                if ((points[i].m_y < m_y && points[j].m_y >= m_y || points[j].m_y < m_y && points[i].m_y >= m_y)
                    && points[i].m_x + (m_y - points[i].m_y) / (points[j].m_y - points[i].m_y) * (points[j].m_x - points[i].m_x) < m_x)
                {
                    result = !result;
                }
                j = i;
            }
            return result;
        }

        public IntPoint ToIntPoint()
        {
            // Rounds to the nearest 1/IntPointScale: x 1.2346 becomes 1235 and comes back as
            // 1.235.
            return new IntPoint((long)Math.Round(m_x * IntPointScale), (long)Math.Round(m_y * IntPointScale));
        }

        /// <summary>
        /// Takes the coordinates of a Clipper point and returns this point.
        /// </summary>
        public Point2D FromIntPoint(IntPoint point)
        {
            m_x = point.X / IntPointScale;
            m_y = point.Y / IntPointScale;
            return this;
        }

        public static Point2D operator +(Point2D p, Vector2D v)
        {
            return new Point2D(p.m_x + v.m_i, p.m_y + v.m_j);
        }

        public static Point2D operator +(Point2D p1, Point2D p2)
        {
            return new Point2D(p1.m_x + p2.m_x, p1.m_y + p2.m_y);
        }

        public static Point2D operator -(Point2D p, Vector2D v)
        {
            return new Point2D(p.m_x - v.m_i, p.m_y - v.m_j);
        }

        /// <summary>
        /// The vector from 'from' to 'to', e.g. (3,4) - (1,1) gives (2,3).
        /// </summary>
        public static Vector2D operator -(Point2D to, Point2D from)
        {
            return new Vector2D(to.m_x - from.m_x, to.m_y - from.m_y);
        }

        public static bool operator ==(Point2D p1, Point2D p2)
        {
            // ReferenceEquals covers two nulls, and the 'is null' checks avoid calling this
            // operator recursively.
            if (ReferenceEquals(p1, p2)) return true;
            if (p1 is null || p2 is null) return false;
            return Math.Abs(p1.m_x - p2.m_x) < Tolerance && Math.Abs(p1.m_y - p2.m_y) < Tolerance;
        }

        public static bool operator !=(Point2D p1, Point2D p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            return obj is Point2D p && this == p;
        }

        public override int GetHashCode()
        {
            // Each coordinate is rounded to six decimals before hashing.
            return Math.Round(m_x, 6).GetHashCode() ^ (Math.Round(m_y, 6).GetHashCode() * 397);
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator, so ';' cannot be mistaken for
            // it.
            return m_x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + m_y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
