using System.Collections.Generic;

namespace ProdLib_Common
{
    /// <summary>
    /// A closed 2D outline of a cross-section. FaceNormalDirection tells whether it bounds
    /// material (Outside) or a hole (Inside).
    /// </summary>
    public class Shape2D
    {
        public enum FaceNormalDirections
        {
            Outside = 0,
            Inside = 1
        }

        public Shape2D()
        {
            Points = new List<Point2D>();
        }

        public Shape2D(List<Point2D> points, FaceNormalDirections faceNormalDirection = FaceNormalDirections.Outside)
        {
            Points = points;
            FaceNormalDirection = faceNormalDirection;
        }

        public List<Point2D> Points { get; set; }

        public FaceNormalDirections FaceNormalDirection { get; set; }
    }
}
