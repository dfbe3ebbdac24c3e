using Core.Utilities;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    /// <summary>
    /// Вертикальный профиль опоры: сечение в плоскости XY профиля, протянутое вдоль её оси Z на высоту Height
    /// </summary>
    public class VerticalProfile
    {
        /// <summary>
        /// Плоскость профиля: начало внизу, ось Z вдоль профиля
        /// </summary>
        public Plane Plane { get; }

        public double Height { get; }

        /// <summary>
        /// Сечение, нарисованное в мировой XY вокруг начала координат; null, пока не задано
        /// </summary>
        public Curve Section { get; }

        /// <summary>
        /// Толщина стенки: сечение - это средняя линия стенки
        /// </summary>
        public double Thickness { get; }

        public VerticalProfile(Plane plane, double height) : this(plane, height, null, 0) { }

        public VerticalProfile(Plane plane, double height, Curve section, double thickness)
        {
            Plane = plane;
            Height = height;
            Section = section;
            Thickness = thickness;
        }

        /// <summary>
        /// Сетка профиля: сечение на плоскости профиля, протянутое на высоту Height.
        /// The section is the centre line of the wall: a positive Thickness gives a wall of that
        /// thickness around it (a tube for a closed section); without a thickness a closed section
        /// is extruded solid and an open one throws, as does a missing section. angleTolerance is
        /// in degrees and only approximates a curved section.
        /// </summary>
        public Mesh GetMesh(double angleTolerance)
        {
            if (Section == null)
                throw new InvalidOperationException("The profile has no section.");

            if (!Section.TryGetPolyline(out Polyline polyline))
            {
                var approximation = Section.ToPolyline(0.01, RhinoMath.ToRadians(angleTolerance), 0.0, 0.0);
                if (approximation == null || !approximation.TryGetPolyline(out polyline))
                    throw new InvalidOperationException("The section cannot be converted to a polyline.");
            }

            // The section's world X and Y become the profile plane's X and Y; Z is dropped.
            var points = new List<Point2d>();
            // Repeated points are skipped, since a zero-length segment has no normal.
            foreach (var p in polyline)
            {
                var point = new Point2d(p.X, p.Y);
                if (points.Count == 0 || points[points.Count - 1].DistanceTo(point) > RhinoMath.SqrtEpsilon)
                    points.Add(point);
            }
            bool closed = points.Count > 3 && points[0].DistanceTo(points[points.Count - 1]) <= RhinoMath.SqrtEpsilon;
            if (closed)
                points.RemoveAt(points.Count - 1);
            if (points.Count < (closed ? 3 : 2))
                throw new InvalidOperationException("The section is degenerate.");

            Mesh mesh;
            if (Thickness > 0)
                mesh = ExtrudeWall(Offset(points, closed, Thickness / 2.0), Offset(points, closed, -Thickness / 2.0), closed, Height);
            else if (closed)
            {
                var contour = new Polyline(points.Select(p => new Point3d(p.X, p.Y, 0)));
                contour.Add(contour.First);
                mesh = MeshHelpers.ExtrudePolyline(contour, Height);
            }
            else
                throw new InvalidOperationException("An open section needs a positive thickness.");

            // The mesh is built around world XY and then placed on the profile plane.
            return Panel.TransformMesh(mesh, Rhino.Geometry.Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, Plane));
        }

        /// <summary>
        /// Mitred offset of the points to their left by distance (to the right when negative).
        /// </summary>
        private static List<Point2d> Offset(List<Point2d> points, bool closed, double distance)
        {
            int n = points.Count;
            var result = new List<Point2d>(n);
            for (int i = 0; i < n; i++)
            {
                // An open end has one segment, so its offset is square to that segment.
                var before = closed || i > 0 ? LeftNormal(points[(i - 1 + n) % n], points[i]) : LeftNormal(points[i], points[i + 1]);
                var after = closed || i < n - 1 ? LeftNormal(points[i], points[(i + 1) % n]) : before;
                // (before + after) / (1 + cos of the turn) keeps both offset segments at the
                // distance; a full reversal falls back to the first normal.
                double mx = before.X + after.X, my = before.Y + after.Y;
                double dot = mx * before.X + my * before.Y;
                if (dot <= 1e-9) { mx = before.X; my = before.Y; dot = 1; }
                result.Add(new Point2d(points[i].X + mx * distance / dot, points[i].Y + my * distance / dot));
            }
            return result;
        }

        private static Vector2d LeftNormal(Point2d a, Point2d b)
        {
            double length = a.DistanceTo(b);
            return new Vector2d(-(b.Y - a.Y) / length, (b.X - a.X) / length);
        }

        /// <summary>
        /// Closed quad mesh of the wall between the left and right offsets, run from z = 0 to height.
        /// </summary>
        private static Mesh ExtrudeWall(List<Point2d> left, List<Point2d> right, bool closed, double height)
        {
            int n = left.Count;
            var mesh = new Mesh();
            // Vertices: left bottom 0..n-1, right bottom n.., left top 2n.., right top 3n..
            foreach (var z in new[] { 0.0, height })
            {
                foreach (var p in left) mesh.Vertices.Add(new Point3d(p.X, p.Y, z));
                foreach (var p in right) mesh.Vertices.Add(new Point3d(p.X, p.Y, z));
            }

            for (int i = 0; i < (closed ? n : n - 1); i++)
            {
                int j = (i + 1) % n;
                mesh.Faces.AddFace(j, i, 2 * n + i, 2 * n + j);                 // left side
                mesh.Faces.AddFace(n + i, n + j, 3 * n + j, 3 * n + i);         // right side
                mesh.Faces.AddFace(i, j, n + j, n + i);                         // bottom
                mesh.Faces.AddFace(2 * n + i, 3 * n + i, 3 * n + j, 2 * n + j); // top
            }
            if (!closed)
            {
                mesh.Faces.AddFace(0, n, 3 * n, 2 * n);
                mesh.Faces.AddFace(2 * n - 1, n - 1, 3 * n - 1, 4 * n - 1);
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }
    }
}
