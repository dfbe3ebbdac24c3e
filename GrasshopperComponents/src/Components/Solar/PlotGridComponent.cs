using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Solar.Models;
using Solar.Services;
using Solar.Serialization;
using GrasshopperComponents.Utilities;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component to generate a plot grid from a boundary polyline.
    /// </summary>
    public class PlotGridComponent : RalriTo
    {
        /// <summary>
        /// Default cell size in model units, used both as the input default and as the fallback for
        /// a size of zero or below.
        /// </summary>
        private const double DEFAULT_GRID_SIZE = 1000.0;

        public PlotGridComponent()
            : base("Plot Grid",
                   "PlotGrid",
                   "Generates grid from boundary.",
                   "FenriTix",
                   "Solar") { }

        public override Guid ComponentGuid => new Guid("4A93F6E8-7F6D-4D71-B2C5-6B40E53D1B54");

        protected override bool IsDeveloperOnly => false;

        protected override System.Drawing.Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Closed boundary polyline", GH_ParamAccess.item);
            pManager.AddNumberParameter("Grid Size", "S", "Size of grid cells", GH_ParamAccess.item, DEFAULT_GRID_SIZE);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Grid JSON", "JSON", "Serialized Grid (System.Text.Json)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Grid", "Grid", "Solar Grid (for pipeline use)", GH_ParamAccess.item);
            pManager.AddTextParameter("Cell Id", "ID", "Stable global cell id (g:I,J)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Height", "H", "Cell height per cell", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Count", "N", "Number of cells", GH_ParamAccess.item);
            pManager.AddRectangleParameter("Cell Rectangles", "R", "Rectangle of each cell (WorldXY)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GI", "GI", "Global I index (ix) per cell", GH_ParamAccess.list);
            pManager.AddIntegerParameter("GJ", "GJ", "Global J index (iy) per cell", GH_ParamAccess.list);
            pManager.AddIntegerParameter("LI", "LI", "Local I index per cell", GH_ParamAccess.list);
            pManager.AddIntegerParameter("LJ", "LJ", "Local J index per cell", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve? boundary = null;
            if (!DA.GetData(0, ref boundary) || boundary == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid boundary");
                return;
            }

            // Only curves that TryGetPolyline accepts are used, so a curve made of arcs or splines
            // is rejected here.
            if (!boundary.TryGetPolyline(out var poly) || !poly.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Boundary must be Polyline");
                return;
            }

            double gridSize = DEFAULT_GRID_SIZE;
            // The return value is ignored, so a missing value leaves gridSize at the default.
            DA.GetData(1, ref gridSize);             
            // A size of 0 or -5 is replaced by 1000, and the solve continues after the message.
            if (gridSize <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid grid size, using default");
                gridSize = DEFAULT_GRID_SIZE;
            }

            var service = new PlotGridService();
            Grid grid;
            try
            {
                grid = service.Generate(poly, gridSize);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // Set output

            DA.SetData(0, GridJson.ToJson(grid, indented: true));
            DA.SetData(1, grid);

            var orderedCells = grid.Cells.OrderBy(kv => kv.Key.I).ThenBy(kv => kv.Key.J).ToList();

            var ids = new List<string>(orderedCells.Count);
            var heights = new List<double>(orderedCells.Count);
            var rects = new List<Rectangle3d>(orderedCells.Count);
            var gi = new List<int>(orderedCells.Count);
            var gj = new List<int>(orderedCells.Count);
            var li = new List<int>(orderedCells.Count);
            var lj = new List<int>(orderedCells.Count);

            var bounds = grid.GetIndexBounds();
            int minI = bounds?.minI ?? 0;
            int minJ = bounds?.minJ ?? 0;

            // Half the cell size gives a square of side CellSize centred on each cell; a size of
            // 1000 yields intervals from -500 to 500.
            double half = grid.CellSize * 0.5;

            foreach (var kv in orderedCells)
            {
                var idx = kv.Key;
                var cell = kv.Value;

                ids.Add($"g:{idx.I},{idx.J}");
                heights.Add(cell.Height);

                // Rectangle in the grid plane around cell center
                var plane = grid.Plane;
                // Plane is a struct, so this is a copy of grid.Plane, and moving its origin leaves
                // the grid's own plane untouched.
                var center = grid.IndexToCenter(idx);
                plane.Origin = center;
                rects.Add(new Rectangle3d(plane, new Interval(-half, half), new Interval(-half, half)));

                gi.Add(idx.I);
                gj.Add(idx.J);
                // With minI = -3, for example, a cell at I = 2 gets LI = 5.
                li.Add(idx.I - minI);
                lj.Add(idx.J - minJ);
            }

            DA.SetDataList(2, ids);
            DA.SetDataList(3, heights);
            // Count is the number of rectangles, which equals the number of cells since one
            // rectangle is added per cell.
            DA.SetData(4, rects.Count);
            DA.SetDataList(5, rects);
            DA.SetDataList(6, gi);
            DA.SetDataList(7, gj);
            DA.SetDataList(8, li);
            DA.SetDataList(9, lj);
        }
    }
}
