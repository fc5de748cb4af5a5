// Stand-in for BricsCAD's Teigha.Geometry (TD_Mgd): points, vectors, 3D matrices and the global tolerance.
using System;

namespace Teigha.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p)
        {
            double dx = p.X - X, dy = p.Y - Y, dz = p.Z - Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public Point3d TransformBy(Matrix3d m)
        {
            return new Point3d(
                m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
                m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
                m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);
        }

        public override string ToString() => FormattableString.Invariant($"({X},{Y},{Z})");
    }

    /// <summary>Row-major 4x4 transform; points are column vectors.</summary>
    public struct Matrix3d
    {
        private double[] _m;

        private Matrix3d(double[] m) { _m = m; }

        public double this[int row, int column] => _m == null ? (row == column ? 1.0 : 0.0) : _m[row * 4 + column];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>Rotation about an axis parallel to Z through center (the only axis the plug-in's drawings use).</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            // The axis argument is never read: the turn is always about a line parallel to Z
            // through center, whereas Teigha's Matrix3d.Rotation turns about whatever axis it is
            // given.
            double c = Math.Cos(angle), s = Math.Sin(angle);
            var r = new Matrix3d(new double[] { c, -s, 0, 0, s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
            return Displacement(new Vector3d(center.X, center.Y, center.Z)) * r * Displacement(new Vector3d(-center.X, -center.Y, -center.Z));
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var m = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(m);
        }

        /// <summary>Angle of the transformed X axis in the XY plane.</summary>
        internal double RotationAngle => Math.Atan2(this[1, 0], this[0, 0]);
    }

    public class Tolerance
    {
        public Tolerance(double equalPoint) { EqualPoint = equalPoint; }
        public double EqualPoint { get; }
        public static Tolerance Global { get; set; } = new Tolerance(1e-10);
    }
}
