/*
 * Runs the baseline solar envelope calculation inside Grasshopper. It reads a grid, a list of
 * windows and a project configuration, then checks each one and stops with an error message at the
 * first input that fails. Only when all three pass does it hand them to
 * BaselineSolarEnvelopeService.Calculate and output the grid that the service returns.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GrasshopperComponents.Utilities;
using Solar.Models;
using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Baseline solar envelope: max height per cell that blocks zero sun vectors at every window.
    /// </summary>
    public class BaselineSolarEnvelopeComponent : RalriTo
    {
        /// <summary>
        /// Passes the display name, nickname, description, category and subcategory to the RalriTo
        /// base constructor. The component appears under "FabrikamTest" &gt; "Solar".
        /// </summary>
        public BaselineSolarEnvelopeComponent()
            : base(
                "Baseline Solar Envelope",
                "BaseEnv",
                "Calculate the baseline (smallest) solar envelope. Maximum cell heights that block zero sun vectors at any window, purely from geometry. Starting point for the full Solar Envelope solver.",
                "FabrikamTest",
                "Solar")
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to match saved definitions to the component, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F4A7B2C1-8D3E-4F5A-9C6B-7E1D2A3B4C5D");

        protected override bool IsDeveloperOnly => false;

        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The registration order sets input indices 0, 1 and 2, which SolveInstance reads by
            // number.
            pManager.AddGenericParameter("Grid", "G", "Grid with cells to evaluate.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Windows", "Win", "Window objects from CreateWindowsComponent with dead angle vector maps.", GH_ParamAccess.list);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project configuration from SunCalcComponent with sun vectors.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Grid", "G", "Grid with baseline envelope heights. Each cell height is the maximum that blocks zero sun vectors at any window.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object gridObj = null;
            // The checks short-circuit from left to right. Extraction runs only if data arrived,
            // and Count is read only on a non-null grid.
            if (!DA.GetData(0, ref gridObj) || !GhObjectExtraction.TryExtract(gridObj, out Grid grid) || grid == null || grid.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid Grid object with cells is required.");
                return;
            }

            var windowObjs = new List<object>();
            if (!DA.GetDataList(1, windowObjs) || windowObjs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one Window object from CreateWindowsComponent is required.");
                return;
            }

            var windows = new List<Window>(windowObjs.Count);
            foreach (var wObj in windowObjs)
            {
                // One bad window rejects the whole solve, so no partial envelope is produced from
                // only the good windows.
                if (!GhObjectExtraction.TryExtract(wObj, out Window window) || window == null || !window.IsValid())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Window inputs must be valid Window objects from CreateWindowsComponent.");
                    return;
                }
                windows.Add(window);
            }

            object projObj = null;
            if (!DA.GetData(2, ref projObj) || !GhObjectExtraction.TryExtract(projObj, out ProjectConfig project) || project == null || !project.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid ProjectConfig from SunCalcComponent is required.");
                return;
            }

            // This line is reached only after the grid has cells, every window is valid and the
            // project is valid.
            Grid result = BaselineSolarEnvelopeService.Calculate(grid, windows, project);
            DA.SetData(0, result);
        }
    }
}
