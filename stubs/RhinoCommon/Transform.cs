// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>A 4x4 affine/projective transformation matrix acting on column vectors.</summary>
    public struct Transform : IEquatable<Transform>
    {
        /// <summary>
        /// The matrix fields and the indexer are internal here. RhinoCommon's Transform exposes M00
        /// to M33 and its indexer publicly.
        /// </summary>
        internal double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public static Transform Identity
        {
            get
            {
                var t = new Transform();
                t.M00 = t.M11 = t.M22 = t.M33 = 1.0;
                return t;
            }
        }

        public bool IsIdentity => Equals(Identity);

        internal double this[int row, int col]
        {
            get
            {
                switch (row * 4 + col)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; case 15: M33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>Matrix product: applying the result equals applying b first, then a.</summary>
        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        s += a[i, k] * b[k, j];
                    }
                    r[i, j] = s;
                }
            }
            return r;
        }

        /// <summary>Projects points perpendicularly onto the plane: p - ((p - O)·Z) Z.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d z = plane.ZAxis;
            double[] n = { z.X, z.Y, z.Z };
            double d = (plane.Origin - Point3d.Origin) * z;
            var t = Identity;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    t[i, j] = (i == j ? 1.0 : 0.0) - n[i] * n[j];
                }
                t[i, 3] = d * n[i];
            }
            return t;
        }

        /// <summary>Maps from.Origin + u·from.X + v·from.Y + w·from.Z to the same coordinates on the other plane.</summary>
        public static Transform PlaneToPlane(Plane from, Plane to)
        {
            Vector3d[] f = { from.XAxis, from.YAxis, from.ZAxis };
            Vector3d[] g = { to.XAxis, to.YAxis, to.ZAxis };
            var t = Identity;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        s += Component(g[k], i) * Component(f[k], j);
                    }
                    t[i, j] = s;
                }
            }
            Point3d o = from.Origin;
            for (int i = 0; i < 3; i++)
            {
                t[i, 3] = Component(to.Origin - Point3d.Origin, i) - (t[i, 0] * o.X + t[i, 1] * o.Y + t[i, 2] * o.Z);
            }
            return t;
        }

        private static double Component(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        /// <summary>Applies the matrix to a point (with the homogeneous divide).</summary>
        internal Point3d Apply(Point3d p)
        {
            double w = M30 * p.X + M31 * p.Y + M32 * p.Z + M33;
            if (w == 0.0)
            {
                w = 1.0;
            }
            return new Point3d(
                (M00 * p.X + M01 * p.Y + M02 * p.Z + M03) / w,
                (M10 * p.X + M11 * p.Y + M12 * p.Z + M13) / w,
                (M20 * p.X + M21 * p.Y + M22 * p.Z + M23) / w);
        }

        /// <summary>Applies the linear part of the matrix to a vector.</summary>
        internal Vector3d Apply(Vector3d v) => new Vector3d(
            M00 * v.X + M01 * v.Y + M02 * v.Z,
            M10 * v.X + M11 * v.Y + M12 * v.Z,
            M20 * v.X + M21 * v.Y + M22 * v.Z);

        public bool Equals(Transform other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (this[i / 4, i % 4] != other[i / 4, i % 4])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj) => obj is Transform t && Equals(t);
        public override int GetHashCode() => M00.GetHashCode() ^ M11.GetHashCode() ^ M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();
    }
}
