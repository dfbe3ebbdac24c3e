/*
 * Stores a sparse set of square cells keyed by integer (I,J) indices on a plane, each with a
 * height and a lock flag, and turns them into geometry. Indices and world points convert by
 * offsetting from the plane origin in CellSize steps, flooring from point to index. Cells come
 * from AddOrGet, grow in whole CellSize steps unless locked, and CreateVoxelMesh extrudes each
 * cell's Height into stacked voxels. The cell dictionary is the shared state; Cells exposes that
 * same dictionary read-only.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solar.Models
{
  public sealed class Grid
  {
    /// <summary>
    /// Checks run before any cell is added, so bad input leaves no half-built grid. Duplicate
    /// indices collapse into one cell because AddOrGet returns the existing entry.
    /// </summary>
    public Grid(Plane plane, double cellSize, IEnumerable<GridIndex> indices)
    {
      if (cellSize <= 0)
        throw new ArgumentOutOfRangeException(nameof(cellSize), "CellSize must be > 0.");
      if (indices == null)
        throw new ArgumentNullException(nameof(indices));

      Plane = plane;
      CellSize = cellSize;

      foreach (var idx in indices)
        AddOrGet(idx);
    }

    public Grid()
    {
    }

    /// <summary>
    /// Unlike the validating constructor, this one does not check cellSize. The plane stays WorldXY
    /// unless an initializer sets it.
    /// </summary>
    public Grid(double cellSize)
    {
      CellSize = cellSize;
    }

    public const double DEFAULT_GRID_SIZE = 1000.0; // mm to create grid cell
    public const double DEFAULT_MAX_HEIGHT = 200000.0; // mm max voxelization height

    public Plane Plane { get; init; } = Plane.WorldXY;

    public double CellSize
    {
      get; init;
    }

    /// <summary>
    /// Cell is a reference type here, since callers modify the cells they get back. Changing a Cell
    /// returned from this dictionary or from AddOrGet changes the grid directly.
    /// </summary>
    private readonly Dictionary<GridIndex, Cell> _cells = new();

    public IReadOnlyDictionary<GridIndex, Cell> Cells => _cells;

    public int Count => _cells.Count;

    public bool IsValid()
    {
      return CellSize > 0.0 && _cells != null && _cells.Count > 0;
    }

    /// <summary>
    /// Requires CellSize &gt; 0 because it goes through the validating constructor. It builds fresh
    /// cells and then copies Height and Locked, so the two grids share no Cell objects.
    /// </summary>
    public Grid Duplicate()
    {
      // Create a new grid with the same basic properties
      var newGrid = new Grid(Plane, CellSize, _cells.Keys);

      // Copy all cell data
      foreach (var kvp in _cells)
      {
        var originalIndex = kvp.Key;
        var originalCell = kvp.Value;
        var newCell = newGrid._cells[originalIndex];

        // Copy cell properties
        newCell.Height = originalCell.Height;
        newCell.Locked = originalCell.Locked;
      }

      return newGrid;
    }



    /// <summary>
    /// Point i picks the cell and heights[i] sets its height, and a later point in the same cell
    /// overwrites the earlier height. With cellSize 1000 on WorldXY, point (2500, -300) maps to
    /// index (2,-1).
    /// </summary>
    public static Grid CreateFromNative(List<Point3d> points, List<double> heights, double cellSize)
    {
      if (cellSize <= 0 || points == null || points.Count == 0)
        return null;

      var grid = new Grid(cellSize);
      for (int i = 0; i < points.Count; i++)
      {
        grid.TryPointToExistingIndex(points[i], out var index);
        if (!grid.TryGetCell(index, out var cell))
        {
          cell = grid.AddOrGet(index);
        }

        cell.Height = heights != null && heights.Count > i ? heights[i] : DEFAULT_MAX_HEIGHT;
      }

      return grid;
    }

    public Cell AddOrGet(GridIndex ij)
    {
      if (_cells.TryGetValue(ij, out var cell))
        return cell;

      var created = new Cell
      {
        Index = ij,
        Height = 0.0,
        Locked = false,
      };
      _cells.Add(ij, created);
      return created;
    }

    public bool TryGetCell(GridIndex ij, out Cell cell) => _cells.TryGetValue(ij, out cell);

    /// <summary>
    /// Replaces any cell already stored under ij. The key must equal the cell's own Index so that
    /// lookups stay consistent, and a null cell fails when its Index is read.
    /// </summary>
    public void SetCell(GridIndex ij, Cell cell)
    {
      if (cell.Index != ij)
        throw new ArgumentException("cell.Index != dictionary key");
      _cells[ij] = cell;
    }

    /// <summary>
    /// Uses only the plane origin and adds offsets along world X and Y. Example: origin (0,0,0),
    /// CellSize 1000 and index (2,-1) give (2500, -500, 0).
    /// </summary>
    public Point3d IndexToCenter(GridIndex ij)
    {
      double x = Plane.Origin.X + ((ij.I + 0.5) * CellSize);
      double y = Plane.Origin.Y + ((ij.J + 0.5) * CellSize);
      return new Point3d(x, y, Plane.Origin.Z);
    }

    public Polyline IndexToCellPolyline(GridIndex ij)
    {
      double x0 = Plane.Origin.X + (ij.I * CellSize);
      double y0 = Plane.Origin.Y + (ij.J * CellSize);
      double s = CellSize;

      return new Polyline(new[]
      {
      new Point3d(x0,        y0,        Plane.Origin.Z),
      new Point3d(x0 + s,    y0,        Plane.Origin.Z),
      new Point3d(x0 + s,    y0 + s,    Plane.Origin.Z),
      new Point3d(x0,        y0 + s,    Plane.Origin.Z),
      new Point3d(x0,        y0,        Plane.Origin.Z), // close polyline
    });
    }

    /// <summary>
    /// Always returns true, even when no cell exists at the result. Flooring sends negative offsets
    /// to negative indices: an X offset of -300 with size 1000 gives I = -1, not 0.
    /// </summary>
    public bool TryPointToIndex(Point3d pt, out GridIndex ij)
    {
      double lx = (pt.X - Plane.Origin.X) / CellSize;
      double ly = (pt.Y - Plane.Origin.Y) / CellSize;

      double fi = Math.Floor(lx);
      double fj = Math.Floor(ly);

      ij = new GridIndex((int)fi, (int)fj);
      return true;
    }

    public bool Remove(GridIndex ij) => _cells.Remove(ij);

    public bool Contains(GridIndex ij) => _cells.ContainsKey(ij);

    public bool Contains(Point3d pt)
    {
      TryPointToIndex(pt, out var ij);
      return Contains(ij);
    }

    /// <summary>
    /// ij is filled even when the result is false, so callers can still create the missing cell at
    /// that index.
    /// </summary>
    public bool TryPointToExistingIndex(Point3d pt, out GridIndex ij)
    {
      TryPointToIndex(pt, out ij);
      return Contains(ij);
    }

    /// <summary>
    /// Yields the four edge neighbours in the order +I, -I, +J, -J, without checking whether those
    /// cells exist.
    /// </summary>
    public IEnumerable<GridIndex> EnumerateNeighbors4(GridIndex ij)
    {
      yield return ij.Add(+1, 0);
      yield return ij.Add(-1, 0);
      yield return ij.Add(0, +1);
      yield return ij.Add(0, -1);
    }

    public (int minI, int maxI, int minJ, int maxJ)? GetIndexBounds()
    {
      if (_cells.Count == 0)
        return null;

      int minI = int.MaxValue, minJ = int.MaxValue;
      int maxI = int.MinValue, maxJ = int.MinValue;

      foreach (var key in _cells.Keys)
      {
        if (key.I < minI) minI = key.I;
        if (key.I > maxI) maxI = key.I;
        if (key.J < minJ) minJ = key.J;
        if (key.J > maxJ) maxJ = key.J;
      }

      return (minI, maxI, minJ, maxJ);
    }

    public BoundingBox GetWorldBoundingBox()
    {
      var bounds = GetIndexBounds();
      if (!bounds.HasValue)
        return BoundingBox.Empty;

      var (minI, maxI, minJ, maxJ) = bounds.Value;

      // Convert bounds to world coordinates
      // Add one cell to maxI and maxJ to include the full extent of the last cells
      double minX = Plane.Origin.X + (minI * CellSize);
      double minY = Plane.Origin.Y + (minJ * CellSize);
      double maxX = Plane.Origin.X + ((maxI + 1) * CellSize);
      double maxY = Plane.Origin.Y + ((maxJ + 1) * CellSize);

      var minPoint = new Point3d(minX, minY, Plane.Origin.Z);
      var maxPoint = new Point3d(maxX, maxY, Plane.Origin.Z);

      return new BoundingBox(minPoint, maxPoint);
    }

    /// <summary>
    /// Returns how many cells were raised. Only NaN and infinite sizes throw, so a zero or negative
    /// CellSize is still used as the step.
    /// </summary>
    public int RaiseUnlocked()
    {
      if (double.IsNaN(CellSize) || double.IsInfinity(CellSize))
        throw new ArgumentOutOfRangeException(nameof(CellSize), "Step must be a finite number.");

      int affected = 0;
      foreach (var cell in _cells.Values)
      {
        if (cell.Locked)
          continue;

        cell.Height += CellSize;
        affected++;
      }

      return affected;
    }

    public bool TryRaiseUnlockedCell(GridIndex ij)
    {
      if (double.IsNaN(CellSize) || double.IsInfinity(CellSize))
        throw new ArgumentOutOfRangeException(nameof(CellSize), "Step must be a finite number.");

      if (!_cells.TryGetValue(ij, out var cell))
        return false;

      if (cell.Locked)
        return false;

      cell.Height += CellSize;
      return true;
    }

    public Mesh CreateVoxelMesh()
    {
      var mesh = new Mesh();
      double s = CellSize;
      if (_cells.Count == 0 || s <= 0 || double.IsInfinity(s) || double.IsNaN(s))
        return mesh;

      // 1) Gather existing voxels in (I,J,K) space.
      var voxels = new HashSet<(int I, int J, int K)>();
      foreach (var kvp in _cells)
      {
        var ij = kvp.Key;
        var cell = kvp.Value;

        double h = cell.Height;
        if (h <= 0)
          continue;

        // Counts whole voxel layers. The 1e-9 lets a ratio just under an integer count as the full
        // layer: 2.9999999995 becomes 3, while 2.5 gives 2.
        int zMax = (int)Math.Floor((h / s) + 1e-9);
        if (zMax <= 0)
          continue;

        // Stacks layers from k = 0 upward, so height 3000 with size 1000 fills layers 0, 1 and 2.
        for (int k = 0; k < zMax; k++)
          voxels.Add((ij.I, ij.J, k));
      }

      if (voxels.Count == 0)
        return mesh;

      // 2) Vertex map: (I,J,K) -> mesh vertex index
      var vmap = new Dictionary<(int I, int J, int K), int>(voxels.Count * 8);

      // Creates each lattice corner once, so neighbouring voxels reuse the same vertex. Points are
      // placed with Plane.PointAt, which applies the plane's axes, unlike the index helpers.
      int GetVIndex((int I, int J, int K) vox, int corner)
      {
        // corner codes: 0..7:
        // (0,0,0),(1,0,0),(1,1,0),(0,1,0),(0,0,1),(1,0,1),(1,1,1),(0,1,1)

        int dx = (corner == 1 || corner == 2 || corner == 5 || corner == 6) ? 1 : 0;
        int dy = (corner == 2 || corner == 3 || corner == 6 || corner == 7) ? 1 : 0;
        int dz = (corner >= 4) ? 1 : 0;

        var key = (vox.I + dx, vox.J + dy, vox.K + dz);
        if (!vmap.TryGetValue(key, out var vi))
        {
          var pt = Plane.PointAt(key.Item1 * s, key.Item2 * s, key.Item3 * s);
          vi = mesh.Vertices.Add(pt);
          vmap.Add(key, vi);
        }
        return vi;
      }

      // 3) For each voxel, detect boundary faces (no neighbor) and add quads.
      foreach (var vox in voxels)
      {
        // neighbors
        bool hasLeft = voxels.Contains((vox.I - 1, vox.J, vox.K));
        // A quad is added only where the neighbouring voxel is missing, so only the outer surface
        // of the solid remains. Each corner order is wound so that its normal points out of the
        // voxel in the plane's frame.
        bool hasRight = voxels.Contains((vox.I + 1, vox.J, vox.K));
        bool hasBack = voxels.Contains((vox.I, vox.J - 1, vox.K));
        bool hasFront = voxels.Contains((vox.I, vox.J + 1, vox.K));
        bool hasBottom = voxels.Contains((vox.I, vox.J, vox.K - 1));
        bool hasTop = voxels.Contains((vox.I, vox.J, vox.K + 1));

        // LEFT (-X): choose corners 0,4,7,3
        if (!hasLeft)
          mesh.Faces.AddFace(GetVIndex(vox, 3), GetVIndex(vox, 0), GetVIndex(vox, 4), GetVIndex(vox, 7));

        // RIGHT (+X): corners 1,2,6,5
        if (!hasRight)
          mesh.Faces.AddFace(GetVIndex(vox, 1), GetVIndex(vox, 2), GetVIndex(vox, 6), GetVIndex(vox, 5));

        // BACK (-Y): corners 0,1,5,4
        if (!hasBack)
          mesh.Faces.AddFace(GetVIndex(vox, 0), GetVIndex(vox, 1), GetVIndex(vox, 5), GetVIndex(vox, 4));

        // FRONT (+Y): corners 7,6,2,3
        if (!hasFront)
          mesh.Faces.AddFace(GetVIndex(vox, 7), GetVIndex(vox, 6), GetVIndex(vox, 2), GetVIndex(vox, 3));

        // BOTTOM (-Z): corners 3,2,1,0
        if (!hasBottom)
          mesh.Faces.AddFace(GetVIndex(vox, 3), GetVIndex(vox, 2), GetVIndex(vox, 1), GetVIndex(vox, 0));

        // TOP (+Z): corners 6,7,4,5
        if (!hasTop)
          mesh.Faces.AddFace(GetVIndex(vox, 6), GetVIndex(vox, 7), GetVIndex(vox, 4), GetVIndex(vox, 5));
      }

      // 4) Finalize / clean up
      mesh.Vertices.CombineIdentical(true, true);
      // Normals follow the outward winding. Compact then removes elements that are no longer
      // referenced.
      mesh.Normals.ComputeNormals();
      mesh.FaceNormals.ComputeFaceNormals();
      mesh.Compact();

      return mesh;
    }
  }
}
