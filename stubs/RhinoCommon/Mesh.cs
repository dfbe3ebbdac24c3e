// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A mesh of triangles and quads; vertices are kept in double precision.</summary>
    public class Mesh : GeometryBase
    {
        /// <summary>
        /// Positions are kept as doubles, whereas RhinoCommon stores mesh vertices in single
        /// precision unless double-precision vertices are in use, so exact-position tests such as
        /// Key, TopologyVertexIds and Weld compare unrounded values here.
        /// </summary>
        internal readonly List<Point3d> V = new List<Point3d>();
        internal readonly List<MeshFace> F = new List<MeshFace>();
        internal readonly List<Vector3f> VN = new List<Vector3f>();
        // Bumped by every edit, so cached face normals and triangles know they are stale.
        internal int Version;
        private int cacheVersion = -1;
        private MeshTriangle[] triangles;
        internal Point3d BoxMin, BoxMax;

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);

        /// <summary>True when there are vertices and faces, every face index is in range and every vertex is valid.</summary>
        public override bool IsValid => V.Count > 0 && F.Count > 0 && F.All(InRange) && V.All(p => p.IsValid);

        /// <summary>True when every topology edge is shared by exactly two faces.</summary>
        public bool IsClosed => F.Count > 0 && EdgeFaces(TopologyVertexIds()).All(e => e.Faces.Count == 2);

        public Mesh DuplicateMesh()
        {
            var copy = new Mesh();
            copy.Append(this);
            return copy;
        }

        /// <summary>Appends the other mesh's vertices and faces; null is ignored.</summary>
        public void Append(Mesh other)
        {
            if (other == null)
            {
                return;
            }
            int offset = V.Count, faceCount = other.F.Count;
            bool normals = VN.Count == V.Count && other.VN.Count == other.V.Count;
            var otherNormals = other.VN.ToList();
            V.AddRange(other.V.ToList());
            if (normals)
            {
                VN.AddRange(otherNormals);
            }
            else
            {
                VN.Clear();
            }
            for (int i = 0; i < faceCount; i++)
            {
                var f = other.F[i];
                F.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
            }
            Version++;
        }

        /// <summary>Removes faces with bad indices and vertices no face uses, renumbering the rest.</summary>
        public bool Compact()
        {
            F.RemoveAll(f => !InRange(f));
            var used = new bool[V.Count];
            foreach (var f in F)
            {
                foreach (int v in f.Corners())
                {
                    used[v] = true;
                }
            }
            var map = new int[V.Count];
            int n = 0;
            for (int i = 0; i < map.Length; i++)
            {
                map[i] = used[i] ? n++ : -1;
            }
            Remap(map, n);
            return true;
        }

        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            if (faceOrientation)
            {
                for (int i = 0; i < F.Count; i++)
                {
                    F[i] = F[i].Reversed();
                }
                Version++;
            }
            if (vertexNormals)
            {
                for (int i = 0; i < VN.Count; i++)
                {
                    VN[i] = new Vector3f(-VN[i].X, -VN[i].Y, -VN[i].Z);
                }
            }
            if (faceNormals && !faceOrientation)
            {
                FaceNormals.Negate();
            }
        }

        /// <summary>Triangulates a closed, simple, roughly planar polygon by ear clipping; null on failure.</summary>
        public static Mesh CreateFromClosedPolyline(Polyline polyline)
        {
            if (polyline == null || polyline.Count < 4 || !polyline.IsClosed)
            {
                return null;
            }
            var pts = new List<Point3d>();
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                if (pts.Count == 0 || polyline[i] != pts[pts.Count - 1])
                {
                    pts.Add(polyline[i]);
                }
            }
            while (pts.Count > 1 && pts[pts.Count - 1] == pts[0])
            {
                pts.RemoveAt(pts.Count - 1);
            }
            int n = pts.Count;
            if (n < 3)
            {
                return null;
            }

            // Newell's normal gives the best-fit plane and the winding; in (u, v) with u x v = normal
            // the polygon runs counter-clockwise.
            var normal = new Vector3d(0, 0, 0);
            for (int i = 0; i < n; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % n];
                normal += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (!normal.Unitize())
            {
                return null;
            }
            var u = Vector3d.CrossProduct(normal, Math.Abs(normal.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);
            u.Unitize();
            var v = Vector3d.CrossProduct(normal, u);
            var xs = new double[n];
            var ys = new double[n];
            double size = 0;
            for (int i = 0; i < n; i++)
            {
                xs[i] = (pts[i] - pts[0]) * u;
                ys[i] = (pts[i] - pts[0]) * v;
                size = Math.Max(size, Math.Abs(xs[i]) + Math.Abs(ys[i]));
            }
            double eps = 1e-12 * size * size;
            double Cross(int a, int b, int c) => (xs[b] - xs[a]) * (ys[c] - ys[a]) - (ys[b] - ys[a]) * (xs[c] - xs[a]);

            var mesh = new Mesh();
            mesh.V.AddRange(pts);
            var ring = Enumerable.Range(0, n).ToList();
            while (ring.Count > 3)
            {
                int ear = -1;
                for (int k = 0; k < ring.Count && ear < 0; k++)
                {
                    int i0 = ring[(k + ring.Count - 1) % ring.Count], i1 = ring[k], i2 = ring[(k + 1) % ring.Count];
                    if (Cross(i0, i1, i2) > eps && !ring.Any(j => j != i0 && j != i1 && j != i2
                        && Cross(i0, i1, j) >= 0 && Cross(i1, i2, j) >= 0 && Cross(i2, i0, j) >= 0))
                    {
                        ear = k;
                        mesh.F.Add(new MeshFace(i0, i1, i2));
                    }
                }
                if (ear < 0)
                {
                    // No ear left: drop a straight corner, or give up on a polygon that is not simple.
                    ear = Enumerable.Range(0, ring.Count).Where(k =>
                        Math.Abs(Cross(ring[(k + ring.Count - 1) % ring.Count], ring[k], ring[(k + 1) % ring.Count])) <= eps)
                        .DefaultIfEmpty(-1).First();
                    if (ear < 0)
                    {
                        return null;
                    }
                }
                ring.RemoveAt(ear);
            }
            if (Cross(ring[0], ring[1], ring[2]) > eps)
            {
                mesh.F.Add(new MeshFace(ring[0], ring[1], ring[2]));
            }
            if (mesh.F.Count == 0)
            {
                return null;
            }
            mesh.Version++;
            mesh.Compact();
            return mesh;
        }

        /// <summary>
        /// Merges coincident vertices whose neighbouring faces (across a shared edge) differ in normal by at most
        /// the angle; vertices already shared stay shared.
        /// </summary>
        public bool Weld(double angleToleranceRadians)
        {
            F.RemoveAll(f => !InRange(f));
            int[] topo = TopologyVertexIds();
            var parent = Enumerable.Range(0, F.Count * 4).ToArray();
            int Find(int x)
            {
                while (parent[x] != x)
                {
                    x = parent[x] = parent[parent[x]];
                }
                return x;
            }
            void Union(int x, int y) => parent[Find(x)] = Find(y);
            int Corner(int face, int topoVertex) => face * 4 + Array.FindIndex(F[face].Corners(), c => topo[c] == topoVertex);

            var firstCorner = new Dictionary<int, int>();
            for (int fi = 0; fi < F.Count; fi++)
            {
                for (int k = 0; k < 4; k++)
                {
                    int vi = F[fi][k];
                    if (firstCorner.TryGetValue(vi, out int c))
                    {
                        Union(c, fi * 4 + k);
                    }
                    else
                    {
                        firstCorner[vi] = fi * 4 + k;
                    }
                }
            }
            var normals = F.Select(f => { var n = FaceNormalRaw(f); n.Unitize(); return n; }).ToList();
            foreach (var e in EdgeFaces(topo))
            {
                for (int i = 0; i < e.Faces.Count; i++)
                {
                    for (int j = i + 1; j < e.Faces.Count; j++)
                    {
                        int f = e.Faces[i], g = e.Faces[j];
                        double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, normals[f] * normals[g])));
                        if (angle <= angleToleranceRadians || normals[f].Length == 0 || normals[g].Length == 0)
                        {
                            Union(Corner(f, topo[e.A]), Corner(g, topo[e.A]));
                            Union(Corner(f, topo[e.B]), Corner(g, topo[e.B]));
                        }
                    }
                }
            }

            // One vertex per group of corners, numbered in the order of the original vertices.
            var newIndex = new Dictionary<int, int>();
            var points = new List<Point3d>();
            foreach (int c in Enumerable.Range(0, F.Count * 4).OrderBy(c => F[c / 4][c % 4]))
            {
                if (!newIndex.ContainsKey(Find(c)))
                {
                    newIndex[Find(c)] = points.Count;
                    points.Add(V[F[c / 4][c % 4]]);
                }
            }
            bool hadNormals = VN.Count > 0;
            for (int fi = 0; fi < F.Count; fi++)
            {
                int[] m = Enumerable.Range(0, 4).Select(k => newIndex[Find(fi * 4 + k)]).ToArray();
                F[fi] = new MeshFace(m[0], m[1], m[2], m[3]);
            }
            V.Clear();
            V.AddRange(points);
            VN.Clear();
            Version++;
            if (hadNormals)
            {
                Normals.ComputeNormals();
            }
            return true;
        }

        /// <summary>Makes face orientation agree across shared edges (breadth first from each piece's first face); returns the number of faces flipped.</summary>
        public int UnifyNormals()
        {
            int[] topo = TopologyVertexIds();
            var edges = EdgeFaces(topo);
            var faceEdges = F.Select(_ => new List<int>()).ToArray();
            for (int e = 0; e < edges.Count; e++)
            {
                foreach (int f in edges[e].Faces)
                {
                    faceEdges[f].Add(e);
                }
            }
            // +1 when the face runs a to b, -1 when it runs b to a.
            int Direction(int face, int a, int b)
            {
                int[] c = F[face].Corners();
                for (int k = 0; k < c.Length; k++)
                {
                    int p = topo[c[k]], q = topo[c[(k + 1) % c.Length]];
                    if (p == a && q == b)
                    {
                        return 1;
                    }
                    if (p == b && q == a)
                    {
                        return -1;
                    }
                }
                return 0;
            }

            var done = new bool[F.Count];
            var queue = new Queue<int>();
            int flipped = 0;
            for (int s = 0; s < F.Count; s++)
            {
                if (done[s] || !InRange(F[s]))
                {
                    continue;
                }
                done[s] = true;
                queue.Enqueue(s);
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    foreach (int e in faceEdges[f])
                    {
                        int a = topo[edges[e].A], b = topo[edges[e].B], dir = Direction(f, a, b);
                        foreach (int g in edges[e].Faces)
                        {
                            if (done[g])
                            {
                                continue;
                            }
                            if (Direction(g, a, b) == dir)
                            {
                                F[g] = F[g].Reversed();
                                flipped++;
                            }
                            done[g] = true;
                            queue.Enqueue(g);
                        }
                    }
                }
            }
            if (flipped > 0)
            {
                Version++;
            }
            return flipped;
        }

        /// <summary>The closest point on any face (quads as two triangles); maximumDistance 0 means no limit.</summary>
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            MeshPoint best = null;
            double bestDistance = double.PositiveInfinity;
            foreach (var t in Triangles())
            {
                Point3d q = ClosestOnTriangle(testPoint, t.A, t.B, t.C);
                double d = testPoint.DistanceTo(q);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = new MeshPoint(t.Face, q);
                }
            }
            return maximumDistance > 0 && bestDistance > maximumDistance ? null : best;
        }

        private static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
            double d1 = ab * ap, d2 = ac * ap, d3 = ab * bp, d4 = ac * bp, d5 = ab * cp, d6 = ac * cp;
            if (d1 <= 0 && d2 <= 0)
            {
                return a;
            }
            if (d3 >= 0 && d4 <= d3)
            {
                return b;
            }
            if (d6 >= 0 && d5 <= d6)
            {
                return c;
            }
            double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            double sum = va + vb + vc;
            return a + ab * (vb / sum) + ac * (vc / sum);
        }

        internal bool InRange(MeshFace f) =>
            f.A >= 0 && f.B >= 0 && f.C >= 0 && f.D >= 0 && f.A < V.Count && f.B < V.Count && f.C < V.Count && f.D < V.Count;

        /// <summary>Twice the face area along its normal: b-a x c-a for a triangle, the diagonals' cross product for a quad.</summary>
        internal Vector3d FaceNormalRaw(MeshFace f)
        {
            FaceSpan(f, out Vector3d s, out Vector3d t);
            return Vector3d.CrossProduct(s, t);
        }

        /// <summary>False when the face has no area (its spanning vectors are zero or parallel).</summary>
        internal bool HasArea(MeshFace f)
        {
            FaceSpan(f, out Vector3d s, out Vector3d t);
            return Vector3d.CrossProduct(s, t).Length > 1e-12 * s.Length * t.Length;
        }

        private void FaceSpan(MeshFace f, out Vector3d s, out Vector3d t)
        {
            s = f.IsQuad ? V[f.C] - V[f.A] : V[f.B] - V[f.A];
            t = f.IsQuad ? V[f.D] - V[f.B] : V[f.C] - V[f.A];
        }

        /// <summary>Moves vertex i to map[i] (first one wins, -1 drops it) and renumbers the faces.</summary>
        internal void Remap(int[] map, int count)
        {
            var points = new Point3d[count];
            var normals = new Vector3f[count];
            bool keepNormals = VN.Count == V.Count;
            for (int i = map.Length - 1; i >= 0; i--)
            {
                if (map[i] >= 0)
                {
                    points[map[i]] = V[i];
                    normals[map[i]] = keepNormals ? VN[i] : default;
                }
            }
            V.Clear();
            V.AddRange(points);
            VN.Clear();
            if (keepNormals)
            {
                VN.AddRange(normals);
            }
            for (int i = 0; i < F.Count; i++)
            {
                var f = F[i];
                F[i] = new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]);
            }
            Version++;
        }

        /// <summary>An exact-equality key for a position (negative zero folded into zero).</summary>
        internal static (double, double, double) Key(Point3d p) => (p.X + 0.0, p.Y + 0.0, p.Z + 0.0);

        /// <summary>For each vertex, the id of its topology vertex (vertices at the same position share one).</summary>
        internal int[] TopologyVertexIds()
        {
            var ids = new Dictionary<(double, double, double), int>();
            var topo = new int[V.Count];
            for (int i = 0; i < V.Count; i++)
            {
                var key = Key(V[i]);
                if (!ids.TryGetValue(key, out int t))
                {
                    ids[key] = t = ids.Count;
                }
                topo[i] = t;
            }
            return topo;
        }

        /// <summary>The undirected edges between topology vertices: a vertex pair for each and the faces using it.</summary>
        internal List<(int A, int B, List<int> Faces)> EdgeFaces(int[] topo)
        {
            var index = new Dictionary<(int, int), int>();
            var edges = new List<(int A, int B, List<int> Faces)>();
            for (int fi = 0; fi < F.Count; fi++)
            {
                if (!InRange(F[fi]))
                {
                    continue;
                }
                int[] c = F[fi].Corners();
                for (int k = 0; k < c.Length; k++)
                {
                    int a = c[k], b = c[(k + 1) % c.Length], ta = topo[a], tb = topo[b];
                    if (ta == tb)
                    {
                        continue;
                    }
                    var key = ta < tb ? (ta, tb) : (tb, ta);
                    if (!index.TryGetValue(key, out int e))
                    {
                        index[key] = e = edges.Count;
                        edges.Add((a, b, new List<int>()));
                    }
                    edges[e].Faces.Add(fi);
                }
            }
            return edges;
        }

        /// <summary>Every face as triangles (quads split along A-C), with the bounding box; cached until the next edit.</summary>
        internal MeshTriangle[] Triangles()
        {
            if (cacheVersion != Version)
            {
                var list = new List<MeshTriangle>();
                double inf = double.PositiveInfinity;
                Point3d min = new Point3d(inf, inf, inf), max = new Point3d(-inf, -inf, -inf);
                for (int fi = 0; fi < F.Count; fi++)
                {
                    var f = F[fi];
                    if (!InRange(f))
                    {
                        continue;
                    }
                    list.Add(new MeshTriangle(fi, V[f.A], V[f.B], V[f.C]));
                    if (f.IsQuad)
                    {
                        list.Add(new MeshTriangle(fi, V[f.A], V[f.C], V[f.D]));
                    }
                    foreach (int v in f.Corners())
                    {
                        Point3d p = V[v];
                        min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                        max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
                    }
                }
                triangles = list.ToArray();
                BoxMin = min;
                BoxMax = max;
                cacheVersion = Version;
            }
            return triangles;
        }
    }

    /// <summary>One triangle of a mesh face.</summary>
    internal struct MeshTriangle
    {
        public MeshTriangle(int face, Point3d a, Point3d b, Point3d c)
        {
            Face = face;
            A = a;
            B = b;
            C = c;
        }

        public readonly int Face;
        public readonly Point3d A, B, C;
    }

    /// <summary>A mesh face: a triangle when C == D, otherwise a quad.</summary>
    public struct MeshFace
    {
        private int a, b, c, d;

        public MeshFace(int a, int b, int c) : this(a, b, c, c)
        {
        }

        public MeshFace(int a, int b, int c, int d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public int A => a;
        public int B => b;
        public int C => c;
        public int D => d;
        public bool IsQuad => c != d;
        public bool IsTriangle => c == d;

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return a;
                    case 1: return b;
                    case 2: return c;
                    case 3: return d;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: a = value; break;
                    case 1: b = value; break;
                    case 2: c = value; break;
                    case 3: d = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        internal int[] Corners() => IsQuad ? new[] { a, b, c, d } : new[] { a, b, c };

        internal MeshFace Reversed() => IsQuad ? new MeshFace(a, d, c, b) : new MeshFace(a, c, b);
    }

    /// <summary>A point on a mesh and the face it lies on.</summary>
    public class MeshPoint
    {
        internal MeshPoint(int faceIndex, Point3d point)
        {
            FaceIndex = faceIndex;
            Point = point;
        }

        public int FaceIndex { get; }
        public Point3d Point { get; }
    }

    /// <summary>Volume of a closed mesh by the divergence theorem; negative when the faces point inward.</summary>
    public class VolumeMassProperties
    {
        private VolumeMassProperties(double volume)
        {
            Volume = volume;
        }

        public double Volume { get; }

        /// <summary>Null for a null, empty or open mesh.</summary>
        public static VolumeMassProperties Compute(Mesh mesh)
        {
            // IsClosed here needs each topology edge to be shared by exactly two faces, while
            // RhinoCommon counts a mesh as closed when every edge borders two or more faces, so a
            // mesh with an edge shared by three faces gets null here.
            if (mesh == null || mesh.F.Count == 0 || !mesh.IsClosed)
            {
                return null;
            }
            Point3d o = mesh.V[0];
            double sixTimes = 0;
            foreach (var t in mesh.Triangles())
            {
                sixTimes += (t.A - o) * Vector3d.CrossProduct(t.B - o, t.C - o);
            }
            return new VolumeMassProperties(sixTimes / 6.0);
        }
    }
}
