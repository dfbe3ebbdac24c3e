using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services
{
    /// <summary>
    /// Service for creating Window objects from Mesh edges.
    /// </summary>
    public static class CreateWindowsService
    {
        /// <summary>
        /// Generates Window objects from mesh edges.
        /// </summary>
        /// <param name="meshes">List of meshes.</param>
        /// <param name="config">Project config (containing SunVectors logic).</param>
        /// <param name="points">Optional list of points for mathematical projection (bypasses mesh logic).</param>
        /// <param name="windowHeights">Optional. List of heights (1 shared, or per-window). Used only for mesh logic.</param>
        /// <param name="widths">Optional. List of widths (1 shared, or per-window).</param>
        /// <param name="openingHeights">Optional. List of opening heights (1 shared, or per-window).</param>
        /// <param name="depths">Optional. List of depths (1 shared, or per-window).</param>
        /// <returns>List of Windows.</returns>
        public static List<Window> Create(
            List<Mesh> meshes,
            ProjectConfig config,
            List<Point3d>? points = null,
            List<double>? windowHeights = null,
            List<double>? widths = null,
            List<double>? openingHeights = null,
            List<double>? depths = null)
        {
            // An empty list is returned, never null, when meshes or config are missing or the
            // config fails IsValid.
            var windows = new List<Window>();

            if (meshes == null || meshes.Count == 0)
                return windows;

            if (config == null || !config.IsValid())
                return windows;

            // 1. Determine number of windows and generate planes
            List<Plane> planes;
            int targetCount;

            // Supplied points take precedence over mesh edges; any non-empty points list skips
            // edge generation, so windowHeights is ignored here.
            if (points != null && points.Count > 0)
            {
                // Strategy: Points -> Vertical Planes
                planes = WindowPlaneHelper.ProjectPointsToMeshPlanes(points, meshes, depths, 0.1);
                // The window count follows the planes produced, so a point that yields no plane
                // also yields no window and shrinks the count the per-window lists must match.
                targetCount = planes.Count;
            }
            else
            {
                // Strategy: Mesh Edges -> Planes
                // windowHeights used here (WindowHeight in GenerateFromMeshEdges)
                double defaultWinHeight = ResolveValue(windowHeights, 0, 1500.0);
                // Only the first depth (or 380 when none is given) shapes the edge planes;
                // per-window depths apply later to each Window only.
                double defaultDepth = ResolveValue(depths, 0, Window.DEFAULT_DEPTH);
                
                // Plane generation uses index 0 of windowHeights and depths before the list
                // lengths are checked, so a mismatched list still influences the planes before the
                // exception below.
                planes = WindowPlaneHelper.GenerateFromMeshEdges(meshes, defaultWinHeight, defaultDepth);
                targetCount = planes.Count;
            }

            // 2. Validate Lists (1 or matches targetCount)
            if (widths != null && widths.Count > 1 && widths.Count != targetCount)
                throw new ArgumentException($"Widths list count ({widths.Count}) must be 1 or match window count ({targetCount}).");
            
            // A list of exactly one value is shared by every window; any other length above one
            // must equal the plane count or the call throws.
            if (openingHeights != null && openingHeights.Count > 1 && openingHeights.Count != targetCount)
                throw new ArgumentException($"Opening heights list count ({openingHeights.Count}) must be 1 or match window count ({targetCount}).");

            if (depths != null && depths.Count > 1 && depths.Count != targetCount)
                throw new ArgumentException($"Depths list count ({depths.Count}) must be 1 or match window count ({targetCount}).");

            // 3. Create windows
            for (int i = 0; i < targetCount; i++)
            {
                double width = ResolveValue(widths, i, Window.DEFAULT_WIDTH);
                double openingHeight = ResolveValue(openingHeights, i, Window.DEFAULT_HEIGHT);
                double depth = ResolveValue(depths, i, Window.DEFAULT_DEPTH);
                
                // planes and the resolved values share index i, which is why the length checks
                // above must run first.
                var plane = planes[i];

                // Calculate baseline vector map immediately (Block Angle logic)
                var vectorsMap = DeadAngleHelper.InitializeBaselineVectorMap(config.SunVectors, plane, width, depth);

                // Every window starts as NotOk and Active; the Id is its index, so ids are unique
                // only within one call.
                var window = new Window
                {
                    Id = $"Window_{i}",
                    Plane = plane,
                    Width = width,
                    Height = openingHeight,
                    Depth = depth,
                    VectorsMap = vectorsMap,
                    ComplianceStatus = Window.InsolationComplianceStatus.NotOk,
                    ParticipationStatus = Window.EnvelopeParticipationStatus.Active
                };

                windows.Add(window);
            }

            return windows;
        }

        /// <summary>
        /// Null or empty lists give the default, one value is shared, otherwise the value at index
        /// is taken. An out-of-range index throws, which the count checks in Create prevent.
        /// </summary>
        private static double ResolveValue(List<double>? values, int index, double defaultValue)
        {
            if (values == null || values.Count == 0)
                return defaultValue;

            // If 1 value, it is shared for all windows
            if (values.Count == 1)
                return values[0];

            // Otherwise return value at index
            return values[index];
        }
    }
}
