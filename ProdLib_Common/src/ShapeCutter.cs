/*
 * Cuts lines, arcs and circles against closed outlines made of the same drawing primitives and
 * returns the pieces that survive. The lineSplit overloads do this by hand: they intersect each
 * piece with every outline edge, order the crossings along the piece, and keep the sub-pieces
 * whose midpoint or ends the ray-casting test IsPointInPolygon places outside. Arcs are trimmed
 * with the help of FindLineCircleIntersections and IsOnSegmentBounds. The Cut, Intersection and
 * Union methods instead turn primitives into integer point paths, pass them to the Clipper library
 * for a difference, intersection or union, and rebuild the result as straight DrawingLine
 * segments, so arcs and circles come back as chains of lines. The class keeps no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProdLib_Common
{
    public class ShapeCutter
    {
        /// <summary>
        /// Even-odd ray-casting test. It walks every edge (j, i) of the point list, with j trailing
        /// i and starting at the last point so that the closing edge is included. The result flips
        /// each time an edge crosses the horizontal through testPoint to its left, and an odd
        /// number of flips means inside. An empty point list skips the loop and returns false.
        /// </summary>
        public bool IsPointInPolygon(clsPolygon2D polygon, Point2D testPoint)
        {
            bool result = false;
            int j = polygon.Points.Count - 1;
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                // An edge counts only when one end is strictly below testPoint.y and the other is
                // at or above it. This half-open rule counts a vertex lying exactly on the ray
                // once for the two edges that meet there. It also guarantees that the two y values
                // differ, so the division below never divides by zero.
                if (polygon.Points[i].y < testPoint.y && polygon.Points[j].y >= testPoint.y || polygon.Points[j].y < testPoint.y && polygon.Points[i].y >= testPoint.y)
                {
                    // Interpolates the x where the edge meets y = testPoint.y. Example: for edge
                    // (0,0)-(0,10) and testPoint (5,5), x = 0 + (5-0)/(10-0)*(0-0) = 0. That is
                    // less than 5, so the edge is crossed to the left and the result flips.
                    if (polygon.Points[i].x + (testPoint.y - polygon.Points[i].y) / (polygon.Points[j].y - polygon.Points[i].y) * (polygon.Points[j].x - polygon.Points[i].x) < testPoint.x)
                    {
                        result = !result;
                    }
                }
                // j takes the current index so the next pass tests the edge from this point to the
                // next one.
                j= i;
            }
            return result;

        }

        /// <summary>
        /// kesen bir doðru varsa
        /// </summary>
        /// <param name="cutArea"></param>
        /// <param name="lineToCut"></param>
        public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, DrawingLine lineToCut)
        {

            // Returns the parts of lineToCut that lie outside the outline formed by the
            // DrawingLine items of cutArea; other primitive types are skipped by OfType. Surviving
            // pieces are returned as new DrawingLine objects, and the list is empty when nothing
            // of the line survives.
            List<DrawingPrimitiveBase> result = new List<DrawingPrimitiveBase>();

            List<clsLine2D> cutLines = new List<clsLine2D>();
            List<Point2D> Points = new List<Point2D>();
            clsLine2D lineFromSearch = new clsLine2D(lineToCut.StartPoint, lineToCut.EndPoint);
            List<Point2D> foundedPoints = new List<Point2D>();

            clsPolygon2D cutAreaPoly = new clsPolygon2D(Points);

            // Each outline line adds both of its endpoints, so shared corners appear twice in the
            // polygon point list.
            foreach (DrawingLine drawingLine in cutArea.OfType<DrawingLine>())
            {
                cutLines.Add(new clsLine2D(drawingLine.StartPoint, drawingLine.EndPoint));
                Points.Add(drawingLine.StartPoint);
                Points.Add(drawingLine.EndPoint);
            }

            for (int i = 0; i < cutLines.Count; i++)
            {
                // Each outline edge is tested against the line to cut. A null result means that
                // edge does not meet it, and every non-null point is collected as a crossing.
                Point2D intP = cutLines[i].getIntersectionWith(lineFromSearch, true, true);
                if (intP != null)
                {
                    foundedPoints.Add(intP); //list of the points.
                }
            }

            // Two or more crossings split the line into Count+1 pieces, and no crossing keeps or
            // drops the line whole. Exactly one crossing reaches the last two branches, which keep
            // the part on one side of the crossing.
            if(foundedPoints.Count>1)
            {
                // Sorting crossings by distance from the start puts them in order along the line,
                // so consecutive points bound consecutive pieces.
                foundedPoints = foundedPoints.OrderBy(x => new Vector2D(lineToCut.StartPoint, x).Length()).ToList();
                // The loop runs Count+1 times because n crossings bound n+1 pieces: piece 0 starts
                // at StartPoint and the last piece ends at EndPoint. Example: crossings at
                // distances 2 and 5 on a line of length 8 give the pieces 0-2, 2-5 and 5-8.
                for(int i = 0;i < foundedPoints.Count + 1;i++)
                {
                    // Pieces are produced only when both ends of the whole line test as outside.
                    // If either end is inside, the multi-crossing case returns nothing.
                    if(!IsPointInPolygon(cutAreaPoly, lineToCut.StartPoint) && !IsPointInPolygon(cutAreaPoly, lineToCut.EndPoint))
                    {
                        // Each piece lies wholly on one side of the outline, so its midpoint
                        // decides whether it is kept.
                        Point2D pieceStart = (i == 0) ? lineToCut.StartPoint : foundedPoints[i - 1];
                        Point2D pieceEnd = (i == foundedPoints.Count) ? lineToCut.EndPoint : foundedPoints[i];
                        // Example: for a line passing through a square outline, the middle piece
                        // 2-5 has its midpoint inside, so only 0-2 and 5-8 are added.
                        if (!IsPointInPolygon(cutAreaPoly, new DrawingLine(pieceStart, pieceEnd).middlePoint()))
                        {
                            result.Add(new DrawingLine(pieceStart, pieceEnd));
                        }
                    }
                }
            }
            else if (foundedPoints.Count == 0)
            {
                // With no crossing the line is kept whole only when it lies outside the outline.
                if (!IsPointInPolygon(cutAreaPoly, lineToCut.StartPoint) && !IsPointInPolygon(cutAreaPoly, lineToCut.EndPoint))
                {
                    result.Add(new DrawingLine(lineToCut.StartPoint, lineToCut.EndPoint));
                }
            }
            else if (!IsPointInPolygon(cutAreaPoly, lineToCut.StartPoint) && IsPointInPolygon(cutAreaPoly, lineToCut.EndPoint))
            {
                // One crossing with an outside start and an inside end keeps the piece from the
                // start to the crossing.
                result.Add(new DrawingLine(lineToCut.StartPoint, foundedPoints[0]));
            }
            else
            {
                // Every other one-crossing case, including an inside start with an outside end,
                // keeps the piece from EndPoint to the crossing. This piece runs in the opposite
                // direction to lineToCut.
                result.Add(new DrawingLine(lineToCut.EndPoint, foundedPoints[0]));
            }


            return result;
        }

        /// <summary>
        /// kesen bir doðru varsa
        /// </summary>
        /// <param name="cutArea"></param>
        /// <param name="linesToCut"></param>
        public List<DrawingPrimitiveBase> lineSplit(List<DrawingPrimitiveBase> cutArea, List<DrawingPrimitiveBase> linesToCut)
        {

            // Batch form. It builds the outline once from the DrawingLine items of cutArea, then
            // cuts every DrawingLine and DrawingArc of linesToCut against it and gathers all
            // surviving pieces in one list. Primitives of other types in linesToCut do not appear
            // in the output.
            List<DrawingPrimitiveBase> result = new List<DrawingPrimitiveBase>();



            List<clsLine2D> cutLines = new List<clsLine2D>();
            List<Point2D> Points = new List<Point2D>();
            foreach(DrawingPrimitiveBase primitive in cutArea)
            {
                // GetType().IsEquivalentTo matches the exact runtime type, so items of a type
                // derived from DrawingLine are not used as outline edges here, unlike the OfType
                // filter in the single-line overload.
                if(primitive.GetType().IsEquivalentTo(new DrawingLine().GetType()))
                {
                    DrawingLine drawingLine= (DrawingLine)primitive;
                    cutLines.Add(new clsLine2D(drawingLine.StartPoint, drawingLine.EndPoint));
                    Points.Add(drawingLine.StartPoint);
                    Points.Add(drawingLine.EndPoint);
                }
            }


            clsPolygon2D cutAreaPoly = new clsPolygon2D(Points);

            foreach (DrawingPrimitiveBase primitive in linesToCut)
            {
                if (primitive.GetType().IsEquivalentTo(new DrawingLine().GetType()))
                {
                    DrawingLine lines= (DrawingLine)primitive;

                    List<Point2D> foundedPoints = new List<Point2D>();
                    clsLine2D lineFromSearch = new clsLine2D(lines.StartPoint, lines.EndPoint);
                    for (int i = 0; i < cutLines.Count; i++)
                    {
                        Point2D intP = cutLines[i].getIntersectionWith(lineFromSearch, true, true);
                        if (intP != null)
                        {
                            foundedPoints.Add(intP); //list of the points.
                        }
                    }

                    // Crossings are sorted by distance from StartPoint so that consecutive entries
                    // bound consecutive pieces; the new Point2D copy only feeds the distance
                    // calculation.
                    foundedPoints = foundedPoints.OrderBy(x => new Vector2D(lines.StartPoint, new Point2D(x.x, x.y)).Length()).ToList();


                    if (foundedPoints.Count > 1)
                    {
                        
                        
                        // start and end walk along the sorted crossings: piece i runs from
                        // crossing i-1 (or StartPoint when i is 0) to crossing i (or EndPoint for
                        // the last piece). Unlike the single-line overload, only each piece's
                        // midpoint decides here, whatever the ends of the whole line test as.
                        Point2D start = lines.StartPoint;
                        Point2D end = new Point2D();

                        for (int i = 0; i < foundedPoints.Count + 1; i++)
                        {
                            if(i>=foundedPoints.Count)
                            {
                                end = lines.EndPoint;
                            }else
                            {
                                end = foundedPoints[i];
                            }
                            

                            if(i > 0)
                            {
                                start = foundedPoints[i-1];
                            }

                            if (!IsPointInPolygon(cutAreaPoly, (new DrawingLine(start, end)).middlePoint()))
                            {
                                result.Add(new DrawingLine(start, end));
                            }
                        }


                    }
                    else if(foundedPoints.Count==1)
                    {
                        // One crossing: an outside start with an inside end keeps start to
                        // crossing, and an inside start with an outside end keeps end to crossing.
                        if (!IsPointInPolygon(cutAreaPoly, lines.StartPoint) && IsPointInPolygon(cutAreaPoly, lines.EndPoint))
                        {
                            result.Add(new DrawingLine(lines.StartPoint, foundedPoints[0]));
                        }
                        else if (IsPointInPolygon(cutAreaPoly, lines.StartPoint) && !IsPointInPolygon(cutAreaPoly, lines.EndPoint))
                        {
                            result.Add(new DrawingLine(lines.EndPoint, foundedPoints[0]));
                        }
                        else if(foundedPoints[0].x==lines.StartPoint.x && foundedPoints[0].y == lines.StartPoint.y)
                        {
                            result.Add(new DrawingLine(lines.EndPoint, foundedPoints[0]));
                        }
                        else
                        {
                            result.Add(new DrawingLine(lines.StartPoint, foundedPoints[0]));
                        }
                    }
                    else if(!IsPointInPolygon(cutAreaPoly, lines.StartPoint) && !IsPointInPolygon(cutAreaPoly,lines.EndPoint))
                    {
                        result.Add(new DrawingLine(lines.StartPoint, lines.EndPoint));
                    }
                }

                // This is a separate if, not an else, so each primitive is checked against both
                // types; only exact DrawingArc instances reach this branch.
                if (primitive.GetType().IsEquivalentTo(new DrawingArc().GetType()))
                {
                    // Arcs are trimmed by finding where each outline edge meets the arc's full
                    // circle, picking the crossing that lies on the arc, and keeping the outside
                    // part as a new DrawingArc with the same centre and radius.
                    DrawingArc arc = (DrawingArc)primitive;

                    Point2D arcCenter = arc.CenterPoint;
                    double arcRadius= arc.Radius;
                    double arcStartAngle =arc.StartAngle;
                    double arcEndAngle= arc.EndAngle;

                    // The arc's end points are centre + radius·(cos, sin) of its angles, so
                    // StartAngle and EndAngle are read as radians from the +x axis. Example:
                    // centre (0,0), radius 10 and StartAngle π/2 give a start point of about (0,
                    // 10).
                    double xStart = arcCenter.x + arcRadius * Math.Cos(arcStartAngle);
                    double yStart = arcCenter.y + arcRadius * Math.Sin(arcStartAngle);
                    double xEnd = arcCenter.x + arcRadius * Math.Cos(arcEndAngle);
                    double yEnd = arcCenter.y + arcRadius * Math.Sin(arcEndAngle);


                    Point2D intersection1 = new Point2D();
                    Point2D intersection2= new Point2D();  


                    // Only the CenterPoint of these two circles is read below, as the arc's start
                    // and end points for the inside tests; their radius of 2 is not used in this
                    // method.
                    DrawingCircle pointOnStart= new DrawingCircle();
                    pointOnStart.CenterPoint= new Point2D(xStart, yStart);
                    pointOnStart.Radius= 2;

                    DrawingCircle pointOnEnd = new DrawingCircle();
                    pointOnEnd.CenterPoint = new Point2D(xEnd, yEnd);
                    pointOnEnd.Radius = 2;

                    foreach (DrawingPrimitiveBase primitive2 in cutArea)
                    {
                        if (primitive2.GetType().IsEquivalentTo(new DrawingLine().GetType()))
                        {
                            DrawingLine line= (DrawingLine)primitive2;
                            // The edge affects the arc only when the infinite line through it cuts
                            // the circle in two points; a tangent or a miss leaves the arc
                            // untouched by this edge.
                            if (FindLineCircleIntersections(arcCenter.x, arcCenter.y, arcRadius, line.StartPoint, line.EndPoint, out intersection1, out intersection2) == 2)
                            {
                               
                                Point2D trueIntersection= new Point2D();

                                Vector2D firstIntersectionsVector= new Vector2D(arcCenter, intersection1);
                                Vector2D SecondIntersectionsVector = new Vector2D(arcCenter, intersection2);
                                // Reference vector along +x from the centre. AngleTo measures each
                                // crossing from it, and that angle is compared with the arc's
                                // start and end angles.
                                Vector2D arcRadiusVector= new Vector2D(arcCenter, new Point2D(arcCenter.x+arcRadius,arcCenter.y));

                                // A negative angle is raised by one full turn, so a limit in [-2π,
                                // 2π) ends up in [0, 2π). Example: -π/2 becomes 3π/2.
                                double angleOfStart = (arcStartAngle < 0) ? arcStartAngle + 2 * Math.PI : arcStartAngle;
                                double angleOfEnd = (arcEndAngle < 0) ? arcEndAngle + 2 * Math.PI : arcEndAngle;

                                // A start angle larger than the end angle means the arc passes
                                // through angle 0, so a crossing lies on the arc when its angle is
                                // below the end or above the start. Example: with start 3π/2 and
                                // end π/2 (the right half), a crossing at 0.1 is below π/2 and
                                // qualifies.
                                if (angleOfStart>angleOfEnd)
                                {
                                    if ((arcRadiusVector.AngleTo(firstIntersectionsVector) < angleOfEnd || arcRadiusVector.AngleTo(firstIntersectionsVector) > angleOfStart) && IsOnSegmentBounds(intersection1, line.StartPoint, line.EndPoint))
                                    {
                                        trueIntersection = intersection1;
                                    }
                                    else
                                    {
                                        // intersection2 is taken whenever intersection1 fails
                                        // either the angle test or the segment test; intersection2
                                        // itself is not tested against the arc's angles.
                                        trueIntersection = intersection2;
                                    }
                                }
                                else
                                {
                                    // Non-wrapping case: the crossing must lie strictly between
                                    // the start and end angles and within the edge's bounding box.
                                    if ((arcRadiusVector.AngleTo(firstIntersectionsVector) > angleOfStart) && arcRadiusVector.AngleTo(firstIntersectionsVector) < angleOfEnd && IsOnSegmentBounds(intersection1, line.StartPoint, line.EndPoint))
                                    {
                                        trueIntersection = intersection1;
                                    }
                                    else
                                    {
                                        trueIntersection = intersection2;
                                    }
                                }

                                // Only a crossing that lies on the outline edge itself cuts the arc.
                                if (!IsOnSegmentBounds(trueIntersection, line.StartPoint, line.EndPoint))
                                {
                                    continue;
                                }

                                // When the arc starts inside and ends outside, the kept arc runs
                                // from the crossing angle to the end point's angle. Only the end
                                // angle is moved into [0, 2π); the crossing angle keeps the Atan2
                                // range (-π, π].
                                if(IsPointInPolygon(cutAreaPoly,pointOnStart.CenterPoint) && !IsPointInPolygon(cutAreaPoly, pointOnEnd.CenterPoint))
                                {
                                    double angle1= Math.Atan2(pointOnEnd.CenterPoint.y-arcCenter.y, pointOnEnd.CenterPoint.x-arcCenter.x);
                                    double angle2 = Math.Atan2(trueIntersection.y - arcCenter.y, trueIntersection.x - arcCenter.x);

                                    if (angle1 < 0)
                                    {
                                        angle1 = 2 * Math.PI + angle1;
                                    }

                                    result.Add(new DrawingArc() { CenterPoint = arcCenter, Radius = arcRadius, StartAngle = angle2, EndAngle = angle1 });
                                }
                                // When the arc starts outside and ends inside, the kept arc runs
                                // from the start point's angle to the crossing angle, with both
                                // moved into [0, 2π). The two conditions exclude each other, so
                                // one edge adds at most one arc, but every qualifying edge adds
                                // its own.
                                if (!IsPointInPolygon(cutAreaPoly, pointOnStart.CenterPoint) && IsPointInPolygon(cutAreaPoly, pointOnEnd.CenterPoint))
                                {
                                    double angle1 = Math.Atan2(pointOnStart.CenterPoint.y-arcCenter.y, pointOnStart.CenterPoint.x-arcCenter.x);
                                    double angle2 = Math.Atan2(trueIntersection.y - arcCenter.y, trueIntersection.x - arcCenter.x);

                                    if (angle1 < 0)
                                    {
                                        angle1 = 2 * Math.PI + angle1;
                                    }

                                    if (angle2 < 0)
                                    {
                                        angle2= 2 * Math.PI + angle2;
                                    }

                                    result.Add(new DrawingArc() { CenterPoint = arcCenter, Radius = arcRadius, StartAngle = angle1, EndAngle = angle2    });
                                }
                            }
                        }
                    }

                    // Checked after all edges. An arc with both ends outside is returned unchanged
                    // as the same instance, while an arc with both ends inside adds nothing.
                    if(!IsPointInPolygon(cutAreaPoly, pointOnStart.CenterPoint)&& !IsPointInPolygon(cutAreaPoly, pointOnEnd.CenterPoint)) 
                    {
                        result.Add(arc);
                    }
                }
            }

            return result;

        }

        private int FindLineCircleIntersections(double cx, double cy, double radius,
            Point2D point1, Point2D point2, out Point2D intersection1, out Point2D intersection2)
        {
            // Solves |p1 + t·(p2 − p1) − centre|² = r² for t as the quadratic a·t² + b·t + c = 0.
            // t is not limited to [0, 1], so the points lie on the infinite line and callers must
            // check segment bounds themselves. The return value is the root count, and any output
            // without a root is set to NaN.
            double dx = point2.x - point1.x;
            double dy = point2.y - point1.y;

            double a = dx * dx + dy * dy;
            double b = 2 * (dx * (point1.x - cx) + dy * (point1.y - cy));
            double c = (point1.x - cx) * (point1.x - cx) + (point1.y - cy) * (point1.y - cy) - radius * radius;

            double det = b * b - 4 * a * c;
            // A near-zero a means p1 and p2 coincide, leaving no direction to solve along; a
            // negative discriminant means the line misses the circle.
            if ((a <= 0.0000001) || (det < 0))
            {
                intersection1 = new Point2D(double.NaN, double.NaN);
                intersection2 = new Point2D(double.NaN, double.NaN);


                return 0;
            }
            else if (det == 0)
            {

                // An exactly zero discriminant is a tangent with a single touching point. Because
                // the test is exact floating-point equality, near-tangent lines usually take the
                // two-root branch.
                double t = -b / (2 * a);
                intersection1 = new Point2D(point1.x + t * dx, point1.y + t * dy);
                intersection2 = new Point2D(double.NaN, double.NaN);

                return 1;
            }
            else
            {
                // Example: centre (0,0), radius 1, points (-2,0) and (2,0) give a = 16, b = -16, c
                // = 3 and det = 64. Then t = 0.75 yields (1,0) as intersection1 and t = 0.25
                // yields (-1,0) as intersection2.
                double t = (-b + Math.Sqrt(det)) / (2 * a);
                intersection1 = new Point2D(point1.x + t * dx, point1.y + t * dy);
                t = (-b - Math.Sqrt(det)) / (2 * a);
                intersection2 = new Point2D(point1.x + t * dx, point1.y + t * dy);

                return 2;
            }
        }


        /// <summary>
        /// True when a point already known to lie on the line through a and b also lies within
        /// the segment from a to b.
        /// </summary>
        private bool IsOnSegmentBounds(Point2D p, Point2D a, Point2D b)
        {
            // The comparisons are inclusive, so a point equal to either end counts as within the
            // bounds.
            return p.x >= Math.Min(a.x, b.x) && p.x <= Math.Max(a.x, b.x) && p.y >= Math.Min(a.y, b.y) && p.y <= Math.Max(a.y, b.y);
        }


        public List<DrawingPrimitiveBase> Cut(List<DrawingPrimitiveBase> clip, List<DrawingPrimitiveBase> subject, bool isclosed)
        {
            // Difference through Clipper: removes from the subject every part inside the clip
            // outline and returns what is left as straight DrawingLine segments. Primitives whose
            // exact type is not DrawingLine, DrawingArc or DrawingCircle are ignored on both
            // sides.
            Clipper clipper = new Clipper();
            PolyTree solution= new PolyTree();
            List<List<IntPoint>> clipped = new List<List<IntPoint>>();
            List<List<IntPoint>> clipPath= new List<List<IntPoint>>();
            List<IntPoint> clipPath2 = new List<IntPoint>();
            List<List<IntPoint>> subjectPath = new List<List<IntPoint>>();
            Type type = new DrawingLine().GetType();
            Type ArcType = new DrawingArc().GetType();
            Type CircleType = new DrawingCircle().GetType();
            List<DrawingPrimitiveBase> results;

            /* cut clip to the path*/
            foreach (var primitive in clip)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    // ToIntPoint turns each point into Clipper's integer coordinates, and
                    // FromIntPoint converts the results back at the end.
                    subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                    clipPath.Add(subPath);
                }

                if (primitive.GetType().IsEquivalentTo(ArcType))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    // Arcs and circles are flattened into point lists by ToPoints(-1) and are
                    // handled as polylines from here on.
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    clipPath.Add(subPath);
                }
                if (primitive.GetType().IsEquivalentTo(CircleType))
                {
                    var primitiveConverted = (DrawingCircle)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    clipPath.Add(subPath);
                }

            }

            /* cut path to the clip*/
            foreach (var primitive in subject)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                    subjectPath.Add(subPath);
                }
                if (primitive.GetType().IsEquivalentTo(ArcType))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    subjectPath.Add(subPath);
                }

                if (primitive.GetType().IsEquivalentTo(CircleType))
                {
                    var primitiveConverted = (DrawingCircle)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    subjectPath.Add(subPath);
                }

            }


            // All clip pieces are joined into one polygon, dropping the last point of each piece.
            // When the pieces are chained end to start, the dropped point is the next piece's
            // first point, so lines A→B, B→C, C→A give the polygon A, B, C without doubled
            // corners. Pieces out of order join into a self-crossing polygon.
            foreach (var cp in clipPath)
            {
                for (int i = 0; i < cp.Count - 1; i++)
                {
                    clipPath2.Add(cp[i]);
                }
            }



            // Subject paths stay separate and are added open or closed as isclosed says. The clip
            // is always added closed, since Clipper clips only against closed paths.
            clipper.AddPaths(subjectPath, PolyType.ptSubject, isclosed);
            clipper.AddPath(clipPath2, PolyType.ptClip, true);

            // ctDifference keeps the subject minus the clip. Under the even-odd fill, an area the
            // clip polygon covers twice counts as outside it.
            clipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftEvenOdd);

            // Closed or open results are read from the PolyTree to match how the subject was
            // added.
            var a = (isclosed) ? Clipper.ClosedPathsFromPolyTree(solution) : Clipper.OpenPathsFromPolyTree(solution);

            results = new List<DrawingPrimitiveBase>();

            foreach (var cutedLines in a)
            {
                // Each result path becomes segments between consecutive points. No segment joins
                // the last point back to the first, so closed results come back without their
                // closing edge.
                for (int i = 0; i < cutedLines.Count - 1; i++)
                {
                    var line = new DrawingLine(new Point2D().FromIntPoint(cutedLines[i]), new Point2D().FromIntPoint(cutedLines[i + 1]));
                    results.Add(line);
                }
            }



            return results;

        }


        public List<DrawingPrimitiveBase> Cut(List<DrawingPrimitiveBase> clip, List<DrawingPrimitiveBase> subject, bool isclosed, bool returnsubject)
        {
            // Works like the three-argument Cut, with four differences: subject pieces are also
            // joined into one path, subject arcs are kept only in open mode, closed results get
            // their closing edge, and returnsubject appends the joined clip outline to the output.
            Clipper clipper = new Clipper();
            PolyTree solution = new PolyTree();
            List<List<IntPoint>> clipped = new List<List<IntPoint>>();
            List<List<IntPoint>> clipPath = new List<List<IntPoint>>();
            List<List<IntPoint>> subjectPath = new List<List<IntPoint>>();
            List<IntPoint> clipPath2 = new List<IntPoint>();
            List<IntPoint> subjectPath2 = new List<IntPoint>();
            Type type = new DrawingLine().GetType();
            Type ArcType = new DrawingArc().GetType();
            Type CircleType = new DrawingCircle().GetType();
            List<DrawingPrimitiveBase> results;

            /* cut clip to the path*/
            foreach (var primitive in clip)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                    clipPath.Add(subPath);
                }
                if (primitive.GetType().IsEquivalentTo(ArcType))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    clipPath.Add(subPath);
                }
                if (primitive.GetType().IsEquivalentTo(CircleType))
                {
                    var primitiveConverted = (DrawingCircle)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    clipPath.Add(subPath);
                }

            }

            /* cut path to the clip*/
            foreach (var primitive in subject)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                    subjectPath.Add(subPath);
                }
                if (primitive.GetType().IsEquivalentTo(new DrawingArc().GetType()))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    // In closed mode an arc's points are computed but never added, so closed
                    // subjects are built from lines and circles only.
                    if (!isclosed)
                    {
                        subjectPath.Add(subPath);
                    }
                }

                if (primitive.GetType().IsEquivalentTo(CircleType))
                {
                    var primitiveConverted = (DrawingCircle)primitive;
                    List<IntPoint> subPath = new List<IntPoint>();
                    ;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subPath.Add(point.ToIntPoint());
                    }
                    subjectPath.Add(subPath);
                }
            }

            foreach (var cp in clipPath)
            {
                for (int i = 0; i < cp.Count - 1; i++)
                {
                    clipPath2.Add(cp[i]);
                }
            }

            // Subject pieces are joined with the same drop-the-last-point rule as the clip, giving
            // a single subject path.
            foreach (var cp in subjectPath)
            {
                for (int i = 0; i < cp.Count - 1; i++)
                {
                    subjectPath2.Add(cp[i]);
                }
            }

            clipper.AddPath(subjectPath2, PolyType.ptSubject, isclosed);
            clipper.AddPath(clipPath2, PolyType.ptClip, true);

            clipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftEvenOdd);

            var a = (isclosed) ? Clipper.ClosedPathsFromPolyTree(solution) : Clipper.OpenPathsFromPolyTree(solution);
            if (returnsubject)
            {
                // With returnsubject set, the joined clip polygon itself is appended to the
                // results, so the outline comes back along with the cut subject.
                a.Add(clipPath2);
            }

            results = new List<DrawingPrimitiveBase>();



            foreach (var cutedLines in a)
            {



                for (int i = 0; i < cutedLines.Count - 1; i++)
                {
                    var line = new DrawingLine(new Point2D().FromIntPoint(cutedLines[i]), new Point2D().FromIntPoint(cutedLines[i + 1]));
                    results.Add(line);
                }
                // The edge between the first and last point is added only for closed results,
                // including the appended clip outline. It reads index 0, so every path here must
                // hold at least one point.
                var line2 = new DrawingLine(new Point2D().FromIntPoint(cutedLines[0]), new Point2D().FromIntPoint(cutedLines[cutedLines.Count - 1]));
                if (isclosed)
                {
                    results.Add(line2);
                }

            }



            return results;

        }

        public List<DrawingPrimitiveBase> Cut(List<List<DrawingPrimitiveBase>> clip, List<List<DrawingPrimitiveBase>> subject, bool isclosed)
        {
            // Difference over groups. Each inner clip list becomes one line polygon plus one
            // polygon per circle, and each inner subject list becomes one or more paths. The parts
            // of the subject outside the clip region, under the even-odd rule, come back as
            // DrawingLine segments.
            Clipper clipper = new Clipper();
            PolyTree solution = new PolyTree();
            List<List<IntPoint>> clipped = new List<List<IntPoint>>();
            List<List<IntPoint>> clipPath = new List<List<IntPoint>>();
            List<List<IntPoint>> subjectPath = new List<List<IntPoint>>();
            Type type = new DrawingLine().GetType();
            Type ArcType = new DrawingArc().GetType();
            Type CircleType = new DrawingCircle().GetType();
            List<DrawingPrimitiveBase> results;

            foreach (var offset in clip)
            {
                List<IntPoint> clipPath2 = new List<IntPoint>();

                foreach (var primitive in (offset as List<DrawingPrimitiveBase>))
                {
                    if (primitive.GetType().IsEquivalentTo(type))
                    {
                        var primitiveConverted = (DrawingLine)primitive;
                        
                        // A clip group's lines are joined by both endpoints with nothing dropped,
                        // so a chained group A→B, B→C, C→A gives A, B, B, C, C, A. The repeated
                        // points only add zero-length edges.
                        clipPath2.Add(primitiveConverted.StartPoint.ToIntPoint());
                        clipPath2.Add(primitiveConverted.EndPoint.ToIntPoint());
                    }
                    // Each circle in a clip group becomes its own clip polygon; other types there,
                    // arcs included, are ignored.
                    if (primitive.GetType().IsEquivalentTo(CircleType))
                    {
                        var primitiveConverted = (DrawingCircle)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        ;
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        clipPath.Add(subPath);
                    }

                }
                // Each group's joined line polygon is added even when the group has no lines, in
                // which case it is empty.
                clipPath.Add(clipPath2);
            }


            foreach (var offset in subject)
            {
                List<IntPoint> subjectpath= new List<IntPoint>();
                foreach (var primitive in (offset as List<DrawingPrimitiveBase>))
                {
                    if (primitive.GetType().IsEquivalentTo(type))
                    {
                        var primitiveConverted = (DrawingLine)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();

                        // Closed mode joins the group's lines into one path, while open mode keeps
                        // each line as its own two-point path.
                        if (isclosed)
                        {
                            subjectpath.Add(primitiveConverted.StartPoint.ToIntPoint());
                            subjectpath.Add(primitiveConverted.EndPoint.ToIntPoint());
                        }
                        else
                        {
                            subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                            subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                            subjectPath.Add(subPath);
                        }
                    }
                    if (primitive.GetType().IsEquivalentTo(new DrawingArc().GetType()))
                    {
                        var primitiveConverted = (DrawingArc)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        ;
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        subjectPath.Add(subPath);
                    }

                    if (primitive.GetType().IsEquivalentTo(CircleType))
                    {
                        var primitiveConverted = (DrawingCircle)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        // Circle points go to their own path in both open and closed mode.
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        subjectPath.Add(subPath);
                    }
                }

                // The joined path is only added in closed mode. In open mode it stays empty.
                if (isclosed)
                {
                    subjectPath.Add(subjectpath);
                }
               
            }

            // Every subject path is added as open whatever isclosed is, so the results are always
            // open polylines. A joined group of chained lines still ends on its first point, for
            // example A, B, B, C, C, A, so its outline is traced fully.
            clipper.AddPaths(subjectPath, PolyType.ptSubject,false);
            clipper.AddPaths(clipPath, PolyType.ptClip, true);

            clipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftEvenOdd);


            // Open paths are read to match the open subjects, and consecutive points become
            // segments below.
            var a = Clipper.OpenPathsFromPolyTree(solution); ;

            results = new List<DrawingPrimitiveBase>();



            foreach (var cutedLines in a)
            {
                for (int i = 0; i < cutedLines.Count - 1; i++)
                {
                    var line = new DrawingLine(new Point2D().FromIntPoint(cutedLines[i]), new Point2D().FromIntPoint(cutedLines[i + 1]));
                    results.Add(line);
                }
            }



            return results;

        }


        public List<DrawingPrimitiveBase> Intersection(List<List<DrawingPrimitiveBase>> clip, List<List<DrawingPrimitiveBase>> subject, bool isclosed)
        {
            // Builds the paths the same way as the grouped Cut, but keeps only the subject parts
            // inside the clip polygons.
            Clipper clipper = new Clipper();
            PolyTree solution = new PolyTree();
            List<List<IntPoint>> clipped = new List<List<IntPoint>>();
            List<List<IntPoint>> clipPath = new List<List<IntPoint>>();
            List<List<IntPoint>> subjectPath = new List<List<IntPoint>>();
            Type type = new DrawingLine().GetType();
            Type ArcType = new DrawingArc().GetType();
            Type CircleType = new DrawingCircle().GetType();
            List<DrawingPrimitiveBase> results;

            foreach (var offset in clip)
            {
                List<IntPoint> clipPath2 = new List<IntPoint>();

                foreach (var primitive in (offset as List<DrawingPrimitiveBase>))
                {
                    if (primitive.GetType().IsEquivalentTo(type))
                    {
                        var primitiveConverted = (DrawingLine)primitive;

                        clipPath2.Add(primitiveConverted.StartPoint.ToIntPoint());
                        clipPath2.Add(primitiveConverted.EndPoint.ToIntPoint());
                    }
                    if (primitive.GetType().IsEquivalentTo(CircleType))
                    {
                        var primitiveConverted = (DrawingCircle)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        ;
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        clipPath.Add(subPath);
                    }

                }
                clipPath.Add(clipPath2);
            }


            foreach (var offset in subject)
            {
                List<IntPoint> subjectpath = new List<IntPoint>();
                foreach (var primitive in (offset as List<DrawingPrimitiveBase>))
                {
                    if (primitive.GetType().IsEquivalentTo(type))
                    {
                        var primitiveConverted = (DrawingLine)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();

                        if (isclosed)
                        {
                            subjectpath.Add(primitiveConverted.StartPoint.ToIntPoint());
                            subjectpath.Add(primitiveConverted.EndPoint.ToIntPoint());
                        }
                        else
                        {
                            subPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                            subPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                            subjectPath.Add(subPath);
                        }
                    }
                    if (primitive.GetType().IsEquivalentTo(new DrawingArc().GetType()))
                    {
                        var primitiveConverted = (DrawingArc)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        ;
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        subjectPath.Add(subPath);
                    }

                    if (primitive.GetType().IsEquivalentTo(CircleType))
                    {
                        var primitiveConverted = (DrawingCircle)primitive;
                        List<IntPoint> subPath = new List<IntPoint>();
                        foreach (Point2D point in primitiveConverted.ToPoints(-1))
                        {
                            subPath.Add(point.ToIntPoint());
                        }
                        subjectPath.Add(subPath);
                    }
                }

                if (isclosed)
                {
                    subjectPath.Add(subjectpath);
                }

            }

            clipper.AddPaths(subjectPath, PolyType.ptSubject, false);
            clipper.AddPaths(clipPath, PolyType.ptClip, true);

            // Under the even-odd fill, an area where two clip polygons overlap counts as outside,
            // so subject parts lying there are not kept.
            clipper.Execute(ClipType.ctIntersection, solution, PolyFillType.pftEvenOdd);


            var a = Clipper.OpenPathsFromPolyTree(solution); 

            results = new List<DrawingPrimitiveBase>();

           

            foreach (var cutedLines in a)
            {
                for(int i = 0; i < cutedLines.Count-1; i++)
                {
                    var line = new DrawingLine(new Point2D().FromIntPoint(cutedLines[i]), new Point2D().FromIntPoint(cutedLines[i + 1]));
                    results.Add(line);
                }
                var line2 = new DrawingLine(new Point2D().FromIntPoint(cutedLines[0]), new Point2D().FromIntPoint(cutedLines[cutedLines.Count - 1]));
            }



            return results;

        }
        public List<DrawingPrimitiveBase> Union(List<DrawingPrimitiveBase> clip, List<DrawingPrimitiveBase> subject)
        {
            // Merges two closed outlines. Each list is flattened into one point list, both lists
            // are added as subjects, and the union of their areas comes back as closed rings of
            // DrawingLine segments. Only exact DrawingLine and DrawingArc types are read, so
            // circles are ignored.
            Clipper clipper = new Clipper();
            PolyTree solution = new PolyTree();
            List<List<IntPoint>> clipped = new List<List<IntPoint>>();
            List<IntPoint> clipPath = new List<IntPoint>();
            List<IntPoint> subjectPath = new List<IntPoint>();
            Type type = new DrawingLine().GetType();
            Type ArcType = new DrawingArc().GetType();
            List<DrawingPrimitiveBase> results;
            /* cut clip to the path*/
            foreach (var primitive in clip)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    // Both endpoints of every line are added, so shared corners repeat;
                    // consecutive repeats make zero-length edges and do not change the enclosed
                    // area.
                    clipPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    clipPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                }
                if (primitive.GetType().IsEquivalentTo(ArcType))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        clipPath.Add(point.ToIntPoint());
                    }
                }

            }

            /* cut path to the clip*/
            foreach (var primitive in subject)
            {
                if (primitive.GetType().IsEquivalentTo(type))
                {
                    var primitiveConverted = (DrawingLine)primitive;
                    subjectPath.Add(primitiveConverted.StartPoint.ToIntPoint());
                    subjectPath.Add(primitiveConverted.EndPoint.ToIntPoint());
                }

                if (primitive.GetType().IsEquivalentTo(ArcType))
                {
                    var primitiveConverted = (DrawingArc)primitive;
                    foreach (Point2D point in primitiveConverted.ToPoints(-1))
                    {
                        subjectPath.Add(point.ToIntPoint());
                    }
                }
            }


            // Both outlines are passed as subjects with no clip path, and ctUnion merges all
            // subject polygons together.
            clipper.AddPath(subjectPath, PolyType.ptSubject, true);
            clipper.AddPath(clipPath, PolyType.ptSubject, true);

            // With the non-zero fill, an area covered by both outlines wound the same way stays
            // filled, so the overlap joins the union. Under even-odd it would become a hole.
            clipper.Execute(ClipType.ctUnion, solution, PolyFillType.pftNonZero);

            var a = Clipper.ClosedPathsFromPolyTree(solution);

            results = new List<DrawingPrimitiveBase>();



            foreach (var cutedLines in a)
            {
                for (int i = 0; i < cutedLines.Count - 1; i++)
                {
                    var line = new DrawingLine(new Point2D().FromIntPoint(cutedLines[i]), new Point2D().FromIntPoint(cutedLines[i + 1]));
                    results.Add(line);
                }

                // Each ring gets a closing edge from its first point to its last, so that segment
                // runs against the ring's direction.
                var line2 = new DrawingLine(new Point2D().FromIntPoint(cutedLines[0]), new Point2D().FromIntPoint(cutedLines[cutedLines.Count - 1]));
                results.Add(line2);

            }



            return results;

        }


    }
}
