/*
 * Holds only the plane and cell size needed to convert between integer cell indices and world
 * points. It uses the same arithmetic as Grid: offsets from the plane origin along world X and Y,
 * floored when going from a point to an index.
 */
using Rhino.Geometry;
using System;

namespace Solar.Models
{
  public sealed class GridGeometry
  {
    public Plane Plane { get; init; } = Plane.WorldXY;
    public double CellSize { get; init; }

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
    /// Always returns true. With CellSize 1000, an X offset of 2500 gives I = 2 and an offset of
    /// -300 gives I = -1.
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
  }
}
