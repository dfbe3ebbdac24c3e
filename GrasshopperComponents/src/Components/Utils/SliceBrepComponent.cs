/*
 * Cuts closed Breps into horizontal layers of a given height using
 * SliceBrepService.SliceBrepByHeight. The input tree structure is kept: each slice index is
 * appended to the branch path of its source Brep. Breps that are not solid are skipped without a
 * message. Resulting parts that are not solid are dropped with a warning.
 */
using Common.Services;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GrasshopperComponents.Properties;
using Rhino;
using Rhino.Geometry;
using System;

namespace GrasshopperComponents.Components.Utils
{
    public class SliceBrepComponent : RalriTo
    {
        public SliceBrepComponent() : base("Slice Brep", "Slice",
            "Slices closed Brep along Z axis with specified step.",
            "FabrikamTest", "Utils")
        { }

        public override Guid ComponentGuid => new Guid("BF757D60-28BD-4E0F-A335-4822AF1E7A68");
        protected override GH_Exposure DefaultExposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access gives SolveInstance the whole data tree at once, which lets it copy each
            // branch path into the output.
            pManager.AddBrepParameter("Brep", "B", "Closed Brep geometry.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Height", "H", "Height of each layer.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Parts", "P", "Resulting Brep parts.", GH_ParamAccess.tree);
        }
        
        protected override System.Drawing.Bitmap Icon => Resources.SliceBrepIcon;
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Brep> breps;
            DA.GetDataTree(0, out breps);
            double height = 0;
            
            // Without a height the component returns silently and sets no output.
            if (!DA.GetData(1, ref height))
                return;

            // A zero or negative height is rejected, since it would not define a layer thickness.
            if (height <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Height must be > 0.");
                return;
            }

            DataTree<Brep> resultBreps = new DataTree<Brep>();
            
            foreach (GH_Path path in breps.Paths)
            {
                var branch = breps.get_DataList(path);

                foreach (var gh_brep in branch)
                {
                    Brep brep = gh_brep.Value;

                    // Null and non-solid Breps are passed over without any message.
                    if (brep != null && brep.IsSolid)
                    {
                        // The tolerance is read from the active document for each Brep before
                        // slicing.
                        double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                        var slices = SliceBrepService.SliceBrepByHeight(brep, height, tolerance);

                        for (int i = 0; i < slices.Count; i++)
                        {
                            // Each layer gets its own branch. For example, layer 3 of a Brep on
                            // path {0;2} goes to {0;2;3}.
                            var newpath = path.AppendElement(i);

                            foreach (var b in slices[i])
                            {
                                // Only closed parts are output. Each open part raises its own
                                // warning naming its layer.
                                if(b.IsSolid)
                                    resultBreps.Add(b, newpath);
                                else
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Layer {i}, part not closed - skipped.");
                            }
                        }
                    }
                }
            }
            // The tree is set even if it is empty, so downstream components receive an empty tree.
            DA.SetDataTree(0, resultBreps);
        }
    }
}
