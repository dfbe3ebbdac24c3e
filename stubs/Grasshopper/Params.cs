// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>An input or output of a component, holding its volatile data.</summary>
    public interface IGH_Param : IGH_DocumentObject
    {
        string TypeName { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }

        /// <summary>The value registered as default, or null.</summary>
        object DefaultValue { get; set; }

        /// <summary>The data on this parameter: fed inputs, or what SolveInstance wrote.</summary>
        DataTree<object> VolatileData { get; }

        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void ClearData();
    }

    /// <summary>Base of parameter objects carrying goo of type T.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory)
        {
            Access = access;
        }

        public virtual string TypeName => typeof(T).Name;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public object DefaultValue { get; set; }
        public DataTree<object> VolatileData { get; private set; } = new DataTree<object>();

        /// <summary>Puts data at index in the branch, padding with nulls when the branch is shorter.</summary>
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var branch = VolatileData.EnsurePath(path);
            while (branch.Count < index)
            {
                branch.Add(null);
            }
            if (index < branch.Count)
            {
                branch[index] = data;
            }
            else
            {
                branch.Add(data);
            }
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            var branch = VolatileData.EnsurePath(path);
            foreach (var item in list)
            {
                branch.Add(item);
            }
        }

        public void ClearData()
        {
            VolatileData = new DataTree<object>();
        }
    }

    /// <summary>The parameter made by the Add*Parameter calls of the param managers.</summary>
    internal sealed class SimpleParam : GH_Param<IGH_Goo>
    {
        private readonly string m_typeName;

        public SimpleParam(string typeName, string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Params", "Primitive", access)
        {
            m_typeName = typeName;
        }

        public override string TypeName => m_typeName;
        public override Guid ComponentGuid => new Guid("5d1f6a0e-3c2b-4e7a-9b80-1a2b3c4d5e6f");
    }

    /// <summary>The inputs and outputs of a component.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }
}
