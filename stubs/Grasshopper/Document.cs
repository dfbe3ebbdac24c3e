// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    /// <summary>A definition: the objects on one canvas.</summary>
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();

        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public string FilePath { get; set; }

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || m_objects.Contains(obj))
            {
                return false;
            }
            m_objects.Add(obj);
            return true;
        }

        /// <summary>The object with this instance id, or null (there are no nested documents to search).</summary>
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            return m_objects.FirstOrDefault(o => o.InstanceGuid == id);
        }
    }

    /// <summary>Opens definition files; the .gh format is not parsed (an existing file gives an empty document).</summary>
    public class GH_DocumentIO
    {
        public GH_Document Document { get; private set; }

        public bool Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            Document = new GH_Document { FilePath = path };
            return true;
        }
    }

    /// <summary>Keeps the open documents.</summary>
    public class GH_DocumentServer
    {
        private readonly List<GH_Document> m_documents = new List<GH_Document>();

        public int DocumentCount => m_documents.Count;
        public GH_Document this[int index] => m_documents[index];

        public void AddDocument(GH_Document document)
        {
            if (document != null && !m_documents.Contains(document))
            {
                m_documents.Add(document);
            }
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A cluster object (its inner definition is not modelled).</summary>
    public class GH_Cluster : GH_Component
    {
        public GH_Cluster()
            : base("Cluster", "Cluster", "Contains a cluster of objects", "Params", "Util")
        {
        }

        public override Guid ComponentGuid => new Guid("0c4b7a2e-8d3f-4e61-a5b9-2f7c1d9e3a40");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }
    }

    /// <summary>A coloured group listing the ids of its member objects.</summary>
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group()
            : base("Group", "Group", "A group of objects", "Params", "Util")
        {
        }

        public override Guid ComponentGuid => new Guid("7a93e2c1-4b58-4f0d-8e26-c31d5b9a0f72");
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
    }
}

namespace Grasshopper
{
    /// <summary>The running host's singletons; all null until set by the host's part.</summary>
    public static class Instances
    {
        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_DocumentServer DocumentServer { get; set; }
        public static GH_DocumentEditor DocumentEditor { get; set; }
    }
}
