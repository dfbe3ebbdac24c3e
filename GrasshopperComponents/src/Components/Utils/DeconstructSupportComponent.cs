/*
 * Splits a Support into its profiles' planes and meshes, one branch per profile, in two parallel
 * trees. Each profile's mesh comes from VerticalProfile.GetMesh, called with the angle value from
 * the second input. A profile whose GetMesh throws is reported as a warning and left out of both
 * trees, while the remaining profiles are still processed.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using GrasshopperComponents.Models;
using GrasshopperComponents.Utilities;
using Common.Models;

namespace GrasshopperComponents.Components.Utils
{
    /// <summary>
    /// Декомпозитор Support – выдаёт Plane и Mesh для каждого VerticalProfile.
    /// </summary>
    public class DeconstructSupportComponent : RalriTo
    {
        public DeconstructSupportComponent() : base
        (
            "Deconstruct Support",
            "DecSupport",
            "Декомпозирует Support: выдаёт Mesh для каждого VerticalProfile",
            "FenriTix",
            "Utils"
        )
        { }

        public override Guid ComponentGuid => new Guid("E1AFE3EE-504E-4128-A885-C5240A3C724C");
        protected override bool IsDeveloperOnly => false;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GrasshopperComponents.Components.Parameters.Param_Support(), "Support", "S", "Input Support object.", GH_ParamAccess.item);
            // Допк. параметр: Tolerance
            pManager.AddNumberParameter("CurveToleranceAngle", "Ang", "Angle tolerance for GetMesh().", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Planes", "Ps", "Planes for each VerticalProfile.", GH_ParamAccess.tree);
            pManager.AddMeshParameter("Meshes", "Ms", "Mesh for each VerticalProfile.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SupportGoo supGoo = null;
            if (!DA.GetData(0, ref supGoo) || supGoo?.Value == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid Support.");
                return;
            }
            var support = supGoo.Value;

            // Starts at 1.0, the same as the input's default. The GetData result is not checked,
            // so the value stays 1.0 if nothing is read.
            double tol = 1.0;
            DA.GetData(1, ref tol);

            var planesTree = new DataTree<Plane>();
            var meshesTree = new DataTree<Mesh>();

            for (int i = 0; i < support.VerticalProfiles.Count; i++)
            {
                var vp = support.VerticalProfiles[i];

                Mesh m;
                try
                {
                    m = vp.GetMesh(tol);
                }
                catch (Exception ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Error in GetMesh() for profile #{i}: {ex.Message}");
                    continue;
                }

                // Path {0;i} uses the profile's own index, so a skipped profile leaves a gap in
                // the branch numbers rather than shifting later ones. The plane and mesh of
                // profile i share this path in both trees.
                var path = new GH_Path(0, i);
                planesTree.Add(vp.Plane, path);
                meshesTree.Add(m, path);
            }

            // Both trees are set even when they are empty or only partly filled.
            DA.SetDataTree(0, planesTree);
            DA.SetDataTree(1, meshesTree);
        }
    }
}
