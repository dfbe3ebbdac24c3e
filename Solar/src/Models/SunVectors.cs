/*
 * Holds sun direction vectors with a block reason for each vector and the minutes each vector
 * stands for.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using static Solar.Models.Window;

namespace Solar.Models
{
  public class SunVectors
  {
    public string Id { get; set; } = string.Empty;
    public List<Vector3d> Vectors { get; set; } = new();
    public List<VectorBlockReason> VectorsMap { get; set; } = new List<VectorBlockReason>();
    public double MinutesPerVector { get; set; }

    /// <summary>
    /// Creates a deep copy of the SunVectors instance.
    /// </summary>
    public SunVectors Copy()
    {
      // Builds new lists and turns null lists into empty ones. Vector3d and the enum are value
      // types, so the copy shares nothing with the source.
      var copiedVectors = new SunVectors
      {
        Id = Id,
        Vectors = new List<Vector3d>(Vectors ?? Enumerable.Empty<Vector3d>()),
        VectorsMap = new List<VectorBlockReason>(VectorsMap ?? Enumerable.Empty<VectorBlockReason>()),
        MinutesPerVector = MinutesPerVector
      };

      return copiedVectors;
    }
  }
}
