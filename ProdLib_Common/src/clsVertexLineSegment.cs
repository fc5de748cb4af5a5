using System.Collections.Generic;

namespace ProdLib_Common
{
    /// <summary>
    /// A straight outline edge between two vertices. CutPoints holds the points where other
    /// outlines cross it, keyed and ordered by their distance from the start vertex.
    /// </summary>
    public class clsVertexLineSegment
    {
        public clsVertexLineSegment(clsVertex2D startVertex, clsVertex2D endVertex)
        {
            StartVertex = startVertex;
            EndVertex = endVertex;
        }

        public clsVertex2D StartVertex { get; set; }

        public clsVertex2D EndVertex { get; set; }

        public SortedDictionary<double, clsVertex2D> CutPoints { get; } = new SortedDictionary<double, clsVertex2D>();

        public bool IsCommonSegment { get; set; }

        /// <summary>
        /// The crossing point of the two segments, ends included, or null.
        /// </summary>
        public Point2D getIntersectionWith(clsVertexLineSegment other)
        {
            return new clsLine2D(StartVertex.Point, EndVertex.Point).getIntersectionWith(new clsLine2D(other.StartVertex.Point, other.EndVertex.Point), true, true);
        }

        /// <summary>
        /// The unit normal on the right of the direction of travel; the same all along a straight
        /// edge.
        /// </summary>
        public Vector2D GetNormalAtPosition(double dPosition)
        {
            return new Vector2D(EndVertex.Point.m_y - StartVertex.Point.m_y, StartVertex.Point.m_x - EndVertex.Point.m_x).Normal();
        }
    }
}
