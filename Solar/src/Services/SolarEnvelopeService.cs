using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services;

/// <summary>
/// Service for calculating maximum buildable envelope based on solar compliance requirements.
///
/// Uses a voxel-based approach:
/// 1. Resolve the baseline vector maps of the windows against grid and context shading.
/// 2. Classify every window into its participation lane.
/// 3. Apply first-shadow blocking only to cells traversed by rays of baseline-failed windows.
/// 4. Raise unlocked cells in bulk, then one by one, while every active window stays compliant.
///
/// Heights are calculated in cumulative steps based on grid cell size, with cells locked when exceeding 300m.
/// </summary>
public class SolarEnvelopeService
{
    /// <summary>
    /// Default maximum height for voxel cells (300,000 mm = 300 m).
    /// </summary>
    private const double DEFAULT_MAX_HEIGHT = 300000.0; // 300,000 mm = 300 m

    /// <summary>
    /// Calculates the maximum buildable envelope for the given project configuration and grid.
    ///
    /// The algorithm follows this flow:
    /// 1. Resolve the baseline vector maps of the windows with grid and context shading
    /// 2. Classify the windows into participation lanes
    /// 3. Lock the cells crossed by rays of baseline-failed windows
    /// 4. Raise unlocked cells in bulk, then cell by cell, while all active windows pass
    /// 5. Return the updated grid with final heights and compliance bits, and the updated windows
    /// </summary>
    /// <param name="config">The project configuration containing compliance requirements</param>
    /// <param name="grid">The grid to process (typically one with windows attached)</param>
    /// <param name="windows">The windows attached to the grid</param>
    /// <param name="trustInputMap">If true, trust the input baseline map and skip calculation</param>
    /// <param name="contextMeshes">Optional context meshes for shadow calculation</param>
    /// <returns>A tuple containing the updated grid with final heights and compliance bits, and the updated windows</returns>
    public (Grid grid, List<Window> windows) Calculate(ProjectConfig config, Grid grid, List<Window> windows, bool trustInputMap = false, List<Mesh>? contextMeshes = null)
    {
        // Always work on a duplicate of the grid so the original is untouched
        var workingGrid = grid.Duplicate();

        // Copy every attached window so the original list stays unmodified.
        var allWindows = windows.Select(w => w.Copy()).ToList();

        // Step 1: Prepare baseline contribution. Full mode resolves context once; fast mode trusts the input map.
        allWindows = IdentifyBaselineObstacles(allWindows, workingGrid, config, trustInputMap, contextMeshes);

        // Step 1b: Classify every window into its participation lane.
        //   PreSatisfied / SpatiallyExcluded never enter height calculation.
        //   BaselineFailed participates in first-shadow blocking only.
        //   Active participates in all raising phases.
        allWindows = ClassifyWindowParticipation(allWindows, config);

        // Step 2: Apply first-shadow blocking only to existing baseline-failed cells.
        var baselineFailedWindows = allWindows.Where(w => w.ParticipationStatus == Window.EnvelopeParticipationStatus.BaselineFailed).ToList();
        // Runs before the raising phases, so cells crossed by rays of windows that already fail
        // are locked and can never be raised; baseline-failed windows are not rechecked later.
        workingGrid = ApplyFirstShadowRule(workingGrid, baselineFailedWindows, config);

        // Active windows enter height calculation; SpatiallyExcluded and PreSatisfied never do.
        var activeWindows = allWindows.Where(w => w.ParticipationStatus == Window.EnvelopeParticipationStatus.Active).ToList();

        // Step 3: Bulk raise — raise all unlocked cells one step at a time; keep each raise while
        // every active window stays compliant and stop at the first rejected raise.
        (workingGrid, activeWindows) = RaiseCellsBulk(workingGrid, activeWindows, config);

        // Step 4: Incremental raise — probe single unlocked cells on a duplicated grid, accept
        // when the declared-window tests all pass, repeat until a full pass yields no acceptances.
        (workingGrid, activeWindows) = RaiseCellsIncremental(workingGrid, activeWindows, config);

        // Step 5: Complete vector maps for every window (active + lane assignment).
        allWindows = CompleteVectorMaps(allWindows, activeWindows, workingGrid, config);

        // The returned list keeps every window, including excluded and pre-satisfied ones, in
        // input order. Only active windows carry raised-phase results, merged by Id.
        return (workingGrid, allWindows);
    }

