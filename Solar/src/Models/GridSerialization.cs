/*
 * Converts a Grid to and from JSON through the GridDto and CellDto shapes, using System.Text.Json.
 * ToJson copies each cell's indices, id, point and height into a CellDto, and FromJson copies them
 * back into Cell objects inside a new Grid.
 */
using System;
using System.Linq;
using System.Text.Json;
using Rhino.Geometry;

namespace Solar.Models
{
    public static class GridSerialization
    {
        /// <summary>
        /// Serializes the Grid to JSON.
        /// </summary>
        public static string ToJson(Grid grid, bool indented = true)
        {
            if (grid == null) throw new ArgumentNullException(nameof(grid));

            var dto = new GridDto
            {
                Cells = grid.Cells.Select(c => new CellDto
                {
                    GI = c.Global.I,
                    GJ = c.Global.J,
                    LI = c.Local.I,
                    LJ = c.Local.J,
                    Id = c.Id,
                    X = c.Point.X,
                    Y = c.Point.Y,
                    Z = c.Point.Z,
                    Height = c.Height
                }).ToList()
            };

            // Only indentation is set, so property names keep their C# spelling, which matches
            // what FromJson's default options read back.
            var opts = new JsonSerializerOptions { WriteIndented = indented };
            return JsonSerializer.Serialize(dto, opts);
        }

        /// <summary>
        /// Deserializes a Grid from JSON.
        /// Throws if the JSON is undefined, empty, or invalid.
        /// </summary>
        public static Grid FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("Empty JSON.", nameof(json));

            // A JSON literal null deserializes to null and is turned into an
            // InvalidOperationException here; malformed text throws a JsonException from the
            // serializer instead.
            var dto = JsonSerializer.Deserialize<GridDto>(json)
                     ?? throw new InvalidOperationException("Failed to deserialize Grid JSON.");

            var cells = dto.Cells.Select(c => new Cell
            {
                Global = new GridIndex(c.GI, c.GJ),
                Local = new GridIndex(c.LI, c.LJ),
                Point = new Point3d(c.X, c.Y, c.Z),
                Height = c.Height
            }).ToList();

            // MaxHeight and VerticalStep are not written to the JSON, so the rebuilt grid sets
            // both to zero.
            return new Grid
            {
                Cells = cells,
                MaxHeight = 0d,
                VerticalStep = 0d
            };
        }
    }
}
