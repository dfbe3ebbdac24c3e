/*
 * Produces window planes on building facades in two ways. ProjectPointsToMeshPlanes snaps each
 * input point to the nearest non-horizontal face across all meshes. GenerateFromMeshEdges slices
 * each mesh at a fixed height and places windows along the cut edges in modules of at most
 * DefaultModuleLength. Both move the plane origin half a depth behind the facade, against the face
 * normal, and orient the plane with CreateWindowPlane. Both compute face normals before the lookup
 * helpers read them.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Solar.Models;

namespace Solar.Utilities;

/// <summary>
/// 提供窗户平面生成和投影的辅助方法。
/// </summary>
public static class WindowPlaneHelper
{
    #region 常量
    /// <summary>
    /// Faces whose |normal.Z| exceeds 1 - 0.1 = 0.9 count as horizontal and are left out of the
    /// facade search.
    /// </summary>
    private const double DefaultHorizontalTolerance = 0.1;
    private const double DefaultModuleLength = 3000.0;
    #endregion

    #region 公共方法
    /// <summary>
    /// 将窗户初始点投影到网格表面，生成对应的窗户平面。
    /// 若投影点落在网格表面，则生成窗户平面，平面原点位于投影点垂直深度的一半外侧。
    /// </summary>
    /// <param name="points">
    ///     窗户的初始输入点列表，每个点通常位于窗户前侧边缘中点。
    /// </param>
    /// <param name="meshes">
    ///     参考的网格集合，用于将窗户初始点投影到网格表面, 窗户会参考网格表面的法线方向，获得窗户的面平面。
    /// </param>
    /// <param name="depths">
    ///     网格和窗户的实际交点与窗户初始点输入的距离, 为了获得窗户准确的深度位置, 深度为窗户深度的一半。
    /// </param>
    /// <param name="horizontalTolerance">
    ///     水平容差，范围通常在 0-1 之间的 z 值，近似 90 度以上的网格元素都会被认为是垂直面元素（立面）。
    /// </param>
    /// <returns>附带了窗户深度的平面的列表</returns>
    public static List<Plane> ProjectPointsToMeshPlanes(
        List<Point3d> points,
        List<Mesh> meshes,
        List<double> depths = null, 
        double horizontalTolerance = DefaultHorizontalTolerance)
    {
        if (points == null || points.Count == 0)
        {
            return [];
        }

        if (meshes == null || meshes.Count == 0)
        {
            return [];
        }

        // An input mesh may come without face normals, so they are computed once, before any
        // point reads them.
        foreach (var mesh in meshes)
            mesh?.FaceNormals.ComputeFaceNormals();

        var result = new List<Plane>();
        for (int i = 0; i < points.Count; i++)
        {
            var pt = points[i];
            // A point with no vertical face is skipped, so the result can be shorter than the
            // input and plane indices then no longer match point indices.
            var best = FindClosestVerticalFacePoint(pt, meshes, horizontalTolerance);
            if (best == null)
            {
                continue;
            }

            // The origin is moved against the face normal by half the depth.
            var outwardNormal = best.Value.normal;
            double depthRaw = ResolveDepthValue(depths, i);
            double depthHalf = depthRaw*0.5;
            var planeOrigin = best.Value.point - outwardNormal * depthHalf;
            var plane = CreateWindowPlane(planeOrigin, outwardNormal);
            result.Add(plane);
        }

        return result;
    }

    private static (Point3d point, Vector3d normal, double distance)? FindClosestVerticalFacePoint(
        Point3d pt,
        List<Mesh> meshes,
        double horizontalTolerance)
    {
        double bestDist = double.MaxValue;
        Point3d bestPt = Point3d.Unset;
        Vector3d bestNormal = Vector3d.Unset;

        foreach (var mesh in meshes)
        {
            if (mesh is null || !mesh.IsValid)
            {
                continue;
            }

            var verticalMesh = ExtractVerticalFaces(mesh, horizontalTolerance);
            if (verticalMesh is null || verticalMesh.Faces.Count == 0)
            {
                continue;
            }

            // Passing bestDist as the search limit restricts each later mesh to distances below
            // the closest hit found so far; the first search uses double.MaxValue.
            var meshPointInfo = verticalMesh.ClosestMeshPoint(pt, bestDist);
            if (meshPointInfo is null || meshPointInfo.FaceIndex < 0)
            {
                continue;
            }

            double distance = pt.DistanceTo(meshPointInfo.Point);
            if (distance >= bestDist)
            {
                continue;
            }

            bestDist = distance;
            bestPt = meshPointInfo.Point;
            // The face index refers to the filtered mesh, so the normal must be read from
            // verticalMesh, not from the source mesh.
            bestNormal = verticalMesh.FaceNormals[meshPointInfo.FaceIndex];
        }

        // bestPt stays Point3d.Unset, which is invalid, when no mesh had a usable vertical face in
        // range, and null is returned then.
        return bestPt.IsValid ? (bestPt, bestNormal, bestDist) : null;
    }

    private static Mesh ExtractVerticalFaces(Mesh source, double horizontalTolerance)
    {
        var result = new Mesh();
        var vertexMap = new Dictionary<int, int>();

        // Each source vertex is copied once and its new index reused, so faces that share vertices
        // stay connected in the filtered mesh.
        int MapVertex(int sourceIdx)
        {
            if (!vertexMap.TryGetValue(sourceIdx, out int newIdx))
            {
                newIdx = result.Vertices.Add(source.Vertices[sourceIdx]);
                vertexMap[sourceIdx] = newIdx;
            }
            return newIdx;
        }

        // Reads source.FaceNormals, which ProjectPointsToMeshPlanes has computed.
        for (int i = 0; i < source.Faces.Count; i++)
        {
            // With tolerance 0.1, a face whose normal Z is 0.95 is dropped as horizontal, while a
            // steep face at 0.85 is kept.
            bool isHorizontal = Math.Abs(source.FaceNormals[i].Z) > 1.0 - horizontalTolerance;
            if (isHorizontal)
            {
                continue;
            }

            var face = source.Faces[i];
            int a = MapVertex(face.A);
            int b = MapVertex(face.B);
            int c = MapVertex(face.C);

            if (face.IsQuad)
            {
                int d = MapVertex(face.D);
                result.Faces.AddFace(a, b, c, d);
            }
            else
            {
                result.Faces.AddFace(a, b, c);
            }
        }

        if (result.Faces.Count == 0)
        {
            return null;
        }

        result.FaceNormals.ComputeFaceNormals();
        return result;
    }

    /// <summary>
    /// 根据建筑网格的水平最高边缘和自定义深度，自动生成多个窗户平面。
    /// 输出窗户平面，原点位于窗户外沿。
    /// </summary>
    /// <param name="meshes">建筑网格集合。</param>
    /// <param name="windowHeight">默认窗户高度相对于基线的高度（毫米）。</param>
    /// <param name="depth">窗户总深度（毫米）。</param>
    /// <returns>窗户平面列表。</returns>
    public static List<Plane> GenerateFromMeshEdges(List<Mesh> meshes, double windowHeight = 1500, double depth = Window.DEFAULT_DEPTH)
    {
        var planes = new List<Plane>();
        if (meshes == null || meshes.Count == 0)
        {
            return planes;
        }

        // The cut plane is horizontal at world Z = windowHeight regardless of each mesh's base, so
        // windowHeight acts as an absolute elevation.
        var cutTest = new Plane(
            new Point3d(0, 0, windowHeight), 
            Vector3d.ZAxis
            );

        foreach (var mesh in meshes)
        {
            if (mesh is null)
            {
                continue;
            }
            if (!mesh.IsValid)
            {
                continue;
            }

            // GetOutwardNormalAtPoint reads the face normals, which an input mesh may lack.
            mesh.FaceNormals.ComputeFaceNormals();
            var polylines = Intersection.MeshPlane(mesh, cutTest);
            if (polylines is null || polylines.Length == 0)
            {
                continue;
            }

            foreach (var polyline in polylines)
            {
                if (polyline is null || polyline.Count < 2)
                {
                    continue;
                }

                var generated = GenerateFromPolyline(
                    mesh,
                    polyline,
                    depth
                    );
                planes.AddRange(generated);
            }
        }

        return planes;
    }

    private static List<Plane> GenerateFromPolyline(
        Mesh mesh,
        Polyline polyline,
        double depth)
    {
        var planes = new List<Plane>();
        if (polyline is null || polyline.Count < 2)
        {
            return planes;
        }

        double depthHalf = depth * 0.5;
        // Each pair of consecutive points is one segment; a closed polyline repeats its first
        // point at the end, so its closing edge is included too.
        for (int i = 0; i < polyline.Count - 1; i++)
        {
            var segStart = polyline[i];
            var segEnd = polyline[i + 1];
            var edgeVec = segEnd - segStart;
            double edgeLength = edgeVec.Length;
            if (edgeLength <= RhinoMath.ZeroTolerance)
            {
                continue;
            }

            var outwardNormal = GetOutwardNormalAtPoint(mesh, (segStart + segEnd) * 0.5, edgeVec);
            if (!outwardNormal.IsValid || outwardNormal.Length <= RhinoMath.ZeroTolerance)
            {
                continue;
            }

            // For example, a 7000 edge gives ceil(7000 / 3000) = 3 modules centred at t = 1/6, 1/2
            // and 5/6, about 1167, 3500 and 5833 along it; a short edge still gets one window at
            // its midpoint.
            int moduleCount = Math.Max(1, (int)Math.Ceiling(edgeLength / DefaultModuleLength));
            for (int j = 0; j < moduleCount; j++)
            {
                double t = (j + 0.5) / (double)moduleCount;
                Point3d center = segStart + edgeVec * t;
                Point3d planeOrigin = center - outwardNormal * depthHalf;
                var plane = CreateWindowPlane(planeOrigin, outwardNormal);
                planes.Add(plane);
            }
        }

        return planes;
    }

    private static Vector3d GetOutwardNormalAtPoint(Mesh mesh, Point3d point, Vector3d edgeVector)
    {
        var meshPoint = mesh.ClosestMeshPoint(point, 0.0);
        if (meshPoint == null || meshPoint.FaceIndex < 0)
        {
            return Vector3d.Unset;
        }

        var outward = mesh.FaceNormals[meshPoint.FaceIndex];
        // Only the horizontal part of the face normal is kept, so windows face sideways even on
        // sloped faces; for a flat face the edge crossed with Z is used, and which side it points
        // to depends on the edge direction.
        var horizontal = new Vector3d(outward.X, outward.Y, 0);
        if (horizontal.Length <= RhinoMath.ZeroTolerance)
        {
            horizontal = Vector3d.CrossProduct(edgeVector, Vector3d.ZAxis);
        }

        horizontal.Unitize();
        return horizontal;
    }

    /// <summary>
    /// 根据指定原点和法向量创建窗户平面。
    /// </summary>
    /// <param name="origin">窗户平面原点。</param>
    /// <param name="faceNormal">窗户所在立面的法向量。</param>
    /// <returns>构造的窗户平面。</returns>
    public static Plane CreateWindowPlane(Point3d origin, Vector3d faceNormal)
    {
        faceNormal.Unitize();
        var zAxis = Vector3d.ZAxis;
        // Z × normal is horizontal and runs along the facade, and world Z becomes the plane's Y
        // axis, so the plane normal equals a horizontal face normal; e.g. normal (0,-1,0) gives X
        // (1,0,0) and plane normal (0,-1,0). A vertical normal gives a zero cross product, so
        // world X is used.
        var xAxis = Vector3d.CrossProduct(Vector3d.ZAxis, faceNormal);
        if (xAxis.Length < RhinoMath.ZeroTolerance)
        {
            xAxis = Vector3d.XAxis;
        }

        xAxis.Unitize();
        return new Plane(origin, xAxis, zAxis);
    }

    private static double ResolveDepthValue(List<double> depths, int index)
    {
        const double fallbackDepth = Window.DEFAULT_DEPTH;
        if (depths is null || depths.Count == 0)
        {
            return fallbackDepth;
        }

        // A single depth applies to every point; otherwise depths match points by index, and
        // missing entries fall back to Window.DEFAULT_DEPTH, e.g. three depths for five points
        // give the default for points 3 and 4.
        if (depths.Count == 1)
        {
            return depths[0];
        }

        if (index < depths.Count)
        {
            return depths[index];
        }

        return fallbackDepth;
    }

    #endregion
}
