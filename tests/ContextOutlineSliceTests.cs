/*
 * Exercises the context, outline and slicing code through its Grasshopper components and two
 * services, checking geometry by measured volume, area, extents and heights rather than by exact
 * vertex lists. Components are run through Host.Solve with positional inputs, and outputs, errors
 * and warnings are read back by output index. Each test gets its own RhinoDoc, made the active
 * document in the constructor and cleared in Dispose, because xunit builds a new class instance
 * per test; the nested-block test registers instance definitions in it. Small helpers turn flat
 * coordinate lists into polylines and measure meshes and curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Services;
using Grasshopper.Kernel.Data;
using GrasshopperComponents.Components.Utils;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    // All RhinoDoc.ActiveDoc use lives in this class (xunit runs its tests one at a time).
    public class ContextOutlineSliceTests : IDisposable
    {
        /// <summary>
        /// A fresh document per test instance, so block definitions added by one test never reach
        /// another; 0.01 is its absolute model tolerance.
        /// </summary>
        private readonly RhinoDoc doc = new RhinoDoc { ModelAbsoluteTolerance = 0.01 };

        public ContextOutlineSliceTests() => RhinoDoc.ActiveDoc = doc;

        public void Dispose() => RhinoDoc.ActiveDoc = null;

        /// <summary>
        /// Reads xy as consecutive (x, y) pairs on z = 0, and repeating the first pair at the end
        /// closes the curve: Poly(0,0, 10,0, 0,10, 0,0) is a closed triangle. An odd trailing value
        /// is dropped by the integer division.
        /// </summary>
        private static Curve Poly(params double[] xy) =>
            new PolylineCurve(new Polyline(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0))));

        /// <summary>
        /// Mesh volume, compared below with footprint area times extrusion height.
        /// </summary>
        private static double Volume(Mesh m) => VolumeMassProperties.Compute(m).Volume;

        /// <summary>
        /// Highest vertex Z; the footprints passed to it lie on z = 0, so this is the extruded
        /// height.
        /// </summary>
        private static double MaxZ(Mesh m) => Enumerable.Range(0, m.Vertices.Count).Max(i => m.Vertices[i].Z);

        /// <summary>
        /// Vertices of a polyline curve, used for extents and for the shoelace area.
        /// </summary>
        private static Polyline Pts(Curve c) { c.TryGetPolyline(out var p); return p; }

        private static double Area(Curve c)
        {
            var p = Pts(c);
            // Shoelace formula over consecutive vertex pairs; the closing vertex repeats the
            // first, so the last edge is included without wrap-around, and Abs makes the result
            // independent of winding. The joined outline of 20000 x 5000 gives 1e8.
            return Math.Abs(Enumerable.Range(0, p.Count - 1).Sum(i => p[i].X * p[i + 1].Y - p[i + 1].X * p[i].Y)) / 2;
        }

        [Fact]
        public void CreateContextExtrudesFiveCornerFootprint()
        {
            // A house-shaped footprint drawn clockwise: 10000 x 6000 plus a 3000 high gable.
            var house = Poly(0, 0, 0, 6000, 5000, 9000, 10000, 6000, 10000, 0, 0, 0);
            // Footprint area is the 10000 x 6000 rectangle (60e6) plus the gable triangle 10000 x
            // 3000 / 2 (15e6), 75e6 in all; at 12000 high the volume is 9e11, checked to a
            // relative 1e-6. The custom-mesh input is left null.
            var mesh = Assert.Single(Host.Solve(new CreateContextComponent(), new[] { house }, new[] { 12000.0 }, null).Out<Mesh>(0));
            Assert.True(mesh.IsClosed);
            Assert.Equal(75e6 * 12000, Volume(mesh), 1e-6 * 75e6 * 12000);
            Assert.Equal(12000, MaxZ(mesh), 3);
        }

        [Theory]
        [InlineData(new double[0], new[] { 3000.0, 3000.0, 3000.0 })]
        [InlineData(new[] { 1000.0, 2000.0 }, new[] { 1000.0, 2000.0, 2000.0 })]
        public void CreateContextPairsHeightsByIndexRepeatingTheLast(double[] heights, double[] expected)
        {
            // A triangle, a rectangle and a pentagon; each yields one mesh in input order, so the
            // i-th height belongs to the i-th boundary.
            var boundaries = new[] { Poly(0, 0, 10, 0, 0, 10, 0, 0), Host.Rectangle(20, 0, 30, 10), Poly(40, 0, 50, 0, 55, 5, 50, 10, 40, 10, 40, 0) };
            var meshes = Host.Solve(new CreateContextComponent(), boundaries, heights, null).Out<Mesh>(0);
            // With no heights every extrusion gets 3000; with two heights the third boundary
            // reuses the last one, 2000. Rounding to 3 decimals absorbs floating error.
            Assert.Equal(expected, meshes.Select(MaxZ).Select(z => Math.Round(z, 3)));
        }

        [Fact]
        public void CreateContextReportsBadBoundariesByIndex()
        {
            // Four points whose last does not return to the first, so the curve is open.
            var open = Poly(0, 0, 10, 0, 10, 10, 0, 10);
            // Closed, but the third corner is lifted to z = 5, so the loop is not planar.
            var bent = new PolylineCurve(new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 5), new Point3d(0, 10, 0), new Point3d(0, 0, 0) }));
            var c = Host.Solve(new CreateContextComponent(), new[] { Host.Rectangle(0, 0, 5, 5), open, bent }, new[] { 7.0 }, null);
            // Only the 5 x 5 rectangle yields a mesh and takes the single height 7; the rejected
            // boundaries produce nothing.
            Assert.Equal(7, MaxZ(Assert.Single(c.Out<Mesh>(0))), 6);
            // Each rejected boundary is named by its index in the input list, in input order.
            Assert.Equal(new[] { "Boundary [1] must be closed.", "Boundary [2] must be planar." }, c.Errors());

            // Boundary, height and mesh inputs all null.
            var none = Host.Solve(new CreateContextComponent(), null, null, null);
            Assert.Empty(none.Out(0));
            Assert.Contains("Either Boundary or Mesh must be provided.", none.Errors());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CreateContextCleansCustomMeshAndFacesItOutward(bool inward)
        {
            // A 2 x 3 x 4 box with every face on its own vertices, plus a zero-area face.
            var mesh = new Mesh();
            // Corner i takes x from bit 0 (0 or 2), y from bit 1 (0 or 3) and z from bit 2 (0 or
            // 4); i = 6 is (0, 3, 4).
            Point3d P(int i) => new Point3d((i & 1) * 2, (i >> 1 & 1) * 3, (i >> 2) * 4);
            // Bottom, top and the four sides, wound so that with inward false each normal points
            // out: the bottom face 0, 2, 3, 1 has normal -Z.
            foreach (var f in new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } })
            {
                int n = mesh.Vertices.Count;
                // Reversing the corner order turns each face into the box.
                foreach (int i in inward ? Enumerable.Reverse(f) : f)
                    mesh.Vertices.Add(P(i));
                // Four new vertices per face, 24 unwelded vertices in all.
                mesh.Faces.AddFace(n, n + 1, n + 2, n + 3);
            }
            int d = mesh.Vertices.Count;
            // Three collinear points form a zero-area triangle that must be dropped.
            mesh.Vertices.Add(0, 0, 0); mesh.Vertices.Add(1, 0, 0); mesh.Vertices.Add(2, 0, 0);
            mesh.Faces.AddFace(d, d + 1, d + 2);

            // Only the custom-mesh input is given.
            var result = Assert.Single(Host.Solve(new CreateContextComponent(), null, null, new[] { mesh }).Out<Mesh>(0));
            // Welding leaves the 8 box corners and dropping the degenerate face leaves 6 quads;
            // the same volume 2 x 3 x 4 = 24 is expected for both windings, so inward faces must
            // have been turned out.
            Assert.Equal(8, result.Vertices.Count);
            Assert.Equal(6, result.Faces.Count);
            Assert.Equal(24, Volume(result), 9);
        }

        // A triangle and a pentagon, clockwise, at z = 1000: closed solids whose every face points out.
        [Theory]
        [InlineData(new[] { 0.0, 0, 0, 3000, 4000, 0 }, 5, 6000000)]
        [InlineData(new[] { 0.0, 0, -1000, 2000, 2000, 4000, 5000, 2000, 4000, 0 }, 11, 16000000)]
        public void ContextContourExtrudesIntoAClosedOutwardSolid(double[] xy, int faces, double area)
        {
            // The index wraps modulo xy.Length, so the point after the last pair repeats the first
            // and the contour closes at z = 1000.
            var contour = new Polyline(Enumerable.Range(0, xy.Length / 2 + 1).Select(i => new Point3d(xy[2 * i % xy.Length], xy[(2 * i + 1) % xy.Length], 1000)));
            // ContourToMesh extrudes the contour by Height 3000, from z = 1000 to 4000; the empty
            // mesh is only a constructor argument.
            var mesh = new Solar.Models.Context("c", new Mesh(), contour) { Height = 3000 }.ContourToMesh();
            // The triangle's 5 faces are 3 walls and 2 caps; the pentagon's 11 fit 5 walls and two
            // caps of 3 triangles each.
            Assert.Equal(faces, mesh.Faces.Count);
            Assert.True(mesh.IsClosed);
            // Triangle legs 3000 and 4000 give area 6e6; the pentagon's shoelace sum is -32e6,
            // negative for clockwise, area 16e6.
            Assert.Equal(area * 3000, Volume(mesh), 3);
            // 2500 is mid-height: a face whose first vertex is on the top cap needs normal Z >= 0,
            // one on the bottom cap Z <= 0, and vertical walls have Z = 0 and pass.
            Assert.All(Enumerable.Range(0, mesh.Faces.Count), f => Assert.True(mesh.FaceNormals[f].Z * (mesh.Vertices[mesh.Faces[f].A].Z - 2500) >= 0));
        }

        [Fact]
        public void OutlineJoinsTwoTouchingRectanglesDrawnAsSegments()
        {
            // Straight segment at z = 0.
            LineCurve L(double x0, double y0, double x1, double y1) => new LineCurve(new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)));
            // Two 10000 x 5000 rectangles sharing the edge x = 10000, which is drawn twice in
            // opposite directions.
            var segments = new[]
            {
                L(0, 0, 10000, 0), L(10000, 0, 10000, 5000), L(10000, 5000, 0, 5000), L(0, 5000, 0, 0),
                L(10000, 0, 20000, 0), L(20000, 0, 20000, 5000), L(20000, 5000, 10000, 5000), L(10000, 5000, 10000, 0),
            };
            var c = Host.Solve(new OutlineFromSegmentsComponent(), segments, 100.0);
            var outline = Assert.Single(c.Out<Curve>(0));
            Assert.True(outline.IsClosed);
            // The shared edge must vanish: one loop enclosing 20000 x 5000 = 1e8, not two
            // rectangles.
            Assert.Equal(1e8, Area(outline), 3);
            var p = Pts(outline);
            Assert.Equal((0.0, 20000.0, 0.0, 5000.0), (p.Min(q => q.X), p.Max(q => q.X), p.Min(q => q.Y), p.Max(q => q.Y)));
        }

        [Fact]
        public void OutlinePlacesHatchInNestedBlocksInnerTransformFirst()
        {
            Guid inner = Guid.NewGuid(), outer = Guid.NewGuid();
            // A plane whose x axis is world Y and y axis is -X: a 90 degree counter-clockwise turn
            // mapping (x, y) to (-y, x).
            var rotate = Transform.PlaneToPlane(Plane.WorldXY, new Plane(Point3d.Origin, Vector3d.YAxis, new Vector3d(-1, 0, 0)));
            // Moves by 100 along X.
            var move = Transform.PlaneToPlane(Plane.WorldXY, new Plane(new Point3d(100, 0, 0), Vector3d.XAxis, Vector3d.YAxis));
            // Both definitions go into doc, which the constructor made the active document; the
            // inner one holds a 10 x 20 hatch.
            doc.InstanceDefinitions.Add(inner, new GeometryBase[] { new Hatch(new[] { Host.Rectangle(0, 0, 10, 20) }) });
            // The outer block places the inner one with the rotation.
            doc.InstanceDefinitions.Add(outer, new GeometryBase[] { new InstanceReferenceGeometry(inner, rotate) });

            // Only the outer reference is passed, with the move.
            var c = Host.Solve(new OutlineFromSegmentsComponent(), new[] { new InstanceReferenceGeometry(outer, move) }, 0.0);
            // Rotating first maps the hatch to x -20..0, y 0..10 and the move adds 100 to x;
            // moving first would give x -20..0, y 100..110, so the extents tell the two orders
            // apart.
            var p = Pts(Assert.Single(c.Out<Curve>(0)));
            // Rotated 90 degrees about the origin, then moved: x 80..100, y 0..10.
            Assert.Equal((80.0, 100.0, 0.0, 10.0), (Math.Round(p.Min(q => q.X), 6), Math.Round(p.Max(q => q.X), 6), Math.Round(p.Min(q => q.Y), 6), Math.Round(p.Max(q => q.Y), 6)));
        }

        [Fact]
        public void SliceBrepCutsTenMetreBoxIntoLayersPerPath()
        {
            var c = new SliceBrepComponent();
            // The box goes in under path {1} so the output paths show how an input branch is
            // extended.
            c.Params.Input[0].AddVolatileData(new GH_Path(1), 0, Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(5000, 4000, 10000))));
            Host.Solve(c, null, 3000.0);
            var tree = c.Params.Output[0].VolatileData;
            // One sub-branch per slab, appended to the input path.
            Assert.Equal(new[] { "{1;0}", "{1;1}", "{1;2}" }, tree.Paths.Select(p => p.ToString()));
            var boxes = tree.Paths.Select(p => ((Brep)tree.Branch(p).Single()).GetBoundingBox(true)).ToList();
            // 10000 / 3000 leaves 1000, which the top slab absorbs instead of forming a fourth
            // slab.
            Assert.Equal(new[] { (0.0, 3000.0), (3000.0, 6000.0), (6000.0, 10000.0) }, boxes.Select(b => (b.Min.Z, b.Max.Z)));
            // Cuts are only along Z; every slab keeps the 5000 x 4000 footprint.
            Assert.All(boxes, b => Assert.Equal((0.0, 0.0, 5000.0, 4000.0), (b.Min.X, b.Min.Y, b.Max.X, b.Max.Y)));
        }

        [Fact]
        public void SliceBrepWarnsOnZeroHeight()
        {
            var box = Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1)));
            // A zero height gives a warning and no slabs at all.
            var c = Host.Solve(new SliceBrepComponent(), box, 0.0);
            Assert.Contains("Height must be > 0.", c.Warnings());
            Assert.Empty(c.Out(0));
        }

        [Theory]
        [InlineData(10000, new[] { 0.0, 3000, 6000, 10000 })] // the last slab absorbs the 1000 remainder
        [InlineData(9000, new[] { 0.0, 3000, 6000, 9000 })]
        [InlineData(2000, new[] { 0.0, 2000 })]
        public void SliceBrepServiceLevels(double top, double[] levels)
        {
            var box = Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 10, top)));
            // Tolerance 0.01; each slab comes back as a collection holding one brep.
            var slabs = SliceBrepService.SliceBrepByHeight(box, 3000, 0.01);
            var bounds = slabs.Select(s => s.Single().GetBoundingBox(true)).ToList();
            // Levels are each slab's bottom plus the last top: 9000 splits evenly into three, and
            // 2000, lower than one slab, stays whole.
            Assert.Equal(levels, bounds.Select(b => b.Min.Z).Append(bounds.Last().Max.Z));
        }
    }
}
