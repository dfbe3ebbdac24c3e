/*
 * Builds context meshes by extruding a boundary and repairs supplied meshes so that closed ones
 * face outward.
 */
using Core.Utilities;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Collections.Generic;

namespace Common.Services
{
    /// <summary>
    /// Сервис создания и подготовки мешей контекста
    /// </summary>
    public static class CreateContextService
    {
        public static Mesh CreateFromBoundary(Polyline boundary, double height)
        {
            return MeshHelpers.ExtrudePolyline(boundary, height);
        }

        public static List<Mesh> ProcessMeshes(List<Mesh> meshes)
        {
            // Null or empty input gives an empty list, and null or invalid meshes are skipped, so
            // the result can be shorter than the input.
            if (meshes == null || meshes.Count == 0)
                return new List<Mesh>();

            var results = new List<Mesh>();

            foreach (var mesh in meshes)
            {
                if (mesh != null && mesh.IsValid)
                {
                    var processedMesh = ProcessSingleMesh(mesh);
                    if (processedMesh != null)
                        results.Add(processedMesh);
                }
            }
            return results;
        }

        private static Mesh ProcessSingleMesh(Mesh mesh)
        {
            if (!MeshHelpers.IsValidMesh(mesh))
                return null;

            // The repairs change the passed mesh itself, and that same instance is returned.
            mesh.Vertices.CombineIdentical(true, true);
            mesh.Faces.CullDegenerateFaces();
            // A 180° angle makes every crease count as weldable.
            mesh.Weld(Rhino.RhinoMath.ToRadians(180.0));
            mesh.UnifyNormals();

            if (mesh.IsClosed)
            {
                var vmp = VolumeMassProperties.Compute(mesh);
                // A negative volume means the faces point inward, so the whole mesh is flipped.
                if (vmp != null && vmp.Volume < 0)
                {
                    mesh.Flip(true, true, true);
                }
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }
    }
}
