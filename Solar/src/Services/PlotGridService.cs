/*
 * Turns a closed, non-self-intersecting plot outline into a set of grid cells, and turns a grid of
 * cell heights into quad meshes. Generate flattens the plot onto WorldXY, visits every cell in the
 * integer index range covering its bounding box, and keeps a cell when a corner lies inside or on
 * the outline, a plot segment crosses a cell edge, or a plot vertex falls within the cell.
 * BuildMeshes is static and independent of Generate: it averages cell heights onto shared corner
 * nodes, splits the cells into edge-connected groups with a breadth-first search, and emits one
 * mesh per group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Solar.Models;

namespace Solar.Services;

    public class PlotGridService
    {
        /// <summary>
        /// Used in model units for the self-intersection, containment, segment-crossing and
        /// vertex-in-cell checks.
        /// </summary>
        private const double TOLERANCE = 0.001;

        /// <summary>
        /// Throws if the plot is null, open or self-intersecting; cellSize is not checked here,
        /// unlike the CellSize check in BuildMeshes.
        /// </summary>
        public Grid Generate(Polyline plot, double cellSize)
        {
            if (plot == null)
            {
                throw new ArgumentNullException(nameof(plot));
            }
            if (!plot.IsClosed)
            {
                throw new ArgumentException("Contour must be closed", nameof(plot));
            }

            var polylineCurve = new PolylineCurve(plot);
            // The self-intersection test runs on the caller's polyline before it is flattened.
            var curveIntersections = Intersection.CurveSelf(polylineCurve, TOLERANCE);

            if (curveIntersections != null && curveIntersections.Count > 0)
            {
                throw new ArgumentException("Contour has self intersections", nameof(plot));
            }

            // Preprocessing: Ensure planarity (project to WorldXY)
            // create a copy to avoid modifying the input
            var workingPlot = new Polyline(plot);
            // Flattening sets every Z to zero, so the later containment tests against
            // Plane.WorldXY and the square edges built at Z = 0 compare like with like.
            workingPlot.Transform(Transform.PlanarProjection(Plane.WorldXY));

            var boundingBox = workingPlot.BoundingBox;

            // Bounding Grid Coordinates
            int minI = (int)Math.Floor(boundingBox.Min.X / cellSize);
            // Floor and Ceiling widen the range to whole cells: with X from 2.5 to 7.2 and
            // cellSize 2, minI = 1 and maxI = 4, so i = 1..3 gives cells [2,4], [4,6], [6,8],
            // which cover the plot.
            int maxI = (int)Math.Ceiling(boundingBox.Max.X / cellSize);
            int minJ = (int)Math.Floor(boundingBox.Min.Y / cellSize);
            int maxJ = (int)Math.Ceiling(boundingBox.Max.Y / cellSize);

            // Create a PolylineCurve for the plot for inclusion testing
            var plotCurve = new PolylineCurve(workingPlot);
            
             // Optimization: Identify segments of the plot for intersection testing
            var plotSegments = workingPlot.GetSegments();

            // Each (i, j) is visited once, so each index is added at most once before the
            // collection is handed to Grid.
            var localDecisions = new ConcurrentBag<GridIndex>();

            // Upper bounds are exclusive because cell i spans from i*cellSize to (i+1)*cellSize.
            for (int i = minI; i < maxI; i++)
            {
                for (int j = minJ; j < maxJ; j++)
                {
                    double minX = i * cellSize;
                    double minY = j * cellSize;
                    
                    // Cell corners
                    var p1 = new Point3d(minX, minY, 0);
                    var p2 = new Point3d(minX + cellSize, minY, 0);
                    var p3 = new Point3d(minX + cellSize, minY + cellSize, 0);
                    var p4 = new Point3d(minX, minY + cellSize, 0);

                    // Each later test runs only when the earlier ones have not already kept the
                    // cell.
                    bool decision = false;

                    // 1. Check if any cell corner is inside or on the boundary of the polygon
                    if (plotCurve.Contains(p1, Plane.WorldXY, TOLERANCE) != PointContainment.Outside ||
                        plotCurve.Contains(p2, Plane.WorldXY, TOLERANCE) != PointContainment.Outside ||
                        plotCurve.Contains(p3, Plane.WorldXY, TOLERANCE) != PointContainment.Outside ||
                        plotCurve.Contains(p4, Plane.WorldXY, TOLERANCE) != PointContainment.Outside)
                    {
                        decision = true;
                    }
                    else
                    {
                        // 2. Check if cell intersects the boundary
                        // All corners are outside: does the edge of the polygon cross the cell?
                        if (PolylineIntersectsSquare(plotSegments, minX, minY, cellSize))
                        {
                            decision = true;
                        }
                    }
                    
                    // 3. Fallback: Check if boundary vertices are inside the cell (Touch inner vertex)
                    if (!decision)
                    {
                        foreach (var pt in workingPlot)
                        {
                            // Check if point is within [minX, maxX] x [minY, maxY] with tolerance
                            if (pt.X >= minX - TOLERANCE && pt.X <= minX + cellSize + TOLERANCE &&
                                pt.Y >= minY - TOLERANCE && pt.Y <= minY + cellSize + TOLERANCE)
                            {
                                decision = true;
                                break;
                            }
                        }
                    }

                    if (decision)
                    {
                        localDecisions.Add(new GridIndex(i, j));
                    }
                }
            }
            
            // The grid is always placed on WorldXY, matching the flattened plot.
            return new Grid(Plane.WorldXY, cellSize, localDecisions);
        }

        /// <summary>
        /// Tests each plot segment against the four square edges and returns on the first hit; a
        /// segment lying wholly inside the square touches no edge and returns false, which the
        /// vertex fallback in Generate covers.
        /// </summary>
        private static bool PolylineIntersectsSquare(Line[] segments, double x0, double y0, double size)
        {
            double x1 = x0 + size;
            double y1 = y0 + size;
            
            // Square corners
            // P1 (x0, y0), P2 (x1, y0), P3 (x1, y1), P4 (x0, y1)
            var s1 = new Line(new Point3d(x0, y0, 0), new Point3d(x1, y0, 0)); // Bottom
            var s2 = new Line(new Point3d(x1, y0, 0), new Point3d(x1, y1, 0)); // Right
            var s3 = new Line(new Point3d(x1, y1, 0), new Point3d(x0, y1, 0)); // Top
            var s4 = new Line(new Point3d(x0, y1, 0), new Point3d(x0, y0, 0)); // Left

            Line[] squareLines = [s1, s2, s3, s4];

            foreach (var seg in segments)
            {
                // Quick bbox check for segment vs Square
                double segMinX = Math.Min(seg.From.X, seg.To.X);
                double segMaxX = Math.Max(seg.From.X, seg.To.X);
                double segMinY = Math.Min(seg.From.Y, seg.To.Y);
                double segMaxY = Math.Max(seg.From.Y, seg.To.Y);

                // Cheap bounding-box rejection without tolerance, so only segments that can reach
                // the square go on to the exact edge tests.
                if (segMaxX < x0 || segMinX > x1 || segMaxY < y0 || segMinY > y1)
                    continue; // Segment outside square

                // Check intersection with each square edge
                foreach (var sqLine in squareLines)
                {
                    // The final true restricts the test to the finite segments; the parameters a
                    // and b are not used.
                    if (Intersection.LineLine(seg, sqLine, out double a, out double b, TOLERANCE, true))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Throws on a null grid or a non-positive CellSize; a grid with no cells yields an empty
        /// list.
        /// </summary>
        public static List<Mesh> BuildMeshes(Grid grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }
            if (grid.CellSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(grid.CellSize));
            }

            var acc = new Dictionary<GridIndex, (double Sum, int Count)>();

            // Keeps a running sum and count per node so that heights can be averaged afterwards.
            void AddSample(GridIndex node, double ea)
            {
                if (acc.TryGetValue(node, out var agg))
                {
                    acc[node] = (agg.Sum + ea, agg.Count + 1);
                    return;
                }
                acc[node] = (ea, 1);
            }

            // Accumulate elevations to grid corner nodes
            // cells -> nodes [I,J], [I+1,J], [I+1,J+1], [I,J+1]
            foreach (var keyPair in grid.Cells)
            {
                int i = keyPair.Key.I;
                int j = keyPair.Key.J;
                double elevation = keyPair.Value.Height;

                // Each cell adds its height to its four corner nodes, so a node shared by cells of
                // height 3 and 5 ends up at 4, and the surface stays continuous across cells.
                AddSample(new GridIndex(i, j), elevation);
                AddSample(new GridIndex(i + 1, j), elevation);
                AddSample(new GridIndex(i + 1, j + 1), elevation);
                AddSample(new GridIndex(i, j + 1), elevation);
            }
            
            // Average
            var nodeZ = new Dictionary<GridIndex, double>(acc.Count);
            foreach (var entry in acc)
            {
                nodeZ[entry.Key] = entry.Value.Sum / entry.Value.Count;
            }

            // Build cells lookup set for fast presence checks
            var cellset = new HashSet<GridIndex>(grid.Cells.Keys);
            var components = new List<List<GridIndex>>();
            // Only edge neighbours count, so cells that touch at a corner alone end up in separate
            // components and separate meshes, even though they share that node's averaged height.
            var dirs = new[] { new GridIndex(1, 0), new GridIndex(-1, 0), new GridIndex(0, 1), new GridIndex(0, -1) };

            // Get all connected components
            while (cellset.Count > 0)
            {
                // Pick any seed
                var seed = cellset.First();
                
                var component = new List<GridIndex>();
                
                var q = new Queue<GridIndex>();
                q.Enqueue(seed);
                // Cells are removed when they are queued rather than when they are dequeued, so no
                // cell enters the queue twice.
                cellset.Remove(seed);
                
                while (q.Count > 0)
                {
                    var current = q.Dequeue();
                    component.Add(current);
                    
                    // Check neighbors
                    foreach (var dir in dirs)
                    {
                        var nbKey = new GridIndex(current.I + dir.I, current.J + dir.J);
                        if (cellset.Contains(nbKey))
                        {
                            cellset.Remove(nbKey);
                            q.Enqueue(nbKey);
                        }
                    }
                }
                components.Add(component);
            }

            // Build mesh per component
            var meshes = new List<Mesh>(components.Count);

            foreach (var cells in components)
            {
                var mesh = new Mesh();
                var vIndex = new Dictionary<GridIndex, int>();

                // Add vertex for this component
                int AddV(GridIndex node)
                {
                    if (vIndex.TryGetValue(node, out var idx))
                        return idx;

                    var x = node.I * grid.CellSize;
                    var y = node.J * grid.CellSize;
                    // Every corner node of every cell was added in the accumulation loop, so this
                    // lookup always finds its key.
                    var z = nodeZ[node];
                    
                    var newIdx = mesh.Vertices.Add(x, y, z);
                    vIndex[node] = newIdx;
                    return newIdx;
                }

                // Sort cells to keep output deterministic
                cells.Sort((a, b) => 
                {
                    if (a.I != b.I) return a.I.CompareTo(b.I);
                    return a.J.CompareTo(b.J);
                });

                foreach (var cell in cells)
                {
                    // Counter-clockwise winding
                    var p00 = new GridIndex(cell.I, cell.J);
                    var p10 = new GridIndex(cell.I + 1, cell.J);
                    var p11 = new GridIndex(cell.I + 1, cell.J + 1);
                    var p01 = new GridIndex(cell.I, cell.J + 1);

                    int i00 = AddV(p00);
                    int i10 = AddV(p10);
                    int i11 = AddV(p11);
                    int i01 = AddV(p01);

                    // The order (I,J), (I+1,J), (I+1,J+1), (I,J+1) runs counterclockwise when
                    // viewed from +Z, so on a flat grid the computed normals point upward.
                    mesh.Faces.AddFace(i00, i10, i11, i01);
                }

                mesh.Normals.ComputeNormals();
                mesh.Compact();
                meshes.Add(mesh);
            }

            return meshes;
        }
    }
