using System;
using System.Linq;

namespace ProdLib_Common
{
    // this class represents a 2D line segment 
    // it is not part of the occupancy definition 
    // but may be needed in cutting
    public class clsLine2D
    {
        /// <summary>
        /// Start and end are kept as given; the line never copies them, so callers sharing a point
        /// see each other's changes.
        /// </summary>
        private Point2D p_ptFrom; // start point
        private Point2D p_ptTo;   // end point
        /// <summary>
        /// Holds the last value worked out by getLength; it is rewritten on every call and never
        /// read back, so it is NaN until then.
        /// </summary>
        private double p_dLength = double.NaN;

        /// <summary>
        /// class constructor creates object from two points
        /// </summary>
        /// <param name="ptFrom">Point - start point</param>
        /// <param name="ptTo">Point - end point</param>
        public clsLine2D(Point2D ptFrom, Point2D ptTo)
        {
            p_ptFrom = ptFrom;
            p_ptTo = ptTo;
            p_dLength = double.NaN;
        }

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="oVector2d"></param>
        public clsLine2D(Vector2D oVector2d)
        {
            // The line runs from the origin to the vector tip, e.g. vector (3, 4) gives (0,0) to
            // (3,4), length 5.
            p_ptFrom = new Point2D(0.0, 0.0);
            p_ptTo = new Point2D(oVector2d.m_i, oVector2d.m_j);
        }

        /// <summary>
        /// returns the start point
        /// </summary>
        /// <returns>Point - start point</returns>
        public Point2D getStartPoint()
        {
            return p_ptFrom;
        }

        /// <summary>
        /// returns the end point
        /// </summary>
        /// <returns>Point - end point</returns>
        public Point2D getEndPoint()
        {
            return p_ptTo;
        }

        /// <summary>
        /// returns the point at half length
        /// </summary>
        /// <returns>Point</returns>
        public Point2D getMidPoint()
        {
            // Start plus half the difference, e.g. (2,2) to (6,10) gives (4,6).
            return new Point2D(p_ptFrom.x + (p_ptTo.x - p_ptFrom.x) / 2.0, p_ptFrom.y + (p_ptTo.y - p_ptFrom.y) / 2.0);
        }

        /// <summary>
        /// returns the reverted line
        /// </summary>
        /// <returns>clsLine2D</returns>
        public clsLine2D GetRevertedLine()
        {
            // Swaps the ends; it is a new line, but the two point objects are still shared with
            // this one.
            return new clsLine2D(p_ptTo, p_ptFrom);
        }

        /// <summary>
        /// returns the minimum X value
        /// </summary>
        /// <returns>double</returns>
        public double getMinX()
        {
            return Math.Min(p_ptFrom.x, p_ptTo.x);
        }

        /// <summary>
        /// returns the maximum X value
        /// </summary>
        /// <returns>double</returns>
        public double getMaxX()
        {
            return Math.Max(p_ptFrom.x, p_ptTo.x);
        }

        /// <summary>
        /// returns the minimum Y value
        /// </summary>
        /// <returns>double</returns>
        public double getMinY()
        {
            return Math.Min(p_ptFrom.y, p_ptTo.y);
        }

        /// <summary>
        /// returns the maximum Y value
        /// </summary>
        /// <returns>double</returns>
        public double getMaxY()
        {
            return Math.Max(p_ptFrom.y, p_ptTo.y);
        }

        /// <summary>
        /// returns the change in X (dx) value
        /// </summary>
        /// <returns>double</returns>
        public double getDx()
        {
            return p_ptTo.x - p_ptFrom.x;
        }

        /// <summary>
        /// returns the change in Y (dy) value
        /// </summary>
        /// <returns>double</returns>
        public double getDy()
        {
            return p_ptTo.y - p_ptFrom.y;
        }

        /// <summary>
        /// returns the length of the line
        /// </summary>
        /// <returns>double</returns>
        public double getLength()
        {
            // Worked out again on every call, so it stays right after the ends move. Example: dx
            // 3, dy 4 gives 5.
            p_dLength = Math.Sqrt(Math.Pow(getDx(), 2.0) + Math.Pow(getDy(), 2.0));
            return p_dLength;
        }

        /// <summary>
        /// returns the vector between the two points
        /// </summary>
        /// <returns>Point</returns>
        public Vector2D AsVector2D()
        {
            return p_ptTo - p_ptFrom;
        }

