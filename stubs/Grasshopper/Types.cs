// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>A value wrapped for Grasshopper's data flow.</summary>
    public interface IGH_Goo
    {
        /// <summary>
        /// Grasshopper's IGH_Goo also declares CastFrom, IsValidWhyNot and EmitProxy and inherits
        /// Read and Write from GH_ISerializable; this stub lists only these members.
        /// </summary>
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
        bool CastTo<Q>(ref Q target);
    }

    /// <summary>Lets the host's part fill a goo from a raw value.</summary>
    internal interface IGH_RawGoo
    {
        bool TrySetRaw(object value);
    }

    /// <summary>Base of typed goo: holds Value; casts to whatever Value is.</summary>
    public abstract class GH_Goo<T> : IGH_Goo, IGH_RawGoo
    {
        protected GH_Goo()
        {
        }

        public virtual T Value { get; set; }

        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();

        public virtual object ScriptVariable() => Value;

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;

        /// <summary>Succeeds when Value is a Q.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (Value is Q q)
            {
                target = q;
                return true;
            }
            return false;
        }

        bool IGH_RawGoo.TrySetRaw(object value)
        {
            if (value is T t)
            {
                Value = t;
                return true;
            }
            return false;
        }
    }

    /// <summary>Goo holding a Brep.</summary>
    public class GH_Brep : GH_Goo<Brep>
    {
        /// <summary>
        /// Grasshopper's GH_Brep derives from GH_GeometricGoo&lt;Brep&gt;, which adds bounding box
        /// and transform members; this stub derives straight from GH_Goo&lt;Brep&gt;.
        /// </summary>
        public GH_Brep() { }
        public GH_Brep(Brep brep) { Value = brep; }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Brep";
        public override string TypeDescription => "Boundary representation";
        public override IGH_Goo Duplicate() => new GH_Brep(Value);
        public override string ToString() => Value == null ? "Null Brep" : "Brep";
    }

    /// <summary>Goo holding a Curve.</summary>
    public class GH_Curve : GH_Goo<Curve>
    {
        /// <summary>
        /// As with GH_Brep, Grasshopper's GH_Curve derives from GH_GeometricGoo&lt;Curve&gt;, not
        /// straight from GH_Goo&lt;Curve&gt;.
        /// </summary>
        public GH_Curve() { }
        public GH_Curve(Curve curve) { Value = curve; }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "Curve geometry";
        public override IGH_Goo Duplicate() => new GH_Curve(Value);
        public override string ToString() => Value == null ? "Null Curve" : "Curve";
    }

    /// <summary>Goo holding a Hatch.</summary>
    public class GH_Hatch : GH_Goo<Hatch>
    {
        public GH_Hatch() { }
        public GH_Hatch(Hatch hatch) { Value = hatch; }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Hatch";
        public override string TypeDescription => "Hatch geometry";
        public override IGH_Goo Duplicate() => new GH_Hatch(Value);
        public override string ToString() => Value == null ? "Null Hatch" : "Hatch";
    }

    /// <summary>Goo holding a block instance.</summary>
    public class GH_InstanceReference : GH_Goo<InstanceReferenceGeometry>
    {
        public GH_InstanceReference() { }
        public GH_InstanceReference(InstanceReferenceGeometry reference) { Value = reference; }
        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Block Instance";
        public override string TypeDescription => "Block instance reference";
        public override IGH_Goo Duplicate() => new GH_InstanceReference(Value);
        public override string ToString() => Value == null ? "Null Block Instance" : "Block Instance";
    }

    /// <summary>Goo holding an integer.</summary>
    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) { Value = value; }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "Integer number";
        public override IGH_Goo Duplicate() => new GH_Integer(Value);
        public override string ToString() => Value.ToString();
    }

    /// <summary>Goo holding any object.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) { Value = value; }
        public override bool IsValid => Value != null;
        public override string TypeName => Value == null ? "Null" : Value.GetType().Name;
        public override string TypeDescription => "Wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);
        public override string ToString() => Value == null ? "Null" : Value.ToString();
    }
}
