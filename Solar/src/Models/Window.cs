/*
 * Describes a window as a plane with width, height and depth, one block reason per sun vector, and
 * its compliance and participation status. CreateFromNative builds windows from raw planes and
 * integer maps. When a map is missing, it falls back to Undefined entries sized to the project's
 * sun vectors.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solar.Models
{
  public class Window
  {
    public const double DEFAULT_WIDTH = 1500.0;
    public const double DEFAULT_HEIGHT = 1500.0;
    public const double DEFAULT_DEPTH = 380.0;

    public enum EnvelopeParticipationStatus : byte
    {
      Active = 0,
      BaselineFailed = 1,
      SpatiallyExcluded = 2,
      PreSatisfied = 3,
    }

    public enum InsolationComplianceStatus
    {
      NotOk = 0,
      Ok = 1,
      PartialOk = 2,
    }

    public enum VectorBlockReason : byte
    {
      Unblocked = 0,
      BlockedByContext = 1,
      BlockedByDeadAngle = 2,
      BlockedByEnvelope = 3,
      Undefined = 4,
    }

    public string Id { get; set; }
    public Plane Plane { get; set; }
    public List<VectorBlockReason> VectorsMap { get; set; }

    public double Width { get; set; } = DEFAULT_WIDTH;
    public double Height { get; set; } = DEFAULT_HEIGHT;
    public double Depth { get; set; } = DEFAULT_DEPTH;
    /// <summary>
    /// Half the diagonal of the width by height by depth box. With the defaults, sqrt(750² + 750² +
    /// 190²) is about 1077.5.
    /// </summary>
    public double SelfShadowTolerance
    {
      get
      {
        double hw = Width * 0.5;
        double hh = Height * 0.5;
        double hd = Depth * 0.5;
        return Math.Sqrt(hw * hw + hh * hh + hd * hd);
      }
    }

    // Insolamento specifico della finestra
    public InsolationComplianceStatus ComplianceStatus { get; set; }
    public EnvelopeParticipationStatus ParticipationStatus { get; set; }

    /// <summary>
    /// The block map goes into a new list, so editing the copy's map leaves this window unchanged.
    /// Plane is a struct and is copied by value.
    /// </summary>
    public Window Copy()
    {
      return new Window
      {
        Id = Id,
        Plane = Plane,
        VectorsMap = VectorsMap != null ? new List<VectorBlockReason>(VectorsMap) : null,
        Width = Width,
        Height = Height,
        Depth = Depth,
        ComplianceStatus = ComplianceStatus,
        ParticipationStatus = ParticipationStatus,
      };
    }

    /// <summary>
    /// Rejects a plane equal to a parameterless Plane, a missing or empty map, and any dimension
    /// that is not positive.
    /// </summary>
    public bool IsValid()
    {
      Plane defPlane = new Plane();
      return Plane != defPlane && VectorsMap != null && VectorsMap.Count > 0 &&
          Width > 0 && Height > 0 && Depth > 0;
    }

    public static List<Window> CreateFromNative(List<Plane> windowPlanes, List<List<int>> vectorsMaps, ProjectConfig project)
    {
      var result = new List<Window>();

      if (windowPlanes == null || windowPlanes.Count == 0)
        return result;

      int fallbackVectorCount = project?.SunVectors?.Count ?? 0;

      for (int i = 0; i < windowPlanes.Count; i++)
      {
        List<VectorBlockReason> vectorsMap;

        // A window's own non-empty map wins. Otherwise every vector is marked Undefined, and with
        // no project vectors the map stays empty, which IsValid rejects.
        if (vectorsMaps != null && vectorsMaps.Count > i && vectorsMaps[i] != null && vectorsMaps[i].Count > 0)
        {
          vectorsMap = vectorsMaps[i].ConvertAll(val => ConvertIntToBlockReason(val));
        }
        else if (fallbackVectorCount > 0)
        {
          vectorsMap = Enumerable.Repeat(VectorBlockReason.Undefined, fallbackVectorCount).ToList();
        }
        else
        {
          vectorsMap = new List<VectorBlockReason>();
        }

        // Ids follow list position, and ParticipationStatus keeps its default value, Active.
        result.Add(new Window
        {
          Id = $"Window_{i}",
          Plane = windowPlanes[i],
          Width = DEFAULT_WIDTH,
          Height = DEFAULT_HEIGHT,
          Depth = DEFAULT_DEPTH,
          VectorsMap = vectorsMap,
          ComplianceStatus = InsolationComplianceStatus.NotOk
        });
      }

      return result;
    }

    /// <summary>
    /// Values outside the byte range or not defined in the enum become Undefined. For example, 3
    /// gives BlockedByEnvelope, while 7 or -1 gives Undefined.
    /// </summary>
    private static VectorBlockReason ConvertIntToBlockReason(int value)
    {
      if (value >= byte.MinValue && value <= byte.MaxValue &&
          Enum.IsDefined(typeof(VectorBlockReason), (byte)value))
        return (VectorBlockReason)value;

      return VectorBlockReason.Undefined;
    }
  }
}
