/*
 * Takes a Support, a section curve and a thickness, and outputs a new Support whose profiles keep
 * each input profile's plane and height but all carry that section and thickness. The three inputs
 * are read in order. The first one that is absent or fails its check adds an error and ends the
 * solve with no output. The input Support is left as it was, because a new profile list and a new
 * Support are built instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Common.Models;
using Rhino.Geometry;
using GrasshopperComponents.Models; // для SupportGoo
using GrasshopperComponents.Utilities;
using GrasshopperComponents.Components.Parameters;

namespace GrasshopperComponents.Components.Utils
{
    /// <summary>
    /// Компонент накладывает изменения сечения и толщины в Support после его создания.
    /// </summary>
    public class AddSectionAndThicknessComponent : RalriTo
    {
        public AddSectionAndThicknessComponent() : base
        (
            "Add Section & Thickness",
            "AddSecTh",
            "Adds Section and Thickness to all VerticalProfiles inside Support.",
            "FenriTix",
            "Utils"
        )
        { }

        public override Guid ComponentGuid => new Guid("F9520F5E-F0D1-46E8-A888-5D7DB22E17B1");

        protected override bool IsDeveloperOnly => false;
        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Support", "S", "Input Support object.", GH_ParamAccess.item);
            pManager.AddCurveParameter("Section", "C", "Section curve for all profiles.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thickness", "T", "Thickness for all profiles.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Support", "S", "Updated Support object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SupportGoo supGoo = null;
            // GetData fails when nothing is connected. A goo that arrives with a null Value, such
            // as one read back with HasValue false, is rejected as well.
            if (!DA.GetData(0, ref supGoo) || supGoo?.Value == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Неверный Support");
                return;
            }
            var srcSupport = supGoo.Value;

            Curve section = null;
            // When GetData fails, the check short-circuits, so IsValid is only read on a curve
            // that was actually retrieved.
            if (!DA.GetData(1, ref section) || !section.IsValid)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Неверная кривая Section");
                return;
            }

            double thickness = 0.0;
            // No range check follows, so a zero or negative thickness is given to every profile as
            // it is.
            if (!DA.GetData(2, ref thickness))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Неверная толщина");
                return;
            }

            // An empty profile list still yields a Support with no profiles, and that Support is
            // sent to the output.
            List<VerticalProfile> newProfiles = new List<VerticalProfile>();
            foreach (var vp in srcSupport.VerticalProfiles)
            {
                // Each profile gets its own duplicate of the section curve, so the profiles don't
                // share one curve instance with each other or with the input.
                var newVP = new VerticalProfile(
                    vp.Plane,
                    vp.Height,
                    section.DuplicateCurve(),
                    thickness
                );
                newProfiles.Add(newVP);
            }

            var newSupport = new Support(newProfiles);
            DA.SetData(0, new SupportGoo(newSupport));
        }
    }
}
