/*
 * Builds one mesh from an origin point and a list of sun vectors, given in solar-time order,
 * through SunVectorsToMeshService and outputs it. At least two vectors are required. A missing
 * origin ends the solve silently. Too few vectors, or an exception from the service, adds an error
 * and returns without output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    public class SunVectorMeshComponent : RalriTo
    {
        public SunVectorMeshComponent()
            : base("Sun Vector Mesh", "SunMesh", "Create a conic mesh from sun vectors (ordered by solar time)", "FenriTix", "Solar") { }
        public override Guid ComponentGuid => new Guid("B1A2C3D4-E5F6-47A8-9B0C-1234567890AB");
        protected override bool IsDeveloperOnly => true;
        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "O", "Origin point for all sun vectors", GH_ParamAccess.item);
            pManager.AddVectorParameter("Sun Vectors", "SV", "List of sun vectors (ordered by solar time)", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Conic mesh from sun vectors", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d origin = Point3d.Origin;
            var vectors = new List<Vector3d>();

            // When no origin arrives, the solve returns with no message and no mesh.
            if (!DA.GetData(0, ref origin))
                return;
            if (!DA.GetDataList(1, vectors) || vectors.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least two sun vectors required.");
                return;
            }

            var service = new SunVectorsToMeshService();
            Mesh mesh;

            // Exceptions from mesh creation become component error messages instead of escaping
            // the solve.
            try
            {
                // The third argument is fixed at 200000.0 and cannot be changed from the component
                // inputs.
                mesh = service.CreateSunVectorMesh(vectors, origin, 200000.0);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            DA.SetData(0, mesh);
        }
    }
}
