/*
 * Applies a list of heights to cells of a Grid given as JSON, addressed by string IDs of the form
 * g:I,J, and returns the Grid re-serialized. Checks run in a fixed order: non-empty JSON, IDs and
 * heights, then a successful parse, a non-empty grid, equal list lengths, and finally every height
 * finite and non-negative. All of these run before any cell is touched. IDs are then parsed,
 * de-duplicated and looked up one at a time, and the first failure stops the solve with no output.
 * TryParseGridIndex handles the ID syntax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Solar.Serialization;
using Solar.Models;
using GrasshopperComponents.Utilities;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component to assign heights to Grid cells by their string IDs (g:I,J).
    /// </summary>
    public class SetGridHeightsByIdsComponent : RalriTo
    {
        public SetGridHeightsByIdsComponent()
            : base("Set Grid Heights by IDs",
                   "SetHeights",
                   "Assigns heights to Grid cells by their IDs (g:I,J) and returns updated serialized Grid JSON.",
                   "FenriTix",
                   "Solar")
        {
            this.Message = "CalviNix";
        }

        public override Guid ComponentGuid => new Guid("5E5E28A1-3F2A-4B1A-9D93-20B3C8E1E2B7");

        protected override bool IsDeveloperOnly => true;

        protected override System.Drawing.Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Grid JSON", "JSON", "Serialized Grid (System.Text.Json)", GH_ParamAccess.item);
            p.AddTextParameter("IDs", "ID", "Cell IDs in format g:I,J (same order as Heights)", GH_ParamAccess.list);
            p.AddNumberParameter("Heights", "H", "Heights per cell (non-negative, finite)", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Grid JSON", "JSON", "Updated serialized Grid with assigned heights", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inputs
            string? gridJson = null;
            if (!DA.GetData(0, ref gridJson) || string.IsNullOrWhiteSpace(gridJson))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide Grid JSON.");
                return;
            }

            var ids = new List<string>();
            if (!DA.GetDataList(1, ids) || ids.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide non-empty list of IDs.");
                return;
            }

            var heights = new List<double>();
            if (!DA.GetDataList(2, heights) || heights.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide non-empty list of Heights.");
                return;
            }

            Grid grid;
            try
            {
                grid = GridJson.FromJson(gridJson);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"JSON error: {ex.Message}");
                return;
            }

            // An empty grid is reported once here, rather than as a missing-cell error for the
            // first ID.
            if (grid.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid has no cells.");
                return;
            }

            // Three IDs with two heights stop here; lists are never padded or truncated.
            if (ids.Count != heights.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"IDs count ({ids.Count}) must equal Heights count ({heights.Count}).");
                return;
            }

            // Tracks indices already assigned, so two IDs naming the same cell, such as g:1,2 and
            // G:1,2, are rejected instead of the later height winning.
            var seen = new HashSet<GridIndex>();

            // Heights are validated in a separate pass, so a bad value, e.g. -1 at index 3, aborts
            // before any cell changes.
            for (int hIdx = 0; hIdx < heights.Count; hIdx++)
            {
                double t = heights[hIdx];
                if (double.IsNaN(t) || double.IsInfinity(t) || t < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid height at index {hIdx}: {t}. Must be finite and >= 0.");
                    return;
                }
            }

            // One Cell variable is reused and filled by TryGetCell through out. The assignment
            // below goes through that reference, so it changes the cell held by the grid.
            Cell cell = default!;
            // Since the lengths match, ID i pairs with heights[i]; a failure part-way returns
            // without output, so heights already set on the deserialized grid are discarded and
            // the input JSON string is unchanged.
            for (int i = 0; i < ids.Count; i++)
            {
                if (!TryParseGridIndex(ids[i], out var index, out string err))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"ID parse error at position {i}: {err}");
                    return;
                }

                if (!seen.Add(index))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Duplicate cell index in input: g:{index.I},{index.J}.");
                    return;
                }

                // Get cell 
                if (!grid.TryGetCell(index, out cell))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Grid does not contain cell with index g:{index.I},{index.J}.");
                    return;
                }

                // Set
                cell.Height = heights[i];
            }

            string resultJson;
            try
            {
                // Serialize
                resultJson = GridJson.ToJson(grid, indented: true);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Serialization error: {ex.Message}");
                return;
            }

            // Outputs
            DA.SetData(0, resultJson);
        }

        /// <summary>
        /// Parses string ID in format "g:I,J" into GridIndex.
        /// </summary>
        private static bool TryParseGridIndex(string rawId, out GridIndex index, out string error)
        {
            // Both out parameters are assigned first, as C# requires before any return; error
            // stays empty only on success.
            index = default;
            error = string.Empty;

            if (string.IsNullOrWhiteSpace(rawId))
            {
                error = "ID is empty.";
                return false;
            }

            // Surrounding whitespace is trimmed, so " g:1,2 " is accepted.
            string s = rawId.Trim();

            // Prefix check
            if (!s.StartsWith("g:", StringComparison.OrdinalIgnoreCase))
            {
                error = $"ID must start with 'g:' (got '{rawId}').";
                return false;
            }

            // Strip prefix
            s = s.Substring(2);

            // Split by comma
            var parts = s.Split(',');
            // Exactly one comma is required: "g:1,2,3" gives three parts and fails, as does "g:12"
            // with one part.
            if (parts.Length != 2)
            {
                error = $"ID must be in format g:I,J (got '{rawId}').";
                return false;
            }

            // int.TryParse allows a leading sign and surrounding whitespace, so "g: 4 , -7" parses
            // to I = 4, J = -7; negative indices are accepted.
            if (!int.TryParse(parts[0], out int I))
            {
                error = $"Cannot parse I index from '{parts[0]}'.";
                return false;
            }

            if (!int.TryParse(parts[1], out int J))
            {
                error = $"Cannot parse J index from '{parts[1]}'.";
                return false;
            }

            // The index uses the same global I,J values that PlotGrid writes into its g:I,J IDs.
            index = new GridIndex(I, J);
            return true;
        }
    }
}
