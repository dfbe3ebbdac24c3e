// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>An origin with three orthonormal axes; the default value (all zeros) marks an unset plane.</summary>
    public struct Plane : IEquatable<Plane>
    {
        /// <summary>X = unit(xDirection), Y = unit(yDirection made perpendicular to X), Z = X × Y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            Vector3d x = xDirection;
            x.Unitize();
            Vector3d y = yDirection - x * (yDirection * x);
            y.Unitize();
            XAxis = x;
            YAxis = y;
            ZAxis = Vector3d.CrossProduct(x, y);
        }

        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
            : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        /// <summary>Z = unit(normal); X is a horizontal direction perpendicular to it (world X when the normal is vertical).</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Vector3d z = normal;
            z.Unitize();
            Vector3d x = Math.Abs(z.X) < 1e-12 && Math.Abs(z.Y) < 1e-12 ? Vector3d.XAxis : new Vector3d(-z.Y, z.X, 0);
            x.Unitize();
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d Origin { get; set; }
        public double OriginX => Origin.X;
        public double OriginY => Origin.Y;
        public double OriginZ => Origin.Z;
        public Vector3d XAxis { get; private set; }
        public Vector3d YAxis { get; private set; }
        public Vector3d ZAxis { get; private set; }

        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        internal Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        /// <summary>The plane coordinates (u, v, w) of a point.</summary>
        internal Point3d ToLocal(Point3d point)
        {
            Vector3d d = point - Origin;
            return new Point3d(d * XAxis, d * YAxis, d * ZAxis);
        }

        public Point3d ClosestPoint(Point3d point) => point - ZAxis * ((point - Origin) * ZAxis);

        /// <summary>Rotates the axes about the given axis through the plane's origin, in place.</summary>
        public bool Rotate(double angleRadians, Vector3d axis)
        {
            Vector3d k = axis;
            if (!k.Unitize())
            {
                return false;
            }
            XAxis = RotateVector(XAxis, angleRadians, k);
            YAxis = RotateVector(YAxis, angleRadians, k);
            ZAxis = RotateVector(ZAxis, angleRadians, k);
            return true;
        }

        /// <summary>Rodrigues' rotation of v about the unit axis k.</summary>
        internal static Vector3d RotateVector(Vector3d v, double angle, Vector3d k)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return v * c + Vector3d.CrossProduct(k, v) * s + k * ((k * v) * (1 - c));
        }

        public static bool operator ==(Plane a, Plane b) => a.Equals(b);
        public static bool operator !=(Plane a, Plane b) => !a.Equals(b);

        public bool Equals(Plane other) =>
            Origin == other.Origin && XAxis == other.XAxis && YAxis == other.YAxis && ZAxis == other.ZAxis;
        public override bool Equals(object obj) => obj is Plane p && Equals(p);
        public override int GetHashCode() => Origin.GetHashCode() ^ (XAxis.GetHashCode() * 31) ^ (YAxis.GetHashCode() * 17);
        public override string ToString() => $"Origin={Origin} XAxis={XAxis} YAxis={YAxis} ZAxis={ZAxis}";
    }
}
