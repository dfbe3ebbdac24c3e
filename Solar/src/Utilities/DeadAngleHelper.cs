using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Solar.Models;
namespace Solar.Utilities;
/// <summary>
/// Provides helper methods for processing dead-angle effects related to window geometry and solar blocking.
/// </summary>
public static class DeadAngleHelper
{
    #region 方法

    /// <summary>
    /// 根据窗户的死角特征初始化遮挡信息列表。
    /// </summary>
    /// <param name="sunVectors">太阳方向向量列表，每个向量代表一个时间点太阳的方向。</param>
    /// <param name="windowPlane">窗户所在的平面，用于定义窗户的局部坐标系。</param>
    /// <param name="windowWidth">窗户的总宽度。</param>
    /// <param name="windowDepth">窗户的总深度。</param>
    /// <returns>返回一个列表，包含每个时间点对应的遮挡原因（是否被死角阻挡）。</returns>
    public static List<Window.VectorBlockReason> InitializeBaselineVectorMap(IList<Vector3d> sunVectors, Plane windowPlane, double windowWidth, double windowDepth)
    {
        var vectorCount = sunVectors.Count;
        // Every vector starts as Undefined (not yet evaluated) and only dead-angle hits are
        // overwritten, so a vector that is not blocked by a dead angle keeps the Undefined value.
        var vectorBlockReasons = Enumerable.Repeat(Window.VectorBlockReason.Undefined, vectorCount).ToList(); // 初始化一个遮挡原因的列表，默认未定义。
        var deadAngle = IsBlockedByDeadAngle(sunVectors, windowPlane, windowWidth, windowDepth); // 获取窗户死角的判断结果。

        // 如果死角判断结果有效，则将对应的时间点标记为被死角阻挡。
        for (int i = 0; i < vectorCount && i < deadAngle.Length; i++)
        {
            if (deadAngle[i])
            {
                vectorBlockReasons[i] = Window.VectorBlockReason.BlockedByDeadAngle;
            }
        }
        return vectorBlockReasons;
    }

    /// <summary>
    /// 判断给定方向的太阳向量是否因窗户死角特征而被遮挡。
    /// </summary>
    /// <param name="dirs">方向向量列表</param>
    /// <param name="windowPlane">窗户平面</param>
    /// <param name="width">窗户宽度</param>
    /// <param name="depth">窗户深度</param>
    /// <returns>每个向量对应的遮挡布尔列表</returns>
    public static bool[] IsBlockedByDeadAngle(IList<Vector3d> dirs, Plane windowPlane, double width, double depth)
    {
        if (dirs == null)
        {
            return Array.Empty<bool>();
        }

        int n = dirs.Count;
        bool[] blocked = new bool[n];

        // k is width over depth; a zero or negative depth becomes 1e-9, so k grows huge and almost
        // nothing in front of the window is blocked.
        double k = width / (depth <= 0 ? 1e-9 : depth);

        // 提取窗户平面的XAxis和ZAxis分量到本地变量
        var xAxis = windowPlane.XAxis;
        var zAxis = windowPlane.ZAxis;
        double xAxisX = xAxis.X, xAxisY = xAxis.Y, xAxisZ = xAxis.Z;
        double zAxisX = zAxis.X, zAxisY = zAxis.Y, zAxisZ = zAxis.Z;

        for (int i = 0; i < n; i++)
        {
            var dir = dirs[i];
            double dirX = dir.X, dirY = dir.Y, dirZ = dir.Z;

            // 使用分量代替Rhino.Geometry.Vector3d.Dot
            double dotZ = dirX * zAxisX + dirY * zAxisY + dirZ * zAxisZ;

            // 若太阳方向背对窗户法向量，视为被遮挡
            if (dotZ <= 0)
            {
                blocked[i] = true;
                continue;
            }

            // 使用分量代替Rhino.Geometry.Vector3d.Dot
            double dotX = dirX * xAxisX + dirY * xAxisY + dirZ * xAxisZ;

            // 判断单侧死角遮挡条件：尺寸比大于cos(这个向量和窗户法向量的夹角)
            blocked[i] = Math.Abs(dotX) > dotZ * k;
        }

        return blocked;
    }
    #endregion
}
