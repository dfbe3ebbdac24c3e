// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
namespace Rhino.Runtime
{
    /// <summary>The base of every geometry object; supplies IsValid.</summary>
    public abstract class CommonObject
    {
        public abstract bool IsValid { get; }
    }
}

namespace Rhino.Geometry
{
    /// <summary>The common base of curves, meshes, breps, hatches and block instances.</summary>
    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
    }
}
