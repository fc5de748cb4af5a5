// Stand-in for the Clipper 6 library classes (Clipper, PolyTree, IntPoint) that ShapeCutter calls: an adapter handing the work on to the Clipper2 package.
using System.Collections.Generic;
using System.Linq;
using C2 = Clipper2Lib;

namespace ProdLib_Common
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// The result of Clipper.Execute: the closed contours as a Clipper2 tree and the open paths.
    /// </summary>
    public class PolyTree
    {
        internal C2.PolyTree64 Closed = new C2.PolyTree64();
        internal C2.Paths64 Open = new C2.Paths64();
    }

    public class Clipper
    {
        private readonly C2.Clipper64 _clipper = new C2.Clipper64();

        /// <summary>
        /// Adds a path as subject or clip; closed is false for an open (polyline) subject.
        /// </summary>
        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            if (polyType == PolyType.ptClip)
                _clipper.AddClip(ToPath64(path));
            else if (closed)
                _clipper.AddSubject(ToPath64(path));
            else
                _clipper.AddOpenSubject(ToPath64(path));
            return path.Count > 1;
        }

        public bool AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed)
        {
            bool result = false;
            foreach (var path in paths)
            {
                result |= AddPath(path, polyType, closed);
            }
            return result;
        }

        /// <summary>
        /// Runs the operation with one fill rule for subject and clip, as Clipper 6 does when it is
        /// given one fill type.
        /// </summary>
        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType fillType)
        {
            polytree.Closed.Clear();
            polytree.Open.Clear();
            return _clipper.Execute(ToClipType(clipType), ToFillRule(fillType), polytree.Closed, polytree.Open);
        }

        public static List<List<IntPoint>> ClosedPathsFromPolyTree(PolyTree polytree)
        {
            return FromPaths64(C2.Clipper.PolyTreeToPaths64(polytree.Closed));
        }

        public static List<List<IntPoint>> OpenPathsFromPolyTree(PolyTree polytree)
        {
            return FromPaths64(polytree.Open);
        }

        private static C2.Path64 ToPath64(List<IntPoint> path)
        {
            C2.Path64 result = new C2.Path64(path.Count);
            foreach (IntPoint point in path)
            {
                result.Add(new C2.Point64(point.X, point.Y));
            }
            return result;
        }

        private static List<List<IntPoint>> FromPaths64(C2.Paths64 paths)
        {
            return paths.Select(path => path.Select(point => new IntPoint(point.X, point.Y)).ToList()).ToList();
        }

        private static C2.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return C2.ClipType.Intersection;
                case ClipType.ctUnion: return C2.ClipType.Union;
                case ClipType.ctDifference: return C2.ClipType.Difference;
                default: return C2.ClipType.Xor;
            }
        }

        private static C2.FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftEvenOdd: return C2.FillRule.EvenOdd;
                case PolyFillType.pftNonZero: return C2.FillRule.NonZero;
                case PolyFillType.pftPositive: return C2.FillRule.Positive;
                default: return C2.FillRule.Negative;
            }
        }
    }
}
