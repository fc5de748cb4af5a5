using System;
using ProdLib_Common.Drawing;

namespace ProdLib_Common
{
    /// <summary>
    /// A 2D direction. Rotations turn counterclockwise for a positive angle in radians.
    /// </summary>
    public class Vector2D
    {
        public double m_i;
        public double m_j;

        public Vector2D()
        {
        }

        public Vector2D(double i, double j)
        {
            m_i = i;
            m_j = j;
        }

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public Vector2D(Point2D from, Point2D to)
        {
            m_i = to.m_x - from.m_x;
            m_j = to.m_y - from.m_y;
        }

        public double i { get { return m_i; } set { m_i = value; } }
        public double j { get { return m_j; } set { m_j = value; } }

        public double Length()
        {
            return Math.Sqrt(m_i * m_i + m_j * m_j);
        }

        /// <summary>
        /// The unit vector of the same direction (NaN parts for a zero vector).
        /// </summary>
        public Vector2D Normal()
        {
            double length = Length();
            return new Vector2D(m_i / length, m_j / length);
        }

        public double CrossProduct(Vector2D other)
        {
            return m_i * other.m_j - m_j * other.m_i;
        }

        public void rotateBy(double dAngleRadians)
        {
            double cos = Math.Cos(dAngleRadians);
            double sin = Math.Sin(dAngleRadians);
            double i = m_i * cos - m_j * sin;
            m_j = m_i * sin + m_j * cos;
            m_i = i;
        }

        public Vector2D rotatedBy(double dAngleRadians)
        {
            Vector2D result = new Vector2D(m_i, m_j);
            result.rotateBy(dAngleRadians);
            return result;
        }

        /// <summary>
        /// The counterclockwise angle from this vector to the other, in [0, 2π).
        /// </summary>
        public double AngleTo(Vector2D other)
        {
            return DrawingTools.Normalize_0_2PI(Math.Atan2(other.m_j, other.m_i) - Math.Atan2(m_j, m_i));
        }

        public Point2D AsPoint2D()
        {
            return new Point2D(m_i, m_j);
        }
    }
}