    /// <summary>
    /// Prepares the baseline vector-blocking contribution for every window.
    /// trustInputMap: keep the embedded context-blocked reasons and classify only grid-blocked
    /// vectors. Otherwise traverse the grid and resolve visible contexts once.
    /// </summary>
    private List<Window> IdentifyBaselineObstacles(List<Window> windows, Grid grid, ProjectConfig config, bool trustInputMap, List<Mesh>? contextMeshes)
    {
        // Only outer boundary edges of the grid footprint, so a ray is tested against the site
        // outline and not against internal cell seams.
        var grid2DEdges = BuildGrid2DEdges(grid);
        // In trusted mode the context is never rebuilt. Embedded BlockedByContext reasons are kept
        // as they are.
        var context2DEdges = trustInputMap ? null : BuildContext2DEdges(contextMeshes, grid.Plane);

        var modifiedWindows = new List<Window>(windows.Count);
        foreach (var window in windows)
        {
            // Each window is resolved on its own against the same shared edge lists; the order of
            // windows does not affect the result.
            modifiedWindows.Add(PrepareBaselineVectorMap(window, grid.Plane, config.SunVectors, trustInputMap, grid2DEdges, context2DEdges, contextMeshes));
        }

        return modifiedWindows;
    }

    private Window PrepareBaselineVectorMap(Window window, Plane gridPlane, List<Vector3d> sunVectors, bool trustInputMap, List<(Point2d p1, Point2d p2)> grid2DEdges, List<(Point2d p1, Point2d p2)>? context2DEdges, List<Mesh>? contextMeshes)
    {
        var resultWindow = window.Copy();
        var windowXY = GeometryHelpers.ProjectPointToPlane(resultWindow.Plane.Origin, gridPlane);

        if (trustInputMap)
        {
            return ProcessTrustedMap(sunVectors, windowXY, grid2DEdges, resultWindow);
        }
        else
        {
            return ProcessFullBaseline(sunVectors, windowXY, grid2DEdges, context2DEdges, contextMeshes, resultWindow);
        }
    }

    private (Grid grid, List<Window> activeWindows) RaiseCellsBulk(Grid grid, List<Window> activeWindows, ProjectConfig project)
    {
        var workingGrid = grid.Duplicate();
        var workingWindows = activeWindows.Select(w => w.Copy()).ToList();

        while (true)
        {
            // Locks any cell that cannot take another full step without passing 300 m. Example:
            // with a 3000 mm cell size, a cell at 297,000 mm can still rise to 300,000, but one at
            // 298,000 is locked.
            foreach (var kvp in workingGrid.Cells.Where(c => !c.Value.Locked))
            {
                if (kvp.Value.Height + workingGrid.CellSize > DEFAULT_MAX_HEIGHT)
                {
                    kvp.Value.Locked = true;
                }
            }

            var anyUnlocked = workingGrid.Cells.Any(c => !c.Value.Locked);
            // Stops when nothing is left to raise. This also ends the loop when the grid has no
            // cells.
            if (!anyUnlocked) break;

            var trial = workingGrid.Duplicate();
            // Every unlocked cell rises together by one step. A single failing window rejects the
            // whole step, and the incremental phase takes over from there.
            trial.RaiseUnlocked();

            var trialMesh = trial.CreateVoxelMesh();
            // Only the trial voxel mesh is passed as context. Context blockage from the baseline
            // is carried through preserved block reasons instead.
            var contextMeshes = new List<Mesh> { trialMesh };

            var fullPass = true;
            var trialWindows = new List<Window>();

            foreach (var window in workingWindows)
            {
                var tested = WindowInsolationService.Calculate(
                    window,
                    contextMeshes,
                    project,
                    trustExistingMap: true,
                    allowEarlyExit: false,
                    isEnvelopeEvaluation: true);

                trialWindows.Add(tested);

                if (tested.ComplianceStatus == Window.InsolationComplianceStatus.NotOk)
                {
                    fullPass = false;
                    // Stopping at the first failure skips the remaining windows. The partial
                    // trialWindows list is discarded, because the trial is not accepted.
                    break;
                }
            }

            if (!fullPass) break;

            // The trial grid and its window results are adopted together, so windows always match
            // the grid they were tested on.
            workingGrid = trial;
            workingWindows = trialWindows;
        }

        return (workingGrid, workingWindows);
    }

