/*
 * Computes, for each input point, how many minutes of sun it receives, using context meshes as
 * blockers and the sun vectors and minutes per vector held in a ProjectConfig. After validating
 * the points and config, it hands all the work to PointInsolationService.Calculate. That call
 * returns a minutes list and, per point, a list of unblocked flags. The flags become a data tree
 * with one branch per point, and the minutes feed the min, max and summary outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Solar.Models;
using GrasshopperComponents.Utilities;
using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component for calculating insolation time at points
    /// by casting rays toward sun vectors and checking for blockage.
    /// </summary>
    public class PointInsolationComponent : RalriTo
    {
        public PointInsolationComponent()
            : base("Point Insolation",
                   "PtInsol",
                   "Calculate insolation time at points by casting rays toward sun vectors.",
                   "FenriTix",
                   "Solar")
        {
        }

        public override Guid ComponentGuid => new Guid("B7E4C8A2-9D3F-4E6B-A1C5-8F2D7E6B9A4C");

        protected override bool IsDeveloperOnly => false;

        protected override System.Drawing.Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Context Meshes", "M", "Context meshes for shadow analysis.", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points to calculate insolation for.", GH_ParamAccess.list);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project configuration with sun vectors and settings.", GH_ParamAccess.item);

            // Meshes are optional, so an empty mesh list still runs the calculation with no
            // context meshes.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Minutes", "Min", "Insolation time in minutes per point.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Vector Map", "Map", "Unblocked status per sun vector per point (tree: branch per point).", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Min Time", "MinT", "Minimum insolation time across all points", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Time", "MaxT", "Maximum insolation time across all points", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Summary information", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var meshes = new List<Mesh>();
            var points = new List<Point3d>();

            // The return value is not checked, so a missing mesh input simply leaves the list
            // empty.
            DA.GetDataList(0, meshes);
            // A missing or empty point list only warns and returns, leaving every output unset.
            if (!DA.GetDataList(1, points) || points.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No points provided");
                return;
            }

            object config = null;
            if (!DA.GetData(2, ref config))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ProjectConfig is required");
                return;
            }

            // The config arrives as a generic object; a failed extraction, a null result or
            // IsValid returning false all end the solve.
            if (!GhObjectExtraction.TryExtract(config, out ProjectConfig? projConfig) || projConfig == null || !projConfig.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid ProjectConfig. Use SunCalc or Ordinance component output.");
                return;
            }

            var (minutesList, vectorMap) = PointInsolationService.Calculate(points, meshes, projConfig);

            var mapDataTree = new Grasshopper.DataTree<bool>();
            // Branch path {i} holds the flags from vectorMap[i].
            for (int i = 0; i < vectorMap.Count; i++)
            {
                mapDataTree.AddRange(vectorMap[i], new Grasshopper.Kernel.Data.GH_Path(i));
            }

            // Guards against an empty result, where LINQ Min and Max would throw; both fall back
            // to 0.
            double minT = minutesList.Count > 0 ? minutesList.Min() : 0;
            double maxT = minutesList.Count > 0 ? minutesList.Max() : 0;
            // The product of vector count and step, e.g. 24 vectors at 10 minutes gives 240,
            // reported as the maximum possible.
            double maxPossible = projConfig.SunVectors.Count * projConfig.MinutesPerVector;
            string info = $"Points: {points.Count}\n" +
                          $"Sun vectors: {projConfig.SunVectors.Count}\n" +
                          $"Step: {projConfig.MinutesPerVector} min\n" +
                          $"Max possible: {maxPossible} min\n" +
                          $"Range: {minT:F0} - {maxT:F0} min";

            DA.SetDataList(0, minutesList);
            DA.SetDataTree(1, mapDataTree);
            DA.SetData(2, minT);
            DA.SetData(3, maxT);
            DA.SetData(4, info);
        }
    }
}
