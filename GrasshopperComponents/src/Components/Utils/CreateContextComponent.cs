/*
 * Produces context meshes from one of two sources. If any valid mesh arrives on the Mesh input,
 * those meshes go through CreateContextService.ProcessMeshes and boundaries and heights are
 * ignored. Otherwise, each boundary curve that is closed, planar and convertible to a polyline is
 * passed with its height to CreateContextService.CreateFromBoundary. All three inputs are
 * optional, so the solve only fails when neither route produces anything, and then a single
 * general error is added and the output stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GrasshopperComponents.Utilities;
using Common.Services;

namespace GrasshopperComponents.Components.Utils
{
    /// <summary>
    /// Creates building context meshes from footprint boundary curves with custom heights,
    /// or processes user-provided custom building meshes.
    /// Each boundary gets its own height/mesh index pairing.
    /// </summary>
    public class CreateContextComponent : RalriTo
    {
        public CreateContextComponent() : base(
            "Create Context",
            "Ctx",
            "Creates building context meshes from boundary curve or processes custom meshes.",
            "FenriTix",
            "Utils"
        ) { }

        public override Guid ComponentGuid => new Guid("ddb1ff4e-ae69-4ea9-9a5c-ce7f6e3b83dc");
        protected override bool IsDeveloperOnly => false;
        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Building footprint boundary curves (closed, planar). Not required if Mesh is provided.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Height", "H", "Building heights. Single value applies to all boundaries. Only used when generating mesh from boundary.", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Custom building mesh(es). When provided, boundary and height are ignored.", GH_ParamAccess.list);

            // All three are optional so that either the mesh route or the boundary route can be
            // used alone; empty inputs are handled in SolveInstance.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Context Meshes", "M", "Building mesh geometry ready for analysis.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var boundaryLines = new List<Curve>();
            var heights = new List<double>();
            var customMeshes = new List<Mesh>();

            DA.GetDataList(0, boundaryLines);
            DA.GetDataList(1, heights);
            DA.GetDataList(2, customMeshes);

            // Filter out null/invalid meshes from the mesh channel
            var validMeshes = customMeshes.Where(m => m != null && m.IsValid).ToList();

            // If custom meshes are provided, use them exclusively
            if (validMeshes.Count > 0)
            {
                // Null and invalid meshes were dropped above. If every supplied mesh was invalid,
                // control falls through to the boundary route instead.
                var processed = CreateContextService.ProcessMeshes(validMeshes);
                DA.SetDataList(0, processed);
                return;
            }

            // Otherwise, fall back to boundary-based mesh generation
            if (boundaryLines.Count > 0)
            {
                var processed = new List<Mesh>();

                for (int i = 0; i < boundaryLines.Count; i++)
                {
                    Curve crv = boundaryLines[i];
                    // Each failed check reports the boundary's index and skips only that curve, so
                    // the rest of the list is still processed.
                    if (!crv.IsClosed)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Boundary [{i}] must be closed.");
                        continue;
                    }

                    if (!crv.IsPlanar())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Boundary [{i}] must be planar.");
                        continue;
                    }

                    if (!crv.TryGetPolyline(out var pline))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Boundary [{i}] cannot convert to polyline.");
                        continue;
                    }

                    // The first vertex is repeated when the polyline is open, so the ring handed
                    // to CreateFromBoundary starts and ends at the same point.
                    if (!pline.IsClosed)
                        pline.Add(pline[0]);

                    // Heights pair with boundaries by index, and the last height is reused for any
                    // extra boundaries: heights {3000, 6000} with three boundaries give 3000,
                    // 6000, 6000. With no heights at all, every boundary gets 3000.
                    double h = (heights.Count > 0) ? heights[i < heights.Count ? i : heights.Count - 1] : 3000;
                    processed.Add(CreateContextService.CreateFromBoundary(pline, h));
                }

                // If every boundary failed a check, nothing is output, and the general error below
                // is added after the per-boundary errors.
                if (processed.Count > 0)
                {
                    DA.SetDataList(0, processed);
                    return;
                }
            }

            // Reached when no valid mesh was given and either no boundary was given or none of
            // them passed.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Either Boundary or Mesh must be provided.");
        }
    }
}
