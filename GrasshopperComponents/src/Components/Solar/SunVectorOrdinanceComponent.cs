/*
 * Generates ordinance sun vectors for a latitude and time step. It passes both values to
 * SunVectorOrdinanceService, which returns the vectors and ordinance info. It sends the vectors
 * out directly, wraps them with the latitude and step into a ProjectConfig for downstream
 * components, and outputs the info as text.
 */
using System;
using System.Drawing;
using GrasshopperComponents.Components;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Solar.Models;
using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Grasshopper component for sun vector ordinance generation.
    /// </summary>
    public class SunVectorOrdinanceComponent : RalriTo
    {
        public SunVectorOrdinanceComponent()
            : base("Sun Vector Ordinance", "SunVecOrd",
                   "Generates sun vectors per Russian building regulations (SanPiN). Outputs ProjectConfig for pipeline use.",
                   "EVVATROTest", "Solar")
        {
        }

        public override Guid ComponentGuid => new Guid("a1a2b3c4-d5e6-7890-1234-56789abcdef0");

        protected override bool IsDeveloperOnly => false;

        protected override Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Latitude", "Lat", "Site latitude in degrees.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Step Minutes", "Step", "Time step in minutes.", GH_ParamAccess.item, 5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("Sun Vectors", "SV", "Sun direction vectors.", GH_ParamAccess.list);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project-wide configuration for pipeline use.", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Ordinance calculation details: zone, dates, sunrise/sunset, required minutes, noon elevation.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double lat = 0;
            int step = 5;

            // Without a latitude the solve returns silently: there is no runtime message and no
            // output is set.
            if (!DA.GetData(0, ref lat)) return;
            // Step has a registered default of 5, and its value is passed on without any range
            // check in this component.
            DA.GetData(1, ref step);

            var vectorService = new SunVectorOrdinanceService();
            var (sunVectors, ordinanceInfo) = vectorService.GenerateOrdinanceSunVectorsWithInfo(lat, step);

            var vectors = sunVectors.Vectors;
            DA.SetDataList(0, vectors);

            // The config is built from the same vector list sent to output 0, so downstream
            // components work with exactly the vectors shown, and the step becomes their
            // per-vector time basis.
            var config = new ProjectConfig(lat, vectors, step);
            DA.SetData(1, config);

            DA.SetData(2, ordinanceInfo.ToText());
        }
    }
}
