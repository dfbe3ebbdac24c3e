using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperComponents.Components.Solar;
using Rhino.Geometry;
using Solar.Models;
using Solar.Serialization;
using Solar.Services;
using Xunit;

namespace Tests
{
    public class PlotGridTests
    {
        // The plot: 10 m x 6 m in millimetres, 2 m cells.
        private static PlotGridComponent Plot(double size = 2000) => Host.Solve(new PlotGridComponent(), Host.Rectangle(0, 0, 10000, 6000), size);

        private static Grid MakeGrid(double size, params (int I, int J, double H)[] cells)
        {
            var grid = new Grid(Plane.WorldXY, size, cells.Select(c => new GridIndex(c.I, c.J)));
            foreach (var c in cells) grid.Cells[new GridIndex(c.I, c.J)].Height = c.H;
            return grid;
        }

        private static Point3f[] Vertices(Mesh m) => Enumerable.Range(0, m.Vertices.Count).Select(i => m.Vertices[i]).ToArray();

        private static double Volume(Mesh m) => VolumeMassProperties.Compute(m).Volume;

        [Fact]
        public void PlotGridGivesFifteenCellsWithIdsRectanglesAndJson()
        {
            var c = Plot();
            Assert.Empty(c.Errors());
            Assert.Equal(15, c.Out<int>(4).Single());
            var expected = from i in Enumerable.Range(0, 5) from j in Enumerable.Range(0, 3) select (i, j);
            Assert.Equal(expected.Select(e => $"g:{e.i},{e.j}"), c.Out<string>(2));
            Assert.All(c.Out<double>(3), h => Assert.Equal(0, h));
            Assert.Equal(expected.Select(e => e.i), c.Out<int>(6));
            Assert.Equal(expected.Select(e => e.j), c.Out<int>(7));
            var r = c.Out<Rectangle3d>(5)[5]; // g:1,2
            Assert.Equal((2000, 2000), (r.Width, r.Height));
            Assert.Equal(new Point3d(3000, 5000, 0), r.PointAt(0.5, 0.5));

            var back = GridJson.FromJson(c.Out<string>(0).Single());
            Assert.Equal(2000, back.CellSize);
            Assert.Equal(expected.Select(e => new GridIndex(e.i, e.j)).OrderBy(x => x.ToString()), back.Cells.Keys.OrderBy(x => x.ToString()));
            Assert.Equal(15, c.Out<Grid>(1).Single().Count);
        }

        [Fact]
        public void PlotGridRejectsOpenBoundaryAndFallsBackToDefaultSize()
        {
            var open = Host.Solve(new PlotGridComponent(), new PolylineCurve(new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(5000, 0, 0), new Point3d(5000, 5000, 0) })), 1000.0);
            Assert.StartsWith("Contour must be closed", open.Errors().Single());
            Assert.Empty(open.Out(0));

