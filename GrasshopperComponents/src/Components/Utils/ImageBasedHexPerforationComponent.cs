/*
 * Lays out panels over a rectangle and fills each with hexagonal holes. All geometry work is
 * handed to HexByPanelSizeService.CreateHexByPanelSize, optionally with an image loaded from a
 * file path. The service returns a grid of panels, indexed as Panels[i][j], each with a boundary
 * polyline, hole polylines and a mesh, plus a Support. The component copies these into three trees
 * keyed {i;j} and one Support output. Inputs are read first, then the image is loaded, then sizes
 * and step are validated before the service runs.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using GrasshopperComponents.Models;

using Common.Models;
using Common.Services;
using GrasshopperComponents.Components.Parameters;

namespace GrasshopperComponents.Components.Utils
{
    /// <summary>
    /// Grasshopper компонент для создания полигонной заливки
    /// в предварительно определенных границах.
    /// </summary>
    public class ImageBasedHexPerforationComponent : RalriTo
    {
        public override Guid ComponentGuid => new("9A2B5775-372A-448A-AF3D-C2EB942BB9F3");

        public ImageBasedHexPerforationComponent() : base(
            "Image-Based Hex Perforation",
            "ImgBsdHex",
            "Generates a perforated panel with hexagonal holes whose sizes are controlled by the brightness values of an input image.",
            "FenriTix",
            "Utils"
        )
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddRectangleParameter("Boundary", "B", "Fill area boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("USize", "sU", "Panel size in U direction.", GH_ParamAccess.item);
            pManager.AddNumberParameter("VSize", "sV", "Panel size in V direction.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Step", "S", "Horizontal step (hole size).", GH_ParamAccess.item);
            pManager.AddNumberParameter("MinHexagonSpacing", "HexGap", "Minimum gap between perforation holes.", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("MinCutLength", "mL", "Minimum cut segment length.", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Gap", "Gap", "Gap between panels.", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("ROffset", "rO", "Red line offset from panel edge for perforation.", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("ImagePath", "p", "Image file path.", GH_ParamAccess.item);
            // Inputs 4 to 7 have defaults, so they still return data when unconnected. Input 8 has
            // none, so an unconnected image path makes GetData return false.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Panels", "Pn", "Panels.", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Hexes", "Hx", "Hexagons.", GH_ParamAccess.tree);
            pManager.AddMeshParameter("PanelMesh", "PM", "Mesh.", GH_ParamAccess.tree);
            pManager.AddParameter(new Param_Support(), "Support", "S", "Support object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rectangle3d boundary = new Rectangle3d();
            // Any required input that can't be read ends the solve without a message and with no
            // outputs set. The locals' starting values are overwritten whenever GetData succeeds.
            if (!DA.GetData(0, ref boundary)) return;

            double uSize = 600;
            if (!DA.GetData(1, ref uSize)) return;

            double vSize = 1200;
            if (!DA.GetData(2, ref vSize)) return;

            double step = 0;
            if (!DA.GetData(3, ref step)) return;

            double hexGap = 0;
            // Because this input has a default of 1.0, an unconnected HexGap arrives as 1.0, not
            // as the local 0.
            if (!DA.GetData(4, ref hexGap)) return;

            double minCutLength = 0.5;
            if (!DA.GetData(5, ref minCutLength)) return;

            double gap = 0;
            if (!DA.GetData(6, ref gap)) return;

            double rOffset = 0;
            if (!DA.GetData(7, ref rOffset)) return;

            string imagePath = null;
            ImageCache img = null;
            // A path to a file that doesn't exist leaves img null with no message, and the service
            // is then called with a null image.
            if (DA.GetData(8, ref imagePath))
            {
                if (File.Exists(imagePath))
                {
                    // The image is copied into a second Bitmap and the one opened from the file is
                    // disposed, which releases the file while the copy stays usable inside
                    // ImageCache.
                    using (var origImg = new Bitmap(imagePath))
                        img = new ImageCache(new Bitmap(origImg));
                }
            }
            else
            {
                // The Blank level only shows a note, and the solve carries on without an image.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Укажите файл изображения!");
            }

            // Zero or negative panel sizes or step stop the solve before the service is called.
            // The gap, offset and cut-length values are passed on unchecked.
            if (uSize <= 0 || vSize <= 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Размеры панели должны быть положительными");
                return;
            }

            if (step <= 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Шаг должен быть положительным значением");
                return;
            }

            var panelsTree = new DataTree<Polyline>();
            var holesTree = new DataTree<Polyline>();
            var meshesTree = new DataTree<Mesh>();
            // Stays null if the service throws. Output 3 then carries a SupportGoo with a null
            // Value, which reports IsValid as false.
            Common.Models.Support support = null;
            try
            {
                var hexByPanelSize = HexByPanelSizeService.CreateHexByPanelSize(boundary, uSize, vSize, step, minCutLength, gap, rOffset, hexGap, img);
                // Записываем результат работы бэкенда
                support = hexByPanelSize.Support;
                for (int i = 0; i < hexByPanelSize.Panels.Count; i++)
                {
                    for (int j = 0; j < hexByPanelSize.Panels[i].Count; j++)
                    {
                        // Path {i;j} follows the service's nested panel lists. All three trees
                        // share this path, so a panel's boundary, its holes and its mesh line up
                        // branch for branch.
                        GH_Path path = new GH_Path(i, j);
                        var panel = hexByPanelSize.Panels[i][j];
                        // Добавляем данные в выходное дерево рандеву
                        panelsTree.Add(panel.Boundary, path);
                        // Holes are added with AddRange, so this branch holds all the holes of the
                        // panel, while the other two trees hold one item per branch.
                        holesTree.AddRange(panel.Holes, path); // Дыры отправляем другим деревом
                        meshesTree.Add(panel.Mesh, path);
                    }
                }
            }
            catch (Exception e)
            {
                // The message includes the stack trace. Because the exception is caught here, the
                // outputs below are still set with whatever was added before it was thrown.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Ошибка: {e.Message}\n{e.StackTrace}");
            }

            DA.SetDataTree(0, panelsTree);
            DA.SetDataTree(1, holesTree);
            DA.SetDataTree(2, meshesTree);
            DA.SetData(3, new SupportGoo(support));
        }

        protected override Bitmap Icon => Properties.Resources.Grapes;
    }
}
