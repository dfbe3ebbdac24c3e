using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Rhino.Geometry;
using Solar.Models;

namespace Solar.Serialization;

/// <summary>
/// Provides JSON serialization and deserialization for <see cref="Grid"/> instances.
/// Handles GridIndex dictionary keys and plane data.
/// </summary>
public static class GridJson
{
    /// <summary>
    /// Serializes a <see cref="Grid"/> instance to JSON.
    /// </summary>
    /// <param name="grid">The grid to serialize.</param>
    /// <param name="indented">Whether to format JSON with indentation.</param>
    /// <returns>JSON string representation of the grid.</returns>
    /// <exception cref="ArgumentNullException">Thrown if grid is null.</exception>
    public static string ToJson(Grid grid, bool indented = true)
    {
        if (grid == null)
        {
            throw new ArgumentNullException(nameof(grid));
        }

        var dto = new GridDto
        {
            Plane = PlaneDto.FromPlane(grid.Plane),
            CellSize = grid.CellSize,
            Cells = grid.Cells.Values.Select(cell => new CellDto
            {
                Index = cell.Index,
                Height = cell.Height,
                Locked = cell.Locked
            }).ToList()
        };

        var opts = MakeOptions(indented);
        return JsonSerializer.Serialize(dto, opts);
    }

    /// <summary>
    /// Deserializes a <see cref="Grid"/> instance from JSON.
    /// </summary>
    /// <param name="json">The JSON string to deserialize.</param>
    /// <returns>The deserialized grid instance.</returns>
    /// <exception cref="ArgumentNullException">Thrown if json is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown if JSON format is invalid.</exception>
    public static Grid FromJson(string json)
    {
        if (json == null)
        {
            throw new ArgumentNullException(nameof(json));
        }

        var opts = MakeOptions(false);
        var dto = JsonSerializer.Deserialize<GridDto>(json, opts) ??
            throw new InvalidOperationException("Bad Grid JSON.");

        if (dto.Plane == null)
        {
            throw new InvalidOperationException("Grid JSON must contain plane data.");
        }

        // The NaN check is needed because NaN fails the <= 0 test and would pass it otherwise.
        if (dto.CellSize <= 0 || double.IsNaN(dto.CellSize) || double.IsInfinity(dto.CellSize))
        {
            throw new InvalidOperationException("Grid JSON must contain a finite positive cell size.");
        }

        var plane = dto.Plane.ToPlane();
        // A missing cell list loads as an empty grid rather than failing.
        var cells = dto.Cells ?? new List<CellDto>();
        var indices = cells.Select(cell => cell.Index);
        // The grid is built from all indices first, then each cell is filled; a duplicate index
        // means the later entry wins in SetCell.
        var grid = new Grid(plane, dto.CellSize, indices);

        foreach (var cellDto in cells)
        {
            var cell = new Cell
            {
                Index = cellDto.Index,
                Height = cellDto.Height,
                Locked = cellDto.Locked
            };

            grid.SetCell(cellDto.Index, cell);
        }

        return grid;
    }

    /// <summary>
    /// A new options object on each call so that indented and compact output never share state.
    /// </summary>
    private static JsonSerializerOptions MakeOptions(bool indented) => new()
    {
        WriteIndented = indented,
        Converters = { new GridIndexJsonConverter() }
    };

    /// <summary>
    /// Data transfer object for Grid serialization.
    /// </summary>
    public sealed class GridDto
    {
        /// <summary>
        /// null! only satisfies nullable analysis; JSON without the property still yields null,
        /// which FromJson checks.
        /// </summary>
        public PlaneDto Plane { get; set; } = null!;

        public double CellSize { get; set; }

        public List<CellDto> Cells { get; set; } = new();
    }

    /// <summary>
    /// Data transfer object for Rhino.Geometry.Plane serialization.
    /// </summary>
    public sealed class PlaneDto
    {
        public PointDto Origin { get; set; } = null!;

        public VectorDto XAxis { get; set; } = null!;

        public VectorDto YAxis { get; set; } = null!;

        /// <summary>
        /// Only the origin and the X and Y axes are stored; the plane normal is rebuilt from their
        /// cross product when loading.
        /// </summary>
        public static PlaneDto FromPlane(Plane plane) => new()
        {
            Origin = PointDto.FromPoint3d(plane.Origin),
            XAxis = VectorDto.FromVector3d(plane.XAxis),
            YAxis = VectorDto.FromVector3d(plane.YAxis)
        };

        public Plane ToPlane()
        {
            if (Origin == null)
            {
                throw new InvalidOperationException("Grid JSON plane is missing origin.");
            }

            if (XAxis == null)
            {
                throw new InvalidOperationException("Grid JSON plane is missing X axis.");
            }

            if (YAxis == null)
            {
                throw new InvalidOperationException("Grid JSON plane is missing Y axis.");
            }

            return new Plane(
                Origin.ToPoint3d(),
                XAxis.ToVector3d(),
                YAxis.ToVector3d());
        }
    }

    /// <summary>
    /// Data transfer object for Rhino.Geometry.Point3d serialization.
    /// </summary>
    public sealed class PointDto
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public static PointDto FromPoint3d(Point3d point) => new()
        {
            X = point.X,
            Y = point.Y,
            Z = point.Z
        };

        public Point3d ToPoint3d() => new(X, Y, Z);
    }

    /// <summary>
    /// Data transfer object for Rhino.Geometry.Vector3d serialization.
    /// </summary>
    public sealed class VectorDto
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public static VectorDto FromVector3d(Vector3d vector) => new()
        {
            X = vector.X,
            Y = vector.Y,
            Z = vector.Z
        };

        public Vector3d ToVector3d() => new(X, Y, Z);
    }

    /// <summary>
    /// Data transfer object for Cell serialization.
    /// </summary>
    public sealed class CellDto
    {
        public GridIndex Index { get; set; }

        public double Height { get; set; }

        public bool Locked { get; set; }
    }
}

/// <summary>
/// JSON converter for GridIndex struct to/from string representation.
/// </summary>
public sealed class GridIndexJsonConverter : JsonConverter<GridIndex>
{
    /// <summary>
    /// Reads either "I:J" strings, which Write produces, or [I, J] arrays. The string form needs
    /// exactly a colon and integer parts, or Parse throws.
    /// </summary>
    public override GridIndex Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
    {
        if (r.TokenType == JsonTokenType.String)
        {
            var parts = r.GetString()!.Split(':');
            return new GridIndex(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        if (r.TokenType == JsonTokenType.StartArray)
        {
            // Steps over the opening bracket, both numbers and the closing bracket, so the reader
            // ends on EndArray as the converter contract needs.
            r.Read();
            int i = r.GetInt32();
            r.Read();
            int j = r.GetInt32();
            r.Read();
            return new GridIndex(i, j);
        }

        throw new JsonException("Unexpected token for GridIndex");
    }

    public override void Write(Utf8JsonWriter w, GridIndex v, JsonSerializerOptions o)
        => w.WriteStringValue($"{v.I}:{v.J}");
}
