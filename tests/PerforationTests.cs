/*
 * Checks the hexagonal perforation pipeline. A board is split into panels and gaps, hex holes are
 * sized by image brightness, and support profiles are placed in the gaps. Component tests run
 * through Host.Solve and read results by output index. Other tests build Panel, Hole,
 * VerticalProfile, PanelIntervalDivider and HexByPanelSizeService directly. The fixtures work
 * together: a generated two-tone PNG, the 300 by 100 Board, and the R and Shrink constants, which
 * give the expected hole widths for step 10 and gap 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Common.Models;
using Common.Services;
using Common.Utilities;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using GrasshopperComponents.Components.Utils;
using GrasshopperComponents.Models;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class PerforationTests
    {
        /// <summary>
        /// Grey levels written into the test image. The hole width scales with 1 - level/255, so
        /// Dark gives a factor of about 0.843 and Light about 0.216.
        /// </summary>
        private const int Dark = 40, Light = 200;

        // Cell circumradius for step 10 and the hole shrink for hex gap 1 (see Hole).
        private static readonly double R = 20.0 / 3.0, Shrink = 1 - 1 / (Math.Sqrt(3) * R);

        /// <summary>
        /// Because the Board sits at world zero, hole and profile X coordinates can be compared
        /// with absolute numbers such as 90, 95 and 205.
        /// </summary>
        private static readonly Rectangle3d Board = new Rectangle3d(Plane.WorldXY, new Interval(0, 300), new Interval(0, 100));

        /// <summary>A PNG, dark on the left half and light on the right.</summary>
        private static string WriteImage()
        {
            // The GUID in the name keeps concurrent runs from sharing a file. The caller deletes
            // it in its finally block.
            var path = Path.Combine(Path.GetTempPath(), $"perf_{Guid.NewGuid():N}.png");
            // With 100 pixel columns, column 50 is the exact split between the dark and light
            // halves.
            using (var bmp = new Bitmap(100, 20))
            {
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < 20; y++)
                    {
                        // Columns 0 to 49 get Dark and columns 50 to 99 get Light. R, G and B are
                        // equal, so the brightness read back is the level itself.
                        int v = x < 50 ? Dark : Light;
                        bmp.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                // The image is saved inside the using block, so the file is complete before the
                // bitmap is disposed.
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Extent along world X. The tests compare it with twice the scaled circumradius, so each
        /// hex has a vertex pointing along X.
        /// </summary>
        private static double Width(Polyline p) => p.BoundingBox.Max.X - p.BoundingBox.Min.X;

        /// <summary>
        /// Wraps the mesh vertices in a Polyline only to get a world-axis box that spans all of
        /// them.
        /// </summary>
        private static BoundingBox Box(Mesh mesh) =>
            new Polyline(Enumerable.Range(0, mesh.Vertices.Count).Select(i => Point3d.FromPoint3f(mesh.Vertices[i]))).BoundingBox;

        /// <summary>
        /// Builds profiles at x = 95 and 205, the centres of the 90 to 100 and 200 to 210 gaps.
        /// Each plane's Z axis is X × (-Z) = +Y, so each profile runs 100 up the board.
        /// </summary>
        private static Support TwoProfiles(Curve section, double thickness) => new Support(new[] { 95.0, 205.0 }
            .Select(x => new VerticalProfile(new Plane(new Point3d(x, 0, 0), Vector3d.XAxis, -Vector3d.ZAxis), 100, section, thickness)).ToList());

        [Fact]
        public void PerforationGivesLargerHolesOnTheDarkSide()
        {
            var image = WriteImage();
            try
            {
                // 300 wide in 100-wide panels with 10 gaps: 90 | 100 | 90; one row.
                var c = Host.Solve(new ImageBasedHexPerforationComponent(), Board, 100.0, 100.0, 10.0, 1.0, 0.5, 10.0, 0.0, image);
                // Output 0 holds one branch per panel, output 1 the hole outlines, output 2 one
                // mesh per panel, and output 3 the support.
                Assert.Empty(c.Errors());
                var holes = c.Params.Output[1].VolatileData;
                // One row of three panels gives paths {0,0}, {0,1} and {0,2}.
                Assert.Equal(new[] { new GH_Path(0, 0), new GH_Path(0, 1), new GH_Path(0, 2) }, c.Params.Output[0].VolatileData.Paths);
                Assert.Equal(3, c.Out<Mesh>(2).Count);

                var left = holes.Branch(new GH_Path(0, 0)).Cast<Polyline>().ToList();
                var right = holes.Branch(new GH_Path(0, 2)).Cast<Polyline>().ToList();
                // A 90 by 100 panel at step 10 holds 64 cells, the same count
                // HolesBelowMinCutClose uses.
                Assert.Equal(64, left.Count);
                // No hole crosses x = 90, where the first gap starts.
                Assert.All(left, h => Assert.True(h.BoundingBox.Max.X <= 90));
                // Worked number for the dark side: 2 × 0.843 × 6.667 × 0.913 ≈ 10.27. The light
                // side gives about 2.63, checked to three decimals.
                Assert.All(left, h => Assert.Equal(2 * (1 - Dark / 255.0) * R * Shrink, Width(h), 3));
                Assert.All(right, h => Assert.Equal(2 * (1 - Light / 255.0) * R * Shrink, Width(h), 3));

                var support = c.Out<SupportGoo>(3).Single().Value;
                // Profiles sit at the gap centres. Rounding to six places absorbs floating error
                // from the plane origin.
                Assert.Equal(new[] { 95.0, 205.0 }, support.VerticalProfiles.Select(p => Math.Round(p.Plane.Origin.X, 6)));
                // The profile height equals the board's 100 extent along Y.
                Assert.All(support.VerticalProfiles, p => Assert.Equal(100, p.Height));
            }
            finally { File.Delete(image); }
        }

        [Fact]
        public void PerforationReportsBadSizesAndMissingImage()
        {
            // A zero panel width must fail the size check with the exact message.
            var c = Host.Solve(new ImageBasedHexPerforationComponent(), Board, 0.0, 100.0, 10.0);
            Assert.Contains("Размеры панели должны быть положительными", c.Errors());
            // A negative step fails its own check separately from the size check.
            c = Host.Solve(new ImageBasedHexPerforationComponent(), Board, 100.0, 100.0, -1.0);
            Assert.Contains("Шаг должен быть положительным значением", c.Errors());

            // Without an image every hole is the full shrunk cell.
            c = Host.Solve(new ImageBasedHexPerforationComponent(), Board, 100.0, 100.0, 10.0);
            // A missing image is reported at Blank level rather than as an error, and solving
            // still produces holes.
            Assert.Contains("Укажите файл изображения!", c.RuntimeMessages(GH_RuntimeMessageLevel.Blank));
            // With no brightness factor, the width is 2 × 6.667 × 0.913 ≈ 12.18.
            Assert.All(c.Out<Polyline>(1), h => Assert.Equal(2 * R * Shrink, Width(h), 6));
        }

        [Fact]
        public void AddSectionAndThicknessGivesEveryProfileTheSection()
        {
            // The input profiles start with no section and zero thickness.
            var input = TwoProfiles(null, 0);
            var section = Host.Rectangle(-2, 0, 2, 5);
            // Inputs in order: the support, the section curve, and the thickness 3.
            var c = Host.Solve(new AddSectionAndThicknessComponent(), new SupportGoo(input), section, 3.0);

            var profiles = c.Out<SupportGoo>(0).Single().Value.VerticalProfiles;
            // Origins come back in the same order, so each profile keeps its place.
            Assert.Equal(input.VerticalProfiles.Select(p => p.Plane.Origin), profiles.Select(p => p.Plane.Origin));
            Assert.All(profiles, p => Assert.Equal(3, p.Thickness));
            // The section's corner stays at (2, 5, 0). It is kept in its local coordinates and is
            // not moved onto the profile plane.
            Assert.All(profiles, p => Assert.True(p.Section.TryGetPolyline(out var pl) && pl.BoundingBox.Max == new Point3d(2, 5, 0)));
            // The input profiles are left untouched, so the component builds new profiles instead
            // of editing them.
            Assert.All(input.VerticalProfiles, p => Assert.Null(p.Section));
        }

        [Fact]
        public void DeconstructSupportPlacesSectionsAndWarnsForMissingOne()
        {
            var support = TwoProfiles(Host.Rectangle(-2, 0, 2, 5), 0);
            // Replaces profile 1 with one built from plane and height only, so it has no section.
            support.VerticalProfiles[1] = new VerticalProfile(support.VerticalProfiles[1].Plane, 100);
            var c = Host.Solve(new DeconstructSupportComponent(), new SupportGoo(support), 1.0);

            // The sectionless profile produces no mesh, so only branch {0,0} exists.
            Assert.Equal(new[] { new GH_Path(0, 0) }, c.Params.Output[1].VolatileData.Paths);
            Assert.Contains(c.Warnings(), w => w.Contains("profile #1"));
            // Section x across the gap, section y behind the board (-Z), run up the board (+Y).
            var box = Box(c.Out<Mesh>(1).Single());
            // Worked box: section x from -2 to 2 about origin 95 gives 93 to 97; section y from 0
            // to 5 along -Z gives z from 0 to -5; height 100 along +Y gives y from 0 to 100.
            Assert.Equal(new Point3d(93, 0, -5), box.Min);
            Assert.Equal(new Point3d(97, 100, 0), box.Max);
        }

        [Fact]
        public void SupportGooRoundTripsThroughArchive()
        {
            // The plane's X axis is world Y and its Y axis is -Z, so its Z axis is -X. The
            // assertions below check that this axis survives serialisation.
            var plane = new Plane(new Point3d(1, 2, 3), new Vector3d(0, 1, 0), new Vector3d(0, 0, -1));
            var goo = new SupportGoo(new Support(new[] { new VerticalProfile(plane, 50, Host.Rectangle(0, 0, 1, 1), 2.5) }.ToList()));
            var chunk = new GH_LooseChunk("support");
            Assert.True(goo.Write(chunk));
            // The same instance is read again further down, so Read must replace an existing
            // value, including with null.
            var read = new SupportGoo();
            Assert.True(read.Read(chunk));

            var p = read.Value.VerticalProfiles.Single();
            Assert.Equal(plane.Origin, p.Plane.Origin);
            Assert.Equal(plane.ZAxis, p.Plane.ZAxis);
            Assert.Equal(50, p.Height);
            Assert.Equal(2.5, p.Thickness);

            var empty = new GH_LooseChunk("none");
            // A null support still writes a chunk. Read returns true for it and leaves Value null.
            new SupportGoo(null).Write(empty);
            Assert.True(read.Read(empty));
            Assert.Null(read.Value);
        }

        [Theory]
        [InlineData(true, 321, 81, 1, "78 1 81 1 81 1 78")]
        [InlineData(true, 50, 81, 1, "50")]
        [InlineData(false, 300, 100, 10, "100 10 100 10 80")]
        [InlineData(false, 225, 100, 10, "100 10 52.5 10 52.5")]
        public void IntervalsAlternateFillAndGap(bool symmetric, double total, double part, double gap, string lengths)
        {
            // Worked cases: symmetric 321 with part 81 and gap 1 puts full parts in the middle and
            // equal 78 remainders at both ends. From the start, 225 leaves 115 after the first
            // part and gap, and that is shared as 52.5, 10, 52.5 instead of a full part plus a 5
            // remainder.
            var segs = symmetric ? PanelIntervalDivider.DivideSymmetricallyBySize(total, part, gap) : PanelIntervalDivider.DivideFromStartBySize(total, part, gap);
            // Each length is the end minus the start of the segment's Absolute interval.
            Assert.Equal(lengths, string.Join(" ", segs.Select(s => s.Absolute.ParameterAt(1) - s.Absolute.ParameterAt(0))));
            // Even indices are Fill and odd indices are Gap, so a fill opens and closes every
            // division.
            Assert.Equal(segs.Select((s, i) => i % 2 == 0 ? SegmentType.Fill : SegmentType.Gap), segs.Select(s => s.Type));
            // The last segment ends exactly at the total, and its Relative interval ends at 1.
            Assert.Equal(total, segs.Last().Absolute.ParameterAt(1), 9);
            Assert.Equal(1, segs.Last().Relative.ParameterAt(1), 9);
        }

        [Theory]
        [InlineData(0.5, 64)]
        [InlineData(7, 0)]
        public void HolesBelowMinCutClose(double minCut, int open)
        {
            var rect = new Rectangle3d(Plane.WorldXY, new Interval(0, 90), new Interval(0, 100));
            // The fourth argument is the min cut and the fifth is the offset used in
            // PanelCellsFitInsideOffsetWithoutOverlap. With min cut 0.5 all 64 cells stay open;
            // with 7 none do.
            var panel = new Panel(rect, new ParamIntervals(new Interval(0, 1), new Interval(0, 1)), 10, minCut, 0, 1, null);
            // Face counts: 64 open cells give 384 faces, and 0 open cells give 192.
            Assert.Equal(open, panel.Holes.Count);
            // A ring is 6 quads, a closed cell 3.
            Assert.Equal(open * 6 + (64 - open) * 3, panel.Mesh.Faces.Count);
        }

        [Fact]
        public void HoleOnAFacadePanelLiesInThePanelPlane()
        {
            // The plane's Y axis is world Z, so this panel stands upright in the plane y = 200.
            var facade = new Rectangle3d(new Plane(new Point3d(0, 200, 0), Vector3d.XAxis, Vector3d.ZAxis), new Interval(0, 90), new Interval(0, 100));
            var hole = new Hole(facade, new Point2d(0.5, 0.5), new ParamIntervals(new Interval(0, 1), new Interval(0, 1)), 0, 10, 1, null);
            // Outline points stay on y = 200 to nine places. Mesh vertices are single precision,
            // so they are checked only to three.
            Assert.All(hole.OuterGeo.Concat(hole.InnerGeo), p => Assert.Equal(200, p.Y, 9));
            Assert.All(Enumerable.Range(0, hole.Mesh.Vertices.Count), i => Assert.Equal(200, hole.Mesh.Vertices[i].Y, 3));
        }

        [Fact]
        public void PanelCellsFitInsideOffsetWithoutOverlap()
        {
            var rect = new Rectangle3d(Plane.WorldXY, new Interval(0, 90), new Interval(0, 100));
            // An offset of 5 must keep every cell within 5 of each panel edge.
            var panel = new Panel(rect, new ParamIntervals(new Interval(0, 1), new Interval(0, 1)), 10, 0, 5, 1, null);
            var mesh = Box(panel.Mesh);
            // The cells must stay inside the inset 5 to 85 by 5 to 95, with a small tolerance.
            Assert.True(mesh.Min.X >= 5 - 1e-9 && mesh.Min.Y >= 5 - 1e-9 && mesh.Max.X <= 85 + 1e-9 && mesh.Max.Y <= 95 + 1e-9);
            // The left margin equals the right margin, so the cell grid is centred across the
            // width.
            Assert.Equal(90 - mesh.Max.X, mesh.Min.X, 4);
            // Hole centres are taken as bounding-box midpoints.
            var centres = panel.Holes.Select(h => new Point3d((h.BoundingBox.Min.X + h.BoundingBox.Max.X) / 2, (h.BoundingBox.Min.Y + h.BoundingBox.Max.Y) / 2, 0)).ToList();
            // The smallest pairwise distance. The quadratic search is fine for 64 holes.
            var nearest = centres.Min(a => centres.Where(b => b != a).Min(b => a.DistanceTo(b)));
            // R = 20/3 makes 1.5 × R equal the step of 10. Neighbouring hexes are then √3 × R ≈
            // 11.547 apart, so the cells touch without overlapping.
            Assert.Equal(Math.Sqrt(3) * R, nearest, 9);
        }

        [Fact]
        public void SupportProfilesFallInTheGapsOfAMovedBoundary()
        {
            // Moves the boundary to (1000, 500) to check that every result follows the plane
            // rather than world zero.
            var boundary = new Rectangle3d(new Plane(new Point3d(1000, 500, 0), Vector3d.XAxis, Vector3d.YAxis), new Interval(0, 300), new Interval(0, 100));
            var result = HexByPanelSizeService.CreateHexByPanelSize(boundary, 100, 100, 10, 0.5, 10, 0, 1, null);
            var panels = result.Panels.Single().Select(p => p.Boundary.BoundingBox).ToList();
            var xs = result.Support.VerticalProfiles.Select(p => p.Plane.Origin.X).ToList();

            // The first panel starts at the boundary's own x = 1000.
            Assert.Equal(1000, panels[0].Min.X, 9);
            // The profiles are shifted by the same 1000 from 95 and 205.
            Assert.Equal(new[] { 1095.0, 1205.0 }, xs.Select(x => Math.Round(x, 6)));
            for (int i = 0; i < xs.Count; i++)
                Assert.True(panels[i].Max.X < xs[i] && xs[i] < panels[i + 1].Min.X);
            // Profiles start at the boundary's y = 500.
            Assert.All(result.Support.VerticalProfiles, p => Assert.Equal(500, p.Plane.Origin.Y, 9));
        }

        [Theory]
        [InlineData(true, 0, 20)]
        [InlineData(true, 1, 18)]
        [InlineData(false, 1, 4)]
        public void ProfileMeshIsTheSectionWallRunTheHeight(bool closed, double thickness, double area)
        {
            var section = closed ? Host.Rectangle(-2, 0, 2, 5) : new PolylineCurve(new Polyline(new[] { new Point3d(-2, 0, 0), new Point3d(2, 0, 0) }));
            var profile = new VerticalProfile(new Plane(new Point3d(95, 0, 0), Vector3d.XAxis, -Vector3d.ZAxis), 100, section, thickness);
            var mesh = profile.GetMesh(1);
            // A closed mesh is needed for the volume below to mean anything.
            Assert.True(mesh.IsClosed);
            Assert.Equal(area * 100, VolumeMassProperties.Compute(mesh).Volume, 6);
        }

        [Fact]
        public void OpenSectionWithoutThicknessThrows()
        {
            var line = new PolylineCurve(new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) }));
            // An open section with zero thickness encloses no area, so meshing throws.
            Assert.Throws<InvalidOperationException>(() => new VerticalProfile(Plane.WorldXY, 10, line, 0).GetMesh(1));
        }
    }
}
