// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
    /// <summary>The vertices of a mesh; read back in single precision.</summary>
    public class MeshVertexList
    {
        private readonly Mesh m;

        internal MeshVertexList(Mesh mesh)
        {
            m = mesh;
        }

        public int Count => m.V.Count;

        /// <summary>
        /// This stub has only a getter, whereas RhinoCommon's vertex indexer can also be assigned.
        /// </summary>
        public Point3f this[int index]
        {
            get
            {
                Point3d p = m.V[index];
                return new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
        }

        public int Add(Point3d vertex)
        {
            m.V.Add(vertex);
            m.Version++;
            return m.V.Count - 1;
        }

        public int Add(Point3f vertex) => Add(Point3d.FromPoint3f(vertex));

        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        public void AddVertices(IEnumerable<Point3d> vertices)
        {
            foreach (var p in vertices)
            {
                Add(p);
            }
        }

        /// <summary>Merges vertices at exactly the same position (and normal, unless ignored) and renumbers the faces.</summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            // ignoreAdditional is not read, and the method returns true even when no vertices
            // merge, whereas RhinoCommon returns true only when the mesh changed and so has fewer
            // vertices.
            bool useNormals = !ignoreNormals && m.VN.Count == m.V.Count;
            var seen = new Dictionary<((double, double, double), float, float, float), int>();
            var map = new int[m.V.Count];
            for (int i = 0; i < map.Length; i++)
            {
                Vector3f n = useNormals ? m.VN[i] : default;
                var key = (Mesh.Key(m.V[i]), n.X + 0f, n.Y + 0f, n.Z + 0f);
                if (!seen.TryGetValue(key, out int j))
                {
                    seen[key] = j = seen.Count;
                }
                map[i] = j;
            }
            if (seen.Count < map.Length)
            {
                m.Remap(map, seen.Count);
            }
            return true;
        }
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList
    {
        private readonly Mesh m;

        internal MeshFaceList(Mesh mesh)
        {
            m = mesh;
        }

        public int Count => m.F.Count;

        public MeshFace this[int index] => m.F[index];

        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) =>
            AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

        public int AddFace(MeshFace face)
        {
            m.F.Add(face);
            m.Version++;
            return m.F.Count - 1;
        }

        public void RemoveAt(int index)
        {
            m.F.RemoveAt(index);
            m.Version++;
        }

        /// <summary>
        /// Drops repeated corners (same index or position; a quad with one repeat becomes a triangle) and removes faces
        /// left without area; returns the number removed.
        /// </summary>
        public int CullDegenerateFaces()
        {
            int removed = 0;
            bool Same(int i, int j) => i == j || m.V[i] == m.V[j];
            for (int i = m.F.Count - 1; i >= 0; i--)
            {
                var f = m.F[i];
                var c = new List<int>();
                if (m.InRange(f))
                {
                    foreach (int v in f.Corners())
                    {
                        if (c.Count == 0 || !Same(c[c.Count - 1], v))
                        {
                            c.Add(v);
                        }
                    }
                    if (c.Count > 1 && Same(c[c.Count - 1], c[0]))
                    {
                        c.RemoveAt(c.Count - 1);
                    }
                }
                var face = c.Count == 3 ? new MeshFace(c[0], c[1], c[2]) : f;
                if (c.Count < 3 || !m.HasArea(face))
                {
                    m.F.RemoveAt(i);
                    removed++;
                }
                else
                {
                    m.F[i] = face;
                }
            }
            m.Version++;
            return removed;
        }
    }

    /// <summary>Vertex normals: the area-weighted average of the normals of the faces around each vertex.</summary>
    public class MeshVertexNormalList
    {
        private readonly Mesh m;

        internal MeshVertexNormalList(Mesh mesh)
        {
            m = mesh;
        }

        public bool ComputeNormals()
        {
            var sum = new Vector3d[m.V.Count];
            foreach (var f in m.F)
            {
                if (m.InRange(f))
                {
                    Vector3d n = m.FaceNormalRaw(f);
                    foreach (int v in f.Corners())
                    {
                        sum[v] += n;
                    }
                }
            }
            m.VN.Clear();
            foreach (var s in sum)
            {
                var n = s;
                n.Unitize();
                m.VN.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            return m.F.Count > 0;
        }
    }

    /// <summary>Unit face normals, recomputed whenever the mesh has changed since they were last read.</summary>
    public class MeshFaceNormalList
    {
        private readonly Mesh m;
        private readonly List<Vector3f> normals = new List<Vector3f>();
        private int version = -1;

        internal MeshFaceNormalList(Mesh mesh)
        {
            m = mesh;
        }

        public int Count => m.F.Count;

        public Vector3f this[int index]
        {
            get
            {
                Refresh();
                return normals[index];
            }
        }

        public bool ComputeFaceNormals()
        {
            version = -1;
            Refresh();
            return m.F.Count > 0;
        }

        /// <summary>Reverses the stored normals without touching the faces.</summary>
        internal void Negate()
        {
            Refresh();
            for (int i = 0; i < normals.Count; i++)
            {
                normals[i] = new Vector3f(-normals[i].X, -normals[i].Y, -normals[i].Z);
            }
        }

        private void Refresh()
        {
            if (version == m.Version)
            {
                return;
            }
            normals.Clear();
            foreach (var f in m.F)
            {
                Vector3d n = m.InRange(f) ? m.FaceNormalRaw(f) : new Vector3d(0, 0, 0);
                n.Unitize();
                normals.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            version = m.Version;
        }
    }

    /// <summary>The unique undirected edges between topology vertices (vertices at one position count as one).</summary>
    public class MeshTopologyEdgeList
    {
        private readonly Mesh m;
        private readonly List<(int A, int B, List<int> Faces)> edges;

        internal MeshTopologyEdgeList(Mesh mesh)
        {
            m = mesh;
            edges = mesh.EdgeFaces(mesh.TopologyVertexIds());
        }

        public int Count => edges.Count;

        public Line EdgeLine(int topologyEdgeIndex) => new Line(m.V[edges[topologyEdgeIndex].A], m.V[edges[topologyEdgeIndex].B]);
    }
}
