using Rhino.Geometry;
using Solar.Services;
using System.Collections.Generic;

namespace Solar.Models
{
  /// <summary>
  /// Represents the sun vectors configuration used in the project.
  /// </summary>
  public class ProjectConfig
  {
    /// <summary>
    /// RequiredInsolationMinutes is derived from the latitude once, in the constructor; setting
    /// Latitude later does not update it.
    /// </summary>
    public double Latitude { get; set; }
    public List<Vector3d> SunVectors { get; set; }
    public int MinutesPerVector { get; set; }
    public int RequiredInsolationMinutes { get; set; }

    public ProjectConfig(double latitude, List<Vector3d> sunVectors, int minutesPerVector)
    {
      Latitude = latitude;
      SunVectors = sunVectors;
      MinutesPerVector = minutesPerVector;
      RequiredInsolationMinutes = WindowInsolationService.GetRequiredInsolationMinutes(latitude);
    }

    /// <summary>
    /// Neither the latitude nor the required minutes is checked.
    /// </summary>
    public bool IsValid()
    {
      return SunVectors != null && SunVectors.Count > 0 && MinutesPerVector > 0;
    }

    /// <summary>
    /// Creates ProjectConfig from Native data types
    /// </summary>
    /// <param name="sunVectors">List of sun direction vectors</param>
    /// <param name="minutesPerVector">Minutes per vector</param>
    /// <returns>A new ProjectConfig instance</returns>
    public static ProjectConfig CreateFromNative(double latitude, List<Vector3d> sunVectors, int minutesPerVector)
    {
      if (sunVectors == null || sunVectors.Count == 0 || minutesPerVector <= 0)
        return null;

      return new ProjectConfig(latitude, sunVectors, minutesPerVector);
    }
  }
}
