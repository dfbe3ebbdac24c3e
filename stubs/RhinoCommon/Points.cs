// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>A point in two dimensions.</summary>
    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public double DistanceTo(Point2d other)
        {
            double dx = other.X - X, dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public bool Equals(Point2d other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => (X + 0.0).GetHashCode() ^ ((Y + 0.0).GetHashCode() * 397);
        public override string ToString() => $"{X},{Y}";
    }

    /// <summary>A direction in two dimensions.</summary>
    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>Scales to length 1; false (and unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            double len = Math.Sqrt(X * X + Y * Y);
            if (!(len > 0.0) || double.IsInfinity(len))
            {
                return false;
            }
            X /= len;
            Y /= len;
            return true;
        }

        public override string ToString() => $"{X},{Y}";
    }

    /// <summary>A point in three dimensions.</summary>
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public static Point3d FromPoint3f(Point3f point) => new Point3d(point.X, point.Y, point.Z);

        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));

        public double DistanceToSquared(Point3d other)
        {
            double dx = other.X - X, dy = other.Y - Y, dz = other.Z - Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => (X + 0.0).GetHashCode() ^ ((Y + 0.0).GetHashCode() * 397) ^ ((Z + 0.0).GetHashCode() * 7919);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    /// <summary>A direction in three dimensions.</summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        /// <summary>
        /// RhinoCommon computes Length by first scaling the components by the largest of them, so
        /// it stays finite for huge components. This stub squares them directly, so a component
        /// near 1e200 gives an infinite Length here. Unitize below then returns false for such a
        /// vector, where the library would unitize it.
        /// </summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales to length 1; false (and unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (!(len > 0.0) || double.IsInfinity(len) || !IsValid)
            {
                return false;
            }
            X /= len;
            Y /= len;
            Z /= len;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => (X + 0.0).GetHashCode() ^ ((Y + 0.0).GetHashCode() * 397) ^ ((Z + 0.0).GetHashCode() * 7919);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    /// <summary>A single-precision point, as stored in mesh vertex lists.</summary>
    public struct Point3f
    {
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public override string ToString() => $"{X},{Y},{Z}";
    }

    /// <summary>A single-precision vector, as stored in mesh normal lists.</summary>
    public struct Vector3f
    {
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public override string ToString() => $"{X},{Y},{Z}";
    }
}
