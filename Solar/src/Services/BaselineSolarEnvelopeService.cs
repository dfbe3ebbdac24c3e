/*
 * Turns a base grid into a height envelope. Each window's sun directions that are not dead-angle
 * blocked become a fan-shaped cone mesh from the window plane origin, and
 * SunMeshHelper.GetLowestIntersectionHeights then caps each cell at the lowest height where a
 * vertical ray from its corners meets a cone. Calculate checks its arguments and builds the cones
 * through BuildSunConeMeshes. It returns an unchanged copy of the grid when there are no windows,
 * no cells or no usable cones. ExtractNonDeadAngleVectors pairs each window's VectorsMap with
 * config.SunVectors by index.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services;

/// <summary>
/// 负责计算基线光环境的服务，综合窗户和支持网格参数得到可视化体数据。
/// </summary>
public class BaselineSolarEnvelopeService
{
    /// <summary>
    /// 计算基于窗户和网格的光环境的可视化网格体，考虑高度限制和太阳遮挡因素。
    /// </summary>
    /// <param name="grid">输入基准网格指挥</param>
    /// <param name="windows">窗户列表，包含位置和深度等窗户信息。</param>
    /// <param name="config">项目配置，包含太阳矢量和相关参数。</param>
    /// <returns>表示计算得到体量的网格对象。</returns>
    public static Grid Calculate(Grid grid, List<Window> windows, ProjectConfig config)
    {
        if (grid is null)
        {
            throw new ArgumentNullException(nameof(grid));
        }

        if (windows is null)
        {
            throw new ArgumentNullException(nameof(windows));
        }

        if (config is null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        // Returning a copy keeps the caller's grid unmodified on every path, just as
        // GetLowestIntersectionHeights works on a duplicate.
        if (windows.Count == 0 || grid.Count == 0)
        {
            return grid.Duplicate();
        }

        var coneDataList = BuildSunConeMeshes(windows, config);
        if (coneDataList.Count == 0)
        {
            return grid.Duplicate();
        }

        // 设置一个体量高度上限
        const double HeightLimit = SunMeshHelper.DEFAULT_HEIGHT_LIMIT;

        return SunMeshHelper.GetLowestIntersectionHeights(coneDataList, grid, HeightLimit);
    }

    private static List<SunMeshHelper.ConicMeshData> BuildSunConeMeshes(List<Window> windows, ProjectConfig config)
    {
        var coneDataList = new List<SunMeshHelper.ConicMeshData>(windows.Count);
        foreach (var window in windows)
        {   
            var effectiveSunVectors = ExtractNonDeadAngleVectors(window, config);
            // CreateConicMesh throws when it gets fewer than two vectors, so a window with zero or
            // one usable direction is skipped here instead of failing the whole calculation.
            if (effectiveSunVectors.Count < 2)
            {
                continue;
            }

            var origin = window.Plane.Origin;
            var coneData = SunMeshHelper.CreateConicMesh(effectiveSunVectors, origin, 600_000.0);
            coneDataList.Add(coneData);
        }

        return coneDataList;
    }

    private static List<Vector3d> ExtractNonDeadAngleVectors(Window window, ProjectConfig config)
    {
        var vectors = new List<Vector3d>();
        if (window.VectorsMap is null || config.SunVectors is null)
        {
            return vectors;
        }

        // Only indices present in both lists are paired, so extra entries in the longer list are
        // ignored; for example, 24 map entries and 20 sun vectors give 20 pairs.
        int total = Math.Min(window.VectorsMap.Count, config.SunVectors.Count);
        for (int i = 0; i < total; i++)
        {
            // Only dead-angle hours are removed; Undefined hours stay in the cone.
            if (window.VectorsMap[i] != Window.VectorBlockReason.BlockedByDeadAngle)
            {
                vectors.Add(config.SunVectors[i]);
            }
        }

        return vectors;
    }
}
