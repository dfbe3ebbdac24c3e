/*
 * Checks the insolation chain. Sun vectors come from a date and step or from a latitude zone, and
 * blocks built from footprints shade them. Points are scored by unblocked vectors, and windows
 * placed on facades carry dead-angle maps. Compliance is judged from runs of sunlit vectors. The
 * ProjectConfig from the sun-vector component carries the vectors and required minutes into the
 * later components. House, Block and Slab are fixed boxes placed south of the house.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using GrasshopperComponents.Components.Solar;
using GrasshopperComponents.Components.Utils;
using Rhino.Geometry;
using Solar.Models;
using Solar.Services;
using Solar.Utilities;
using Xunit;
using Reason = Solar.Models.Window.VectorBlockReason;

namespace Tests
{
    public class SunInsolationTests
    {
        // Latitude 55.75, 22 April, 10-minute step: 120 required minutes, 12 vectors in a row for Ok.
        private static ProjectConfig Config() =>
            Host.Solve(new SunVectorSunCalcComponent(), 55.75, 4, 22, 10).Out<ProjectConfig>(1)[0];

        /// <summary>
        /// Each box is a rectangle footprint raised to height h by CreateContextComponent.
        /// </summary>
        private static Mesh Box(double x0, double y0, double x1, double y1, double h) =>
            Host.Solve(new CreateContextComponent(), new[] { Host.Rectangle(x0, y0, x1, y1) }, new[] { h }, null).Out<Mesh>(0)[0];

        // House with its south facade on y = 0; a 30 m block 15 m south of it; a 220 m long, 60 m high slab 10 m south of it.
        private static Mesh House() => Box(0, 0, 20000, 10000, 9000);
        private static Mesh Block() => Box(0, -25000, 20000, -15000, 30000);
        private static Mesh Slab() => Box(-100000, -20000, 120000, -10000, 60000);

        [Fact]
        public void SunCalcSummerDayHasMoreAndHigherVectorsThanWinterDay()
        {
            // Month 6 against month 12 at the same latitude and step.
            var summer = Host.Solve(new SunVectorSunCalcComponent(), 55.75, 6, 22, 10);
            var winter = Host.Solve(new SunVectorSunCalcComponent(), 55.75, 12, 22, 10);
            var sv = summer.Out<Vector3d>(0);
            var wv = winter.Out<Vector3d>(0);
            // The summer day has more than twice as many vectors as the winter day.
            Assert.True(sv.Count > 2 * wv.Count, $"{sv.Count} vs {wv.Count}");
            Assert.All(sv.Concat(wv), v => Assert.True(v.Z > 0));
            // Highest sun is due south (-Y) and higher in summer.
            var top = sv.OrderByDescending(v => v.Z).First();
            Assert.True(top.Y < 0 && Math.Abs(top.X) < 0.05, top.ToString());
            Assert.True(top.Z > wv.Max(v => v.Z));
            // Morning sun in the east, evening sun in the west.
            Assert.True(sv[0].X > 0 && sv[sv.Count - 1].X < 0);
            Assert.Equal(sv.Count, summer.Out<ProjectConfig>(1)[0].SunVectors.Count);
            Assert.Contains("Date: 06/22", (string)summer.Out(2)[0]);
        }

        [Theory]
        [InlineData(13, 1, 10, "Invalid month: 13")]
        [InlineData(4, 32, 10, "Invalid day: 32")]
        [InlineData(4, 22, 0, "Invalid interval: 0")]
        public void SunCalcRejectsOutOfRangeInput(int month, int day, int step, string error)
        {
            // Each bad input gives exactly one error and no vectors.
            var c = Host.Solve(new SunVectorSunCalcComponent(), 55.75, month, day, step);
            Assert.StartsWith(error, Assert.Single(c.Errors()));
            Assert.Empty(c.Out(0));
        }

        [Theory]
        [InlineData(45.0, 90, 60)]
        [InlineData(55.75, 120, 60)]
        [InlineData(58.0, 120, 60)]
        [InlineData(60.0, 150, 90)]
        public void OrdinanceGivesZoneMinutesAndVectorsInsideTheCalcWindow(double lat, int required, int exclusion)
        {
            // Step 5. The required and exclusion minutes change by latitude zone: 90 at 45, 120 at
            // 55.75 and 58, and 150 at 60.
            var c = Host.Solve(new SunVectorOrdinanceComponent(), lat, 5);
            var vectors = c.Out<Vector3d>(0);
            var config = c.Out<ProjectConfig>(1)[0];
            var info = (string)c.Out(2)[0];
            Assert.Equal(required, config.RequiredInsolationMinutes);
            Assert.Contains($"Required: {required} min", info);
            Assert.Contains($"Exclusion: {exclusion} min", info);
            Assert.All(vectors, v => Assert.True(v.Z > 0));
            // Ordered from east (morning) to west (evening).
            Assert.True(vectors[0].X > 0 && vectors[vectors.Count - 1].X < 0);
            // The vectors cover the calc window (sunrise + exclusion to sunset - exclusion) at 5 minutes each.
            var times = info.Split('\n').Single(l => l.StartsWith("Calc window: ")).Substring(13).Split(new[] { " - " }, StringSplitOptions.None);
            double span = (TimeSpan.Parse(times[1]) - TimeSpan.Parse(times[0])).TotalMinutes;
            // The tolerance of ±10 minutes is two steps.
            Assert.InRange(vectors.Count * 5, span - 10, span + 10);
        }

        [Fact]
        public void SunVectorMeshFansFromOriginToTheVectorEnds()
        {
            var origin = new Point3d(1000, 2000, 0);
            var vectors = new[] { new Vector3d(1, 0, 1), new Vector3d(0, -1, 1), new Vector3d(-1, 0, 1) };
            // Each vector's end is the origin plus 200000 times the vector as given. For (0, -1,
            // 1) that is (1000, -198000, 200000).
            var mesh = Host.Solve(new SunVectorMeshComponent(), origin, vectors).Out<Mesh>(0)[0];
            Assert.Equal(4, mesh.Vertices.Count);
            // Three vectors give the origin plus three ends, fanned into two triangles.
            Assert.Equal(2, mesh.Faces.Count);
            var points = Enumerable.Range(0, 4).Select(i => Point3d.FromPoint3f(mesh.Vertices[i])).ToList();
            Assert.Contains(points, p => p.DistanceTo(origin) < 1e-3);
            Assert.Contains(points, p => p.DistanceTo(new Point3d(1000, -198000, 200000)) < 1);
            var single = Host.Solve(new SunVectorMeshComponent(), origin, new[] { vectors[0] });
            Assert.Equal("At least two sun vectors required.", Assert.Single(single.Errors()));
        }

        [Fact]
        public void PointInTheBlockShadowGetsFewerMinutesThanAnOpenPoint()
        {
            var config = Config();
            // The shaded point is 5 m north of the block, which spans y from -25000 to -15000. The
            // open point is 35 m south of it.
            var shaded = new Point3d(10000, -10000, 0);
            var open = new Point3d(10000, -60000, 0);
            var c = Host.Solve(new PointInsolationComponent(), new[] { Block() }, new[] { shaded, open }, config);
            var minutes = c.Out<double>(0);
            int n = config.SunVectors.Count;
            // The open point keeps every vector, at 10 minutes each.
            Assert.Equal(n * 10.0, minutes[1]);
            Assert.True(minutes[0] < minutes[1], $"{minutes[0]} vs {minutes[1]}");
            // Output 1 holds one branch per point, with one bool per vector.
            var map = c.Params.Output[1].VolatileData;
            Assert.Equal(minutes[0], map.Branch(new GH_Path(0)).Cast<bool>().Count(b => b) * 10.0);
            Assert.Equal(n, map.Branch(new GH_Path(1)).Count);
            // Outputs 2 and 3 match the shaded and open values.
            Assert.Equal(minutes[0], c.Out<double>(2)[0]);
            Assert.Equal(minutes[1], c.Out<double>(3)[0]);
            Assert.Contains($"Max possible: {n * 10} min", (string)c.Out(4)[0]);
        }

        [Fact]
        public void PointInsolationWarnsWithoutPointsAndFailsWithoutConfig()
        {
            // Missing points only warn. A missing config is an error and gives no output.
            var noPoints = Host.Solve(new PointInsolationComponent(), new[] { Block() }, null, Config());
            Assert.Equal("No points provided", Assert.Single(noPoints.Warnings()));
            var noConfig = Host.Solve(new PointInsolationComponent(), new[] { Block() }, new[] { Point3d.Origin }, null);
            Assert.Equal("ProjectConfig is required", Assert.Single(noConfig.Errors()));
            Assert.Empty(noConfig.Out(0));
        }

        [Fact]
        public void CreateWindowsOnHouseEdgesAndAtGivenPoints()
        {
            var config = Config();
            var auto = Host.Solve(new CreateWindowsComponent(), new[] { House() }, config);
            var windows = auto.Out<Window>(0);
            // 20 m facades take 7 modules of at most 3 m, 10 m facades 4.
            Assert.Equal(22, windows.Count);
            Assert.Equal(windows.Select(w => w.Plane), auto.Out<Plane>(1));
            // Generated windows are centred 1500 above the base.
            Assert.All(windows, w => Assert.Equal(1500, w.Plane.Origin.Z, 6));
            // Windows are grouped by which way the plane normal faces.
            var south = windows.Where(w => w.Plane.ZAxis.Y < -0.99).ToList();
            var north = windows.Where(w => w.Plane.ZAxis.Y > 0.99).ToList();
            Assert.Equal(7, south.Count);
            Assert.Equal(7, north.Count);
            int Dead(Window w) => w.VectorsMap.Count(r => r == Reason.BlockedByDeadAngle);
            // The south window faces the sun, so it loses fewer vectors to the dead angle than the
            // north one.
            Assert.True(Dead(south[0]) < Dead(north[0]), $"{Dead(south[0])} vs {Dead(north[0])}");
            Assert.All(windows, w => Assert.Equal(config.SunVectors.Count, w.VectorsMap.Count));

            // A given point 500 south of the facade with width 1200 lands on the south facade and
            // keeps its X and Z.
            var given = Host.Solve(new CreateWindowsComponent(), new[] { House() }, config,
                new[] { new Point3d(5000, -500, 4000) }, null, new[] { 1200.0 }, null, null);
            var w1 = Assert.Single(given.Out<Window>(0));
            Assert.Equal(1200, w1.Width);
            Assert.True(w1.Plane.ZAxis.Y < -0.99);
            Assert.Equal(5000, w1.Plane.Origin.X, 6);
            Assert.Equal(4000, w1.Plane.Origin.Z, 6);
        }

        [Fact]
        public void WindowFacingTheSlabLosesItsInsolation()
        {
            var config = Config();
            int n = config.SunVectors.Count;
            // A point 10 mm south of the south facade.
            var window = Host.Solve(new CreateWindowsComponent(), new[] { House() }, config,
                new[] { new Point3d(10000, -10, 1500) }).Out<Window>(0)[0];
            // The sun vectors that survive the window's dead angle.
            int open = window.VectorsMap.Count(r => r != Reason.BlockedByDeadAngle);
            var free = Host.Solve(new WindowInsolationComponent(), new[] { House() }, window, config, false);
            var shaded = Host.Solve(new WindowInsolationComponent(), new[] { House(), Slab() }, window, config, false);
            // Its own house does not shade the window; the slab takes every vector the dead angle leaves.
            Assert.Equal("Ok", free.Out<string>(0)[0]);
            // Without the slab, every surviving vector counts at 10 minutes.
            Assert.Equal($"{open * 10}", free.Out<string>(1)[0]);
            Assert.Equal("NotOk", shaded.Out<string>(0)[0]);
            Assert.Equal("0", shaded.Out<string>(1)[0]);
            Assert.Equal(n, shaded.Out<int>(2).Count);
            // The slab blocks every vector the dead angle left, so the minutes fall to "0".
            Assert.Equal(open, shaded.Out<int>(2).Count(r => r == (int)Reason.BlockedByContext));
            var updated = shaded.Out<Window>(3)[0];
            Assert.Equal(Window.InsolationComplianceStatus.NotOk, updated.ComplianceStatus);
            Assert.Equal(shaded.Out<int>(2), updated.VectorsMap.Select(r => (int)r));
            // The map produced at creation holds no Unblocked entries; context checks are what
            // fill those in.
            Assert.DoesNotContain(Reason.Unblocked, window.VectorsMap);
        }

        // Map letters: U unblocked, B blocked by context, D blocked by dead angle, ? undefined.
        private static List<Reason> Map(string s) => s.Select(ch =>
            ch == 'U' ? Reason.Unblocked : ch == 'B' ? Reason.BlockedByContext : ch == 'D' ? Reason.BlockedByDeadAngle : Reason.Undefined).ToList();

        /// <summary>
        /// All vectors are identical and the step is 10 minutes, so only the map decides the
        /// result.
        /// </summary>
        private static ProjectConfig ConfigOf(int count) =>
            new ProjectConfig(55.75, Enumerable.Repeat(new Vector3d(0, -1, 1), count).ToList(), 10);

        [Theory]
        [InlineData("D??D?", "20+10")]
        [InlineData("?????", "50")]
        [InlineData("DDDDD", "0")]
        public void WindowMinutesAreTheSunlitRunsJoinedByPlus(string map, string minutes)
        {
            // The far box is half a kilometre away and shades nothing. Worked case: "D??D?" has
            // runs of 2 and 1, giving "20+10".
            var window = new Window { Id = "w", Plane = WindowPlaneHelper.CreateWindowPlane(Point3d.Origin, -Vector3d.YAxis), VectorsMap = Map(map) };
            var far = Box(500000, 500000, 501000, 501000, 1000);
            var c = Host.Solve(new WindowInsolationComponent(), new[] { far }, window, ConfigOf(map.Length), false);
            Assert.Equal(minutes, c.Out<string>(1)[0]);
        }

        // 55.75 degrees at 10 min: Ok needs a 12-vector run; PartialOk 15 sunlit vectors with a run of at least 6.
        [Theory]
        [InlineData("UUUUUUUUUUUU", false, "Ok")]
        [InlineData("UUUUUUUUUUUBUUUU", false, "PartialOk")]
        [InlineData("UUUUUUUUUUUBUUU", false, "NotOk")]
        [InlineData("UUUUUBUUUUUBUUUUU", false, "NotOk")]
        [InlineData("UUUUUU??????", true, "Ok")]
        [InlineData("UUUUUU??????", false, "NotOk")]
        public void ComplianceFollowsTheLongestRunAndTheSunlitTotal(string map, bool includeUndefined, string status)
        {
            // Worked cases: 11 U, B, 4 U gives 15 sunlit with a longest run of 11, so PartialOk.
            // 11 + 3 = 14 is too few, so NotOk. Three runs of 5 total 15 but none reaches 6, so
            // NotOk. Six U plus six ? gives a run of 12 only when undefined counts as sunlit.
            Assert.Equal(status, WindowInsolationService.DetermineComplianceStatus(Map(map), ConfigOf(map.Length), includeUndefined).ToString());
        }

        // South-facing 1500 x 380 window: a side ray is cut off when |along facade| > width/depth * |out of facade|.
        [Theory]
        [InlineData(0, -1, 1, Reason.Undefined)]
        [InlineData(0, 1, 1, Reason.BlockedByDeadAngle)]
        [InlineData(1, -0.2, 0.1, Reason.BlockedByDeadAngle)]
        [InlineData(1, -0.3, 0.1, Reason.Undefined)]
        public void DeadAngleBlocksSunBehindOrAlongTheFacade(double x, double y, double z, Reason expected)
        {
            var plane = WindowPlaneHelper.CreateWindowPlane(Point3d.Origin, -Vector3d.YAxis);
            // Worked ratio: 1500 / 380 ≈ 3.95. For (1, -0.2) the limit is 3.95 × 0.2 ≈ 0.79 < 1,
            // so the ray is blocked. For (1, -0.3) the limit is 1.18 > 1, so the ray is kept. (0,
            // 1) points behind the facade.
            var map = DeadAngleHelper.InitializeBaselineVectorMap(new[] { new Vector3d(x, y, z) }, plane, 1500, 380);
            Assert.Equal(expected, Assert.Single(map));
        }
    }
}
