/*
 * Parses Grid JSON and outputs one combined voxel mesh built by Grid.CreateVoxelMesh, along with a
 * line of counts. An empty grid or a mesh with no faces only raises a warning and the solve still
 * produces output. A cell with a non-finite or negative height stops the solve with an error.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using GrasshopperComponents.Utilities;
using Rhino.Geometry;
using Solar.Models;
using Solar.Serialization;

namespace GrasshopperComponents.Components.Solar
{
    public class GridJsonToVoxelMeshComponent : RalriTo
    {
        public GridJsonToVoxelMeshComponent()
            : base(
                "Grid JSON → Voxel Mesh",
                "GridVoxel",
                "Deserializes Grid JSON and builds a combined voxel mesh using cell heights.",
                "FabrikamTest",
                "Solar")
        {
            Message = "Fabrikam Tools";
        }

        public override Guid ComponentGuid => new Guid("D8E4A769-7E56-4B3D-8437-A054D35DB33B");

        protected override bool IsDeveloperOnly => true;

        protected override Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Grid JSON", "JSON", "Serialized Grid (System.Text.Json)", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddMeshParameter("Voxel Mesh", "M", "Combined voxel mesh derived from grid cell heights.", GH_ParamAccess.item);
            p.AddTextParameter("Info", "i", "Diagnostic info", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string json = null;
            // Whitespace-only text is treated the same as no input at all.
            if (!DA.GetData(0, ref json) || string.IsNullOrWhiteSpace(json))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide Grid JSON.");
                return;
            }

            Grid grid;
            try
            {
                // Any parse exception is caught and reported as an error.
                grid = GridJson.FromJson(json);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"JSON error: {ex.Message}");
                return;
            }

            // Unlike the plain mesh component, an empty grid here is only a warning, and execution
            // continues to build and output the mesh.
            if (grid.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Grid has no cells.");
            }

            // The loop walks key/value pairs, so the error message can name the offending cell by
            // its dictionary key.
            foreach (var kvp in grid.Cells)
            {
                var cell = kvp.Value;
                if (double.IsNaN(cell.Height) || double.IsInfinity(cell.Height) || cell.Height < 0.0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid height in cell {kvp.Key}: {cell.Height}. Heights must be finite and >= 0.");
                    return;
                }
            }

            var voxelMesh = grid.CreateVoxelMesh();
            // A mesh with zero faces raises a warning but is still output, so downstream
            // components receive a mesh rather than nothing.
            if (voxelMesh.Faces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Voxel mesh is empty (all heights are zero).");
            }

            DA.SetData(0, voxelMesh);
            // The summary reports the cell, vertex and face counts of the output mesh.
            DA.SetData(1, $"Cells: {grid.Count}, Vertices: {voxelMesh.Vertices.Count}, Faces: {voxelMesh.Faces.Count}");
        }
    }
}
