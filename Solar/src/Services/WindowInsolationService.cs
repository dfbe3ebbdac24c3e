/*
 * Decides whether a window gets enough continuous direct sun by casting a ray from the window
 * plane's origin along each sun vector and testing it against meshes. Calculate copies the window,
 * rebuilds a per-vector block-reason map from the previous one, fills the Undefined entries by ray
 * casting, and stores the map and a compliance status on the copy. DetermineComplianceStatus
 * grades a map by its longest uninterrupted sunlit run and its total sunlit count.
 * GetRequiredInsolationMinutes maps latitude to the required minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services
{
    public class WindowInsolationService
    {
        /// <summary>
        /// A partial pass needs 30 more total sunlit minutes than the requirement, plus one
        /// continuous run of at least 60 minutes.
        /// </summary>
        private const double PARTIAL_EXTRA_HOURS = 0.5;
        private const double PARTIAL_COMPLIANCE_MIN_RUN_MINUTES = 60;

        public static Window Calculate(
            Window window,
            List<Mesh> contextMeshes,
            ProjectConfig config,
            bool trustExistingMap = true,
            bool allowEarlyExit = true,
            bool isEnvelopeEvaluation = false)
        {
            var updatedWindow = window.Copy();
            var sunVectors = config.SunVectors;
            // Null meshes are dropped and a null list becomes empty, so with no meshes every
            // ray-cast vector ends up Unblocked.
            var evaluationMeshes = contextMeshes?.Where(m => m != null).ToList() ?? new List<Mesh>();
            var preparedVectorsMap = PrepareVectorsMap(window.VectorsMap, sunVectors, trustExistingMap);

            var (finalVectorsMap, complianceStatus) = EvaluateVectorsAndCompliance(
                updatedWindow,
                sunVectors,
                preparedVectorsMap,
                evaluationMeshes,
                config,
                allowEarlyExit,
                isEnvelopeEvaluation);

            updatedWindow.ComplianceStatus = complianceStatus;
            updatedWindow.VectorsMap = finalVectorsMap;

            return updatedWindow;
        }

        private static List<Window.VectorBlockReason> PrepareVectorsMap(
            List<Window.VectorBlockReason> existingVectorsMap,
            List<Vector3d> sunVectors,
            bool trustExistingMap)
        {
            int totalVectors = sunVectors.Count;
            // A stored map is reused only when its length matches the vector count, and it is
            // copied so the input list is not changed; otherwise every entry starts Undefined.
            // Either way there is exactly one entry per sun vector, which the evaluation loop
            // relies on when it indexes the map.
            var vectorsMap = existingVectorsMap != null && existingVectorsMap.Count == totalVectors
                ? new List<Window.VectorBlockReason>(existingVectorsMap)
                : Enumerable.Repeat(Window.VectorBlockReason.Undefined, totalVectors).ToList();

            for (int i = 0; i < vectorsMap.Count; i++)
            {
                var reason = vectorsMap[i];
                // Dead-angle blocks are kept, Unblocked entries are re-tested, context blocks are
                // re-tested only when the map is not trusted, and any other reason stays; with
                // trust off, [Unblocked, BlockedByContext, BlockedByDeadAngle] becomes [Undefined,
                // Undefined, BlockedByDeadAngle].
                if (reason == Window.VectorBlockReason.BlockedByDeadAngle)
                {
                    continue;
                }

                if (reason == Window.VectorBlockReason.Unblocked)
                {
                    vectorsMap[i] = Window.VectorBlockReason.Undefined;
                    continue;
                }

                if (!trustExistingMap && reason == Window.VectorBlockReason.BlockedByContext)
                {
                    vectorsMap[i] = Window.VectorBlockReason.Undefined;
                }
            }

            return vectorsMap;
        }

        private static (List<Window.VectorBlockReason>, Window.InsolationComplianceStatus) EvaluateVectorsAndCompliance(
            Window window,
            List<Vector3d> sunVectors,
            List<Window.VectorBlockReason> vectorsMap,
            List<Mesh> evaluationMeshes,
            ProjectConfig config,
            bool allowEarlyExit,
            bool isEnvelopeEvaluation)
        {
            int totalVectors = sunVectors.Count;
            // Required run length in vector steps, rounded up: 120 minutes at 5 per vector is 24,
            // and 90 at 7 is 13.
            int required = (int)Math.Ceiling(config.RequiredInsolationMinutes / (double)config.MinutesPerVector);
            int currentRun = 0;
            double selfShadowTolerance = window.SelfShadowTolerance;

            for (int i = 0; i < totalVectors; i++)
            {
                var currentReason = vectorsMap[i];
                // Entries already decided are not cast again; any blocked reason resets the
                // current run.
                if (currentReason != Window.VectorBlockReason.Undefined)
                {
                    if (currentReason != Window.VectorBlockReason.Unblocked)
                    {
                        currentRun = 0;
                    }
                    else
                    {
                        currentRun++;
                    }
                    continue;
                }

                var vector = sunVectors[i];
                vector.Unitize();
                var ray = new Ray3d(window.Plane.Origin, vector);
                bool blocked = false;

                for (int m = 0; m < evaluationMeshes.Count; m++)
                {
                    var mesh = evaluationMeshes[m];
                    if (mesh == null)
                    {
                        continue;
                    }

                    // A NaN or negative distance counts as no hit; the first mesh that reports a
                    // hit ends the search and labels the vector as an envelope or context block.
                    double hitDistance = MeshRayHelper.CastRayWithSelfShadowHandling(ray, mesh, selfShadowTolerance);
                    if (double.IsNaN(hitDistance) || hitDistance < 0)
                    {
                        continue;
                    }

                    vectorsMap[i] = isEnvelopeEvaluation
                        ? Window.VectorBlockReason.BlockedByEnvelope
                        : Window.VectorBlockReason.BlockedByContext;
                    blocked = true;
                    break;
                }

                if (blocked)
                {
                    currentRun = 0;
                }
                else
                {
                    vectorsMap[i] = Window.VectorBlockReason.Unblocked;
                    currentRun++;
                }

                // This check runs only after a ray-cast vector. On early exit the remaining
                // entries stay Undefined, so the map can be incomplete even though the status is
                // Ok.
                if (currentRun >= required && allowEarlyExit)
                {
                    return (vectorsMap, Window.InsolationComplianceStatus.Ok);
                }
            }

            var finalStatus = DetermineComplianceStatus(vectorsMap, config);
            return (vectorsMap, finalStatus);
        }

        public static Window.InsolationComplianceStatus DetermineComplianceStatus(
            List<Window.VectorBlockReason> vectorsMap,
            ProjectConfig config,
            bool includeUndefined = false)
        {
            int required = (int)Math.Ceiling(config.RequiredInsolationMinutes / (double)config.MinutesPerVector);
            // Partial total in vector steps, e.g. ceil(150 / 5) = 30 for 120 required minutes at 5
            // per vector.
            int requiredPartial = (int)Math.Ceiling((config.RequiredInsolationMinutes + PARTIAL_EXTRA_HOURS * 60) / config.MinutesPerVector);
            int currentRun = 0;
            int maxRun = 0;
            int cumulativeSunlitVectors = 0;

            // Runs are counted in list order and do not wrap from the end back to the start;
            // includeUndefined lets untested entries count as sunlit.
            for (int i = 0; i < vectorsMap.Count; i++)
            {
                var reason = vectorsMap[i];
                if (!(reason == Window.VectorBlockReason.Unblocked || (includeUndefined && reason == Window.VectorBlockReason.Undefined)))
                {
                    currentRun = 0;
                    continue;
                }

                currentRun++;
                cumulativeSunlitVectors++;
                if (currentRun > maxRun)
                {
                    maxRun = currentRun;
                }
            }

            if (maxRun >= required)
            {
                return Window.InsolationComplianceStatus.Ok;
            }

            // The run threshold is not rounded, so at 7 minutes per vector 60 / 7 ≈ 8.57 needs a
            // run of 9. At 5 per vector, runs of 16 and 15 miss the 24 needed for Ok, but 31
            // sunlit vectors and a longest run of 16 give PartialOk.
            if (cumulativeSunlitVectors >= requiredPartial && maxRun >= PARTIAL_COMPLIANCE_MIN_RUN_MINUTES / config.MinutesPerVector)
            {
                return Window.InsolationComplianceStatus.PartialOk;
            }

            return Window.InsolationComplianceStatus.NotOk;
        }

        public static int GetRequiredInsolationMinutes(double latitude)
        {
            double northernThreshold = 58.0;
            double southernThreshold = 48.0;

            // Above 58° needs 150 minutes, 48° to 58° inclusive needs 120, and below 48° needs 90;
            // the final return is reached only for NaN, where every comparison is false.
            if (latitude > northernThreshold)
            {
                return 150;
            }

            if (latitude <= northernThreshold && latitude >= southernThreshold)
            {
                return 120;
            }

            if (latitude < southernThreshold)
            {
                return 90;
            }

            return 120;
        }
    }
}
