using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Solar.Services
{
    /// <summary>
    /// Builds a fan of triangles from one origin toward the ends of the sun vectors.
    /// </summary>
    public class SunVectorsToMeshService
    {
        /// <summary>
        /// Vectors are scaled by distance with no normalising, so far-point positions depend on
        /// each vector's length. The default of 200000 puts the fan well beyond the site.
        /// </summary>
        public Mesh CreateSunVectorMesh(List<Vector3d> sunVectors, Point3d origin, double distance = 200000)
        {
            if (sunVectors == null || sunVectors.Count < 2)
                throw new ArgumentException("At least two sun vectors are required.");

            // Number of vertices on the dome base = number of sun vectors
            int N = sunVectors.Count;

            // Build the base ring by projecting each sun vector from the origin.
            List<Point3d> baseRing = sunVectors
                .Select(v => origin + v * distance)
                .ToList();

            // Create the mesh: first vertex is the origin, followed by the projected points.
            Mesh domeMesh = new Mesh();
            domeMesh.Vertices.Add(origin);
            foreach (var p in baseRing)
            {
                domeMesh.Vertices.Add(p);
            }

            // Create triangular faces connecting the origin with neighboring base ring points.
            // Note: Vertex index 0 is the origin; the base ring occupies indices 1 .. N.
            for (int i = 0; i < N - 1; i++)
            {
                // The fan is open: no face joins the last ring point back to the first. Vector
                // order sets the face order and which way the faces point.
                domeMesh.Faces.AddFace(0, i + 1, i + 2);
            }

            // Compute normals and compact the mesh.
            domeMesh.Normals.ComputeNormals();
            // Compact removes unused vertices, so vertex indices can shift.
            domeMesh.Compact();
            return domeMesh;
        }
    }
}
