/*
 * Cuts a brep into horizontal layers of a given height and keeps the solid pieces of each layer in
 * their own list.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace Common.Services
{
    public static class SliceBrepService
    {
        /// <summary>
        /// Проходим по Z, получаем листы с Brep-ями, но не оборачиваем их в SliceMesh, а наполняем свой список Brep.
        /// </summary>
        public static List<List<Brep>> SliceBrepByHeight(Brep inputBrep, double height, double tolerance)
        {
            var bbox = inputBrep.GetBoundingBox(true);
            double minZ = bbox.Min.Z;
            double maxZ = bbox.Max.Z;

            // Builds the cut heights, and the last layer takes the remainder. For minZ 0, maxZ 10
            // and height 3 the loop gives 0, 3, 6 and maxZ is added, giving layers 0–3, 3–6 and
            // 6–10, so the last layer is between one and two heights thick.
            var heightList = new List<double> { minZ };
            double h = minZ;
            while (h + height * 2 <= maxZ)
            {
                h += height;
                heightList.Add(h);
            }

            // A brep shorter than two heights gets a single layer from minZ to maxZ. A brep with
            // no height reaches the else branch, which leaves one height and so produces no
            // layers.
            if (maxZ - h >= height || (heightList.Count == 1 && maxZ > h))
            {
                heightList.Add(maxZ);
            }
            else
            {
                heightList[heightList.Count - 1] = maxZ;
            }

            var result = new List<List<Brep>>();
            
            for (int i = 0; i < heightList.Count - 1; i++)
            {
                double zStart = heightList[i];
                double zEnd = heightList[i + 1];
                var cutBoxBrep = Brep.CreateFromBox(
                    new BoundingBox(
                        new Point3d(bbox.Min.X, bbox.Min.Y, zStart),
                        new Point3d(bbox.Max.X, bbox.Max.Y, zEnd)
                    )
                );
                // Пересечение с box
                var slicedBreps = Brep.CreateBooleanIntersection(inputBrep, cutBoxBrep, tolerance);
                // Empty lists are still added, so result[i] always matches the layer between
                // heights i and i+1, and non-solid pieces are left out.
                var brepsForThisSlice = new List<Brep>();
                if (slicedBreps != null)
                {      
                   foreach (var brep in slicedBreps)
                    {
                        if (brep.IsSolid)
                            brepsForThisSlice.Add(brep);
                    }
                }
                result.Add(brepsForThisSlice);
            }

            return result;
        }
    }
}
