/*
 * Builds a closed prism mesh from a flat closed polyline. The contour is checked, turned
 * counterclockwise, and laid down as a bottom vertex ring and then a top ring. Quads join the two
 * rings and AddCap closes each end before the normals are computed. JoinMeshes merges meshes by
 * appending them, and IsValidMesh checks only vertex and face counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace Core.Utilities;

public static class MeshHelpers
{
    public static Mesh ExtrudePolyline(Polyline contour, double height)
    {
        if (contour == null)
        {
            throw new ArgumentNullException(nameof(contour));
        }

        if (!contour.IsClosed)
        {
            throw new ArgumentException("Contour must be closed.", nameof(contour));
        }

        if (contour.Count < 3)
        {
            throw new ArgumentException("Contour must have at least 3 points.", nameof(contour));
        }

        double baseZ = contour[0].Z;
        if (contour.Any(p => Math.Abs(p.Z - baseZ) > RhinoMath.SqrtEpsilon))
        {
            throw new ArgumentException("All contour points must have the same Z coordinate.", nameof(contour));
        }

        // This reverses the caller's polyline in place. Counterclockwise order makes the side
        // quads face outward when height is positive.
        if (IsClockwise(contour))
        {
            contour.Reverse();
        }

        var mesh = new Mesh();
        // A closed polyline repeats its first point at the end, so that point is left out here.
        int numPoints = contour.Count - 1;

        var bottomVertices = new List<int>();
        var topVertices = new List<int>();

        // The bottom ring gets indices 0 to n-1 and the top ring gets n to 2n-1, in contour order.
        for (int i = 0; i < numPoints; i++)
        {
            bottomVertices.Add(mesh.Vertices.Count);
            mesh.Vertices.Add(contour[i]);
        }

        for (int i = 0; i < numPoints; i++)
        {
            topVertices.Add(mesh.Vertices.Count);
            mesh.Vertices.Add(new Point3d(contour[i].X, contour[i].Y, contour[i].Z + height));
        }

        for (int i = 0; i < numPoints; i++)
        {
            // The modulo wraps the last quad back to vertex 0 and closes the side wall.
            int next = (i + 1) % numPoints;
            mesh.Faces.AddFace(
                bottomVertices[i],
                bottomVertices[next],
                topVertices[next],
                topVertices[i]);
        }

        AddCap(mesh, bottomVertices, false);
        AddCap(mesh, topVertices, true);

        mesh.Normals.ComputeNormals();
        mesh.Compact();

        return mesh;
    }

    public static Mesh JoinMeshes(List<Mesh> meshes)
    {
        // Null or empty input gives null, and null entries are skipped.
        if (meshes == null || meshes.Count == 0)
        {
            return null;
        }

        var validMeshes = meshes.Where(m => m != null).ToList();
        if (validMeshes.Count == 0)
        {
            return null;
        }

        if (validMeshes.Count == 1)
        {
            // The lone mesh is returned as the same instance, not a new mesh.
            return validMeshes[0];
        }

        var joinedMesh = new Mesh();
        foreach (var mesh in validMeshes)
        {
            joinedMesh.Append(mesh);
        }

        return joinedMesh;
    }

    public static bool IsValidMesh(Mesh mesh)
    {
        if (mesh == null)
        {
            return false;
        }

        if (mesh.Vertices.Count < 3)
        {
            return false;
        }

        if (mesh.Faces.Count < 1)
        {
            return false;
        }

        return true;
    }

    private static bool IsClockwise(Polyline polyline)
    {
        double sum = 0.0;
        int numPoints = polyline.Count - 1;

        for (int i = 0; i < numPoints; i++)
        {
            var p1 = polyline[i];
            var p2 = polyline[(i + 1) % numPoints];
            // This is a shoelace-style sum, positive for clockwise order in XY. The square
            // (0,0),(1,0),(1,1),(0,1) gives -2, so it is not clockwise.
            sum += (p2.X - p1.X) * (p2.Y + p1.Y);
        }

        return sum > 0;
    }

    private static void AddCap(Mesh mesh, List<int> vertexIndices, bool isTop)
    {
        int count = vertexIndices.Count;

        // Triangles and quads become single faces. For the bottom cap the winding is reversed so
        // it faces the opposite way from the top.
        if (count == 3)
        {
            mesh.Faces.AddFace(
                isTop ? vertexIndices[0] : vertexIndices[2],
                vertexIndices[1],
                isTop ? vertexIndices[2] : vertexIndices[0]);
        }
        else if (count == 4)
        {
            if (isTop)
            {
                mesh.Faces.AddFace(vertexIndices[0], vertexIndices[1], vertexIndices[2], vertexIndices[3]);
            }
            else
            {
                mesh.Faces.AddFace(vertexIndices[3], vertexIndices[2], vertexIndices[1], vertexIndices[0]);
            }
        }
        else
        {
            var polyline = new Polyline(count + 1);
            for (int i = 0; i < count; i++)
            {
                // Mesh vertices are stored in single precision and widened back to Point3d here.
                polyline.Add(Point3d.FromPoint3f(mesh.Vertices[vertexIndices[i]]));
            }

            polyline.Add(polyline[0]);

            // Larger rings are triangulated into a separate mesh with its own vertices, which is
            // appended rather than reusing the ring indices.
            var capMesh = Mesh.CreateFromClosedPolyline(polyline);
            if (capMesh == null)
            {
                throw new InvalidOperationException("Failed to triangulate cap.");
            }

            if (!isTop)
            {
                // Flipping the bottom cap makes it face opposite to the top cap.
                capMesh.Flip(true, true, true);
            }

            mesh.Append(capMesh);
        }
    }
}
