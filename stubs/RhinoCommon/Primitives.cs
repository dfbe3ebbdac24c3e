// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>Where a point lies relative to a closed curve.</summary>
    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    /// <summary>A parameter domain from T0 to T1 (T0 may exceed T1).</summary>
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        internal double T0 { get; }
        internal double T1 { get; }
        internal double Length => T1 - T0;

        public double Mid => 0.5 * (T0 + T1);

        public double ParameterAt(double normalizedParameter) =>
            (1.0 - normalizedParameter) * T0 + normalizedParameter * T1;

        public override string ToString() => $"{T0} To {T1}";
    }

    /// <summary>An axis-aligned box; Empty has Min above Max and is invalid.</summary>
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public Point3d Min { get; private set; }
        public Point3d Max { get; private set; }

        internal bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        /// <summary>Grows the box to hold the point (an invalid box becomes the point).</summary>
        internal void Union(Point3d p)
        {
            if (!IsValid)
            {
                Min = p;
                Max = p;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public override string ToString() => $"{Min} - {Max}";
    }

    /// <summary>A straight segment from From to To.</summary>
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;

        public Point3d PointAt(double t) => From + (To - From) * t;

        public override string ToString() => $"{From} - {To}";
    }

    /// <summary>A half-line from Position along Direction.</summary>
    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }

    /// <summary>A circle centred on a plane's origin, lying in that plane.</summary>
    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        internal Plane Plane { get; }
        internal double Radius { get; }

        internal Point3d PointAt(double angleRadians) =>
            Plane.PointAt(Radius * Math.Cos(angleRadians), Radius * Math.Sin(angleRadians));
    }

    /// <summary>A rectangle on a plane, spanning the X and Y intervals in plane coordinates.</summary>
    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y)
        {
            Plane = plane;
            X = x;
            Y = y;
        }

        public Plane Plane { get; private set; }
        internal Interval X { get; private set; }
        internal Interval Y { get; private set; }

        public double Width => X.Length;
        public double Height => Y.Length;

        /// <summary>Normalised parameters: (0,0) is X.T0/Y.T0, (1,1) is X.T1/Y.T1.</summary>
        public Point3d PointAt(double x, double y) => Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y));

        /// <summary>0 = (X.T0, Y.T0), 1 = (X.T1, Y.T0), 2 = (X.T1, Y.T1), 3 = (X.T0, Y.T1).</summary>
        public Point3d Corner(int index)
        {
            switch (index)
            {
                case 0: return Plane.PointAt(X.T0, Y.T0);
                case 1: return Plane.PointAt(X.T1, Y.T0);
                case 2: return Plane.PointAt(X.T1, Y.T1);
                case 3: return Plane.PointAt(X.T0, Y.T1);
                default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>Moves the plane origin to (the projection of) a point; the intervals shift so the rectangle stays put.</summary>
        public void RecenterPlane(Point3d origin)
        {
            Point3d local = Plane.ToLocal(origin);
            Plane p = Plane;
            p.Origin = Plane.PointAt(local.X, local.Y);
            Plane = p;
            X = new Interval(X.T0 - local.X, X.T1 - local.X);
            Y = new Interval(Y.T0 - local.Y, Y.T1 - local.Y);
        }

        public override string ToString() => $"{Width} x {Height}";
    }
}
