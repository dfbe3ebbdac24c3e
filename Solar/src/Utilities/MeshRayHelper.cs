/*
 * Finds how far along a ray a mesh is hit while ignoring hits closer than a self-shadow tolerance,
 * such as a ray that starts on or near its own surface. IsSelfShadowHit classifies one distance
 * against that tolerance, and CastRayWithSelfShadowHandling returns the first acceptable distance
 * or NaN.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Solar.Utilities;

/// <summary>
/// 提供射线与网格相交的辅助方法，专注于处理自身阴影减法逻辑。
/// 用于解决射线穿过自身邻近表面时的近距离碰撞问题。
/// </summary>
public static class MeshRayHelper
{
    /// <summary>
    /// 检查射线是否有效穿过自身阴影容差范围，即距离小于容差且非无效值（NaN）
    /// </summary>
    public static bool IsSelfShadowHit(double distance, double tolerance)
    {
        return !double.IsNaN(distance) && distance >= 0 && distance < tolerance;
    }

    /// <summary>
    /// 投射单条射线进入网格，距离极近时尝试远距离射线以避免近距离碰撞（避免自身阴影误判）
    /// </summary>
    /// <param name="ray">射线，包含起点和方向信息</param>
    /// <param name="mesh">用于碰撞的网格</param>
    /// <param name="selfShadowTolerance">自身阴影容差，距离小于此值认为射线自身碰撞</param>
    /// <returns>命中点距离射线起点的距离，若无有效命中返回 NaN</returns>
    public static double CastRayWithSelfShadowHandling(Ray3d ray, Mesh mesh, double selfShadowTolerance)
    {
        if (mesh == null)
        {
            return double.NaN;
        }

        // 优先使用射线命中检测
        double hitDist = Intersection.MeshRay(mesh, ray);

        // 如果命中无效或距离为负数，返回 NaN
        if (double.IsNaN(hitDist) || hitDist < 0)
        {
            return double.NaN;
        }

        if (hitDist >= selfShadowTolerance)
        {
            return hitDist;
        }

        // 命中距离过近，可能是自身阴影产生误判，尝试使用远距离线命中检测

        Vector3d dir = ray.Direction;
        dir.Unitize();

        Point3d farPoint = ray.Position + dir * 1_000_000.0;
        var line = new Line(ray.Position, farPoint);

        // MeshRay reports only one hit, so when that hit is too close a long line is intersected
        // instead to get every crossing, and the first listed point at or beyond the tolerance is
        // returned.
        var pts = Intersection.MeshLine(mesh, line, out _);

        if (pts == null || pts.Length == 0)
        {
            return double.NaN;
        }

        foreach (var pt in pts)
        {
            double dist = ray.Position.DistanceTo(pt);
            if (dist >= selfShadowTolerance)
            {
                return dist;
            }
        }

        return double.NaN;
    }
}
