using GrasshopperComponents.Components.Solar;
using Rhino.Geometry;
using Solar.Models;
using Xunit;

namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SunCalcGivesVectorsConfigAndInfo()
        {
            var c = Host.Solve(new SunVectorSunCalcComponent(), 55.75, 4, 22, 10);
            Assert.NotEmpty(c.Out<Vector3d>(0));
            Assert.Equal(10, c.Out<ProjectConfig>(1)[0].MinutesPerVector);
            Assert.Contains("Sunrise", (string)c.Out(2)[0]);
        }
    }
}
