// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel
{
    /// <summary>Base of components: registers its params on construction and solves through ComputeData.</summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public string Message { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>Host's part: fills a context menu with the component's items.</summary>
        public bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        /// <summary>Host's part: clears outputs and messages, then calls SolveInstance once (exceptions propagate).</summary>
        public void ComputeData()
        {
            foreach (var p in Params.Output)
            {
                p.ClearData();
            }
            ClearRuntimeMessages();
            SolveInstance(new GH_DataAccess(this));
        }

        /// <summary>Registers inputs; each Add* returns the new parameter's index.</summary>
        public class GH_InputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            public IGH_Param this[int index] => m_owner.Params.Input[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                return Register(m_owner, true, parameter, name, nickname, description, access, null);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Boolean", name, nickname, description, access, null);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add("Boolean", name, nickname, description, access, @default);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Brep", name, nickname, description, access, null);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Curve", name, nickname, description, access, null);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, description, access, null);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Geometry", name, nickname, description, access, null);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add("Integer", name, nickname, description, access, @default);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add("Number", name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, description, access, null);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Rectangle", name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add("Text", name, nickname, description, access, @default);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Vector", name, nickname, description, access, null);

            private int Add(string typeName, string name, string nickname, string description, GH_ParamAccess access, object @default)
            {
                var param = new SimpleParam(typeName, name, nickname, description, access);
                return Register(m_owner, true, param, name, nickname, description, access, @default);
            }
        }

        /// <summary>Registers outputs; each Add* returns the new parameter's index.</summary>
        public class GH_OutputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                return Register(m_owner, false, parameter, name, nickname, description, access, null);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Boolean", name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Brep", name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Curve", name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Integer", name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Plane", name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, description, access);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Rectangle", name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Vector", name, nickname, description, access);

            private int Add(string typeName, string name, string nickname, string description, GH_ParamAccess access)
            {
                var param = new SimpleParam(typeName, name, nickname, description, access);
                return Register(m_owner, false, param, name, nickname, description, access, null);
            }
        }

        /// <summary>Names the parameter, keeps access and default, and appends it to Input or Output.</summary>
        private static int Register(GH_Component owner, bool input, IGH_Param param, string name, string nickname, string description, GH_ParamAccess access, object @default)
        {
            if (param is GH_DocumentObject obj)
            {
                obj.Name = name;
                obj.NickName = nickname;
                obj.Description = description;
            }
            param.Access = access;
            param.DefaultValue = @default;
            var list = input ? owner.Params.Input : owner.Params.Output;
            list.Add(param);
            return list.Count - 1;
        }
    }
}
