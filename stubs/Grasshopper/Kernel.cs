// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    /// <summary>Where an object shows on the toolbar; hidden keeps it off.</summary>
    [Flags]
    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4,
    }

    /// <summary>How a parameter takes its data.</summary>
    public enum GH_ParamAccess
    {
        item = 0,
        list = 1,
        tree = 2,
    }

    /// <summary>Severity of a runtime message.</summary>
    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Warning,
        Error,
    }

    /// <summary>Canvas placement and selection state of an object.</summary>
    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        RectangleF Bounds { get; set; }
    }

    /// <summary>Anything that lives in a document.</summary>
    public interface IGH_DocumentObject
    {
        Guid InstanceGuid { get; }
        string Name { get; }
        string NickName { get; }
        IGH_Attributes Attributes { get; }
    }

    /// <summary>A component, as seen by its attributes.</summary>
    public interface IGH_Component : IGH_DocumentObject
    {
        bool Locked { get; }
    }

    /// <summary>Plain attributes for objects that are not components.</summary>
    internal sealed class ObjectAttributes : IGH_Attributes
    {
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
        public RectangleF Bounds { get; set; }
    }

    /// <summary>Base of every document object: names, ids, attributes.</summary>
    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        /// <summary>Created on first use through CreateAttributes.</summary>
        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null)
                {
                    CreateAttributes();
                }
                return m_attributes;
            }
        }

        public virtual void CreateAttributes()
        {
            m_attributes = new ObjectAttributes();
        }
    }

    /// <summary>An object that computes: lock state and runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public bool Locked { get; set; }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        /// <summary>The messages of one level, in the order they were added.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }

        public void ClearRuntimeMessages()
        {
            m_messages.Clear();
        }
    }

    /// <summary>Plug-in metadata, found by reflection in the plug-in assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual Bitmap Icon => null;
        public virtual string Version => AssemblyVersion;
    }
}
