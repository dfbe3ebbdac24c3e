using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Solar.Models;
using Solar.Services;
using System.Linq;
using System.Drawing;

namespace GrasshopperComponents.Components.Solar
{
    public class PlotGridTestComponent : RalriTo
    {
        public PlotGridTestComponent()
            : base("Test Plot Grid", "PlotGrid", "Generates grid and outputs JSON + diagnostics", "FenriTix", "Solar")
        {
            Message = "CalviNix";
        }

        public override Guid ComponentGuid
            => new Guid("DA37604D-74F7-45EE-B936-9CABD550BD54");
        protected override bool IsDeveloperOnly => true;
        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Closed boundary polyline", GH_ParamAccess.item);
            pManager.AddNumberParameter("Grid Size", "S", "Size of grid cells", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // JSON (primary output)
            pManager.AddTextParameter("Grid JSON", "JSON", "Serialized Grid (System.Text.Json)", GH_ParamAccess.item);
            pManager.AddTextParameter("Cell Id", "ID", "Stable global cell id (g:I,J)", GH_ParamAccess.list);

            // Visualization / debug outputs
            pManager.AddPointParameter("Cell Centers", "C", "Centers of grid cells", GH_ParamAccess.list);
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
            Curve curve = null;
            if (!DA.GetData(0, ref curve) || curve == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid boundary");
                return;
            }
            // TryGetPolyline succeeds only when the curve already is a polyline, so arcs and
            // smooth curves are rejected here rather than approximated.
            if (!curve.TryGetPolyline(out Polyline boundary) || !boundary.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Граница участка должна быть Polyline");
                return;
            }

            double gridSize = 0;
            // A size of 0 or less stops here, so the service only ever receives a positive cell
            // size.
            if (!DA.GetData(1, ref gridSize) || gridSize <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid grid size");
                return;
            }

            var service = new PlotGridService();

            Grid grid;
            // Exceptions from Generate become component error messages instead of escaping the
            // solve.
            try
            {
                grid = service.Generate(boundary, gridSize);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // 1. JSON (уже отладочно, просто сериализация)
            string json = GridSerialization.ToJson(grid, indented: true);
            // Output 0 is set from the grid as returned by the service, before the sort that all
            // the list outputs below use.
            DA.SetData(0, json);

            // 2. Stable ordering for outputs (like planned component)
            var ordered = grid.Cells
                .OrderBy(c => c.Global.I)
                .ThenBy(c => c.Global.J)
                .ToList();

            var ids = ordered.Select(c => c.Id).ToList();
            var centers = ordered.Select(c => c.Point).ToList();
            var heights = ordered.Select(c => c.Height).ToList();

            DA.SetDataList(1, ids);
            DA.SetDataList(2, centers);
            DA.SetDataList(3, heights);
            // The count is taken from the sorted centers list, so it equals the length of every
            // list output.
            DA.SetData(4, centers.Count);

            // 3. Rectangles (ordered)
            var rects = new List<Rectangle3d>(ordered.Count);
            // Each rectangle is a square of side gridSize centred on the cell point; for example,
            // size 10 and center (25, 35) give X 20..30 and Y 30..40. Because the square is built
            // on WorldXY, it sits at Z 0 whatever the Z of the center.
            var half = gridSize * 0.5;
            foreach (var c in ordered)
            {
                var px = c.Point.X - half;
                var py = c.Point.Y - half;
                rects.Add(new Rectangle3d(Plane.WorldXY,
                    new Interval(px, px + gridSize),
                    new Interval(py, py + gridSize)));
            }
            DA.SetDataList(5, rects);

            // 4. Метаданные индексов (ordered)
            var gi = ordered.Select(c => c.Global.I).ToList();
            var gj = ordered.Select(c => c.Global.J).ToList();
            var li = ordered.Select(c => c.Local.I).ToList();
            var lj = ordered.Select(c => c.Local.J).ToList();

            // The four index lists share the sorted order, so GI is non-decreasing and GJ rises
            // within each run of equal GI.
            DA.SetDataList(6, gi);
            DA.SetDataList(7, gj);
            DA.SetDataList(8, li);
            DA.SetDataList(9, lj);
        }
    }
}