    private (Grid grid, List<Window> activeWindows) RaiseCellsIncremental(Grid grid, List<Window> activeWindows, ProjectConfig project)
    {
        var workingGrid = grid.Duplicate();
        var workingWindows = activeWindows.Select(w => w.Copy()).ToList();

        var raiseStep = workingGrid.CellSize;

        var anyChanges = true;

        while (anyChanges)
        {
            anyChanges = false;

            // Every probe in a pass builds on the grid as accepted so far in that pass. The
            // accepted raises therefore add up, and each new probe is tested with all earlier
            // acceptances already present.
            var prePassGrid = workingGrid.Duplicate();
            var prePassWindows = workingWindows.Select(w => w.Copy()).ToList();

            foreach (var index in workingGrid.Cells.Keys.ToList())
            {
                if (!workingGrid.TryGetCell(index, out var cell)) continue;
                if (cell.Locked) continue;
                // Over-height cells are skipped but left unlocked. The cell-size check then keeps
                // skipping them on later passes.
                if (cell.Height + raiseStep > DEFAULT_MAX_HEIGHT) continue;

                // The trial is built from prePassGrid, not workingGrid, so it includes raises
                // already accepted earlier in this pass.
                var trial = prePassGrid.Duplicate();
                if (!trial.TryRaiseUnlockedCell(index)) continue;

                var trialMesh = trial.CreateVoxelMesh();

                var fullPass = true;
                var trialWindows = new List<Window>();
                foreach (var window in prePassWindows)
                {
                    var tested = WindowInsolationService.Calculate(
                        window,
                        new List<Mesh> { trialMesh },
                        project,
                        trustExistingMap: true,
                        allowEarlyExit: false,
                        isEnvelopeEvaluation: true);
                    trialWindows.Add(tested);

                    if (tested.ComplianceStatus == Window.InsolationComplianceStatus.NotOk)
                    {
                        fullPass = false;
                        break;
                    }
                }

                if (fullPass)
                {
                    prePassGrid = trial;
                    prePassWindows = trialWindows;
                    anyChanges = true;
                }
                else if (workingGrid.TryGetCell(index, out var resultCell))
                {
                    // A rejected cell is locked on workingGrid, which is replaced by prePassGrid
                    // whenever the pass accepted anything. In that case the lock is lost and the
                    // cell is probed again next pass, when neighbours may have changed.
                    resultCell.Locked = true;
                    workingGrid.SetCell(index, resultCell);
                }
            }

            if (anyChanges)
            {
                // The loop ends only after a full pass with no acceptance. Each acceptance raises
                // a cell by one step up to 300 m, so the loop is bounded.
                workingGrid = prePassGrid;
                workingWindows = prePassWindows;
            }
        }

        return (workingGrid, workingWindows);
    }

    private List<Window> CompleteVectorMaps(
        List<Window> allWindows,
        List<Window> activeWindows,
        Grid grid,
        ProjectConfig project)
    {
        var result = allWindows.Select(w => w.Copy()).ToList();
        var finalMesh = grid.CreateVoxelMesh();
        var contextMeshes = new List<Mesh> { finalMesh };

        for (int i = 0; i < result.Count; i++)
        {
            // Active results replace the copies by Id. Windows with no active match keep their
            // classified copy. If Ids repeat, the first active match is used.
            var active = activeWindows.FirstOrDefault(w => w.Id == result[i].Id);
            if (active != null)
            {
                result[i] = active.Copy();
            }
        }

        for (int i = 0; i < result.Count; i++)
        {
            // Existing block reasons are kept (trustExistingMap) and the whole map is evaluated
            // against the final voxel mesh, so compliance is recomputed for it.
            result[i] = WindowInsolationService.Calculate(
                result[i],
                contextMeshes,
                project,
                trustExistingMap: true,
                allowEarlyExit: false,
                isEnvelopeEvaluation: true);
        }

        return result;
    }

