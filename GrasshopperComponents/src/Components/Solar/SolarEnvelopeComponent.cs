/*
 * Runs the envelope solve for a set of windows. It reads a grid, a ProjectConfig, Window objects,
 * context meshes and an optional trust flag, and checks each one; any failed check posts an error
 * and returns before any output is set. The checked inputs go to SolarEnvelopeService.Calculate,
 * which returns an updated grid and windows. The windows are then spread into parallel outputs:
 * index i of Status, Minutes, Participation and Windows, and branch {0;i} of the map tree, all
 * describe the same result window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperComponents.Components;
using Grasshopper.Kernel;
using Rhino.Geometry;
using static GrasshopperComponents.Utilities.GhObjectExtraction;
using Solar.Models;
using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Calculates solar envelopes per window object.
    /// </summary>
    public class SolarEnvelopeComponent : RalriTo
    {
        #region Constants
        private const double DEFAULT_MAX_HEIGHT = 100000.0;
        #endregion

        public SolarEnvelopeComponent()
            : base("Solar Envelope", "Envelope",
                   "Finds max envelope heights for cells without violating window insolation.",
                   "EVVATROTest", "Solar")
        {
        }

        public override Guid ComponentGuid => new Guid("e9d295c2-4dfa-4b9b-b5ce-1a8c6eea1c39");
        protected override bool IsDeveloperOnly => false;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Declared with item access, but SolveInstance reads it with GetDataList and uses only
            // the first object.
            pManager.AddGenericParameter("Grid", "G", "Solar Grid with cells and heights.", GH_ParamAccess.item);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project configuration from SunCalcComponent with sun vectors.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Windows", "Win", "Window objects from CreateWindowsComponent or WindowInsolationComponent.", GH_ParamAccess.list);
            pManager.AddMeshParameter("Context Meshes", "M", "External shading meshes for baseline evaluation.", GH_ParamAccess.list);
            // This input has no default value, so when it is left unconnected the list read at 147
            // is empty and the flag falls back to false.
            pManager.AddBooleanParameter("Trust Input Map", "Trust", "When true, preserve input BlockedByContext/BlockedByDeadAngle. When false, recalculate full baseline.", GH_ParamAccess.item);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Window Status", "St", "Insolation compliance status: NotOk, Ok, PartialOk.", GH_ParamAccess.list);
            pManager.AddTextParameter("Minutes", "Min", "Continuous unblocked insolation runs in minutes per window, joined by '+' (e.g., '40+20+60').", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Vector Map", "Map", "Updated shadow map after envelope solving.", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Window Participation", "Part", "Envelope participation: Active=0, BaselineFailed=1, SpatiallyExcluded=2, PreSatisfied=3.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Grid", "Grid", "Updated Solar Grid with final heights.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Windows", "Win", "Window objects with updated results.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Extract Inputs
            var gridObjects = new List<object>();
            if (!DA.GetDataList(0, gridObjects) || gridObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid Grid object with cells is required.");
                return;
            }
            // Extraction failure and a grid with zero cells both end the solve with the same
            // error.
            var solarGrid = TryExtract<Grid>(gridObjects[0], out var grid) ? grid : null;
            if (solarGrid == null || solarGrid.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid Grid object with cells is required.");
                return;
            }

            var configObjects = new List<object>();
            if (!DA.GetDataList(1, configObjects) || configObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid ProjectConfig from SunCalcComponent is required.");
                return;
            }
            ProjectConfig? config = null;
            // The config must both extract and pass IsValid, because its sun vectors and
            // MinutesPerVector are used in the solve and in the output formatting.
            if (!TryExtract<ProjectConfig>(configObjects[0], out config) || config == null || !config.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid ProjectConfig from SunCalcComponent is required.");
                return;
            }

            var windowObjects = new List<object>();
            if (!DA.GetDataList(2, windowObjects) || windowObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one Window object from CreateWindowsComponent or WindowInsolationComponent is required.");
                return;
            }

            // All windows must be valid. A single bad entry aborts the whole solve, so no partial
            // window list ever reaches the service.
            var windows = new List<Window>(windowObjects.Count);
            foreach (var windowObject in windowObjects)
            {
                if (!TryExtract<Window>(windowObject, out var window))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Window inputs must be valid Window objects.");
                    return;
                }

                if (window == null || !window.IsValid())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Window inputs must be valid Window objects.");
                    return;
                }

                windows.Add(window);
            }

            var contextMeshes = new List<Mesh>();
            // A list made only of null meshes counts as missing.
            if (!DA.GetDataList(3, contextMeshes) || contextMeshes.All(m => m == null))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Context Meshes are required for shadow analysis.");
                return;
            }
            // Null entries are removed only after the all-null check, so the service receives only
            // non-null meshes, and always at least one.
            contextMeshes = contextMeshes.Where(m => m != null).ToList();

            var trustInput = new List<bool>();
            DA.GetDataList(4, trustInput);

            // Only the first boolean is used. An empty list, for example from an unconnected
            // input, gives false, which means a full baseline recalculation.
            bool trustInputMap = trustInput.Count > 0 ? trustInput[0] : false;

            if (trustInputMap)
            {
                // A single window with at least one BlockedByContext or BlockedByDeadAngle entry
                // is enough to keep trust on, even if the other windows have no map. If every map
                // is null or holds only Unblocked entries, trust is turned off with a warning.
                bool hasValidBaseline = windows.Any(w =>
                    w.VectorsMap != null &&
                    w.VectorsMap.Any(v =>
                        v == Window.VectorBlockReason.BlockedByContext ||
                        v == Window.VectorBlockReason.BlockedByDeadAngle));

                if (!hasValidBaseline)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Trust Input Map requires pre-evaluated windows with BlockedByContext or BlockedByDeadAngle. Falling back to full baseline evaluation.");
                    trustInputMap = false;
                }
            }
            #endregion

            #region Calculate Per Window
            var solarService = new SolarEnvelopeService();

            // Gets the updated grid and windows; every output below is built from resultWindows,
            // not from the input windows.
            var (resultGrid, resultWindows) = solarService.Calculate(
                config: config,
                grid: solarGrid,
                windows: windows,
                trustInputMap: trustInputMap,
                contextMeshes: contextMeshes);
            #endregion

            #region Set Outputs
            // The enum name is written as text, in resultWindows order.
            DA.SetDataList(0, resultWindows.Select(w => w.ComplianceStatus.ToString()).ToList());

            // Uses the same run formatter as the insolation component, so both components report
            // minutes identically. For example, 4 unblocked, 1 blocked and 2 unblocked vectors at
            // 10 minutes per vector give "40+20".
            DA.SetDataList(1, resultWindows.Select(w =>
                WindowInsolationComponent.FormatInsolationMinutes(w.VectorsMap, config.MinutesPerVector)).ToList());

            var mapTree = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Integer>();
            for (int w = 0; w < resultWindows.Count; w++)
            {
                // Each window gets branch {0;w}. EnsurePath creates the branch even when
                // VectorsMap is null, so branch indices stay aligned with window indices.
                var path = new Grasshopper.Kernel.Data.GH_Path(0, w);
                mapTree.EnsurePath(path);
                if (resultWindows[w].VectorsMap != null)
                {
                    foreach (var reason in resultWindows[w].VectorsMap!)
                    {
                        // Each block reason is written as its integer enum value.
                        mapTree.Append(new Grasshopper.Kernel.Types.GH_Integer((int)reason), path);
                    }
                }
            }
            DA.SetDataTree(2, mapTree);

            // Participation is written as its integer code; the codes are listed in the output
            // description.
            DA.SetDataList(3, resultWindows.Select(w => (int)w.ParticipationStatus).ToList());
            DA.SetData(4, resultGrid);
            DA.SetDataList(5, resultWindows);
            #endregion
        }
    }
}
