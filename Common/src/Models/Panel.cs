using Core.Utilities;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    /// <summary>
    /// Панель: прямоугольник, заполненный гексагональными ячейками (Hole) с отступом от края
    /// </summary>
    public class Panel
    {
        /// <summary>
        /// Замкнутый контур панели
        /// </summary>
        public Polyline Boundary { get; }

        /// <summary>
        /// Внутренние гексагоны отверстий; ячейки без отверстия сюда не попадают
        /// </summary>
        public List<Polyline> Holes { get; } = new List<Polyline>();

        /// <summary>
        /// Общая сетка всех ячеек панели
        /// </summary>
        public Mesh Mesh { get; private set; }

        /// <summary>
        /// The panel keeps no shared state, so panels can be built in parallel.
        /// </summary>
        public Panel(Rectangle3d rect, ParamIntervals intervals, double horizontalStep, double minCut, double offset, double gapBetweenCells, ImageCache image)
        {
            Boundary = new Polyline(5) { rect.PointAt(0, 0), rect.PointAt(1, 0), rect.PointAt(1, 1), rect.PointAt(0, 1), rect.PointAt(0, 0) };

            var meshes = new List<Mesh>();
            foreach (var parameter in CellParameters(rect.Width, rect.Height, horizontalStep, offset))
            {
                // The full rectangle is passed, not the inset one, because the intervals describe
                // the full rectangle within the whole boundary.
                var hole = new Hole(rect, parameter, intervals, minCut, horizontalStep, gapBetweenCells, image);
                meshes.Add(hole.Mesh);
                // A zero size means the cell is solid and its inner hexagon is only a point.
                if (hole.Size > 0)
                    Holes.Add(hole.InnerGeo);
            }
            Mesh = MeshHelpers.JoinMeshes(meshes) ?? new Mesh();
        }

        /// <summary>
        /// Переносит контур, отверстия и сетку панели
        /// </summary>
        public void Transform(Transform xform)
        {
            Boundary.Transform(xform);
            foreach (var hole in Holes)
                hole.Transform(xform);
            Mesh = TransformMesh(Mesh, xform);
        }

        /// <summary>
        /// Mesh.Transform is not part of the host API available here, so the mesh is rebuilt from
        /// its vertices, transformed as a polyline, and its faces.
        /// </summary>
        internal static Mesh TransformMesh(Mesh mesh, Transform xform)
        {
            var vertices = new Polyline(mesh.Vertices.Count);
            for (int i = 0; i < mesh.Vertices.Count; i++)
                vertices.Add(Point3d.FromPoint3f(mesh.Vertices[i]));
            vertices.Transform(xform);

            var result = new Mesh();
            result.Vertices.AddVertices(vertices);
            for (int i = 0; i < mesh.Faces.Count; i++)
                result.Faces.AddFace(mesh.Faces[i]);
            result.Normals.ComputeNormals();
            return result;
        }

        /// <summary>
        /// Центры ячеек в нормализованных параметрах прямоугольника панели
        /// </summary>
        private static List<Point2d> CellParameters(double width, double height, double step, double offset)
        {
            var centres = new List<Point2d>();
            // Hole uses two thirds of the step as the circumradius of its flat-topped outer
            // hexagon. Such hexagons tile edge to edge with columns one step (1.5 radii) apart,
            // cells in a column two apothems apart and odd columns shifted by one apothem; the
            // neighbour distance is then sqrt(3) radii, which Hole's gap formula assumes.
            double radius = step * 2.0 / 3.0;
            double apothem = Math.Sqrt(3) / 2.0 * radius;
            double w = Math.Abs(width), h = Math.Abs(height);
            if (!(radius > 0) || w == 0 || h == 0)
                return centres;

            // Whole outer hexagons must fit inside the rectangle inset by offset.
            double eps = 1e-9 * step;
            double x0 = offset + radius, x1 = w - offset - radius;
            double y0 = offset + apothem, y1 = h - offset - apothem;
            for (int c = 0; x0 + c * step <= x1 + eps; c++)
                for (int r = 0; y0 + (c % 2 + 2 * r) * apothem <= y1 + eps; r++)
                    centres.Add(new Point2d(x0 + c * step, y0 + (c % 2 + 2 * r) * apothem));
            if (centres.Count == 0)
                return centres;

            // The pattern is centred so that opposite margins are equal.
            double dx = (w - centres.Min(p => p.X) - centres.Max(p => p.X)) / 2.0;
            double dy = (h - centres.Min(p => p.Y) - centres.Max(p => p.Y)) / 2.0;
            return centres.Select(p => new Point2d((p.X + dx) / w, (p.Y + dy) / h)).ToList();
        }
    }
}
