// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>A growable list of points; the base of Polyline.</summary>
    public class Point3dList : IEnumerable<Point3d>
    {
        internal readonly List<Point3d> Items;

        public Point3dList()
        {
            Items = new List<Point3d>();
        }

        public Point3dList(int initialCapacity)
        {
            Items = new List<Point3d>(initialCapacity);
        }

        public Point3dList(IEnumerable<Point3d> collection)
        {
            Items = new List<Point3d>(collection);
        }

        public int Count => Items.Count;
        public Point3d this[int index] => Items[index];
        public Point3d First => Items.Count > 0 ? Items[0] : Point3d.Unset;
        public Point3d Last => Items.Count > 0 ? Items[Items.Count - 1] : Point3d.Unset;

        public void Add(Point3d item) => Items.Add(item);

        /// <summary>Reverses the order in place.</summary>
        public void Reverse() => Items.Reverse();

        public BoundingBox BoundingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var p in Items)
                {
                    box.Union(p);
                }
                return box;
            }
        }

        public void Transform(Transform xform)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i] = xform.Apply(Items[i]);
            }
        }

        public IEnumerator<Point3d> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    /// <summary>An ordered list of points joined by straight segments.</summary>
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline()
        {
        }

        public Polyline(int initialCapacity) : base(initialCapacity)
        {
        }

        public Polyline(IEnumerable<Point3d> collection) : base(collection)
        {
        }

        /// <summary>More than two points and the first equals the last exactly.</summary>
        public bool IsClosed => Count > 2 && First == Last;

        /// <summary>At least two valid points, no consecutive duplicates, and a closed one has at least four.</summary>
        public bool IsValid
        {
            get
            {
                if (Count < 2)
                {
                    return false;
                }
                for (int i = 0; i < Count; i++)
                {
                    if (!this[i].IsValid || (i > 0 && this[i] == this[i - 1]))
                    {
                        return false;
                    }
                }
                return !(IsClosed && Count < 4);
            }
        }

        public Line[] GetSegments()
        {
            if (Count < 2)
            {
                return null;
            }
            var segments = new Line[Count - 1];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = new Line(this[i], this[i + 1]);
            }
            return segments;
        }

        /// <summary>A closed polygon whose vertices lie on the circle, the first at the plane's X axis.</summary>
        public static Polyline CreateInscribedPolygon(Circle circle, int sideCount)
        {
            if (sideCount < 3)
            {
                return null;
            }
            var polyline = new Polyline(sideCount + 1);
            for (int i = 0; i < sideCount; i++)
            {
                polyline.Add(circle.PointAt(2.0 * Math.PI * i / sideCount));
            }
            polyline.Add(polyline.First);
            return polyline;
        }
    }
}
