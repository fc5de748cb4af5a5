/*
 * Holds two corner points of a two-dimensional box as settable properties.
 */
namespace ProdLib_Common
{
    public class clsBoundingBox2D
    {
        public Point2D MinCorner { get; set; }

        public Point2D MaxCorner { get; set; }
    }
}
