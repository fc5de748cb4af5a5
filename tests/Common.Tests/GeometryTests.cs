/*
 * Checks the 2D and 3D geometry types of ProdLib_Common against small hand-worked cases: segment
 * and ray intersections, the closest pair of points between two 3D lines, 2D matrix products and
 * inverses, the overlap of vertex outlines, cutting an arc at an outline, and the culture list.
 * Each test builds its shapes from literal coordinates, so every expected value can be traced by
 * hand. The assembly attribute below turns off parallel runs for every test class in this
 * assembly, so tests that change the current culture, environment variables or registry keys never
 * overlap with other tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ProdLib_Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Shorthand used by every test; Assert.Equal on two points relies on Point2D comparing by
        /// value.
        /// </summary>
        static Point2D P(double x, double y) => new Point2D(x, y);

        [Fact]
        public void Line2DIntersections()
        {
            // Runs along the x axis from 0 to 2; every case below is measured against it.
            var horizontal = new clsLine2D(P(0, 0), P(2, 0));
            // crossing inside both segments
            Assert.Equal(P(1, 0), horizontal.getIntersectionWith(new clsLine2D(P(1, -1), P(1, 1)), true, true));
            // the infinite lines meet outside the segment: only the ray form returns the point
            var beyond = new clsLine2D(P(3, -1), P(3, 1));
            // x = 3 lies past the end at x = 2, so the segment form gives null while the ray form
            // extends the line and returns (3, 0).
            Assert.Null(horizontal.getIntersectionWith(beyond, true, true));
            Assert.Equal(P(3, 0), horizontal.getIntersectionPointOnRay(beyond));
            // a touch at the end point counts only when end points are allowed
            var atEnd = new clsLine2D(P(2, -1), P(2, 1));
            Assert.NotNull(horizontal.getIntersectionWith(atEnd, true, true));
            // With the third argument false, the touch at (2, 0), the end point of horizontal, is
            // rejected.
            Assert.Null(horizontal.getIntersectionWith(atEnd, true, false));
            // parallel and coincident
            var parallel = new clsLine2D(P(0, 1), P(2, 1));
            var coincident = new clsLine2D(P(5, 0), P(7, 0));
            Assert.Equal(clsLine2D.eResult.eParaller, horizontal.isParallelTo(parallel));
            // coincident lies on y = 0 but spans x 5 to 7, away from horizontal, so coincidence is
            // judged on the infinite lines and not on overlap.
            Assert.Equal(clsLine2D.eResult.eCoincident, horizontal.isParallelTo(coincident));
            Assert.True(horizontal.isCoincidentTo(coincident));
            Assert.Null(horizontal.getIntersectionWith(parallel, true, true));
            // Coincident lines share every point, so the ray form has no single point to return.
            Assert.Null(horizontal.getIntersectionPointOnRay(coincident));
        }

        [Fact]
        public void Line3DLineLineIntersect()
        {
            var x = new clsLine3D(new clsPoint3D(0, 0, 0), new clsPoint3D(2, 0, 0));
            var skew = new clsLine3D(new clsPoint3D(1, -1, 1), new clsPoint3D(1, 1, 1));
            clsLine3D between = null;
            double mua = 0, mub = 0;
            // The closest points are (1, 0, 0) on x and (1, 0, 1) on skew; each is halfway along
            // its line, hence mua = mub = 0.5, and between joins them with length 1.
            Assert.True(clsLine3D.LineLineIntersect(x, skew, ref between, ref mua, ref mub));
            Assert.Equal(0.5, mua, 9);
            Assert.Equal(0.5, mub, 9);
            Assert.Equal(1.0, between.Length(), 9);
            // StartPoint lies on the first line (x = 1) and EndPoint on the second (z = 1).
            Assert.Equal(1.0, between.StartPoint.x, 9);
            Assert.Equal(1.0, between.EndPoint.z, 9);

            // parallel lines have no closest pair: the outputs are left alone
            var parallel = new clsLine3D(new clsPoint3D(0, 1, 0), new clsPoint3D(2, 1, 0));
            // Reset here so the null check below shows the failed call left it untouched.
            between = null;
            Assert.False(clsLine3D.LineLineIntersect(x, parallel, ref between, ref mua, ref mub));
            Assert.Null(between);
        }

        [Fact]
        public void Matrix2DRotationInverseAndProducts()
        {
            var rotation = clsMatrix2D.GetRotationMatrix(Math.PI / 2);
            var turned = rotation * new Vector2D(1, 0);
            Assert.Equal(0.0, turned.i, 9);
            // A quarter turn maps (1, 0) to (0, -1), so a positive angle turns clockwise under
            // this matrix's convention.
            Assert.Equal(-1.0, turned.j, 9);

            // Origin (3, 4) with x axis (0, 1) and y axis (-1, 0): (1, 1) maps to (3, 4) + 1·(0,
            // 1) + 1·(-1, 0) = (2, 5).
            var moved = new clsMatrix2D(P(3, 4), new Vector2D(0, 1), new Vector2D(-1, 0));
            var p = moved * P(1, 1);
            Assert.Equal(P(2, 5), p);
            // the inverse takes the point back; the vector product ignores the translation
            Assert.Equal(P(1, 1), moved.GetInverse() * p);
            var v = moved * new Vector2D(1, 0);
            Assert.Equal(0.0, v.i, 9);
            Assert.Equal(1.0, v.j, 9);
            // a matrix times its inverse is the identity
            var identity = moved * moved.GetInverse();
            var expected = clsMatrix2D.Identity();
            // The matrices are indexed as 3 by 3, one row and column more than the plane; each
            // entry is compared to 9 decimal places.
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    Assert.Equal(expected[r, c], identity[r, c], 9);
        }

        /// <summary>
        /// Builds a counterclockwise square from (x0, y0) with the given side; neighbouring
        /// segments share the same vertex objects, and index (i + 1) % 4 closes the last side back
        /// to the first corner.
        /// </summary>
        static clsVertexShape2D Square(double x0, double y0, double size)
        {
            var corners = new[] { P(x0, y0), P(x0 + size, y0), P(x0 + size, y0 + size), P(x0, y0 + size) }
                .Select(c => new clsVertex2D(c)).ToList();
            return new clsVertexShape2D(corners.Select((c, i) => new clsVertexLineSegment(c, corners[(i + 1) % 4])).ToList());
        }

        [Fact]
        public void VertexShapeAandBGivesTheOverlap()
        {
            // The squares spanning 0 to 4 and 2 to 6 on both axes overlap in 2 to 4, which must
            // come back as one outline with exactly those four corners.
            var result = clsVertexShape2D.VertexShapeAandB(Square(0, 0, 4), Square(2, 2, 4));
            var overlap = Assert.Single(result);
            var corners = overlap.AsPolygon2D().Points;
            Assert.Equal(4, corners.Count);
            foreach (var corner in new[] { P(2, 2), P(4, 2), P(4, 4), P(2, 4) })
                Assert.Contains(corner, corners);

            // one outline inside the other gives the inner one; apart gives nothing
            var inner = Square(1, 1, 1);
            // Assert.Same requires the inner outline object itself back, not a copy.
            Assert.Same(inner, Assert.Single(clsVertexShape2D.VertexShapeAandB(inner, Square(0, 0, 4))));
            Assert.Empty(clsVertexShape2D.VertexShapeAandB(Square(0, 0, 1), Square(5, 5, 1)));

            // an outline whose left edge was shared in an earlier call still bounds the next overlap
            var reused = Square(0, 0, 4);
            clsVertexShape2D.VertexShapeAandB(reused, Square(-4, 0, 4));
            // Runs on a worker task with a 5-second wait, so a call that does not return fails the
            // test instead of stalling the run.
            var again = Task.Run(() => clsVertexShape2D.VertexShapeAandB(reused, Square(-4, -1, 6)));
            Assert.True(again.Wait(5000));
            // Square(-4, -1, 6) covers x -4 to 2 and y -1 to 5, so its overlap with reused is x 0
            // to 2, y 0 to 4.
            corners = Assert.Single(again.Result).AsPolygon2D().Points;
            foreach (var corner in new[] { P(0, 0), P(2, 0), P(2, 4), P(0, 4) })
                Assert.Contains(corner, corners);
        }

        [Fact]
        public void ArcThroughAngleZeroIsCutWhereItLeavesTheOutline()
        {
            // the outline's top edge y = -0.5 meets the circle at 210° and 330°; the arc runs from 300° through 0° to 60°
            var outline = new List<DrawingPrimitiveBase> { new DrawingLine(P(-2, -0.5), P(2, -0.5)), new DrawingLine(P(2, -0.5), P(2, -2)), new DrawingLine(P(2, -2), P(-2, -2)), new DrawingLine(P(-2, -2), P(-2, -0.5)) };
            // Angles are in radians: 5π/3 is 300° and π/3 is 60°.
            var arc = new DrawingArc { CenterPoint = P(0, 0), Radius = 1, StartAngle = 5 * Math.PI / 3, EndAngle = Math.PI / 3 };

            var kept = (DrawingArc)Assert.Single(new ShapeCutter().lineSplit(outline, new List<DrawingPrimitiveBase> { arc }));

            // Only the part above the edge, from 330° through 0° to 60°, survives; the part from
            // 300° to 330° lies inside the outline. The start comes back as -π/6 rather than
            // 11π/6, so it stays below the end angle.
            Assert.Equal(-Math.PI / 6, kept.StartAngle, 9);
            Assert.Equal(Math.PI / 3, kept.EndAngle, 9);
        }

        [Fact]
        public void CultureInfoExtAddsOneImperialEnglish()
        {
            // Every returned culture must be neutral, with exactly one entry whose
            // TwoLetterISOLanguageName is "en-US" and whose Name is "English (US)", next to
            // exactly one plain "en".
            var cultures = CultureInfoExt.GetCultures(CultureTypes.AllCultures);
            Assert.All(cultures, c => Assert.True(c.IsNeutralCulture));
            var imperial = Assert.Single(cultures, c => c.TwoLetterISOLanguageName == "en-US");
            Assert.Equal("English (US)", imperial.Name);
            Assert.Single(cultures, c => c.Name == "en");
        }
    }
}
