/*
 * Builds closed region outlines in the world XY plane from mixed geometry inputs. Each input is
 * first expanded into curves: curves are duplicated, hatches give their outer boundary loops, and
 * block instances are opened recursively with their transforms composed. Other geometry types are
 * dropped. The collected curves are projected onto WorldXY and passed with the overshoot and
 * document tolerance to OutlineService.CreateOutline. Warnings gathered along the way are shown
 * once each, and the recursion shares one set of block definition ids to catch reference cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GrasshopperComponents.Properties;
using Common.Services;

namespace GrasshopperComponents.Components.Utils
{
    public class OutlineFromSegmentsComponent : RalriTo
    {
        public OutlineFromSegmentsComponent()
            : base("Outline From Geometry", "OutlineFrGeo",
                   "Builds region outlines in XY from any geometry: Curve, Hatch, Block (recursive), ignoring others.",
                   "FabrikamTest", "Utils")
        { }

        public override Guid ComponentGuid => new Guid("301D5D21-A6F9-4AF4-BF20-A3379A9CB9CB");
        protected override GH_Exposure DefaultExposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Resources.OutlineIcon;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter("Geometry", "G", "Curves/hatches/blocks (XY plane).", GH_ParamAccess.list);
            // Overshoot defaults to 1.0 when nothing is connected.
            p.AddNumberParameter("Overshoot", "os", "Extension length for each segment on both sides.", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter("Regions", "R", "Region curves (after BooleanRegions).", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            var inputs = new List<IGH_Goo>();
            if (!da.GetDataList(0, inputs) || inputs.Count == 0)
            {
                // The runtime messages in this class are written in Russian. This one reports that
                // no input geometry was given.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Нет входной геометрии.");
                return;
            }

            double os = 0.0;
            da.GetData(1, ref os);
            // A negative overshoot is clamped rather than rejected, e.g. -2 becomes 0.
            if (os < 0) 
                os = 0.0;

            // The active document is required, because block definitions are looked up in it and
            // the tolerance is read from it.
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "RhinoDoc.ActiveDoc недоступен.");
                return;
            }

            double tol = DocumentTolerance(doc);

            var warnings = new List<string>();
            var res = new List<Curve>();

            // Holds the ids of the block definitions on the current recursion path, which lets
            // ExpandGeometryBase detect a block that contains itself.
            var visitingDefs = new HashSet<Guid>();

            foreach (var raw in inputs)
            {
                // Conversion is attempted in a fixed order: general geometry first, then instance
                // references, curves and hatches as fallbacks for goo that GH_Convert could not
                // turn into geometry.
                var gb = GH_Convert.ToGeometryBase(raw);
                if (gb != null)
                {
                    ExpandGeometryBase(gb, Transform.Identity, doc, res, warnings, visitingDefs);
                    continue;
                }

                if (raw is GH_InstanceReference iref && iref.Value != null)
                {
                    ExpandGeometryBase(iref.Value, Transform.Identity, doc, res, warnings, visitingDefs);
                    continue;
                }

                if (raw is GH_Curve ghc && ghc.Value != null)
                {
                    res.Add(ghc.Value.DuplicateCurve());
                    continue;
                }

                if (raw is GH_Hatch ghhatch && ghhatch.Value != null)
                {
                    ExpandHatch(ghhatch.Value, Transform.Identity, res);
                    continue;
                }

                // An unsupported item gets a Blank-level message and is skipped, so one bad input
                // does not stop the rest.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Пропущен неподдерживаемый тип: {raw?.TypeName ?? "null"}");
            }

            if (res.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "После раскрытия не найдено ни одной кривой/контура штриховки.");
                return;
            }

            var flatInputs = new List<Curve>(res.Count);
            
            foreach (var curve in res)
            {
                // A copy of each curve is projected flat onto WorldXY. Projections that are null
                // or invalid are dropped without a message.
                var flat = Curve.ProjectToPlane(curve.DuplicateCurve(), Plane.WorldXY);
                if (flat != null && flat.IsValid) 
                    flatInputs.Add(flat);
            }

            // This can happen even when curves were collected, if every projection failed.
            if (flatInputs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "После проекции в WorldXY не осталось валидных кривых.");
                return;
            }

            // Вызываем сервис для создания контуров
            var outlines = OutlineService.CreateOutline(flatInputs, os, tol, out var success, out var errorMessage);
            
            // When the service fails, its own message is shown if it gave one; otherwise a generic
            // "could not build outlines" text is used.
            if (!success || outlines == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage ?? "Не удалось построить контуры.");
                return;
            }

            // A message returned alongside a successful result is kept as a warning instead of
            // being treated as a failure.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                warnings.Add(errorMessage);
            }

            // Distinct collapses repeats. For example, a missing block referenced three times
            // produces a single line.
            if (warnings.Count > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, string.Join(Environment.NewLine, warnings.Distinct()));

            da.SetDataList(0, outlines);
        }

        private static double DocumentTolerance(RhinoDoc doc)
        {
            // Falls back to 0.01 when there is no document or when the model tolerance is not
            // above RhinoMath.ZeroTolerance.
            var tol = doc?.ModelAbsoluteTolerance ?? 0.01;
            return tol > RhinoMath.ZeroTolerance ? tol : 0.01;
        }

        // --- helpers ---
        private static void ExpandHatch(Hatch hatch, Transform xf, List<Curve> outCurves)
        {
            // Passing true to Get3dCurves asks for the hatch's outer boundary loops, so inner hole
            // loops are not added.
            var loops = hatch.Get3dCurves(true);
            if (loops == null) 
                return;
                
            foreach (var lc in loops)
            {
                if (lc == null) 
                    continue;
                    
                var dup = lc.DuplicateCurve();
                // The transform is applied only to the duplicate, and skipping it for the identity
                // avoids needless work at the top level.
                if (!xf.IsIdentity) 
                    dup.Transform(xf);
                    
                outCurves.Add(dup);
            }
        }

        /// <summary>
        /// Turns one geometry object into curves appended to outCurves, with accXf holding the
        /// transform accumulated through any enclosing block instances. Curves and hatches are
        /// added directly, while block instances recurse into their definition's objects. Any other
        /// type adds nothing.
        /// </summary>
        private static void ExpandGeometryBase(
            GeometryBase g,
            Transform accXf,
            RhinoDoc doc,
            List<Curve> outCurves,
            List<string> warnings,
            HashSet<Guid> visitingDefs)
        {
            // Null or invalid geometry is ignored without a warning.
            if (g == null || !g.IsValid) return;

            if (g is Curve c)
            {
                var dup = c.DuplicateCurve();
                if (!accXf.IsIdentity) dup.Transform(accXf);
                outCurves.Add(dup);
                return;
            }

            if (g is Hatch h)
            {
                ExpandHatch(h, accXf, outCurves);
                return;
            }

            if (g is InstanceReferenceGeometry iref)
            {
                // Block instances can only be resolved through the document's definition table,
                // which is why SolveInstance requires an active document.
                var idef = doc.InstanceDefinitions.FindId(iref.ParentIdefId);
                if (idef == null)
                {
                    warnings?.Add($"Не найдено определение блока (Id={iref.ParentIdefId}). Пропущено.");
                    return;
                }

                // Add returns false when this definition is already on the current path, as when
                // block A contains B and B contains A. Recursing further would never end.
                if (!visitingDefs.Add(iref.ParentIdefId))
                {
                    warnings?.Add($"Обнаружен цикл ссылок в блоках (Id={iref.ParentIdefId}). Пропуск.");
                    return;
                }

                try
                {
                    // The instance's own transform is applied first, then the enclosing ones. For
                    // example, a child block translated by (10,0,0) inside a parent translated by
                    // (0,5,0) moves its curves by (10,5,0) in total.
                    var totalXf = accXf * iref.Xform;

                    var objs = idef.GetObjects() ?? Array.Empty<RhinoObject>();
                    foreach (var obj in objs)
                    {
                        var child = obj?.Geometry;
                        // Child objects with null or invalid geometry are skipped before the
                        // recursive call.
                        if (child == null || !child.IsValid) continue;
                        ExpandGeometryBase(child, totalXf, doc, outCurves, warnings, visitingDefs);
                    }
                }
                finally
                {
                    // The id is removed in finally, so a definition used again in a sibling
                    // branch, not nested inside itself, is not mistaken for a cycle.
                    visitingDefs.Remove(iref.ParentIdefId);
                }

                return;
            }
        }
    }
}