        /// <summary>
        /// returns the intersection point of the line segments
        /// </summary>
        /// <param name="oLine"></param>
        /// <param name="bAllowStartpoint"></param>
        /// <param name="bAllowEndpoint"></param>
        /// <returns>Point</returns>
        public Point2D getIntersectionWith(clsLine2D oLine, bool bAllowStartpoint, bool bAllowEndpoint)
        {
            eResult nResult = eResult.eNone;
            // Only a crossing inside both segments, under the endpoint flags, gives a point; rays
            // meeting outside the segments, parallel and coincident lines all give null.
            Point2D oPoint = this.getIntersectionWith(oLine, ref nResult, bAllowStartpoint, bAllowEndpoint);
            if (nResult == eResult.eLinesCrossing)
            {
                return oPoint;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// returns the intersection point of the line segments
        /// </summary>
        /// <param name="oLine"></param>
        /// <returns>Point</returns>
        public Point2D getIntersectionPointOnRay(clsLine2D oLine)
        {
            eResult nResult = eResult.eNone;
            Point2D oPoint = getIntersectionWith(oLine, ref nResult, true, true);

            // Unlike getIntersectionWith, a meeting of the infinite lines outside the segments
            // still returns its point here; only parallel or coincident lines give null.
            switch (nResult)
            {
                case eResult.eCoincident:
                    return null;

                case eResult.eLinesCrossing:
                    return oPoint;

                case eResult.eNone:
                    return null;

                case eResult.eParaller:
                    return null;

                case eResult.eRaysCrossing:
                    return oPoint;
            }
            // Only reached for a result value not listed above.
            return oPoint;
        }

        /// <summary>
        /// returns if the lines are parallel
        /// </summary>
        /// <param name="oLine"></param>
        /// <returns>eResult</returns>
        public eResult isParallelTo(clsLine2D oLine)
        {
            double x1 = p_ptFrom.x;
            double y1 = p_ptFrom.y;
            double x2 = p_ptTo.x;
            double y2 = p_ptTo.y;

            double x3 = oLine.p_ptFrom.x;
            double y3 = oLine.p_ptFrom.y;
            double x4 = oLine.p_ptTo.x;
            double y4 = oLine.p_ptTo.y;

            // denom is the 2D cross product of the two directions; it is zero exactly when they
            // are parallel. numa and numb are the cross products of each direction with the offset
            // between the start points.
            double denom = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            double numa = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double numb = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
            eResult nResult = eResult.eNone;
            // see if its parallel
            if (denom == 0.0)
            {
                // With a zero denom, zero numerators mean both lines lie on one infinite line,
                // even if the segments do not overlap.
                if (numa == 0 && numb == 0)
                {
                    nResult = eResult.eCoincident;
                }
                else
                {
                    nResult = eResult.eParaller;
                }
            }
            return nResult;
        }

        /// <summary>
        /// returns if the lines are coincident
        /// </summary>
        /// <param name="oLine"></param>
        /// <returns>bool</returns>
        public bool isCoincidentTo(clsLine2D oLine)
        {
            double x1 = p_ptFrom.x;
            double y1 = p_ptFrom.y;
            double x2 = p_ptTo.x;
            double y2 = p_ptTo.y;

            double x3 = oLine.p_ptFrom.x;
            double y3 = oLine.p_ptFrom.y;
            double x4 = oLine.p_ptTo.x;
            double y4 = oLine.p_ptTo.y;

            double denom = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            double numa = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double numb = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
            // see if its parallel

            if (denom == 0)
            {
                if (numa == 0 && numb == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// returns the intersection point within the line segments
        /// </summary>
        /// <param name="oLine"></param>
        /// <param name="nResult"></param>
        /// <param name="bAllowStartPoint"></param>
        /// <param name="bAllowEndPoint"></param>
        /// <returns>Point</returns>
        private Point2D getIntersectionWith(clsLine2D oLine, ref eResult nResult, bool bAllowStartPoint, bool bAllowEndPoint)
        {
            double x1 = p_ptFrom.x;
            double y1 = p_ptFrom.y;
            double x2 = p_ptTo.x;
            double y2 = p_ptTo.y;

            double x3 = oLine.p_ptFrom.x;
            double y3 = oLine.p_ptFrom.y;
            double x4 = oLine.p_ptTo.x;
            double y4 = oLine.p_ptTo.y;

            // ua and ub below are the parameters along this line and oLine, where 0 is the start
            // and 1 is the end. Example: (0,0)-(2,0) against (1,-1)-(1,1) gives denom 4, numa 2,
            // numb 2, so ua = ub = 0.5.
            double denom = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            double numa = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double numb = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            // see if its paraller
            if (denom == 0.0)
            {
                if (numa == 0 && numb == 0)
                {
                    nResult = eResult.eCoincident;
                }
                else
                {
                    nResult = eResult.eParaller;
                }
                // No single point exists for parallel or coincident lines, so null is returned
                // whatever the flags are.
                return null;
            }
            else
            {
                // Set before the range tests so that a crossing outside either segment is still
                // reported as eRaysCrossing.
                nResult = eResult.eRaysCrossing;
            }


            double ua = numa / denom;
            double ub = numb / denom;

            if (bAllowStartPoint)
            {
                if (bAllowEndPoint)
                {
                    if (ua >= 0.0 && ua <= 1.0 && ub >= 0.0 && ub <= 1.0)
                    {
                        nResult = eResult.eLinesCrossing;
                    }
                }
                else
                {
                    // Start allowed, end not: the half-open range [0,1) on both segments leaves
                    // out a touch at either end point.
                    if (ua >= 0.0 && ua < 1.0 && ub >= 0.0 && ub < 1.0)
                    {
                        nResult = eResult.eLinesCrossing;
                    }
                }
            }
            else
            {
                if (bAllowEndPoint)
                {
                    // End allowed, start not: the range (0,1] on both segments.
                    if (ua > 0.0 && ua <= 1.0 && ub > 0.0 && ub <= 1.0)
                    {
                        nResult = eResult.eLinesCrossing;
                    }
                }
                else
                {
                    // With neither flag set, the open range (0,1) on both segments leaves out a
                    // touch at either end point.
                    if (ua > 0.0 && ua < 1.0 && ub > 0.0 && ub < 1.0)
                    {
                        nResult = eResult.eLinesCrossing;
                    }
                }
            }
            // The point is always built from ua on this line, even when the result is only
            // eRaysCrossing.
            double x = x1 + ua * (x2 - x1);
            double y = y1 + ua * (y2 - y1);
            return new Point2D(x, y);

        }

        /// <summary>
        /// returns the intersection point within the line segments
        /// </summary>
        /// <param name="oLine"></param>
        /// <param name="nResult1"></param>
        /// <param name="nResult2"></param>
        /// <param name="bAllowStartPoint"></param>
        /// <param name="bAllowEndPoint"></param>
        /// <returns>Point</returns>
        public Point2D getIntersectionWith2(clsLine2D oLine, ref eResult nResult1, ref eResult nResult2, bool bAllowStartPoint, bool bAllowEndPoint)
        {
            double x1 = p_ptFrom.m_x;
            double y1 = p_ptFrom.m_y;
            double x2 = p_ptTo.m_x;
            double y2 = p_ptTo.m_y;

            double x3 = oLine.p_ptFrom.m_x;
            double y3 = oLine.p_ptFrom.m_y;
            double x4 = oLine.p_ptTo.m_x;
            double y4 = oLine.p_ptTo.m_y;

            double denom = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            double numa = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double numb = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            // see if its paraller
            if (denom == 0.0)
            {
                if (numa == 0 && numb == 0)
                {
                    nResult1 = eResult.eCoincident;
                    nResult2 = eResult.eCoincident;
                }
                else
                {
                    nResult1 = eResult.eParaller;
                    nResult2 = eResult.eParaller;
                }
                return null;
            }
            else
            {
                nResult1 = eResult.eRaysCrossing;
                nResult2 = eResult.eRaysCrossing;
            }

            // Same parameters as the private version, but each segment is judged on its own.
            // nResult1 is eLinesCrossing when the point lies on this line and nResult2 when it
            // lies on oLine.
            double ua = numa / denom;
            double ub = numb / denom;

            if (bAllowStartPoint)
            {
                if (bAllowEndPoint)
                {
                    if (ua >= 0.0 && ua <= 1.0)
                    {
                        nResult1 = eResult.eLinesCrossing;
                    }
                    if (ub >= 0.0 && ub <= 1.0)
                    {
                        nResult2 = eResult.eLinesCrossing;
                    }
                }
                else
                {
                    if (ua >= 0.0 && ua < 1.0)
                    {
                        nResult1 = eResult.eLinesCrossing;
                    }
                    if (ub >= 0.0 && ub < 1.0)
                    {
                        nResult2 = eResult.eLinesCrossing;
                    }
                }
            }
            else
            {
                if (bAllowEndPoint)
                {
                    if (ua > 0.0 && ua <= 1.0)
                    {
                        nResult1 = eResult.eLinesCrossing;
                    }

                    if (ub > 0.0 && ub <= 1.0)
                    {
                        nResult2 = eResult.eLinesCrossing;
                    }
                }
                else
                {
                    // Neither flag set: the open range (0,1) on each segment, so no end point
                    // counts.
                    if (ua > 0.0 && ua < 1.0)
                    {
                        nResult1 = eResult.eLinesCrossing;
                    }
                    if (ub > 0.0 && ub < 1.0)
                    {
                        nResult2 = eResult.eLinesCrossing;
                    }
                }
            }
            // The point comes from ua on this line and is returned even when neither segment holds
            // it.
            double x = x1 + ua * (x2 - x1);
            double y = y1 + ua * (y2 - y1);
            return new Point2D(x, y);
        }

        /// <summary>
        /// operator overload - line + vector
        /// </summary>
        /// <param name="oLine"></param>
        /// <param name="oVect"></param>
        /// <returns>clsLine2D</returns>
        public static clsLine2D operator +(clsLine2D oLine, Vector2D oVect)
        {
            // Only the end point moves; the start is kept, so the line changes direction and
            // length rather than being shifted.
            return new clsLine2D(oLine.p_ptFrom, new Point2D(oLine.p_ptTo.m_x + oVect.m_i, oLine.p_ptTo.m_y + oVect.m_j));
        }

        /// <summary>
        /// enumerator for result of line crossing
        /// </summary>
        public enum eResult { eNone, eParaller, eCoincident, eLinesCrossing, eRaysCrossing }
    }
}     
