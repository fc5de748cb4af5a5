using System;
using System.Linq;

namespace ProdLib_Common
{
    public class clsLine3D
    {
        private clsPoint3D p_ptFrom; // start point
        private clsPoint3D p_ptTo;   // end point

        /// <summary>
        /// class constructor creates object from two points
        /// </summary>
        /// <param name="ptFrom">Point - start point</param>
        /// <param name="ptTo">Point - end point</param>
        public clsLine3D(clsPoint3D ptFrom, clsPoint3D ptTo)
        {
            p_ptFrom = ptFrom;
            p_ptTo = ptTo;
        }

        public clsPoint3D StartPoint
        {
            get { return p_ptFrom; } 
            set { p_ptFrom = value; }
        }

        public clsPoint3D EndPoint
        {
            get { return p_ptTo; }
            set { p_ptTo = value; }
        }

        public clsPoint3D getStartPoint()
        {
            return p_ptFrom;
        }

        /// <summary>
        /// returns the end point
        /// </summary>
        /// <returns>Point - end point</returns>
        public clsPoint3D getEndPoint()
        {
            return p_ptTo;
        }

        /// <summary>
        /// Average of the two ends, e.g. (0,0,0) and (2,4,6) give (1,2,3).
        /// </summary>
        public clsPoint3D getMidPoint()
        {
            return new clsPoint3D((p_ptFrom.x + p_ptTo.x) / 2.0, (p_ptFrom.y + p_ptTo.y) / 2.0, (p_ptFrom.z + p_ptTo.z) / 2.0);
        }

        /// <summary>
        /// Not normalised: its length equals Length(), and it points from start to end.
        /// </summary>
        public Vector3D GetDirectionVector()
        {
            return new Vector3D(p_ptTo.x - p_ptFrom.x, p_ptTo.y - p_ptFrom.y, p_ptTo.z - p_ptFrom.z);
        }

        public double Length()
        {
            return Math.Sqrt(Math.Pow(p_ptTo.x - p_ptFrom.x,2.0) + Math.Pow(p_ptTo.y - p_ptFrom.y, 2.0) + Math.Pow(p_ptTo.z - p_ptFrom.z, 2.0));
        }

        // Calculate the line segment PaPb that is the shortest route between
        // two lines P1P2 and P3P4. Calculate also the values of mua and mub where
        // Pa = P1 + mua (P2 - P1)
        // Pb = P3 + mub (P4 - P3)

        /// <summary>
        /// finds the intersection of two lines
        /// </summary>
        /// <param name="oLine1">clsLine3D</param>
        /// <param name="oLine2">clsLine3D</param>
        /// <param name="oLineBetween">clsLine3D - shortest line between the two lines</param>
        /// <param name="mua">double</param>
        /// <param name="mub">double</param>
        /// <returns>bool - true if the lines intersect</returns>
        public static bool LineLineIntersect(clsLine3D oLine1, clsLine3D oLine2, ref clsLine3D oLineBetween, ref double mua, ref double mub)
        {
            // Paul Bourke's closest-points method: Pa = P1 + mua*(P2-P1) and Pb = P3 + mub*(P4-P3)
            // are the closest pair on the infinite lines.
            Vector3D p1 = oLine1.StartPoint.AsVector3D();
            Vector3D p2 = oLine1.EndPoint.AsVector3D();
            Vector3D p3 = oLine2.StartPoint.AsVector3D();
            Vector3D p4 = oLine2.EndPoint.AsVector3D();
            Vector3D p13 = new Vector3D();
            Vector3D p43 = new Vector3D();
            Vector3D p21 = new Vector3D();
            double d1343 = 0.0d;
            double d4321 = 0.0d;
            double d1321 = 0.0d;
            double d4343 = 0.0d;
            double d2121 = 0.0d;
            double denom = 0.0d;

            p13.m_i = p1.m_i - p3.m_i;
            p13.m_j = p1.m_j - p3.m_j;
            p13.m_k = p1.m_k - p3.m_k;

            p43.m_i = p4.m_i - p3.m_i;
            p43.m_j = p4.m_j - p3.m_j;
            p43.m_k = p4.m_k - p3.m_k;

            // segment has no length
            if (Math.Abs(p43.i) < double.Epsilon & Math.Abs(p43.j) < double.Epsilon & Math.Abs(p43.k) < double.Epsilon)
            {
                return false;
            }

            p21.m_i = p2.m_i - p1.m_i;
            p21.m_j = p2.m_j - p1.m_j;
            p21.m_k = p2.m_k - p1.m_k;

            // segment has no length
            if (Math.Abs(p21.i) < double.Epsilon & Math.Abs(p21.j) < double.Epsilon & Math.Abs(p21.k) < double.Epsilon)
            {
                return false;
            }
            d1343 = p13.m_i * p43.m_i + p13.m_j * p43.m_j + p13.m_k * p43.m_k;
            d4321 = p43.m_i * p21.m_i + p43.m_j * p21.m_j + p43.m_k * p21.m_k;
            d1321 = p13.m_i * p21.m_i + p13.m_j * p21.m_j + p13.m_k * p21.m_k;
            d4343 = p43.m_i * p43.m_i + p43.m_j * p43.m_j + p43.m_k * p43.m_k;
            d2121 = p21.m_i * p21.m_i + p21.m_j * p21.m_j + p21.m_k * p21.m_k;
            // This is |p21|^2 * |p43|^2 - (p21 · p43)^2, which is zero for parallel lines.
            // Example: unit x and unit y directions give 1*1 - 0 = 1.
            denom = d2121 * d4343 - d4321 * d4321;                                      // Length-squared of segments squared, minus.
            // lines are parallel
            if (Math.Abs(denom) <= 16.0 * Math.Pow(2.0, -52) * d2121 * d4343)
            {
                // On an early false return, mua, mub and oLineBetween are left as the caller
                // passed them.
                return false;
            }

            double numer = d1343 * d4321 - d1321 * d4343;

            // mua and mub are not clamped to [0,1], so Pa and Pb can fall outside the segments.
            mua = numer / denom;
            mub = (d1343 + d4321 * (mua)) / d4343;
            Vector3D pa = new Vector3D();
            Vector3D pb = new Vector3D();

            pa.m_i = p1.m_i + mua * p21.m_i;
            pa.m_j = p1.m_j + mua * p21.m_j;
            pa.m_k = p1.m_k + mua * p21.m_k;

            pb.m_i = p3.m_i + mub * p43.m_i;
            pb.m_j = p3.m_j + mub * p43.m_j;
            pb.m_k = p3.m_k + mub * p43.m_k;

            //store the line as points
            oLineBetween = new clsLine3D(pa.AsPoint3D(), pb.AsPoint3D());


            // True means a closest pair was found, not that the lines meet; a meeting shows as Pa
            // equal to Pb, that is, oLineBetween with zero length.
            return true;
        }
    }
}
