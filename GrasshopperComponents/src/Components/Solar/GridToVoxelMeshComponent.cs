/*
 * Turns a Grid that arrives as a generic Grasshopper input into one combined voxel mesh plus a
 * short diagnostic string. SolveInstance first extracts the Grid and rejects it when IsValid fails
 * or when any cell height is NaN, infinite or negative. Only then does it call CreateVoxelMesh, so
 * the mesh builder never receives such heights. An empty mesh is still output, with a warning.
 */
using System;
using Grasshopper.Kernel;
using Solar.Models;
using Solar.Services;
using GrasshopperComponents.Utilities;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component to convert Solar Grid to voxel mesh.
    /// Creates 3D mesh where each cell becomes a box with height based on cell height.
    /// </summary>
    public class GridToVoxelMeshComponent : RalriTo
    {
        public GridToVoxelMeshComponent()
            : base("Grid → Voxel Mesh",
                   "GridVoxelAdv",
                   "Builds a combined voxel mesh from a Grid object using cell heights.",
                   "FenriTix",
                   "Solar")
        {
            this.Message = "CalviNix";
        }

        public override Guid ComponentGuid => new Guid("3BD08742-70C8-4B40-A97F-05F6B1094C7F");

        protected override bool IsDeveloperOnly => true;

        protected override System.Drawing.Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Grid", "Grid", "Grid object to convert into a voxel mesh.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddMeshParameter("Voxel Mesh", "M", "Combined voxel mesh derived from grid cell heights.", GH_ParamAccess.item);
            p.AddTextParameter("Info", "i", "Diagnostic info", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grid? grid = null;
            object? raw = null;

            // The input is generic, so the raw object is unwrapped by TryExtract; a failed read, a
            // failed extraction or a null result all leave grid null and fall into the error
            // below.
            if (DA.GetData(0, ref raw) && GhObjectExtraction.TryExtract(raw, out Grid? g) && g != null)
            {
                grid = g;
            }

            if (grid == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide a valid Grid object.");
                return;
            }

            if (!grid.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid is invalid (check cell size and cells).");
                return;
            }

            // Check for invalid heights
            foreach (var kvp in grid.Cells)
            {
                var cell = kvp.Value;
                // Stops at the first bad cell, so only that one is reported; a height of -0.5, for
                // example, ends the solve before any mesh is built and leaves both outputs unset.
                if (double.IsNaN(cell.Height) || double.IsInfinity(cell.Height) || cell.Height < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid height in cell {kvp.Key}: {cell.Height}. Heights must be finite and >= 0.");
                    return;
                }
            }

            var voxelMesh = grid.CreateVoxelMesh();
            
            // The warning text assumes all heights are zero; the empty mesh is still passed on
            // rather than the solve returning.
            if (voxelMesh.Faces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Voxel mesh is empty (all heights are zero).");
            }

            DA.SetData(0, voxelMesh);
            // The cell count comes from the grid, while the vertex and face counts come from the
            // built mesh.
            DA.SetData(1, $"Cells: {grid.Count}, Vertices: {voxelMesh.Vertices.Count}, Faces: {voxelMesh.Faces.Count}");
        }
    }
}
