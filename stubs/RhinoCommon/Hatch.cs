// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A filled planar area, held as its outer and inner boundary curves.</summary>
    public class Hatch : GeometryBase
    {
        private readonly Curve[] outer;
        private readonly Curve[] inner;

        public Hatch(IEnumerable<Curve> outerCurves, IEnumerable<Curve> innerCurves = null)
        {
            outer = (outerCurves ?? Enumerable.Empty<Curve>()).Where(c => c != null).Select(c => c.DuplicateCurve()).ToArray();
            inner = (innerCurves ?? Enumerable.Empty<Curve>()).Where(c => c != null).Select(c => c.DuplicateCurve()).ToArray();
        }

        public override bool IsValid => outer.Length > 0 && outer.Concat(inner).All(c => c.IsValid);

        /// <summary>Copies of the outer boundary curves (outer true) or of the inner ones.</summary>
        public Curve[] Get3dCurves(bool outer) => (outer ? this.outer : inner).Select(c => c.DuplicateCurve()).ToArray();
    }

    /// <summary>A block instance: a reference to an instance definition placed by a transformation.</summary>
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; }
        public Transform Xform { get; }

        public override bool IsValid => ParentIdefId != Guid.Empty;
    }
}
