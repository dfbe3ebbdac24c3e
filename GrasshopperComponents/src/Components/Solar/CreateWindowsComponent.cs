/*
 * Creates Window objects from building meshes and a project configuration. Auto-generation or
 * custom placement is chosen by whether custom points are supplied. Meshes and ProjectConfig are
 * required. The point and dimension lists are optional, and any list left empty is passed to
 * CreateWindowsService.Create as null. The component outputs the created windows together with a
 * parallel list of their planes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GrasshopperComponents.Utilities;
using Rhino.Geometry;
using Solar.Services;

namespace GrasshopperComponents.Components.Solar
{
    /// <summary>
    /// Create windows with dead angle vector maps from mesh and custom points.
    /// </summary>
    public class CreateWindowsComponent : RalriTo
    {
        public CreateWindowsComponent()
            : base(
                "Create Windows",
                "Win",
                "Creates Window objects from mesh with dead angle computed. Auto-generates on mesh edges or projects custom points.",
                "FabrikamTest",
                "Solar")
        {
        }

        public override Guid ComponentGuid => new Guid("7a8b9c0d-1e2f-3a4b-5c6d-7e8f9a0b1c2d");

        protected override bool IsDeveloperOnly => false;

        protected override System.Drawing.Bitmap Icon => null;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs are numbered in registration order: 0 meshes, 1 project, 2 points, and 3–6
            // window height, width, opening height and depth. SolveInstance reads them by these
            // indices.
            pManager.AddMeshParameter("Meshes", "M", "Building meshes for window creation.", GH_ParamAccess.list);
            pManager.AddGenericParameter("ProjectConfig", "Proj", "Project configuration with sun vectors.", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Optional custom window points. If not provided, windows are auto-generated on mesh edges.", GH_ParamAccess.list);
            
            // Window dimensions (optional, with defaults)
            pManager.AddNumberParameter("Window Height", "Zcp", "Heights of window centers from ground (for auto-generation). Single value applies to all windows. Default 1500mm.", GH_ParamAccess.list);
            // Per the input descriptions, a single value applies to every window, and a longer
            // list must match the number of points. How the lists are matched is decided inside
            // CreateWindowsService.
            pManager.AddNumberParameter("Window Width", "W", "Window width in mm. Single value applies to all windows; list must match Points count. Default 1500mm.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Opening Height", "H", "Window opening height in mm. Affects self-shadow tolerance. Single value applies to all; list must match Points count. Default 1500mm.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Window Depth", "D", "Window depth in mm. Single value applies to all windows; list must match Points count. Default 380mm.", GH_ParamAccess.list);
            
            // Make dimension inputs optional
            pManager[2].Optional = true;
            // Input indices 2 through 6 are optional, so Grasshopper still runs the solve when
            // they are unconnected.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Windows", "Win", "Window objects with dead angle computed in vector map.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Window Planes", "WP", "Window planes for visualization.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var meshes = new List<Mesh>();
            if (!DA.GetDataList(0, meshes) || meshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Meshes are required.");
                return;
            }

            object projObj = null;
            // A missing ProjectConfig and one that fails extraction or validation get separate
            // messages, which tells the user which problem occurred.
            if (!DA.GetData(1, ref projObj))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ProjectConfig is required.");
                return;
            }
            if (!GhObjectExtraction.TryExtract(projObj, out global::Solar.Models.ProjectConfig project) || project == null || !project.IsValid())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid ProjectConfig.");
                return;
            }

            var customPoints = new List<Point3d>();
            // The return value is ignored here. An unconnected optional input just leaves the list
            // empty.
            DA.GetDataList(2, customPoints);
            
            var customWindowZ = new List<double>();
            DA.GetDataList(3, customWindowZ);
            
            var customWidths = new List<double>();
            DA.GetDataList(4, customWidths);
            
            var customHeights = new List<double>();
            DA.GetDataList(5, customHeights);
            
            var customDepths = new List<double>();
            DA.GetDataList(6, customDepths);

            // Empty lists become null, so the service receives null for "not supplied". Per the
            // points input description, a null point list makes the service auto-generate windows
            // on mesh edges.
            var windows = CreateWindowsService.Create(
                meshes, 
                project, 
                customPoints.Count > 0 ? customPoints : null,
                customWindowZ.Count > 0 ? customWindowZ : null,
                customWidths.Count > 0 ? customWidths : null,
                customHeights.Count > 0 ? customHeights : null,
                customDepths.Count > 0 ? customDepths : null
            );
            
            // After this warning both outputs stay empty, so no empty plane list is emitted.
            if (windows.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No windows created. Check mesh geometry.");
                return;
            }

            // The planes are built from the same list in the same order, so plane i belongs to
            // window i.
            var planes = windows.ConvertAll(w => w.Plane);
            DA.SetDataList(0, windows);
            DA.SetDataList(1, planes);
        }
    }
}
