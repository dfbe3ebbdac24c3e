/*
 * Produces sun vectors for one date at a given latitude and time step. It reads the four inputs
 * and range-checks the month, day and step, stopping with an error on the first value that fails.
 * It then asks SunVectorSunCalcService for vectors and sunrise/sunset info. The outputs are the
 * vectors, a ProjectConfig built from them with the latitude and step, and the info as text.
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
    /// Grasshopper component for sun vector SunCalc with date input.
    /// </summary>
    public class SunVectorSunCalcComponent : RalriTo
    {
        public SunVectorSunCalcComponent()
            : base("Sun Vector SunCalc", "SunCalc",
                   "Calculate sun vectors and sunrise/sunset for a specific date. All times are local apparent solar time (solar noon = 12:00).",
                   "EVVATROTest", "Solar")
        {
        }

        public override Guid ComponentGuid => new Guid("A563DC71-DB02-4F74-BC49-2A54A0CA5E80");
        protected override bool IsDeveloperOnly => false;

        protected override Bitmap? Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Latitude", "Lat", "Latitude in degrees.", GH_ParamAccess.item, 0);
            // DateTime.Now is read when the inputs are registered, so the month and day defaults
            // are fixed to the date the component was created, not updated on each solve.
            pManager.AddIntegerParameter("Month", "M", "Month (1-12).", GH_ParamAccess.item, DateTime.Now.Month);
            pManager.AddIntegerParameter("Day", "D", "Day (1-31).", GH_ParamAccess.item, DateTime.Now.Day);
            pManager.AddIntegerParameter("Step Minutes", "Step", "Interval in minutes (step between sun vectors).", GH_ParamAccess.item, 5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("Sun Vectors", "SV", "Sun vectors for the specified date (solar time). +Y is north.", GH_ParamAccess.list);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project-wide configuration for pipeline use.", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Calculation details: sunrise, sunset, noon elevation.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double lat = 0;
            int month = 1;
            int day = 1;
            int step = 5;

            // The return values are ignored. Every input has a registered default, so when a read
            // fails the local initial value stays in place.
            DA.GetData(0, ref lat);
            DA.GetData(1, ref month);
            DA.GetData(2, ref day);
            DA.GetData(3, ref step);

            if (month < 1 || month > 12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid month: {month}. Must be 1-12.");
                return;
            }
            // The day is checked without regard to the month, so a value such as month 2 with day
            // 31 passes here and is handed to the service unchanged.
            if (day < 1 || day > 31)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid day: {day}. Must be 1-31.");
                return;
            }
            // The upper bound of 1440 is the number of minutes in a day, so one step can cover at
            // most a full day.
            if (step < 1 || step > 1440)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid interval: {step}. Must be between 1 and 1440 minutes.");
                return;
            }

            var vectorService = new SunVectorSunCalcService();
            var (sunVectors, sunCalcInfo) = vectorService.GenerateSunVectorsWithInfo(lat, month, day, step);

            var vectors = sunVectors.Vectors;
            DA.SetDataList(0, vectors);

            // Latitude and step go into the config together with the vectors, so later components
            // get MinutesPerVector from this same step.
            var config = new ProjectConfig(lat, vectors, step);
            DA.SetData(1, config);

            DA.SetData(2, sunCalcInfo.ToText());
        }
    }
}
