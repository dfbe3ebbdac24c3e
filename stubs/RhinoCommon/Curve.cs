// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Overlay.Snap;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Polygonize;

namespace Rhino.Geometry
{
    /// <summary>A curve; in this stand-in every curve is a chain of straight segments (LineCurve or PolylineCurve).</summary>
    public abstract class Curve : GeometryBase
    {
        /// <summary>A fresh copy of the curve's vertices.</summary>
        internal abstract Polyline Vertices();

        internal abstract void TransformVertices(Transform xform);

        public abstract Curve DuplicateCurve();

        /// <summary>Succeeds for line and polyline curves; the polyline is a copy.</summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = this is PolylineCurve || this is LineCurve ? Vertices() : null;
            return polyline != null;
        }

        /// <summary>The curve as a polyline curve; segments longer than maximumLength (when positive) are subdivided.</summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            Polyline source = Vertices();
            if (source.Count < 2)
            {
                return null;
            }
            var result = new Polyline(source.Count);
            result.Add(source[0]);
            for (int i = 1; i < source.Count; i++)
            {
                Point3d a = source[i - 1], b = source[i];
                int parts = maximumLength > 0 ? Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / maximumLength)) : 1;
                for (int k = 1; k <= parts; k++)
                {
                    result.Add(k == parts ? b : new Line(a, b).PointAt((double)k / parts));
                }
            }
            return new PolylineCurve(result);
        }

        /// <summary>At least four vertices and the ends coincide.</summary>
        public bool IsClosed
        {
            get
            {
                Polyline p = Vertices();
                return p.Count >= 4 && p.First.DistanceTo(p.Last) <= RhinoMath.ZeroTolerance;
            }
        }

        /// <summary>True when every vertex lies within RhinoMath.ZeroTolerance of one plane.</summary>
        public bool IsPlanar()
        {
            Polyline p = Vertices();
            if (p.Count == 0)
            {
                return false;
            }
            Point3d o = p[0];
            Point3d far = p.OrderByDescending(q => q.DistanceToSquared(o)).First();
            Vector3d axis = far - o;
            if (!axis.Unitize())
            {
                return true;
            }
            Vector3d best = new Vector3d(0, 0, 0);
            foreach (Point3d q in p)
            {
                Vector3d n = Vector3d.CrossProduct(axis, q - o);
                if (n.Length > best.Length)
                {
                    best = n;
                }
            }
            if (!best.Unitize())
            {
                return true;
            }
            return p.All(q => Math.Abs((q - o) * best) <= RhinoMath.ZeroTolerance);
        }

        /// <summary>Point-in-polygon test in the plane for a closed curve; Coincident within tolerance of an edge.</summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
            {
                return PointContainment.Unset;
            }
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            Point3d t = plane.ToLocal(testPoint);
            Point3d[] pts = Vertices().Select(plane.ToLocal).ToArray();
            bool inside = false;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
            {
                Point3d a = pts[j], b = pts[i];
                if (DistanceToSegment2d(t, a, b) <= tol)
                {
                    return PointContainment.Coincident;
                }
                if ((a.Y > t.Y) != (b.Y > t.Y) && t.X < a.X + (t.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        private static double DistanceToSegment2d(Point3d p, Point3d a, Point3d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double s = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2)) : 0;
            double ex = a.X + s * dx - p.X, ey = a.Y + s * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>Moves the curve's vertices by the transformation.</summary>
        public bool Transform(Transform xform)
        {
            TransformVertices(xform);
            return true;
        }

        /// <summary>A copy of the curve projected perpendicularly onto the plane.</summary>
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null)
            {
                return null;
            }
            Curve result = curve.DuplicateCurve();
            result.Transform(Rhino.Geometry.Transform.PlanarProjection(plane));
            return result;
        }

        /// <summary>
        /// The closed regions bounded by the curves in the plane: the curves are projected to the plane, noded on a
        /// tolerance grid (vertices within tolerance snapped together first) and polygonised by NetTopologySuite; with combineRegions, regions that touch merge.
        /// Each region gives its outer boundary (counter-clockwise in the plane) followed by its holes (clockwise).
        /// </summary>
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
        {
            if (curves == null)
            {
                return null;
            }
            try
            {
                var precision = tolerance > 0 ? new PrecisionModel(1.0 / tolerance) : new PrecisionModel();
                var factory = new GeometryFactory(precision);
                var lines = new List<NetTopologySuite.Geometries.Geometry>();
                foreach (Curve curve in curves)
                {
                    if (curve == null || !curve.IsValid)
                    {
                        continue;
                    }
                    Coordinate[] coords = curve.Vertices().Select(plane.ToLocal).Select(p => new Coordinate(p.X, p.Y)).ToArray();
                    if (coords.Length >= 2)
                    {
                        lines.Add(factory.CreateLineString(coords));
                    }
                }
                var regions = new List<Curve[]>();
                if (lines.Count > 0)
                {
                    NetTopologySuite.Geometries.Geometry all = factory.CreateGeometryCollection(lines.ToArray());
                    if (tolerance > 0)
                    {
                        all = GeometrySnapper.SnapToSelf(all, tolerance, false);
                    }
                    var noded = UnaryUnionNG.Union(all, precision);
                    var polygonizer = new Polygonizer();
                    polygonizer.Add(noded);
                    var faces = polygonizer.GetPolygons().ToList();
                    if (combineRegions && faces.Count > 0)
                    {
                        var union = UnaryUnionNG.Union(faces, precision);
                        faces = Enumerable.Range(0, union.NumGeometries).Select(union.GetGeometryN).ToList();
                    }
                    foreach (var polygon in faces.OfType<Polygon>().Where(p => !p.IsEmpty && p.Area > 0))
                    {
                        var boundary = new List<Curve> { RingToCurve(polygon.Shell, plane, true) };
                        boundary.AddRange(polygon.Holes.Select(h => RingToCurve(h, plane, false)));
                        regions.Add(boundary.ToArray());
                    }
                }
                return new CurveBooleanRegions(regions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Curve RingToCurve(LineString ring, Plane plane, bool counterClockwise)
        {
            Coordinate[] coords = ring.Coordinates;
            if (Orientation.IsCCW(coords) != counterClockwise)
            {
                Array.Reverse(coords);
            }
            return new PolylineCurve(new Polyline(coords.Select(c => plane.PointAt(c.X, c.Y))));
        }
    }

    /// <summary>A single straight segment as a curve.</summary>
    public class LineCurve : Curve
    {
        public LineCurve(Line line)
        {
            Line = line;
        }

        public Line Line { get; private set; }

        public override bool IsValid => Line.From.IsValid && Line.To.IsValid && Line.Length > RhinoMath.ZeroTolerance;

        public override Curve DuplicateCurve() => new LineCurve(Line);

        internal override Polyline Vertices() => new Polyline(new[] { Line.From, Line.To });

        internal override void TransformVertices(Transform xform) => Line = new Line(xform.Apply(Line.From), xform.Apply(Line.To));
    }

    /// <summary>A chain of straight segments through the polyline's points.</summary>
    public class PolylineCurve : Curve
    {
        private readonly Polyline points;

        public PolylineCurve(Polyline polyline)
        {
            points = polyline == null ? new Polyline() : new Polyline(polyline);
        }

        /// <summary>At least two valid vertices, and not all in one spot.</summary>
        public override bool IsValid =>
            points.Count >= 2 && points.All(p => p.IsValid) && points.Any(p => p.DistanceTo(points[0]) > RhinoMath.ZeroTolerance);

        public override Curve DuplicateCurve() => new PolylineCurve(points);

        internal override Polyline Vertices() => new Polyline(points);

        internal override void TransformVertices(Transform xform) => points.Transform(xform);
    }

    /// <summary>The regions found by Curve.CreateBooleanRegions; each region is bounded by one or more closed curves.</summary>
    public class CurveBooleanRegions
    {
        private readonly List<Curve[]> regions;

        internal CurveBooleanRegions(List<Curve[]> regions)
        {
            this.regions = regions;
        }

        public int RegionCount => regions.Count;

        public Curve[] RegionCurves(int regionIndex) => regions[regionIndex].Select(c => c.DuplicateCurve()).ToArray();
    }
}
