using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Solar.Utilities;

// 提供射线与几何图形相交的辅助方法集合
// 目前优先线段射线 2D 相交测试
/// <summary>
/// 提供射线与几何图形相交的辅助方法集合。
/// 当前包括二维线段与射线的相交检测功能。
/// </summary>
public static class GeometryHelpers
{
    /// <summary>
    /// 测试从指定原点和方向入射的二维射线是否能与由两个端点定义的二维线段相交。
    /// </summary>
    /// <param name="rayOrigin">射线的起点（二维点）</param>
    /// <param name="rayDir">射线的方向向量（二维矢量）</param>
    /// <param name="segmentStart">线段的起始点（二维点）</param>
    /// <param name="segmentEnd">线段的结束点（二维点）</param>
    /// <returns>如果射线与线段相交返回true，否则返回false</returns>
    public static bool IntersectRaySegment2D(Point2d rayOrigin, Vector2d rayDir, Point2d segmentStart, Point2d segmentEnd)
    {
        Vector2d d1 = rayDir; // 射线方向向量d1
        Vector2d d2 = new Vector2d(segmentEnd.X - segmentStart.X, segmentEnd.Y - segmentStart.Y); // 线段方向向量d2
        Vector2d o = new Vector2d(segmentStart.X - rayOrigin.X, segmentStart.Y - rayOrigin.Y); // 从射线起点到线段起点的向量o

        // denom is the 2D cross product d1 x d2; near zero means parallel or collinear, and
        // collinear overlap is reported as a miss.
        double denom = d1.X * d2.Y - d1.Y * d2.X; // 计算向量d1与d2的叉积，用于判断是否平行
        if (Math.Abs(denom) < 1e-9)
        {
            return false; // 如果接近0，说明射线和线段平行或共线，视为不相交
        }

        // 计算射线参数t和线段参数s，用于解线性方程组求交点
        double t = (o.X * d2.Y - o.Y * d2.X) / denom;
        double s = (o.X * d1.Y - o.Y * d1.X) / denom;

        // 判断交点参数是否在合理范围内：t>=0表示交点在射线正向，s在[0,1]表示交点在线段内
        return t >= 0 && s >= 0 && s <= 1;
    }

    /// <summary>
    /// 使用投影平面矩阵，将三维点投影为平面二维点。
    /// </summary>
    /// <param name="point">输入的三维点</param>
    /// <param name="plane">表示投影的平面</param>
    /// <returns>投影到平面的二维点坐标</returns>
    public static Point2d ProjectPointToPlane(Point3d point, Plane plane)
    {
        // The result is correct only while XAxis and YAxis are orthonormal; the offset along the
        // plane normal is dropped.
        Vector3d vec = point - plane.Origin; // 向量从平面原点指向该三维点
        double x = vec * plane.XAxis; // 投影到平面的X轴上的坐标分量
        double y = vec * plane.YAxis; // 投影到平面的Y轴上的坐标分量
        return new Point2d(x, y); // 返回二维投影坐标
    }

    /// <summary>
    /// 对一组包含二维边（线段）信息进行遍历，测试射线是否与任一条边相交。
    /// </summary>
    /// <param name="rayOrigin">射线起点（二维点）</param>
    /// <param name="rayDir">射线方向（二维矢量）</param>
    /// <param name="edges">边的列表，每条边由线段起点和终点组成的元组</param>
    /// <returns>如果射线与任一条边相交，返回true；遍历完所有边无相交则返回false</returns>
    public static bool TestRayAgainstEdges(Point2d rayOrigin, Vector2d rayDir, List<(Point2d start, Point2d end)> edges)
    {
        // Returns on the first hit, so order of edges only affects speed; an empty list gives
        // false.
        foreach (var edge in edges) // 遍历每条边，依次测试射线相交情况
        {
            var segStart = edge.start; // 当前边的起点
            var segEnd = edge.end;     // 当前边的终点
            if (IntersectRaySegment2D(rayOrigin, rayDir, segStart, segEnd))
            {
                return true; // 发现有相交，立即返回true
            }
        }
        return false; // 遍历完所有边后无相交，返回false
    }
}
