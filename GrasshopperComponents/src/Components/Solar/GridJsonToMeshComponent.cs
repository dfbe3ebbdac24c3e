/*
 * Turns a Grid serialized as JSON back into a Grid object and builds meshes from it with
 * PlotGridService.BuildMeshes. It stops with an error if the text is empty, if parsing throws, if
 * the grid has no cells, or if any cell height is NaN, infinite or negative. On success it outputs
 * the meshes, a short count summary and the grid itself.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Solar.Models;
using Solar.Services;
using Solar.Serialization;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Deserialize Grid JSON and build meshes.
    /// </summary>
    public class GridJsonToMeshComponent : RalriTo
    {
        private const double DEFAULT_GRID_SIZE = 1000.0;

        public GridJsonToMeshComponent()
            : base(
                "Grid JSON → Mesh",
                "GridMesh",
                "Deserializes Grid from JSON and builds meshes using existing cell heights.",
                "FabrikamTest",
                "Solar")
        {
            // Message is the text Grasshopper draws under the component on the canvas.
            Message = "Fabrikam Tools";
        }

        public override Guid ComponentGuid => new Guid("A9F1C8B2-6C4E-49E1-9E0A-63E8B1C7C9DD");

        protected override bool IsDeveloperOnly => true;

        protected override Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Grid JSON", "JSON", "Serialized Grid (System.Text.Json)", GH_ParamAccess.item);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddMeshParameter("Meshes", "M", "Output meshes (islands)", GH_ParamAccess.list);
            p.AddTextParameter("Info", "i", "Diagnostic info", GH_ParamAccess.item);
            p.AddGenericParameter("Grid", "G", "Deserialized Grid object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string json = null;
            // The error covers both a missing input and text that is empty or only whitespace.
            if (!DA.GetData(0, ref json) || string.IsNullOrWhiteSpace(json))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide Grid JSON.");
                
                return;
            }

            Grid grid;
            try
            {
                // Any exception thrown while parsing is reported with its message instead of
                // failing the whole solve.
                grid = GridJson.FromJson(json);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"JSON error: {ex.Message}");
                
                return;
            }

            // The Cells collection is checked directly here, so both a null collection and an
            // empty one are rejected.
            if (grid.Cells == null || grid.Cells.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid has no cells.");
                
                return;
            }
            
            for (int i = 0; i < grid.Cells.Count; i++)
            {
                // ElementAt walks the collection from the start each time, so this check is
                // quadratic in the cell count.
                var cell = grid.Cells.Values.ElementAt(i);

                // Every cell is checked before any mesh is built. For example, a single cell at
                // height -1 stops the solve, and no meshes are output.
                double height = cell.Height;

                if (double.IsNaN(height) || double.IsInfinity(height) || height < 0)
                {
                    // The message gives both the cell's position in enumeration order and its own
                    // Index, since the two can differ.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid height in cell #{i} (ID: {cell.Index}): {height}. Must be finite and >= 0.");
                    
                    return;
                }
            }

            try
            {
                // BuildMeshes runs inside the try block, so an exception it throws becomes an
                // error message.
                var meshes = PlotGridService.BuildMeshes(grid);
                DA.SetDataList(0, meshes);
                // The info line shows both counts, e.g. "Cells: 120, Meshes: 3".
                DA.SetData(1, $"Cells: {grid.Cells.Count}, Meshes: {meshes.Count}");
                // The deserialized grid is output as well, so later components can use it without
                // parsing the JSON again.
                DA.SetData(2, grid);

            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }
        }
    }
}
