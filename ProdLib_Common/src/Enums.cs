/*
 * Enumerations shared across the library: allocation method, clipping operation, direction, edge
 * side, and how path ends are treated.
 */
namespace ProdLib_Common
{
    internal enum AllocMethod { HGlobal, CoTaskMem };
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };
    internal enum Direction { dRightToLeft, dLeftToRight };
    internal enum EdgeSide { esLeft, esRight };
    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound,
    };
}