            var fallback = Plot(-1);
            Assert.Contains("Invalid grid size, using default", fallback.Errors());
            Assert.Equal(60, fallback.Out<int>(4).Single());
        }

        [Fact]
        public void GridJsonToMeshGivesOneMeshPerIslandAtAveragedHeights()
        {
            var json = GridJson.ToJson(MakeGrid(1000, (0, 0, 1000), (1, 0, 3000), (3, 0, 500)));
            var c = Host.Solve(new GridJsonToMeshComponent(), json);
            Assert.Empty(c.Errors());
            Assert.Equal("Cells: 3, Meshes: 2", c.Out<string>(1).Single());
            var meshes = c.Out<Mesh>(0).OrderBy(m => m.Faces.Count).ToList();
            Assert.Equal(new[] { 1, 2 }, meshes.Select(m => m.Faces.Count));
            Assert.All(Vertices(meshes[0]), v => Assert.Equal(500, v.Z));
            // The two nodes shared by the 1000 and 3000 cells sit at their mean.
            Assert.Equal(new[] { 1000f, 1000f, 2000f, 2000f, 3000f, 3000f }, Vertices(meshes[1]).Select(v => v.Z).OrderBy(z => z));

            var bad = Host.Solve(new GridJsonToMeshComponent(), "{ not json");
            Assert.StartsWith("JSON error", bad.Errors().Single());
            Assert.Empty(bad.Out(0));
        }

        [Fact]
        public void SetGridHeightsByIdsWritesHeightsIntoJson()
        {
            var c = Host.Solve(new SetGridHeightsByIdsComponent(), Plot().Out<string>(0).Single(), new[] { "g:1,1", " G:4,2 " }, new[] { 4000.0, 2500.0 });
            Assert.Empty(c.Errors());
            var grid = GridJson.FromJson(c.Out<string>(0).Single());
            Assert.Equal(15, grid.Count);
            Assert.Equal(4000, grid.Cells[new GridIndex(1, 1)].Height);
            Assert.Equal(2500, grid.Cells[new GridIndex(4, 2)].Height);
            Assert.Equal(6500, grid.Cells.Values.Sum(x => x.Height));
        }

        [Theory]
        [InlineData("1,1", "must start with 'g:'")]
        [InlineData("g:1", "must be in format g:I,J")]
        [InlineData("g:x,1", "Cannot parse I index")]
        [InlineData("g:1,y", "Cannot parse J index")]
        [InlineData("g:9,9", "does not contain cell")]
        [InlineData("g:1,1|g:1,1", "Duplicate cell index")]
        public void SetGridHeightsRejectsBadOrDuplicateIds(string ids, string error)
        {
            var list = ids.Split('|');
            var c = Host.Solve(new SetGridHeightsByIdsComponent(), Plot().Out<string>(0).Single(), list, list.Select(_ => 1000.0).ToList());
            Assert.Contains(error, c.Errors().Single());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void HeightSetByIdShowsInJsonVoxelMesh()
        {
            var json = Host.Solve(new SetGridHeightsByIdsComponent(), Plot().Out<string>(0).Single(), new[] { "g:1,1" }, new[] { 4000.0 }).Out<string>(0).Single();
            var c = Host.Solve(new GridJsonToVoxelMeshComponent(), json);
            Assert.Empty(c.Errors());
            var mesh = c.Out<Mesh>(0).Single();
            // One 2x2x4 m column over cell (1,1): two stacked voxels, 10 outer faces.
            Assert.Equal(10, mesh.Faces.Count);
            Assert.Equal(2000.0 * 2000 * 4000, Volume(mesh), 3);
            var v = Vertices(mesh);
            Assert.Equal((2000f, 4000f, 2000f, 4000f, 4000f), (v.Min(p => p.X), v.Max(p => p.X), v.Min(p => p.Y), v.Max(p => p.Y), v.Max(p => p.Z)));
            Assert.StartsWith("Cells: 15,", c.Out<string>(1).Single());

            var negative = Host.Solve(new GridJsonToVoxelMeshComponent(), GridJson.ToJson(MakeGrid(1000, (0, 0, 1000), (2, 5, -1))));
            Assert.Contains("Invalid height in cell 2_5: -1", negative.Errors().Single());
            Assert.Empty(negative.Out(0));
        }

        [Fact]
        public void GridToVoxelMeshTakesThePlotGridObject()
        {
            var grid = Plot().Out<Grid>(1).Single();
            grid.Cells[new GridIndex(4, 2)].Height = 2000;
            var c = Host.Solve(new GridToVoxelMeshComponent(), grid);
            Assert.Empty(c.Errors());
            var mesh = c.Out<Mesh>(0).Single();
            Assert.Equal(6, mesh.Faces.Count);
            Assert.Equal(8e9, Volume(mesh), 3);
            Assert.Equal(10000f, Vertices(mesh).Max(p => p.X));

            grid.Cells[new GridIndex(0, 0)].Height = double.NaN;
            Assert.Contains("Invalid height in cell 0_0", Host.Solve(new GridToVoxelMeshComponent(), grid).Errors().Single());
        }

        [Fact]
        public void SunMeshCellIntersectionLowersEachCellToItsLowestHit()
        {
            Mesh Square(double z)
            {
                var m = new Mesh();
                m.Vertices.Add(-1000, -1000, z); m.Vertices.Add(1000, -1000, z); m.Vertices.Add(1000, 1000, z); m.Vertices.Add(-1000, 1000, z);
                m.Faces.AddFace(0, 1, 2, 3);
                return m;
            }
            var points = new[] { new Point3d(0, 0, 0), new Point3d(5000, 0, 0), new Point3d(500, 500, 0) };
            var c = Host.Solve(new SunMeshCellIntersectionComponent(), new[] { Square(5000), Square(3000) }, points, new[] { 10000.0, 10000.0, 2000.0 });
            // Under both meshes the lower hit wins; no hit keeps the height; a hit above the height does not raise it.
            Assert.Equal(new[] { 3000.0, 10000.0, 2000.0 }, c.Out<double>(0));
            Assert.Equal(points, c.Out<Point3d>(1));
            // The height limit caps a cell that no mesh hits.
            var capped = new SunMeshIntersectionService().GetLowestIntersectionHeights(new List<Mesh> { Square(3000) }, new List<Cell> { new Cell { Height = 10000 } }, new List<Point3d> { points[1] }, 4000);
            Assert.Equal(4000, capped.Single().Height);
        }

        [Fact]
        public void BoundaryKeepsCellsItCoversTouchesOrCrossesAndDropsOutsideOnes()
        {
            var service = new PlotGridService();
            // Right triangle with legs 3.5 m: cells whose lower-left corner is inside or on it (I+J <= 3).
            var triangle = service.Generate(new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(3500, 0, 0), new Point3d(0, 3500, 0), new Point3d(0, 0, 0) }), 1000);
            Assert.Equal(10, triangle.Count);
            Assert.All(triangle.Cells.Keys, k => Assert.True(k.I + k.J <= 3));
            Assert.True(triangle.Contains(new GridIndex(1, 2))); // crossed by the hypotenuse
            Assert.False(triangle.Contains(new GridIndex(2, 2))); // in the bounding box, outside the plot

            // A thin spike has no cell corner inside; its edges still cross three cells.
            var spike = service.Generate(new Polyline(new[] { new Point3d(0, 400, 0), new Point3d(2500, 500, 0), new Point3d(0, 600, 0), new Point3d(0, 400, 0) }), 1000);
            Assert.Equal(new[] { 0, 1, 2 }, spike.Cells.Keys.Select(k => k.I).OrderBy(i => i));

            var crossing = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1000, 1000, 0), new Point3d(1000, 0, 0), new Point3d(0, 1000, 0), new Point3d(0, 0, 0) });
            Assert.Contains("self intersections", Assert.Throws<ArgumentException>(() => service.Generate(crossing, 100)).Message);
        }

        [Fact]
        public void GridJsonRoundTripKeepsPlaneSizeHeightsAndLocks()
        {
            var grid = new Grid(new Plane(new Point3d(100, 200, 30), Vector3d.XAxis, Vector3d.YAxis), 1500, new[] { new GridIndex(-1, 2), new GridIndex(0, 0) });
            grid.Cells[new GridIndex(-1, 2)].Height = 3000;
            grid.Cells[new GridIndex(-1, 2)].Locked = true;
            var json = GridJson.ToJson(grid, indented: false);
            Assert.Contains("\"-1:2\"", json);

            // The reader also takes the [I, J] array form of an index.
            foreach (var text in new[] { json, json.Replace("\"-1:2\"", "[-1,2]") })
            {
                var back = GridJson.FromJson(text);
                Assert.Equal(new Point3d(100, 200, 30), back.Plane.Origin);
                Assert.Equal(1500, back.CellSize);
                Assert.Equal(2, back.Count);
                Assert.True(back.TryGetCell(new GridIndex(-1, 2), out var cell));
                Assert.Equal((3000.0, true), (cell.Height, cell.Locked));
                Assert.Equal((0.0, false), (back.Cells[new GridIndex(0, 0)].Height, back.Cells[new GridIndex(0, 0)].Locked));
            }

            Assert.Contains("plane", Assert.Throws<InvalidOperationException>(() => GridJson.FromJson("{\"CellSize\":1000}")).Message);
            Assert.Contains("cell size", Assert.Throws<InvalidOperationException>(() => GridJson.FromJson(json.Replace("\"CellSize\":1500", "\"CellSize\":0"))).Message);
        }

        [Fact]
        public void VoxelMeshDropsFacesBetweenNeighbouringVoxels()
        {
            // Columns of 2 and 1 voxels side by side, plus a diagonal cell too low for a voxel.
            var mesh = MakeGrid(1000, (0, 0, 2000), (1, 0, 1000), (2, 1, 999)).CreateVoxelMesh();
            Assert.Equal(14, mesh.Faces.Count);
            Assert.Equal(16, mesh.Vertices.Count);
            Assert.True(mesh.IsClosed);
            Assert.Equal(3e9, Volume(mesh), 3); // positive: faces point outward
        }

        [Theory]
        [InlineData(1000, 2999, 2)]
        [InlineData(0.1, 0.3, 3)] // 0.3 / 0.1 is just under 3 in doubles
        public void VoxelLayersAreWholeCellSizesOfTheHeight(double size, double height, int layers)
        {
            Assert.Equal(layers * size * size * size, Volume(MakeGrid(size, (0, 0, height)).CreateVoxelMesh()), 9);
        }
    }
}
