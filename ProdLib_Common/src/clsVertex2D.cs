namespace ProdLib_Common
{
    /// <summary>
    /// An outline corner with the face normal of the edge it belongs to.
    /// </summary>
    public class clsVertex2D
    {
        public clsVertex2D(Point2D point, Vector2D normal = null)
        {
            Point = point;
            Normal = normal;
        }

        public Point2D Point { get; set; }

        public Vector2D Normal { get; set; }
    }
}
