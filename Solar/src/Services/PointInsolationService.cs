using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Solar.Models;

namespace Solar.Services;

    /// <summary>
    /// Counts sunlit minutes at each point by casting a ray along each sun vector against the
    /// joined context.
    /// </summary>
    public static class PointInsolationService
    {
        /// <summary>
        /// Calculates insolation hours for each point.
        /// </summary>
        /// <returns>
        /// A tuple containing:
        /// 1. A list of total insolation minutes (parallel to points list).
        /// 2. A list of raw boolean detail lists for each vector (parallel to points list).
        /// If false: Sun is BLOCKED by context.
        /// </returns>
        public static (List<double> TotalMinutes, List<List<bool>> DetailedResults) Calculate(List<Point3d> points, List<Mesh> contextMeshes, ProjectConfig config)
        {
            var minutes = new List<double>();
            var detailedResults = new List<List<bool>>();

            // The result lists are empty when input is missing or the config fails IsValid;
            // otherwise both stay parallel to points.
            if (points == null || points.Count == 0 || config == null || !config.IsValid())
                return (minutes, detailedResults);

            var sunVectors = config.SunVectors;
            var minutesPerVector = config.MinutesPerVector;

            // Optimization: Join all context meshes into one for faster raycasting
            var joinedContext = Core.Utilities.MeshHelpers.JoinMeshes(contextMeshes);

            foreach (var point in points)
            {
                // pointDetails follows the order of config.SunVectors, and true means the sun
                // reaches the point.
                var pointDetails = new List<bool>(sunVectors.Count);
                int totalMinutes = 0;

                foreach (var vector in sunVectors)
                {
                    // Check intersection
                    // Ray from point along vector
                    bool isBlocked = IsBlocked(point, vector, joinedContext);
                    
                    // "TRUE means sun reaches the point" -> !isBlocked
                    bool sunReaches = !isBlocked;
                    
                    pointDetails.Add(sunReaches);

                    if (sunReaches)
                    {
                        totalMinutes += minutesPerVector;
                    }
                }

                // With 60 vectors at 10 minutes each and 45 unblocked, 450 is stored.
                minutes.Add(totalMinutes);
                detailedResults.Add(pointDetails);
            }

            return (minutes, detailedResults);
        }

        private static bool IsBlocked(Point3d point, Vector3d sunVector, Mesh mesh)
        {
            // A null joined context, for example with no context meshes, leaves every vector
            // unblocked.
            if (mesh == null) return false; // No context = no blockage

            // Ensure vector is unitized (should be, but safety)
            var dir = sunVector;
            // The copy is unitized so a non-unit sun vector still gives a valid ray direction, and
            // config.SunVectors is not altered.
            dir.Unitize();

            var ray = new Ray3d(point, dir);
            
            // Rhino raycast
            // We only need to know IF it hits, not where.
            var hit = Intersection.MeshRay(mesh, ray);

            // Returns a negative value if no hit.
            // Note: might hit the mesh itself if point is ON the mesh surface.
            // This is why initial points should be slightly offset.
            return !double.IsNaN(hit) && hit >= 0;
        }
    }
