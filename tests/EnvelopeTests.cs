/*
 * Checks the solar envelope, a grid of cells whose heights are capped so windows keep their sun,
 * first through the Grasshopper components on a generated house and window, then through
 * BaselineSolarEnvelopeService, SolarEnvelopeService and WindowInsolationService on hand-built
 * rays, windows and grids. Baseline tests cap cell heights under the cone of sun rays a window
 * needs; the full envelope raises cells and reports, per sun ray, why it is blocked, along with
 * each window's participation and compliance status. Shared builders give a house with one south
 * window, four 30-degree rays needing 120 minutes, a four-cell grid and a tower shading the west
 * ray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Services;
using GrasshopperComponents.Components.Solar;
using GrasshopperComponents.Components.Utils;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Solar.Models;
using Solar.Services;
using Xunit;
using static Solar.Models.Window;

namespace Tests
{
    public class EnvelopeTests
    {
        /// <summary>
        /// Top height the full envelope service raises cells to; cell heights are compared against
        /// it.
        /// </summary>
        const double Max = 300000;

        // A south-facing window in a 20 x 10 m house whose south wall stands at y.
        static (List<object> house, List<object> windows) House(object config, double y)
        {
            // A 20000 x 10000 footprint, 9000 high, whose south wall lies on y.
            var house = Host.Solve(new CreateContextComponent(), new[] { Host.Rectangle(0, y, 20000, y + 10000) }, new[] { 9000.0 }, null).Out(0);
            // One window point at the middle of the south wall, 1500 up; the config goes to the
            // window component.
            return (house, Host.Solve(new CreateWindowsComponent(), house, config, new[] { new Point3d(10000, y, 1500) }).Out(0));
        }

        [Fact]
        public void BaselineEnvelopeCapsCellsUnderTheWindowsSunAndRisesWithDistance()
        {
            // Output 1 of the ordinance component is used as the project config.
            var config = Host.Solve(new SunVectorOrdinanceComponent(), 55.75, 10).Out(1)[0];
            // An 8000 x 8000 plot in cells of 2000 gives the 16 cells checked below, south of a
            // wall at y = 0.
            var grid = Host.Solve(new PlotGridComponent(), Host.Rectangle(6000, -12000, 14000, -4000), 2000.0).Out(1)[0];
            // Each call builds its own house, so the two runs differ only in the wall position.
            Grid Envelope(double y) => Host.Solve(new BaselineSolarEnvelopeComponent(), grid, House(config, y).windows, config).Out<Grid>(0)[0];

            var near = Envelope(0);
            var far = Envelope(10000);
            Assert.Equal(16, near.Count);
            Assert.All(near.Cells.Values, c => Assert.InRange(c.Height, 2000, 50000));
            // Cells farther south sit under a higher part of the sun cone.
            Assert.True(near.Cells.Where(c => c.Key.J == -6).Min(c => c.Value.Height) > near.Cells.Where(c => c.Key.J == -3).Max(c => c.Value.Height));
            // Moving the house 10000 north puts the window farther away, so every cell's cap is
            // strictly higher.
            Assert.All(near.Cells, c => Assert.True(far.Cells[c.Key].Height > c.Value.Height));
        }

        /// <summary>
        /// Output 2 holds one integer per sun vector, the VectorBlockReason of that ray.
        /// </summary>
        static List<int> Map(SolarEnvelopeComponent c) => c.Out<GH_Integer>(2).Select(i => i.Value).ToList();

        [Fact]
        public void SolarEnvelopeRaisesTheGridWhileTheWindowStaysCompliant()
        {
            // Output 1 of the sun-calculation component is the config, as with the ordinance one.
            var config = Host.Solve(new SunVectorSunCalcComponent(), 55.75, 4, 22, 10).Out(1)[0];
            // A 20000 x 8000 plot in cells of 5000, just south of a wall at y = 0.
            var grid = Host.Solve(new PlotGridComponent(), Host.Rectangle(0, -8000, 20000, 0), 5000.0).Out(1)[0];
            SolarEnvelopeComponent Envelope(double y)
            {
                var (house, windows) = House(config, y);
                // The last input, the trust flag, is left null.
                return Host.Solve(new SolarEnvelopeComponent(), grid, config, windows, house, null);
            }

            var c = Envelope(0);
            Assert.Empty(c.Errors());
            Assert.Equal("Ok", c.Out<string>(0).Single());
            // Near the wall: status Ok, no errors, and output 3 reads 0.
            Assert.Equal(0, c.Out<int>(3).Single());
            var map = Map(c);
            // The map has one entry per sun vector, none left Undefined, and matches the window
            // returned at output 5.
            Assert.Equal(((ProjectConfig)config).SunVectors.Count, map.Count);
            Assert.Contains((int)VectorBlockReason.BlockedByEnvelope, map);
            Assert.DoesNotContain((int)VectorBlockReason.Undefined, map);
            Assert.Equal(map, c.Out<Window>(5).Single().VectorsMap.Select(r => (int)r));
            // Output 1 joins numbers with '+'; at least one of them reaches 120.
            Assert.Contains(c.Out<string>(1).Single().Split('+'), m => int.Parse(m) >= 120);
            var near = c.Out<Grid>(4).Single();
            // Some cells are held below Max while others reach it.
            Assert.Contains(near.Cells.Values, cell => cell.Height < Max);
            Assert.Contains(near.Cells.Values, cell => cell.Height == Max);

            // Ten metres farther the window passes on its own, yet the raised grid still shades it.
            var f = Envelope(10000);
            // Far away output 3 reads 3 instead of 0, and the envelope still blocks at least one
            // ray.
            Assert.Equal(3, f.Out<int>(3).Single());
            Assert.Contains((int)VectorBlockReason.BlockedByEnvelope, Map(f));
            var far = f.Out<Grid>(4).Single();
            // Every cell is at least as high as in the near run, and the total is larger.
            Assert.All(near.Cells, k => Assert.True(far.Cells[k.Key].Height >= k.Value.Height));
            Assert.True(far.Cells.Values.Sum(k => k.Height) > near.Cells.Values.Sum(k => k.Height));
        }

        // Window at the origin; two sun rays 45 degrees high to the south-west and south-east span
        // the cone face z = -sqrt(2) * y over |x| <= -y. Grid origin x = 250, cells of 1000.
        [Fact]
        public void BaselineCapsCellsUnderTheSunConeAndLeavesOthersHigh()
        {
            // Both rays are unit vectors (0.25 + 0.25 + 0.5 = 1) with equal horizontal and
            // vertical parts, hence 45 degrees high; 60 is the third config argument.
            var config = new ProjectConfig(55.75, new List<Vector3d> { new(-0.5, -0.5, Math.Sqrt(0.5)), new(0.5, -0.5, Math.Sqrt(0.5)) }, 60);
            var grid = new Grid(new Plane(new Point3d(250, 0, 0), Vector3d.ZAxis), 1000, new GridIndex[] { new(0, -5), new(4, -5), new(5, -3) });
            // Window at the origin, z = 0, facing south.
            Grid Run(string map) => BaselineSolarEnvelopeService.Calculate(grid, new List<Window> { Win(0, map, 0) }, config);

            var g = Run("UU");
            // The near edge y = -4000 gives z = sqrt(2) x 4000 = 5657, the lowest corner of a cell
            // lying fully inside |x| <= -y.
            Assert.Equal(5000, g.Cells[new(0, -5)].Height);   // all corners under: lowest corner 5657
            // Corner (4250, -5000) is the only one with |x| <= -y.
            Assert.Equal(5000, g.Cells[new(4, -5)].Height);   // one corner under: the face plane straight above the corners, 5657
            // No corner of this cell satisfies |x| <= -y.
            Assert.Equal(1000000, g.Cells[new(5, -3)].Height); // outside the cone
            // With one ray in the dead angle no cone is left, so the heights stay as given.
            Assert.All(Run("DU").Cells.Values, c => Assert.Equal(0, c.Height));
        }

        // Four 60-minute sun rays (30 degrees high, 120 minutes needed): east and west miss the grid
        // south of the window, the two southern ones cross columns I = 0 and I = -1.
        static readonly ProjectConfig Rules = new(55.75, new List<Vector3d> { Sun(1, -0.1), Sun(0.3, -1), Sun(-0.3, -1), Sun(-1, -0.1) }, 60);

        /// <summary>
        /// A unit ray 30 degrees high toward (x, y): the horizontal unit vector times cos 30 plus
        /// sin 30 = 0.5 up; Sun(1, -0.1) points almost due east, slightly south.
        /// </summary>
        static Vector3d Sun(double x, double y)
        {
            var h = new Vector3d(x, y, 0);
            h.Unitize();
            return h * Math.Cos(Math.PI / 6) + new Vector3d(0, 0, 0.5);
        }

        /// <summary>
        /// A window facing south at (x, 0, z) with one VectorsMap entry per ray in Rules order, 'D'
        /// for dead angle and any other letter Undefined, so the map string must be as long as the
        /// ray list.
        /// </summary>
        static Window Win(double x, string map, double z = 1500) => new()
        {
            Id = "W",
            Plane = new Plane(new Point3d(x, 0, z), -Vector3d.YAxis),
            VectorsMap = map.Select(ch => ch == 'D' ? VectorBlockReason.BlockedByDeadAngle : VectorBlockReason.Undefined).ToList(),
        };

        /// <summary>
        /// Cell size 3000: column I = 0 is x 0..3000, I = -1 is x -3000..0, and rows J = -2 and -3
        /// span y -9000..-3000.
        /// </summary>
        static Grid RulesGrid() => new(Plane.WorldXY, 3000, new GridIndex[] { new(0, -2), new(0, -3), new(-1, -2), new(-1, -3) });

        // A tower west of the window that shades the western ray.
        static Mesh Tower() => CreateContextService.CreateFromBoundary(new Polyline(new Point3d[] { new(-6000, -2000, 0), new(-5000, -2000, 0), new(-5000, 2000, 0), new(-6000, 2000, 0), new(-6000, -2000, 0) }), 10000);

        [Theory]
        [InlineData(0, "UUUU", EnvelopeParticipationStatus.Active, false)]
        [InlineData(0, "DUDU", EnvelopeParticipationStatus.BaselineFailed, true)]
        [InlineData(-5000, "UUUU", EnvelopeParticipationStatus.PreSatisfied, false)]
        [InlineData(20000, "UUUU", EnvelopeParticipationStatus.SpatiallyExcluded, false)]
        public void WindowsFallIntoTheirParticipationClass(double x, string map, EnvelopeParticipationStatus expected, bool raysLockColumn0)
        {
            // Returns the processed grid and windows; no context meshes are passed here.
            var (grid, windows) = new SolarEnvelopeService().Calculate(Rules, RulesGrid(), new List<Window> { Win(x, map) });

            // DUDU puts rays 0 and 2 in the dead angle; at x = 20000 the window stands east of the
            // whole grid, at x = -5000 west of it.
            Assert.Equal(expected, windows.Single().ParticipationStatus);
            // A baseline-failed window locks the cells its rays cross, so they are never raised.
            Assert.Equal(raysLockColumn0, grid.Cells.Where(c => c.Key.I == 0).All(c => c.Value.Height == 0));
        }

        [Fact]
        public void RaiseThatWouldBreakACompliantWindowIsRefused()
        {
            // The tower is the only context mesh.
            var (grid, windows) = new SolarEnvelopeService().Calculate(Rules, RulesGrid(), new List<Window> { Win(0, "UUUU") }, false, new List<Mesh> { Tower() });

            var w = windows.Single();
            // Four 60-minute rays against a 120-minute need: with the west ray lost to the tower
            // and the south-west ray to the raised column I = -1, the east and south-east rays
            // give exactly 120.
            Assert.Equal(InsolationComplianceStatus.Ok, w.ComplianceStatus);
            // The tower's block is kept through the trials, so the two lit rays must be east and south-east.
            Assert.Equal(new[] { VectorBlockReason.Unblocked, VectorBlockReason.Unblocked, VectorBlockReason.BlockedByEnvelope, VectorBlockReason.BlockedByContext }, w.VectorsMap.ToArray());
            // Hence column I = 0, crossed by the south-east ray, stops at 3000 while column I = -1
            // reaches Max.
            Assert.All(grid.Cells, c => Assert.Equal(c.Key.I == 0 ? 3000 : Max, c.Value.Height));
            foreach (var index in grid.Cells.Keys.Where(i => i.I == 0))
            {
                // Copy, so raising a cell leaves the result grid unchanged.
                var higher = grid.Duplicate();
                higher.Cells[index].Height += 3000;
                // Another 3000 on any column-0 cell shades the south-east ray and fails the
                // window, so 3000 is as high as that column can go.
                Assert.Equal(InsolationComplianceStatus.NotOk, WindowInsolationService.Calculate(w, new List<Mesh> { higher.CreateVoxelMesh() }, Rules, true, false, true).ComplianceStatus);
            }
        }

        [Theory]
        [InlineData(0, "A valid Grid object with cells is required.")]
        [InlineData(1, "A valid ProjectConfig from SunCalcComponent is required.")]
        [InlineData(2, "At least one Window object from CreateWindowsComponent or WindowInsolationComponent is required.")]
        [InlineData(3, "Context Meshes are required for shadow analysis.")]
        public void SolarEnvelopeReportsAMissingInput(int missing, string error)
        {
            // Grid, config, windows and context in input order; the case index nulls one of them.
            var inputs = new object[] { RulesGrid(), Rules, new[] { Win(0, "UUUU") }, new[] { Tower() } };
            inputs[missing] = null;

            var c = Host.Solve(new SolarEnvelopeComponent(), inputs);

            // Exactly one error, for the missing input, and no envelope grid at output 4.
            Assert.Equal(new[] { error }, c.Errors());
            Assert.Empty(c.Out(4));
        }

        [Fact]
        public void TrustFlagWithoutAPreEvaluatedMapWarnsAndEvaluatesTheContext()
        {
            // The fifth input, true, asks to trust the windows' maps, but Win gives only Undefined
            // entries.
            var c = Host.Solve(new SolarEnvelopeComponent(), RulesGrid(), Rules, new[] { Win(0, "UUUU") }, new[] { Tower() }, true);

            Assert.Contains(c.Warnings(), m => m.StartsWith("Trust Input Map requires pre-evaluated windows"));
            // The last, western ray is reported blocked by the tower, so the context was evaluated
            // anyway.
            Assert.Equal((int)VectorBlockReason.BlockedByContext, c.Out<GH_Integer>(2).Last().Value);
        }
    }
}
