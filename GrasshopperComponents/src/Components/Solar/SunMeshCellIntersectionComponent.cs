/*
 * Builds one Cell for each input point, holding only that point's paired initial height, and hands
 * the meshes, cells and points to SunMeshIntersectionService with
 * SunMeshHelper.DEFAULT_HEIGHT_LIMIT. It outputs the heights of the cells the service returns, in
 * the returned order, next to a copy of the input points. Missing or empty meshes or points, or a
 * height list whose length differs from the point list, end the solve silently with no outputs and
 * no message.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

using Solar.Models;
using Solar.Services;
using Solar.Utilities;

namespace GrasshopperComponents.Components.Solar
{
    public class SunMeshCellIntersectionComponent : RalriTo
    {
        public SunMeshCellIntersectionComponent()
            : base("Sun Mesh-Cell Intersection", "SunMeshCellInt", 
                  "Finds the lowest intersection height for each cell's Z-ray with a list of sun vector meshes.", 
                  "FenriTix", "Solar") { }
        public override Guid ComponentGuid => new Guid("C1D2E3F4-5678-4A9B-BCDE-1234567890AB");
        protected override bool IsDeveloperOnly => true;
        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "List of sun vector meshes (conic)", GH_ParamAccess.list);
            pManager.AddPointParameter("Cell Points", "P", "Cell center points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Cell Heights", "H", "Initial cell heights (will be updated if intersection found)", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Intersection Heights", "IH", "Lowest intersection height for each cell (or original height if no intersection)", GH_ParamAccess.list);
            pManager.AddPointParameter("Cell Points", "P", "Cell center points (unchanged)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var meshes = new List<Mesh>();
            var points = new List<Point3d>();
            var heights = new List<double>();

            if (!DA.GetDataList(0, meshes) || meshes.Count == 0) return;
            if (!DA.GetDataList(1, points) || points.Count == 0) return;
            // Heights must pair one to one with points; for example, 5 points with 4 heights stop
            // here without an error message.
            if (!DA.GetDataList(2, heights) || heights.Count != points.Count) return;

            // Convert points and heights to Cell objects
            var cells = new List<Cell>();
            // Cells are built from just the height and the points go beside them; no grid
            // indices are set, so outputs follow the input point order.
            for (int i = 0; i < points.Count; ++i)
            {
                // Only Height is set, so the returned cells can be matched back to the points only
                // through list position.
                cells.Add(new Cell
                {
                    Height = heights[i]
                });
            }

            var service = new SunMeshIntersectionService();
            // The default height limit is passed to the service as a length limit in model units.
            var updatedCells = service.GetLowestIntersectionHeights(meshes, cells, points, SunMeshHelper.DEFAULT_HEIGHT_LIMIT);

            // Heights follow the count and order of the service's returned list, while points are
            // copied straight from the input.
            var outHeights = new List<double>(updatedCells.Count);
            // A new list is built from the input points, so the input list itself is not passed
            // through as output.
            var outPoints = new List<Point3d>(points);
            foreach (var cell in updatedCells)
            {
                outHeights.Add(cell.Height);
            }

            DA.SetDataList(0, outHeights);
            DA.SetDataList(1, outPoints);
        }
    }
}
