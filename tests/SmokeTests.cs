/*
 * Checks that the sun-vector component returns vectors, a config carrying its minutes per vector,
 * and an info text. Also checks that the simple solar azimuth is a bearing from north whose vector
 * points there.
 */
using GrasshopperComponents.Components.Solar;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;
using Xunit;

namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SunCalcGivesVectorsConfigAndInfo()
        {
            // Inputs in order: latitude, month, day and step in minutes.
            var c = Host.Solve(new SunVectorSunCalcComponent(), 55.75, 4, 22, 10);
            Assert.NotEmpty(c.Out<Vector3d>(0));
            Assert.Equal(10, c.Out<ProjectConfig>(1)[0].MinutesPerVector);
            Assert.Contains("Sunrise", (string)c.Out(2)[0]);
        }

        // Bearings from north: east of south in the morning, south at noon, west of south after it.
        [Theory]
        [InlineData(9, 100, 170)]
        [InlineData(12, 179.9, 180.1)]
        [InlineData(15, 190, 260)]
        public void SunAzimuthIsABearingFromNorthAndItsVectorPointsThere(int hour, double min, double max)
        {
            SunPositionUtils.SolarElevationSimple(new System.DateTime(2000, 3, 21, hour, 0, 0), 55.75, out double azimuth);
            Assert.InRange(azimuth, min, max);
            var v = SunPositionUtils.AzimuthZenithToVector(azimuth, 60);
            // Y < 0 means the vector points south. X > 0 before noon and X < 0 after, and X rounds
            // to 0 at noon.
            Assert.True(v.Y < 0 && System.Math.Sign(System.Math.Round(v.X, 6)) == System.Math.Sign(12 - hour));
        }
    }
}
