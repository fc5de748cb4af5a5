using System.Collections.Generic;

namespace ProdLib_Common
{
    /// <summary>
    /// A closed outline through Points. The list given to the constructor is kept, not copied, so
    /// points the caller adds later belong to the polygon too.
    /// </summary>
    public class clsPolygon2D
    {
        public clsPolygon2D()
        {
            Points = new List<Point2D>();
        }

        public clsPolygon2D(List<Point2D> points)
        {
            Points = points;
        }

        public List<Point2D> Points { get; set; }
    }
}
