// Stand-in for the host's SDK (RhinoCommon), written from the project's callers: see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    /// <summary>Numeric constants and helpers.</summary>
    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-08;
        internal const double UnsetValue = -1.23432101234321e+308;

        public static double ToRadians(double degrees) => degrees * (Math.PI / 180.0);

        /// <summary>Finite and not the unset marker.</summary>
        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}

namespace Rhino
{
    /// <summary>A model document: its tolerance and block definitions. The host's part sets ActiveDoc.</summary>
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public Rhino.DocObjects.Tables.InstanceDefinitionTable InstanceDefinitions { get; } = new Rhino.DocObjects.Tables.InstanceDefinitionTable();
    }
}

namespace Rhino.DocObjects
{
    /// <summary>An object in a document, holding its geometry.</summary>
    public class RhinoObject
    {
        internal RhinoObject(Rhino.Geometry.GeometryBase geometry)
        {
            Geometry = geometry;
        }

        public Rhino.Geometry.GeometryBase Geometry { get; }
    }

    /// <summary>A block definition: the objects an instance reference places.</summary>
    public class InstanceDefinition
    {
        private readonly RhinoObject[] objects;

        internal InstanceDefinition(IEnumerable<Rhino.Geometry.GeometryBase> geometry)
        {
            objects = (geometry ?? Enumerable.Empty<Rhino.Geometry.GeometryBase>()).Select(g => new RhinoObject(g)).ToArray();
        }

        public RhinoObject[] GetObjects() => (RhinoObject[])objects.Clone();
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's block definitions by id.</summary>
    public class InstanceDefinitionTable
    {
        private readonly Dictionary<Guid, InstanceDefinition> definitions = new Dictionary<Guid, InstanceDefinition>();

        /// <summary>Adds (or replaces) a definition holding the geometry; used by the host's part and tests.</summary>
        public InstanceDefinition Add(Guid id, IEnumerable<Rhino.Geometry.GeometryBase> geometry)
        {
            var definition = new InstanceDefinition(geometry);
            definitions[id] = definition;
            return definition;
        }

        public InstanceDefinition FindId(Guid id) => definitions.TryGetValue(id, out var d) ? d : null;
    }
}
