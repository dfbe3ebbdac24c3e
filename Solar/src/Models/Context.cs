using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Solar.Models
{
    /// <summary>
    /// Represents a base plot that can hold a mesh and serves as the foundation for a grid.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class with default empty values.
        /// </summary>
        [SetsRequiredMembers]
        public Context() : this(string.Empty, new Mesh(), new Polyline()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class with the specified parameters.
        /// </summary>
        /// <param name="id">The unique identifier for the plot.</param>
        /// <param name="mesh">The mesh that defines the plot's surface.</param>
        /// <param name="contour">The contour that defines the plot's boundary.</param>
        /// <exception cref="ArgumentNullException">Thrown when id or mesh is null.</exception>
        [SetsRequiredMembers]
        public Context(string id, Mesh mesh, Polyline contour)
        {
            // Unlike Mesh, a null contour is allowed here, and ContourToMesh checks for it later.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Mesh = mesh ?? throw new ArgumentNullException(nameof(mesh));
            Contour = contour;
        }

        /// <summary>
        /// Gets or initializes the unique identifier for the plot.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Gets or initializes the mesh that defines the plot's surface.
        /// </summary>
        public required Mesh Mesh { get; init; }

        /// <summary>
        /// Gets or initializes the plot's contour polyline.
        /// </summary>
        public required Polyline Contour { get; init; }

        /// <summary>
        /// Extrusion height added to the contour Z. A height of zero gives flat side walls with no
        /// area.
        /// </summary>
        public double Height { get; set; } = 0;


        #region Methods

        /// <summary>
        /// Extrudes the closed contour by Height into a solid with side walls and bottom and top
        /// caps.
        /// </summary>
        public Mesh ContourToMesh()
        {
            if (Contour == null)
                throw new ArgumentNullException("Contour cannot be null");

            if (!Contour.IsClosed)
                throw new InvalidOperationException("Contour must be closed");

            if (Contour.Count < 3)
                throw new InvalidOperationException("Contour must have at least 3 points");

            double baseZ = Contour[0].Z;
            // A tolerance of SqrtEpsilon lets near-equal Z values pass as one plane.
            if (Contour.Any(p => Math.Abs(p.Z - baseZ) > RhinoMath.SqrtEpsilon))
                throw new InvalidOperationException("All contour points must have the same Z coordinate");

            // Changes the contour in place, because Reverse works on the stored polyline. The
            // Context's contour stays counter-clockwise afterwards.
            if (IsClockwise(Contour))
                Contour.Reverse();

            Mesh mesh = new Mesh();
            // A closed polyline repeats its first point at the end, so the last point is dropped.
            // Example: a square has 5 points and 4 vertices.
            int vertexCount = Contour.Count - 1;

            List<int> bottomVertices = new List<int>();
            List<int> topVertices = new List<int>();

            for (int i = 0; i < vertexCount; i++)
            {
                bottomVertices.Add(mesh.Vertices.Count);
                mesh.Vertices.Add(Contour[i]);
            }

            for (int i = 0; i < vertexCount; i++)
            {
                topVertices.Add(mesh.Vertices.Count);
                mesh.Vertices.Add(new Point3d(Contour[i].X, Contour[i].Y, Contour[i].Z + Height));
            }

            for (int i = 0; i < vertexCount; i++)
            {
                // Wraps the last side wall back to vertex 0.
                int nextI = (i + 1) % vertexCount;
                mesh.Faces.AddFace(
                    bottomVertices[i],
                    bottomVertices[nextI],
                    topVertices[nextI],
                    topVertices[i]
                );
            }

            CreateCap(mesh, bottomVertices, false);
            CreateCap(mesh, topVertices, true);

            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// Shoelace-style sum over the edges in the XY plane. A positive sum means clockwise in a
        /// Y-up view.
        /// </summary>
        private bool IsClockwise(Polyline polyline)
        {
            double sum = 0;
            int count = polyline.Count - 1;

            for (int i = 0; i < count; i++)
            {
                Point3d p1 = polyline[i];
                // The modulo never wraps here, because i + 1 is always at most count, and index
                // count is the closing point.
                Point3d p2 = polyline[(i + 1) % count];
                sum += (p2.X - p1.X) * (p2.Y + p1.Y);
            }

            return sum > 0;
        }

        private void CreateCap(Mesh mesh, List<int> vertexIndices, bool isTop)
        {
            // A MeshFace holds at most four corners, so for more vertices this face only stands in
            // (with its first four corners) until it is replaced below.
            MeshFace face = new MeshFace();
            int numVertices = vertexIndices.Count;

            if (isTop)
            {
                for (int i = 0; i < numVertices && i < 4; i++)
                {
                    face[i] = vertexIndices[i];
                }
            }
            else
            {
                for (int i = 0; i < numVertices && i < 4; i++)
                {
                    // The bottom cap runs in reverse so that its normal points down, away from the
                    // solid.
                    face[i] = vertexIndices[numVertices - 1 - i];
                }
            }

            // A triangle repeats its third corner as the fourth.
            if (numVertices == 3)
                face[3] = face[2];

            int placeholder = mesh.Faces.AddFace(face);

            if (numVertices > 4)
            {
                // The cap polygon runs in the same order as the face, and is closed.
                var capIndices = isTop ? vertexIndices : Enumerable.Reverse(vertexIndices).ToList();
                Mesh capMesh = Mesh.CreateFromClosedPolyline(
                    new Polyline(capIndices.Append(capIndices[0]).Select(i => Point3d.FromPoint3f(mesh.Vertices[i]))));

                mesh.Append(capMesh);
                mesh.Faces.RemoveAt(placeholder);
            }
        }

        #endregion
    }
}
