/*
 * Reads a serialized Grid, assigns a height to each cell by matching the cell's Id against a
 * parallel list of IDs and heights, and outputs the grid serialized again. Checks run in a fixed
 * order: JSON, IDs and heights must be present; the JSON must parse; the grid must have cells; the
 * ID, height and cell counts must all be equal; every height must be finite and at least 0; and
 * every ID must be non-empty after trimming and unique. Each grid cell must then find its own Id
 * among the inputs. Any failure adds an error and returns before serialization, so a partly
 * updated grid is never output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Solar.Models;

namespace GrasshopperComponents.Components.Utils
{
    public class SetGridHeightsByIdsComponent : RalriTo
    {
        public SetGridHeightsByIdsComponent()
            : base("Set Grid Heights by IDs", "SetHeights",
                "Assigns heights to Grid cells by their IDs (g:I,J) and returns updated serialized Grid JSON.",
                "FenriTix", "Solar")
        {
            Message = "CalviNix";
        }
        public override Guid ComponentGuid => new Guid("5E5E28A1-3F2A-4B1A-9D93-20B3C8E1E2B7");
        protected override bool IsDeveloperOnly => true;
        protected override Bitmap Icon => null;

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
            string json = null;
            if (!DA.GetData(0, ref json) || string.IsNullOrWhiteSpace(json))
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
                grid = GridSerialization.FromJson(json);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "JSON error: " + ex.Message);
                return;
            }

            // A null Cells collection counts as zero cells, so it is reported as an empty grid
            // instead of failing later in the loop.
            int gridCount = grid.Cells?.Count ?? 0;
            if (gridCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Grid has no cells.");
                return;
            }

            if (ids.Count != heights.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"IDs count ({ids.Count}) must equal Heights count ({heights.Count}).");
                return;
            }

            // The update replaces every height, so lengths must match exactly; for example, a
            // 100-cell grid needs exactly 100 IDs and 100 heights.
            if (ids.Count != gridCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"IDs/Heights count ({ids.Count}) must equal Grid cell count ({gridCount}).");
                return;
            }

            // Validate the heights themselves.
            for (int i = 0; i < heights.Count; i++)
            {
                var h = heights[i];
                // NaN, positive or negative infinity, and negative values are rejected, and only
                // the first bad index is reported.
                if (double.IsNaN(h) || double.IsInfinity(h) || h < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Invalid height at index {i}: {h}. Must be finite and >= 0.");
                    return;
                }
            }

            // Build a lookup from ID -> assigned height, rejecting duplicates.
            var assigned = new Dictionary<string, double>(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                // Input IDs are trimmed, so " g:1,2 " is stored as "g:1,2", while cell Ids from
                // the grid are used as stored. A null entry becomes null and is rejected.
                var id = ids[i]?.Trim();
                if (string.IsNullOrEmpty(id))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Empty/invalid ID at index {i}.");
                    return;
                }
                // Duplicates are rejected because, with equal counts, a repeated ID would leave
                // some cell without a height.
                if (assigned.ContainsKey(id))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Duplicate ID in input: \"{id}\".");
                    return;
                }
                assigned[id] = heights[i];
            }

            int applied = 0;
            foreach (var cell in grid.Cells)
            {
                // The dictionary uses the default string comparer, so matching is exact and
                // case-sensitive. On the first cell with no match the solve stops; heights already
                // written to earlier cells are left in the in-memory grid, but no output is
                // produced.
                if (!assigned.TryGetValue(cell.Id, out var h))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"ID not found in input: \"{cell.Id}\" (grid cell without provided height).");
                    return;
                }
                cell.Height = h;
                applied++;
            }

            if (applied != ids.Count)
            {
                // Some IDs did not match any grid cell.
                var gridIdSet = new HashSet<string>(grid.Cells.Select(c => c.Id));
                var missing = ids.FirstOrDefault(id => !gridIdSet.Contains(id));
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    missing != null
                        ? $"Input contains ID that does not exist in Grid: \"{missing}\"."
                        : "Input lengths matched but mapping mismatch occurred.");
                return;
            }

            string outJson;
            try
            {
                // The grid is serialized again with indentation, now carrying the new heights.
                outJson = GridSerialization.ToJson(grid, indented: true);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Serialization error: " + ex.Message);
                return;
            }

            DA.SetData(0, outJson);
        }
    }
}