    /// <summary>
    /// Applies the first-shadow rule once. Only windows whose baseline rays traverse an unlocked
    /// cell can lock that cell; no additional context calculation is performed after baseline.
    /// </summary>
    private Grid ApplyFirstShadowRule(Grid grid, List<Window> baselineFailedWindows, ProjectConfig project)
    {
        var result = grid.Duplicate();
        // With no failing windows, no cell is locked. A fresh duplicate is still returned, so
        // callers always get a new grid.
        if (baselineFailedWindows.Count == 0)
        {
            return result;
        }

        var sunVectors = project.SunVectors;

        foreach (var window in baselineFailedWindows)
        {
            if (window.VectorsMap == null)
                continue;

            var passedRayIndices = new List<int>();
            for (int i = 0; i < window.VectorsMap.Count; i++)
            {
                // Every ray that is not a dead angle counts, including Unblocked and
                // BlockedByContext ones. Any cell those rays cross, even past a context obstacle,
                // gets locked.
                if (window.VectorsMap[i] != Window.VectorBlockReason.BlockedByDeadAngle)
                    passedRayIndices.Add(i);
            }
            if (passedRayIndices.Count == 0) continue;

            // Lock every unlocked cell that one of the pass-through rays crosses
            foreach (var kvp in result.Cells.ToList())
            {
                if (kvp.Value.Locked)
                    continue;

                var cellIndex = kvp.Key;
                var cellPoly = result.IndexToCellPolyline(cellIndex);

                foreach (var rayIdx in passedRayIndices)
                {
                    var rayDir = sunVectors[rayIdx];

                    // The test is 2D only. A ray crossing a cell's footprint locks it whatever the
                    // cell's height or the sun's elevation.
                    if (RayPassesThroughCell2D(window.Plane.Origin, rayDir, cellPoly))
                    {
                        var cell = kvp.Value;
                        cell.Locked = true;
                        result.SetCell(cellIndex, cell);

                        break; // one hit is enough
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Tests whether a ray (from a point, in direction) passes through a cell defined by a polyline.
    /// Uses 2D XY projection for the test.
    /// </summary>
    private bool RayPassesThroughCell2D(Point3d rayOrigin, Vector3d rayDir, Polyline cellPoly)
    {
        var origin2D = new Point2d(rayOrigin.X, rayOrigin.Y);
        var dir2D = new Vector2d(rayDir.X, rayDir.Y);
        // A vertical sun vector has no horizontal part and can cross no footprint.
        if (!dir2D.Unitize()) return false;

        // The loop assumes a closed polyline with its last point repeating the first. For a square
        // that means 5 points and 4 edges.
        for (int i = 0; i < cellPoly.Count - 1; i++)
        {
            var p1 = new Point2d(cellPoly[i].X, cellPoly[i].Y);
            var p2 = new Point2d(cellPoly[i + 1].X, cellPoly[i + 1].Y);

            if (GeometryHelpers.IntersectRaySegment2D(origin2D, dir2D, p1, p2))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Classifies every window into its <see cref="Window.EnvelopeParticipationStatus"/> lane.
    /// SpatiallyExcluded: maps without Undefined vectors. PreSatisfied: slots already pass without any envelope.
    /// BaselineFailed: fails at grid-only height. Active: participates in all height-calculation phases.
    /// </summary>
    private List<Window> ClassifyWindowParticipation(List<Window> windows, ProjectConfig project)
    {
        var result = windows.Select(w => w.Copy()).ToList();
        foreach (var window in result)
        {
            // A window with no Undefined vector cannot be helped or harmed by the grid. That puts
            // it outside the envelope calculation.
            var undefinedCount = window.VectorsMap!.Count(v => v == Window.VectorBlockReason.Undefined);
            if (undefinedCount == 0)
            {
                window.ParticipationStatus = Window.EnvelopeParticipationStatus.SpatiallyExcluded;
                continue;
            }

            // With includeUndefined false only vectors known to be sunlit count; a window that
            // passes that way is PreSatisfied.
            var statusWithContext = WindowInsolationService.DetermineComplianceStatus(window.VectorsMap!, project, includeUndefined: false);
            if (statusWithContext != Window.InsolationComplianceStatus.NotOk)
            {
                window.ParticipationStatus = Window.EnvelopeParticipationStatus.PreSatisfied;
                continue;
            }

            // A window that still fails with includeUndefined true (unevaluated vectors counted as
            // sunlit) is BaselineFailed; otherwise it becomes Active.
            var statusWithoutContext = WindowInsolationService.DetermineComplianceStatus(window.VectorsMap!, project, includeUndefined: true);
            window.ParticipationStatus = statusWithoutContext == Window.InsolationComplianceStatus.NotOk
                ? Window.EnvelopeParticipationStatus.BaselineFailed
                : Window.EnvelopeParticipationStatus.Active;
        }

        return result;
    }

    /// <summary>
    /// Process window with trusted map: keep existing context blocked, test remaining vectors
    /// </summary>
    private Window ProcessTrustedMap(
        List<Vector3d> sunVectors,
        Point2d windowXY,
        List<(Point2d p1, Point2d p2)> grid2DEdges,
        Window resultWindow)
    {
        var vectorStatusList = CopyMapOrUndefined(resultWindow.VectorsMap, sunVectors.Count);

        for (int vectorIndexInArray = 0; vectorIndexInArray < vectorStatusList.Count; vectorIndexInArray++)
        {
            // Context and dead-angle reasons from the input are trusted and never re-tested.
            if (vectorStatusList[vectorIndexInArray] == Window.VectorBlockReason.BlockedByContext || vectorStatusList[vectorIndexInArray] == Window.VectorBlockReason.BlockedByDeadAngle)
                continue;

            var vector = new Vector2d(sunVectors[vectorIndexInArray].X, sunVectors[vectorIndexInArray].Y);
            if (!vector.Unitize())
            {
                // A vertical sun vector cannot hit a 2D edge, so it counts as Unblocked.
                vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Unblocked;
                continue;
            }

            bool gridBlocked = GeometryHelpers.TestRayAgainstEdges(windowXY, vector, grid2DEdges);
            // Undefined here means "blocked only by the grid outline", which the raising phases
            // can change. Previous Unblocked values are re-tested as well.
            vectorStatusList[vectorIndexInArray] = gridBlocked
                ? Window.VectorBlockReason.Undefined
                : Window.VectorBlockReason.Unblocked;
        }

        resultWindow.VectorsMap = vectorStatusList;
        return resultWindow;
    }


    /// <summary>
    /// Process window with full baseline: resolve existing grid and context blockages
    /// </summary>
    private Window ProcessFullBaseline(
        List<Vector3d> sunVectors,
        Point2d windowXY,
        List<(Point2d p1, Point2d p2)> grid2DEdges,
        List<(Point2d p1, Point2d p2)>? context2DEdges,
        List<Mesh>? contextMeshes,
        Window resultWindow)
    {
        var vectorStatusList = CopyMapOrUndefined(resultWindow.VectorsMap, sunVectors.Count);

        // Track grid blocking in a parallel array, not in VectorsMap, so a later context
        // blockage can replace a temporary Undefined marker without losing the distinction.
        var candidateContextIndices = new List<int>();
        var gridBlockedByIndex = new bool[vectorStatusList.Count];

        // Step 1: Evaluate Grid and Context Edge Blockages
        for (int vectorIndexInArray = 0; vectorIndexInArray < vectorStatusList.Count; vectorIndexInArray++)
        {
            if (vectorStatusList[vectorIndexInArray] == Window.VectorBlockReason.BlockedByDeadAngle)
                continue;

            var vector = new Vector2d(sunVectors[vectorIndexInArray].X, sunVectors[vectorIndexInArray].Y);
            if (!vector.Unitize())
            {
                vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Unblocked; // Undefined vector, treat as unblocked
                continue;
            }

            bool gridBlocked = GeometryHelpers.TestRayAgainstEdges(windowXY, vector, grid2DEdges);
            bool contextEdgeBlocked = GeometryHelpers.TestRayAgainstEdges(windowXY, vector, context2DEdges ?? new List<(Point2d, Point2d)>());

            gridBlockedByIndex[vectorIndexInArray] = gridBlocked;

            if (contextEdgeBlocked)
            {
                candidateContextIndices.Add(vectorIndexInArray);
                vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Undefined;
            }
            else if (gridBlocked)
            {
                // This Undefined is final unless a context-edge hit made it a candidate in Step 2.
                vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Undefined; // Mark as undefined temporarily for Step 2
            }
            else
            {
                vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Unblocked;
            }
        }

        // Step 2: Evaluate actual 3D Raycasting ONLY for vectors that hit context edges in Step 1
        if (contextMeshes != null && contextMeshes.Count > 0)
        {
            double selfShadowTolerance = resultWindow.SelfShadowTolerance;

            foreach (var vectorIndexInArray in candidateContextIndices)
            {
                var vectorDir = sunVectors[vectorIndexInArray];
                vectorDir.Unitize();
                var ray = new Ray3d(resultWindow.Plane.Origin, vectorDir);

                bool hitsContext = false;
                foreach (var mesh in contextMeshes)
                {
                    if (mesh == null) continue;
                    double hitT = MeshRayHelper.CastRayWithSelfShadowHandling(ray, mesh, selfShadowTolerance);
                    // A hit behind the origin (negative t) or a miss (NaN) does not count as
                    // context blockage.
                    if (!double.IsNaN(hitT) && hitT >= 0)
                    {
                        hitsContext = true;
                        break;
                    }
                }

                // Priority sequence:
                // 1. proven context intersection,
                // 2. grid self shading,
                // 3. unblocked.
                if (hitsContext)
                {
                    vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.BlockedByContext; // Proven blocked by context
                }
                else if (gridBlockedByIndex[vectorIndexInArray])
                {
                    vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Undefined; // Grid blocked, no context hit
                }
                else
                {
                    vectorStatusList[vectorIndexInArray] = Window.VectorBlockReason.Unblocked; // Neither grid nor context hit -> definitively Unblocked
                }
            }
        }

        resultWindow.VectorsMap = vectorStatusList;
        return resultWindow;
    }

    /// <summary>
    /// A copy of the input map, or all Undefined when there is none or its length does not match
    /// the sun vectors, so indices always line up with SunVectors.
    /// </summary>
    private static List<Window.VectorBlockReason> CopyMapOrUndefined(List<Window.VectorBlockReason>? map, int vectorCount)
    {
        return map != null && map.Count == vectorCount
            ? new List<Window.VectorBlockReason>(map)
            : Enumerable.Repeat(Window.VectorBlockReason.Undefined, vectorCount).ToList();
    }

    private List<(Point2d p1, Point2d p2)> BuildGrid2DEdges(Grid grid)
    {
        var allEdges = new Dictionary<(Point2d p1, Point2d p2), int>();

        foreach (var kvp in grid.Cells)
        {
            var poly = grid.IndexToCellPolyline(kvp.Key); // Outlines the full cell footprint
            for (int k = 0; k < poly.Count - 1; k++)
            {
                var p1 = GeometryHelpers.ProjectPointToPlane(poly[k], grid.Plane);
                var p2 = GeometryHelpers.ProjectPointToPlane(poly[k + 1], grid.Plane);

                // Edge endpoints are put in a fixed order so that a wall shared by two cells gives
                // the same key from both sides. Exact Point2d equality means floating noise can
                // stop two shared edges from matching.
                var edge = p1.X < p2.X || (Math.Abs(p1.X - p2.X) < 1e-9 && p1.Y < p2.Y) ? (p1, p2) : (p2, p1);

                if (!allEdges.ContainsKey(edge))
                    allEdges[edge] = 0;
                allEdges[edge]++;
            }
        }

        // An edge counted twice lies between two cells; only edges counted once form the outline.
        return allEdges.Where(kv => kv.Value == 1).Select(kv => kv.Key).ToList();
    }

    private List<(Point2d p1, Point2d p2)> BuildContext2DEdges(List<Mesh>? contextMeshes, Plane plane)
    {
        var contextEdges = new List<(Point2d p1, Point2d p2)>();
        if (contextMeshes == null) return contextEdges;

        foreach (var mesh in contextMeshes)
        {
            if (mesh == null || !mesh.IsValid) continue;

            double minZ = double.MaxValue;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                if (mesh.Vertices[i].Z < minZ)
                    minZ = mesh.Vertices[i].Z;
            }

            var edges = mesh.TopologyEdges;
            var allEdges = new Dictionary<(Point2d p1, Point2d p2), int>();
            for (int i = 0; i < edges.Count; i++)
            {
                var line = edges.EdgeLine(i);
                // Only edges within 0.01 of the mesh's lowest Z count as footprint edges. A mesh
                // with a stepped base loses its higher base edges.
                bool isBottom1 = Math.Abs(line.From.Z - minZ) < 0.01;
                bool isBottom2 = Math.Abs(line.To.Z - minZ) < 0.01;

                if (isBottom1 && isBottom2)
                {
                    var p1 = GeometryHelpers.ProjectPointToPlane(line.From, plane);
                    var p2 = GeometryHelpers.ProjectPointToPlane(line.To, plane);

                    // Vertical edges collapse to a point in plan and are dropped.
                    if (p1.DistanceTo(p2) < 1e-6) continue;

                    var edge = p1.X < p2.X || (Math.Abs(p1.X - p2.X) < 1e-9 && p1.Y < p2.Y) ? (p1, p2) : (p2, p1);
                    if (!allEdges.ContainsKey(edge))
                        allEdges[edge] = 0;
                    allEdges[edge]++;
                }
            }

            // Footprint edges are deduplicated per mesh only. Two meshes sharing a wall keep both
            // copies, which only repeats ray hits.
            contextEdges.AddRange(allEdges.Where(kv => kv.Value == 1).Select(kv => kv.Key));
        }

        return contextEdges;
    }
}
