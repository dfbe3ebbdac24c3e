/*
 * Checks one window's insolation against context meshes. SolveInstance requires meshes, a valid
 * Window and a valid ProjectConfig, with an optional fast-mode flag, and passes them to
 * WindowInsolationService.Calculate. The result window's status, minutes text, integer vector map
 * and the window itself are set as outputs. FormatInsolationMinutes is internal and static so
 * SolarEnvelopeComponent can format its minutes the same way.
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
using GH_IO.Types;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component for window insolation analysis.
    /// All logic delegated to WindowInsolationService.
    /// </summary>
    public class WindowInsolationComponent : RalriTo
    {
        #region Constructor
        public WindowInsolationComponent()
            : base("Window Insolation", "WinInsol",
                   "Checks if a window meets insolation requirements given context geometry (including self-shadowing).",
                   "EVVATROTest", "Solar")
        {
        }

        public override Guid ComponentGuid => new("A1B2C3D4-E5F6-47A8-9B0C-1234567890AB");

        protected override bool IsDeveloperOnly => false;
        #endregion

        #region Parameter Registration
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Context Meshes", "M",
                "Context meshes for shadow analysis. Include building's own mesh for self-shadowing.",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Window", "Win",
                "Window object from CreateWindowsComponent with plane and dead angle vector map.", GH_ParamAccess.item);
            pManager.AddGenericParameter("ProjectConfig", "Proj",
                "Project configuration from SunCalcComponent with sun vectors and settings.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Fast Mode", "Fast",
                "When true, allows early exit on compliance.", GH_ParamAccess.item, false);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            // Only Fast Mode may be left unconnected, and its registered default is false.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "St", "Insolation compliance: Ok, PartialOk, or NotOk.", GH_ParamAccess.item);
            pManager.AddTextParameter("Minutes", "Min", "Continuous unblocked runs in minutes joined by '+' (e.g., '40+20+60').", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Vector Map", "Map", "Per-vector shadow analysis: Unblocked=0, BlockedByContext=1, BlockedByDeadAngle=2, BlockedByEnvelope=3, Undefined=4.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Window", "Win", "Window object with updated insolation results.", GH_ParamAccess.item);
        }
        #endregion

        #region SolveInstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Extract Inputs
            // Context meshes are required for shadow analysis
            var meshes = new List<Mesh>();
            // Only an empty list stops the solve here; null entries are not checked or removed
            // before the service call.
            if (!DA.GetDataList(0, meshes) || meshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Context Meshes are required for shadow analysis. Include building's own mesh for self-shadowing.");
                return;
            }

            object? windowObj = null;
            // Checks short-circuit in order: extraction runs only after a successful read, and
            // IsValid runs only on a non-null window.
            if (!DA.GetData(1, ref windowObj) || !TryExtract(windowObj, out Window? window) || window == null || !window.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "A valid Window object from CreateWindowsComponent is required.");
                return;
            }

            object? configObj = null;
            if (!DA.GetData(2, ref configObj) || !TryExtract(configObj, out ProjectConfig? projectConfig) || projectConfig == null || !projectConfig.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "A valid ProjectConfig from SunCalcComponent is required.");
                return;
            }
            #endregion

            #region Calculate
            bool fastMode = false;
            DA.GetData(3, ref fastMode);

            // Fast Mode is passed as the fifth argument; the fourth and sixth flags are always
            // false from this component.
            var result = WindowInsolationService.Calculate(window, meshes, projectConfig, false, fastMode, false);
            #endregion

            #region Set Outputs
            DA.SetData(0, result.ComplianceStatus.ToString());
            DA.SetData(1, FormatInsolationMinutes(
                result.VectorsMap, projectConfig.MinutesPerVector));
            // A null map becomes an empty list, so the Map output is empty rather than unset.
            var mapInts = result.VectorsMap?.ConvertAll(r => (int)r) ?? new List<int>();
            DA.SetDataList(2, mapInts);
            // The result window itself is output, so it can be chained into
            // SolarEnvelopeComponent, which reads its VectorsMap for Trust Input Map.
            DA.SetData(3, result);
            #endregion
        }
        #endregion

        #region Formatting
        /// <summary>
        /// Walks the map in order and counts consecutive Unblocked entries. Any other reason,
        /// Undefined included, closes the current run. Each run is multiplied by minutesPerVector
        /// and the runs are joined with "+". For example, [Unblocked, Unblocked, BlockedByContext,
        /// Unblocked, Unblocked, Unblocked] at 10 minutes per vector gives "20+30". A null or empty
        /// map, or a map with no Unblocked entries, returns "0".
        /// </summary>
        internal static string FormatInsolationMinutes(
            List<Window.VectorBlockReason>? vectorsMap, int minutesPerVector)
        {
            if (vectorsMap == null || vectorsMap.Count == 0) return "0";

            var runs = new List<int>();
            int runLength = 0;
            foreach (var reason in vectorsMap)
            {
                if (reason == Window.VectorBlockReason.Unblocked)
                {
                    runLength++;
                }
                else if (runLength > 0)
                {
                    // Only non-empty runs are recorded, so adjacent blocked entries never produce
                    // zero-length runs.
                    runs.Add(runLength * minutesPerVector);
                    runLength = 0;
                }
            }
            // This flushes a run that reaches the end of the map; without it, a map ending in
            // Unblocked would lose its final run.
            if (runLength > 0)
                runs.Add(runLength * minutesPerVector);

            return runs.Count > 0 ? string.Join("+", runs) : "0";
        }
        #endregion
    }
}
