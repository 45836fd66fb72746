// Stand-in for the CAD host's API: points, vectors, 3D transformation matrices and extents boxes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Teigha.Geometry
{
    public readonly struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public override string ToString()
        {
            return Point3d.Format(X, Y);
        }
    }

    public readonly struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        internal static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal Vector3d Unit()
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            return new Vector3d(X / length, Y / length, Z / length);
        }
    }

    public readonly struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static readonly Point3d Origin = new Point3d(0, 0, 0);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override string ToString()
        {
            return Format(X, Y, Z);
        }

        /// <summary>
        /// Rounds to two places; adding 0.0 turns a rounded -0 into 0.
        /// </summary>
        internal static string Format(params double[] values)
        {
            // The host prints coordinates unrounded; this rounding is the stub's own.
            return "(" + string.Join(",", values.Select(v => (Math.Round(v, 2) + 0.0).ToString(CultureInfo.InvariantCulture))) + ")";
        }
    }

    /// <summary>
    /// A 4×4 affine matrix, row by row, that maps column vectors.
    /// </summary>
    public readonly struct Matrix3d
    {
        readonly double[] m;

        Matrix3d(double[] m)
        {
            this.m = m;
        }

        static Matrix3d FromAxes(Vector3d x, Vector3d y, Vector3d z, Vector3d origin)
        {
            return new Matrix3d(new[] { x.X, y.X, z.X, origin.X,
                                        x.Y, y.Y, z.Y, origin.Y,
                                        x.Z, y.Z, z.Z, origin.Z,
                                        0, 0, 0, 1 });
        }

        static readonly Vector3d XAxis = new Vector3d(1, 0, 0);
        static readonly Vector3d YAxis = new Vector3d(0, 1, 0);
        static readonly Vector3d ZAxis = new Vector3d(0, 0, 1);

        public static Matrix3d Displacement(Vector3d vector)
        {
            return FromAxes(XAxis, YAxis, ZAxis, vector);
        }

        /// <summary>
        /// The plane's own axes by the arbitrary axis rule: its X axis is world Y (or, for a
        /// normal far from world Z, world Z) crossed with the normal.
        /// </summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d n = normal.Unit();
            bool nearZ = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64;
            Vector3d x = Vector3d.Cross(nearZ ? YAxis : ZAxis, n).Unit();
            return FromAxes(x, Vector3d.Cross(n, x), n, new Vector3d(0, 0, 0));
        }

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.Unit();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix3d turn = new Matrix3d(new[] {
                c + u.X * u.X * t, u.X * u.Y * t - u.Z * s, u.X * u.Z * t + u.Y * s, 0,
                u.Y * u.X * t + u.Z * s, c + u.Y * u.Y * t, u.Y * u.Z * t - u.X * s, 0,
                u.Z * u.X * t - u.Y * s, u.Z * u.Y * t + u.X * s, c + u.Z * u.Z * t, 0,
                0, 0, 0, 1 });
            return Displacement(center - Point3d.Origin) * turn * Displacement(Point3d.Origin - center);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a.m[i * 4 + k] * b.m[k * 4 + j];
            return new Matrix3d(r);
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public Matrix3d Inverse()
        {
            double[] a = (double[])m.Clone();
            double[] r = Displacement(new Vector3d(0, 0, 0)).m;
            for (int col = 0; col < 4; col++)
            {
                int pivot = Enumerable.Range(col, 4 - col).OrderByDescending(row => Math.Abs(a[row * 4 + col])).First();
                if (a[pivot * 4 + col] == 0)
                    throw new InvalidOperationException("The matrix is singular.");
                for (int k = 0; k < 4; k++)
                {
                    (a[col * 4 + k], a[pivot * 4 + k]) = (a[pivot * 4 + k], a[col * 4 + k]);
                    (r[col * 4 + k], r[pivot * 4 + k]) = (r[pivot * 4 + k], r[col * 4 + k]);
                }
                double p = a[col * 4 + col];
                for (int k = 0; k < 4; k++)
                {
                    a[col * 4 + k] /= p;
                    r[col * 4 + k] /= p;
                }
                for (int row = 0; row < 4; row++)
                {
                    double f = a[row * 4 + col];
                    if (row == col || f == 0)
                        continue;
                    for (int k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        r[row * 4 + k] -= f * r[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(r);
        }

        internal Point3d Apply(Point3d p)
        {
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3],
                               m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7],
                               m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        /// <summary>
        /// The box of the points; no points have no box, and it throws.
        /// </summary>
        internal static Extents3d Of(IEnumerable<Point3d> points)
        {
            List<Point3d> p = points.ToList();
            return new Extents3d(new Point3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)),
                                 new Point3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z)));
        }

        /// <summary>
        /// Becomes the box of the eight transformed corners.
        /// </summary>
        public void TransformBy(Matrix3d transform)
        {
            Point3d a = MinPoint, b = MaxPoint;
            this = Of(from x in new[] { a.X, b.X }
                      from y in new[] { a.Y, b.Y }
                      from z in new[] { a.Z, b.Z }
                      select transform.Apply(new Point3d(x, y, z)));
        }

        internal Point3d Center => new Point3d((MinPoint.X + MaxPoint.X) / 2, (MinPoint.Y + MaxPoint.Y) / 2, (MinPoint.Z + MaxPoint.Z) / 2);

        internal bool Holds(double x, double y)
        {
            return x >= MinPoint.X && x <= MaxPoint.X && y >= MinPoint.Y && y <= MaxPoint.Y;
        }
    }
}
