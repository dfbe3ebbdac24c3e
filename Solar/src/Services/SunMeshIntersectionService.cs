using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Solar.Models;

namespace Solar.Services
{
    /// <summary>
    /// Provides services for calculating intersections between grid cells and collections of meshes.
    /// </summary>
    public class SunMeshIntersectionService
    {
        /// <summary>
        /// Gets the lowest intersection for each cell in a list with any mesh in a list
        /// </summary>
        /// <param name="meshes">List of meshes to test for intersections</param>
        /// <param name="cells">List of cell to validate</param>
        /// <param name="points">Cell points, paired with the cells by index</param>
        /// <param name="heightLimit">Maximum allowed intersection height</param>
        /// <returns>List of cells with the most restricting height</returns>
        public List<Cell> GetLowestIntersectionHeights(List<Mesh> meshes, List<Cell> cells, List<Point3d> points, double heightLimit = 1000000)
        {
            // Pre-allocate list for performance
            List<Cell> intersectingCells = new List<Cell>(cells.Count);

            // Performance optimization: pre-calculate this vector once
            Vector3d upDirection = Vector3d.ZAxis;

            // For each cell...
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                // Create a ray from the cell point going up
                Ray3d upRay = new Ray3d(points[i], upDirection);

                // Starting from the cell's existing height, capped at heightLimit, means the result
                // is never higher than either, so the height only goes down across calls.
                double lowestT = Math.Min(cell.Height, heightLimit);

                // For each mesh, compute intersection and keep lowest
                foreach (var mesh in meshes)
                {
                    // RayMeshIntersection returns the parameter along the ray (upDirection is unit length,
                    // so parameter IS the distance) or -1 if no intersection
                    double meshIntersection = Intersection.MeshRay(mesh, upRay);

                    // Keep the intersection if it is below the current lowest height
                    if (meshIntersection > 0 && double.IsFinite(meshIntersection) && meshIntersection < lowestT)
                    {
                        // Hits at or below zero, and infinite values, are ignored, so a mesh
                        // touching the cell point does not drop its height to zero.
                        lowestT = meshIntersection;
                    }
                }

                // Returns new Cell objects so the input list keeps its values; the points stay
                // with the caller, in the same order.
                Cell intersectedCell = new Cell
                {
                    Index = cell.Index,
                    Height = lowestT
                };

                intersectingCells.Add(intersectedCell);
            }
            return intersectingCells;
        }
    }
}
