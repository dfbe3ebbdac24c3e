// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System.Collections.Generic;
using GH_IO.Types;

namespace GH_IO.Serialization
{
    /// <summary>Reads named values from an archive chunk.</summary>
    public interface GH_IReader
    {
        bool GetBoolean(string itemName);
        int GetInt32(string itemName);
        double GetDouble(string itemName);
        GH_Plane GetPlane(string itemName);
    }

    /// <summary>Writes named values into an archive chunk.</summary>
    public interface GH_IWriter
    {
        void SetBoolean(string itemName, bool value);
        void SetInt32(string itemName, int value);
        void SetDouble(string itemName, double value);
        void SetPlane(string itemName, GH_Plane value);
    }

    /// <summary>In-memory chunk: what is written under a name can be read back (a missing name throws).</summary>
    public class GH_LooseChunk : GH_IReader, GH_IWriter
    {
        private readonly Dictionary<string, object> m_items = new Dictionary<string, object>();

        public GH_LooseChunk(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool GetBoolean(string itemName) => (bool)m_items[itemName];
        public int GetInt32(string itemName) => (int)m_items[itemName];
        public double GetDouble(string itemName) => (double)m_items[itemName];
        public GH_Plane GetPlane(string itemName) => (GH_Plane)m_items[itemName];

        public void SetBoolean(string itemName, bool value) => m_items[itemName] = value;
        public void SetInt32(string itemName, int value) => m_items[itemName] = value;
        public void SetDouble(string itemName, double value) => m_items[itemName] = value;
        public void SetPlane(string itemName, GH_Plane value) => m_items[itemName] = value;
    }
}

namespace GH_IO.Types
{
    /// <summary>A plain 3D coordinate triple as stored in archives.</summary>
    public struct GH_Point3D
    {
        public double x;
        public double y;
        public double z;

        public GH_Point3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>A plane as stored in archives: origin and the X and Y axes.</summary>
    public struct GH_Plane
    {
        public GH_Point3D Origin;
        public GH_Point3D XAxis;
        public GH_Point3D YAxis;

        public GH_Plane(double ox, double oy, double oz, double xx, double xy, double xz, double yx, double yy, double yz)
        {
            Origin = new GH_Point3D(ox, oy, oz);
            XAxis = new GH_Point3D(xx, xy, xz);
            YAxis = new GH_Point3D(yx, yy, yz);
        }
    }
}
