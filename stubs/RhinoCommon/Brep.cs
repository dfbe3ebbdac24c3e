// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>A boundary representation; in this stand-in only an axis-aligned box solid.</summary>
    public class Brep : GeometryBase
    {
        private readonly BoundingBox box;

        private Brep(BoundingBox box)
        {
            this.box = box;
        }

        /// <summary>A closed box with the given corners; null when the box has no volume.</summary>
        public static Brep CreateFromBox(BoundingBox box)
        {
            return HasVolume(box, 0.0) ? new Brep(box) : null;
        }

        /// <summary>The overlap box of two boxes; an empty array when they do not overlap by more than the tolerance.</summary>
        public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance)
        {
            if (firstBrep == null || secondBrep == null)
            {
                return null;
            }
            BoundingBox a = firstBrep.box, b = secondBrep.box;
            var overlap = new BoundingBox(
                new Point3d(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z)),
                new Point3d(Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z)));
            return HasVolume(overlap, Math.Max(tolerance, 0.0)) ? new[] { new Brep(overlap) } : new Brep[0];
        }

        private static bool HasVolume(BoundingBox b, double tolerance) =>
            b.Min.IsValid && b.Max.IsValid &&
            b.Max.X - b.Min.X > tolerance && b.Max.Y - b.Min.Y > tolerance && b.Max.Z - b.Min.Z > tolerance;

        /// <summary>A box with volume is a closed solid.</summary>
        public bool IsSolid => HasVolume(box, 0.0);

        public override bool IsValid => HasVolume(box, 0.0);

        public BoundingBox GetBoundingBox(bool accurate) => box;
    }
}
