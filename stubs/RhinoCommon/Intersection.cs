// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>The events of a curve intersection (here the points where they happen).</summary>
    public class CurveIntersections
    {
        private readonly List<Point3d> points;

        internal CurveIntersections(List<Point3d> points)
        {
            this.points = points;
        }

        public int Count => points.Count;
    }

    /// <summary>Intersections between meshes, lines, planes and curves.</summary>
    public static class Intersection
    {
        // Slack on barycentric coordinates so a ray through a shared edge still hits.
        private const double BaryEps = 1e-10;

        /// <summary>The nearest hit along the ray as a parameter (in direction lengths), or -1 when it misses.</summary>
        public static double MeshRay(Mesh mesh, Ray3d ray)
        {
            if (mesh == null)
            {
                return -1.0;
            }
            var tris = mesh.Triangles();
            double best = double.PositiveInfinity;
            if (HitsBox(mesh, ray.Position, ray.Direction, double.PositiveInfinity))
            {
                foreach (var t in tris)
                {
                    double h = RayTriangle(ray.Position, ray.Direction, t);
                    if (h >= 0 && h < best)
                    {
                        best = h;
                    }
                }
            }
            return double.IsPositiveInfinity(best) ? -1.0 : best;
        }

        /// <summary>Every point where the segment crosses a face, ordered from Line.From, with the faces hit.</summary>
        public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds)
        {
            var hits = new List<(double T, int Face)>();
            Vector3d d = line.To - line.From;
            if (mesh != null && HitsBox(mesh, line.From, d, 1.0))
            {
                foreach (var t in mesh.Triangles())
                {
                    double h = RayTriangle(line.From, d, t);
                    if (h >= 0 && h <= 1)
                    {
                        hits.Add((h, t.Face));
                    }
                }
            }
            // A crossing through a shared edge or a quad's diagonal is reported once.
            var points = new List<Point3d>();
            var faces = new List<int>();
            double merge = 1e-10 * (1.0 + d.Length);
            foreach (var hit in hits.OrderBy(h => h.T))
            {
                Point3d p = line.From + d * hit.T;
                if (points.Count == 0 || p.DistanceTo(points[points.Count - 1]) > merge)
                {
                    points.Add(p);
                    faces.Add(hit.Face);
                }
            }
            faceIds = faces.ToArray();
            return points.ToArray();
        }

        /// <summary>The section of the mesh by the plane, chained into polylines; null when the plane misses.</summary>
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
        {
            if (mesh == null)
            {
                return null;
            }
            // Points on the plane count as above it, so an edge lying in the plane is reported once, by the face below.
            var segments = new List<(Point3d A, Point3d B)>();
            Vector3d n = plane.ZAxis;
            foreach (var f in mesh.F.Where(mesh.InRange))
            {
                int[] c = f.Corners();
                var pts = new List<Point3d>();
                for (int k = 0; k < c.Length; k++)
                {
                    Point3d p = mesh.V[c[k]], q = mesh.V[c[(k + 1) % c.Length]];
                    double dp = (p - plane.Origin) * n, dq = (q - plane.Origin) * n;
                    if ((dp < 0) != (dq < 0))
                    {
                        pts.Add(dp < 0 ? Crossing(p, dp, q, dq) : Crossing(q, dq, p, dp));
                    }
                }
                for (int k = 0; k + 1 < pts.Count; k += 2)
                {
                    if (pts[k] != pts[k + 1])
                    {
                        segments.Add((pts[k], pts[k + 1]));
                    }
                }
            }

            var ends = new Dictionary<(double, double, double), List<int>>();
            foreach (var (s, i) in segments.Select((s, i) => (s, i)))
            {
                foreach (var p in new[] { s.A, s.B })
                {
                    var key = Mesh.Key(p);
                    if (!ends.TryGetValue(key, out var list))
                    {
                        ends[key] = list = new List<int>();
                    }
                    list.Add(i);
                }
            }
            // Open chains start at an end used by one segment; what is left afterwards forms closed loops.
            var used = new bool[segments.Count];
            var result = new List<Polyline>();
            for (int pass = 0; pass < 2; pass++)
            {
                for (int s = 0; s < segments.Count; s++)
                {
                    if (used[s])
                    {
                        continue;
                    }
                    Point3d start = segments[s].A;
                    if (pass == 0 && ends[Mesh.Key(start)].Count != 1)
                    {
                        start = segments[s].B;
                        if (ends[Mesh.Key(start)].Count != 1)
                        {
                            continue;
                        }
                    }
                    var polyline = new Polyline();
                    polyline.Add(start);
                    Point3d current = start;
                    for (int seg = s; seg >= 0; seg = ends[Mesh.Key(current)].Where(j => !used[j]).DefaultIfEmpty(-1).First())
                    {
                        used[seg] = true;
                        current = Mesh.Key(segments[seg].A) == Mesh.Key(current) ? segments[seg].B : segments[seg].A;
                        polyline.Add(current);
                    }
                    result.Add(polyline);
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>Places where a polyline curve meets itself: non-adjacent segments that touch, or adjacent ones that fold back.</summary>
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            if (curve == null || !curve.TryGetPolyline(out Polyline polyline))
            {
                return null;
            }
            var pts = new List<Point3d>();
            foreach (var p in polyline)
            {
                if (pts.Count == 0 || p.DistanceTo(pts[pts.Count - 1]) > tolerance)
                {
                    pts.Add(p);
                }
            }
            bool closed = pts.Count > 3 && pts[0].DistanceTo(pts[pts.Count - 1]) <= tolerance;
            if (closed)
            {
                pts[pts.Count - 1] = pts[0];
            }
            var segs = Enumerable.Range(0, Math.Max(0, pts.Count - 1)).Select(i => new Line(pts[i], pts[i + 1])).ToList();
            var events = new List<Point3d>();
            for (int i = 0; i < segs.Count; i++)
            {
                for (int j = i + 1; j < segs.Count; j++)
                {
                    bool next = j == i + 1, wrap = closed && i == 0 && j == segs.Count - 1;
                    if (next || wrap)
                    {
                        // Adjacent segments share a vertex; they only meet elsewhere if one folds back onto the other.
                        Line first = next ? segs[i] : segs[j], second = next ? segs[j] : segs[i];
                        if (Distance(first.From, second) <= tolerance || Distance(second.To, first) <= tolerance)
                        {
                            events.Add(second.From);
                        }
                    }
                    else if (LineLine(segs[i], segs[j], out double a, out _, tolerance, true))
                    {
                        events.Add(segs[i].PointAt(a));
                    }
                    else if (new[] { Distance(segs[i].From, segs[j]), Distance(segs[i].To, segs[j]),
                        Distance(segs[j].From, segs[i]), Distance(segs[j].To, segs[i]) }.Min() <= tolerance)
                    {
                        // Parallel segments that overlap or touch end to end.
                        events.Add(segs[i].From);
                    }
                }
            }
            return new CurveIntersections(events);
        }

        /// <summary>
        /// Closest-approach parameters of two lines (clamped to the segments when finiteSegments); true when the closest
        /// points are within tolerance, false for parallel or degenerate lines.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            a = 0;
            b = 0;
            Vector3d d1 = lineA.To - lineA.From, d2 = lineB.To - lineB.From, r = lineA.From - lineB.From;
            double aa = d1 * d1, ee = d2 * d2, bb = d1 * d2, cc = d1 * r, ff = d2 * r;
            double den = aa * ee - bb * bb;
            if (aa <= 0 || ee <= 0 || den <= 1e-12 * aa * ee)
            {
                return false;
            }
            a = (bb * ff - cc * ee) / den;
            b = (aa * ff - bb * cc) / den;
            if (finiteSegments)
            {
                a = Clamp01(a);
                b = (bb * a + ff) / ee;
                if (b < 0 || b > 1)
                {
                    b = Clamp01(b);
                    a = Clamp01((bb * b - cc) / aa);
                }
            }
            double gap = lineA.PointAt(a).DistanceTo(lineB.PointAt(b));
            return finiteSegments || tolerance > 0 ? gap <= tolerance : true;
        }

        private static double Clamp01(double t) => Math.Max(0.0, Math.Min(1.0, t));

        private static double Distance(Point3d p, Line segment)
        {
            Vector3d d = segment.To - segment.From;
            double len2 = d * d;
            double t = len2 > 0 ? Clamp01(((p - segment.From) * d) / len2) : 0;
            return p.DistanceTo(segment.PointAt(t));
        }

        /// <summary>The point where the edge from below (dBelow &lt; 0) to above crosses the plane.</summary>
        private static Point3d Crossing(Point3d below, double dBelow, Point3d above, double dAbove) =>
            dAbove == 0 ? above : below + (above - below) * (dBelow / (dBelow - dAbove));

        /// <summary>Möller–Trumbore: the ray parameter of the hit on the triangle (either side), or -1.</summary>
        private static double RayTriangle(Point3d origin, Vector3d dir, MeshTriangle t)
        {
            Vector3d e1 = t.B - t.A, e2 = t.C - t.A, p = Vector3d.CrossProduct(dir, e2);
            double det = e1 * p;
            if (Math.Abs(det) <= 1e-14 * e1.Length * e2.Length * dir.Length)
            {
                return -1.0;
            }
            Vector3d s = origin - t.A, q = Vector3d.CrossProduct(s, e1);
            double u = (s * p) / det, v = (dir * q) / det;
            if (u < -BaryEps || v < -BaryEps || u + v > 1 + BaryEps)
            {
                return -1.0;
            }
            double h = (e2 * q) / det;
            return h >= 0 ? h : -1.0;
        }

        /// <summary>Slab test of the ray origin + t·dir, t in [0, tMax], against the mesh's slightly padded box.</summary>
        private static bool HitsBox(Mesh mesh, Point3d origin, Vector3d dir, double tMax)
        {
            if (mesh.Triangles().Length == 0)
            {
                return false;
            }
            Point3d lo = mesh.BoxMin, hi = mesh.BoxMax;
            double pad = 1e-9 * (1.0 + lo.DistanceTo(hi) + Math.Abs(lo.X) + Math.Abs(lo.Y) + Math.Abs(lo.Z));
            double t0 = 0, t1 = tMax;
            double[] o = { origin.X, origin.Y, origin.Z }, d = { dir.X, dir.Y, dir.Z };
            double[] min = { lo.X - pad, lo.Y - pad, lo.Z - pad }, max = { hi.X + pad, hi.Y + pad, hi.Z + pad };
            for (int k = 0; k < 3; k++)
            {
                if (d[k] == 0)
                {
                    if (o[k] < min[k] || o[k] > max[k])
                    {
                        return false;
                    }
                    continue;
                }
                double a = (min[k] - o[k]) / d[k], b = (max[k] - o[k]) / d[k];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                if (t0 > t1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
