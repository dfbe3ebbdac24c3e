/*
 * Builds sun-cone meshes and uses them to give each grid cell a height. CreateConicMesh fans
 * triangles from an apex out to points along consecutive sun vectors and records the planes of the
 * first and last triangles. GetLowestIntersectionHeights casts a vertical ray from each cell
 * corner against all cones and keeps the lowest hit for each shared corner. For cells whose
 * corners are only partly hit, it also tests the boundary planes through EvaluatePlaneHeight.
 * Results are floored to multiples of the cell size and written to a copy of the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Solar.Models;

namespace Solar.Utilities;

/// <summary>
/// 提供太阳网格生成的辅助方法及数据结构。
/// </summary>
public static class SunMeshHelper
{
    #region 嵌套类型
    /// <summary>
    /// 表示一个圆锥形网格及其两个边界平面。
    /// </summary>
    public class ConicMeshData
    {
        /// <summary>
        /// 获取表示圆锥形体的三角形 <see cref="Rhino.Geometry.Mesh"/>。
        /// </summary>
        public Mesh Mesh { get; set; }

        /// <summary>
        /// 获取第一条光线形成的平面（作为圆锥体的一边的边界）。
        /// </summary>
        public Plane FirstBoundaryPlane { get; set; }

        /// <summary>
        /// 获取最后一条光线形成的平面（作为圆锥体的另一边的边界）。
        /// </summary>
        public Plane LastBoundaryPlane { get; set; }
    }
    #endregion

    #region 常量
    /// <summary>
    /// 各种光线相交计算里默认使用的高度限制值。
    /// </summary>
    public const double DEFAULT_HEIGHT_LIMIT = 1e6;
    #endregion

    #region 公共方法
    /// <summary>
    /// 根据太阳方向向量创建一个圆锥形网格。网格起点为一个固定点，终点沿太阳方向向量延伸，
    /// 并且对两个太阳方向向量之间建立三角形面。
    /// </summary>
    /// <param name="sunVectors">太阳方向单位向量的集合。</param>
    /// <param name="origin">圆锥体顶点位置，即光线起点。</param>
    /// <param name="distance">延伸距离，用来确定太阳方向上的终点距离。</param>
    /// <returns>圆锥形网格及两边界平面信息的 <see cref="ConicMeshData"/> 实例。</returns>
    /// <exception cref="ArgumentException">当初始化太阳向量少于两个时抛出。</exception>
    public static ConicMeshData CreateConicMesh(List<Vector3d> sunVectors, Point3d origin, double distance = 600_000)
    {
        if (sunVectors == null || sunVectors.Count < 2)
        {
            throw new ArgumentException("At least two sun vectors are required.");
        }

        int n = sunVectors.Count;
        // Vertex i+1 is origin + sunVectors[i] * distance; a unit vector with distance 600000 puts
        // its endpoint 600000 from the apex.
        var endPts = sunVectors.Select(v => origin + v * distance).ToList();

        var mesh = new Mesh();
        mesh.Vertices.Add(origin);
        foreach (var pt in endPts)
        {
            mesh.Vertices.Add(pt);
        }

        // 为相邻的太阳方向向量构建扇形三角形网格面
        for (int i = 0; i < n - 1; i++)
        {
            // Vertex 0 is the apex, so face i joins it with the endpoints of vectors i and i+1; n
            // vectors give n-1 triangles, e.g. three vectors give (0,1,2) and (0,2,3).
            mesh.Faces.AddFace(0, i + 1, i + 2);
        }

        mesh.Normals.ComputeNormals();
        mesh.Compact();

        var p0 = endPts[0];
        var p1 = endPts[1];
        // Each boundary plane passes through the apex and two adjacent endpoints, so it is the
        // plane of the first or last fan triangle; with exactly two vectors both planes come from
        // the same triangle.
        var planeFirst = new Plane(origin, p0, p1);

        var pLast0 = endPts[n - 2];
        var pLast1 = endPts[n - 1];
        var planeLast = new Plane(origin, pLast0, pLast1);

        return new ConicMeshData
        {
            Mesh = mesh,
            FirstBoundaryPlane = planeFirst,
            LastBoundaryPlane = planeLast
        };
    }

    /// <summary>
    /// 对每个网格单元，采用四个角点向Z轴正方向投射射线，求最低相交高程。
    /// </summary>
    /// <param name="coneData">表示锥形网格及其边界平面的数据列表。</param>
    /// <param name="grid">目标网格，用于获取每个单元的位置信息和添加高度结果。</param>
    /// <param name="heightLimit">每个角点初始便设置的高度限制，0失败。</param>
    /// <returns>返回计算后每个单元高度匹配的<see cref="Grid"/>。</returns>
    public static Grid GetLowestIntersectionHeights(List<ConicMeshData> coneData, Grid grid, double heightLimit = DEFAULT_HEIGHT_LIMIT)
    {
        if (coneData == null)
        {
            throw new ArgumentNullException(nameof(coneData));
        }

        if (grid == null)
        {
            throw new ArgumentNullException(nameof(grid));
        }

        Grid result = grid.Duplicate();
        if (coneData.Count == 0 || result.Count == 0)
        {
            return result;
        }

        // 预先提取所有 ConicMeshData 对应的网格列表
        var meshList = coneData.Select(cd => cd.Mesh).ToList();

        // 用一个字典，记录网格的四个角点对应的最近相交高度（初始化为heightLimit）
        Dictionary<GridIndex, double> cornerHeightMap = [];

        // 预生成初始相交距离
        foreach (var kvp in result.Cells)
        {
            var (idx, _) = kvp;
            // Corners are keyed by grid index, so neighbouring cells share one entry and one ray,
            // and TryAdd leaves corners already added by an earlier cell untouched.
            cornerHeightMap.TryAdd(new GridIndex(idx.I, idx.J), heightLimit);
            cornerHeightMap.TryAdd(new GridIndex(idx.I + 1, idx.J), heightLimit);
            cornerHeightMap.TryAdd(new GridIndex(idx.I + 1, idx.J + 1), heightLimit);
            cornerHeightMap.TryAdd(new GridIndex(idx.I, idx.J + 1), heightLimit);
        }

        // 对所有的网格单元，对每个点，发射射线
        double originX = grid.Plane.Origin.X;
        double originY = grid.Plane.Origin.Y;
        double originZ = grid.Plane.Origin.Z;
        double cellSize = grid.CellSize;

        var keys = cornerHeightMap.Keys.ToList();
        foreach (var idx in keys)
        {
            Point3d pt = new(originX + idx.I * cellSize, originY + idx.J * cellSize, originZ);
            Ray3d ray = new(pt, Vector3d.ZAxis);
            double minDist = heightLimit;
            foreach (Mesh mesh in meshList)
            {
                double dist = Intersection.MeshRay(mesh, ray);
                // Only positive, finite hits below the current minimum count, so a corner whose
                // ray hits no cone keeps heightLimit, which later marks it as not blocked.
                if (dist > 0 && double.IsFinite(dist) && dist < minDist)
                {
                    minDist = dist;
                }
            }
            cornerHeightMap[idx] = minDist;
        }

        foreach (var kvp in result.Cells)
        {
            var (idx, cell) = kvp;
            GridIndex idx00 = new(idx.I, idx.J);
            GridIndex idx10 = new(idx.I + 1, idx.J);
            GridIndex idx11 = new(idx.I + 1, idx.J + 1);
            GridIndex idx01 = new(idx.I, idx.J + 1);
            double hCorner00 = cornerHeightMap[idx00];
            double hCorner10 = cornerHeightMap[idx10];
            double hCorner11 = cornerHeightMap[idx11];
            double hCorner01 = cornerHeightMap[idx01];
            int blockedCount = 0;

            // 统计角点是否被阻挡
            if (hCorner00 < heightLimit) blockedCount++;
            if (hCorner10 < heightLimit) blockedCount++;
            if (hCorner11 < heightLimit) blockedCount++;
            if (hCorner01 < heightLimit) blockedCount++;
            double finalHeight = Math.Min(Math.Min(hCorner00, hCorner10), Math.Min(hCorner11, hCorner01));
            // Boundary planes are tested only for mixed cells, where one to three corners were
            // hit, so a cone edge passing through the cell can lower it; cells with all or no
            // corners hit keep the corner minimum.
            if (blockedCount > 0 && blockedCount < 4)
            {
                Point3d[] corners =
                [
                    new(originX + idx00.I * cellSize, originY + idx00.J * cellSize, originZ),
                    new(originX + idx10.I * cellSize, originY + idx10.J * cellSize, originZ),
                    new(originX + idx11.I * cellSize, originY + idx11.J * cellSize, originZ),
                    new(originX + idx01.I * cellSize, originY + idx01.J * cellSize, originZ)
                ];

                foreach (ConicMeshData cd in coneData)
                {
                    double zFirst = EvaluatePlaneHeight(cd.FirstBoundaryPlane, corners);
                    double zLast = EvaluatePlaneHeight(cd.LastBoundaryPlane, corners);
                    // 取当前锥形的较低平面高度作为此锥形候选
                    double zBound = Math.Min(zFirst, zLast);
                    // A boundary plane lying at or below zero over the cell is ignored.
                    if (zBound > 0 && zBound < finalHeight)
                    {
                        finalHeight = zBound;
                    }
                }
            }
            // Heights snap down to whole cells, e.g. 2750 with cell size 1000 becomes 2000, while
            // an unblocked cell at 1e6 stays 1e6; negative results are then clamped to 0.
            double snappedHeight = Math.Floor(finalHeight / cellSize) * cellSize;
            cell.Height = Math.Max(0, snappedHeight);
        }

        return result;
    }
    #endregion

    #region 私有方法
    /// <summary>
    /// 计算平面在给定角点数组上的最低投影 Z 值。
    /// </summary>
    private static double EvaluatePlaneHeight(Plane plane, Point3d[] corners)
    {
        double minZ = double.MaxValue;
        foreach (var corner in corners)
        {
            // The plane's height straight above the corner, from n·(p - o) = 0 solved for Z.
            var n = plane.ZAxis;
            double z = plane.Origin.Z - (n.X * (corner.X - plane.Origin.X) + n.Y * (corner.Y - plane.Origin.Y)) / n.Z;
            minZ = Math.Min(minZ, z);
        }
        // The smallest of the four corner heights is returned, so the lowest point of the plane
        // over the cell decides the candidate.
        return minZ;
    }
    #endregion
}
