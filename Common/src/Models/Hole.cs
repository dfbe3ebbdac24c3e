/*
 * Builds one hexagonal cell of a panel at a normalized point inside the panel rectangle. The point
 * is mapped through the panel's intervals into a global parameter, which picks the image pixel
 * whose brightness sets the hole radius. The radius gives an outer hexagon of the full cell and an
 * inner hexagon of the hole, and the size decides between a solid mesh, a ring mesh or an empty
 * one.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Common.Models
{
    /// <summary>
    /// Ячейка с отверстием, размер которого зависит от яркости изображения
    /// </summary>
    public class Hole
    {
        /// <summary>
        /// Внешний полигон ячейки (гексагон), спланованный в плоскость панели.
        /// </summary>
        public Polyline OuterGeo { get; }

        /// <summary>
        /// Внутренний полигон ячейки
        /// </summary>
        public Polyline InnerGeo { get; }

        /// <summary>
        /// Сетка ячейки
        /// </summary>
        public Mesh Mesh { get; }

        /// <summary>
        /// Плоскость ячейки 
        /// </summary>
        public Plane Plane { get; }

        // Параметры точки попадания в интервалы
        public Point2d Parameter { get; }

        /// <summary>
        /// Радиус отверстия ячейки
        /// </summary>
        public double Size { get; set; }


        public Hole(Rectangle3d panelBoundary, Point2d localParameter, ParamIntervals intervals, double minCut, double size, double gapBetweenCells, ImageCache image)
        {
            // Rectangle3d.PointAt takes normalized width and height parameters, so localParameter
            // is expected in 0..1 of this panel, and the cell plane keeps the panel's axes.
            var plane = new Plane(panelBoundary.PointAt(localParameter.X, localParameter.Y), panelBoundary.Plane.XAxis, panelBoundary.Plane.YAxis);
            Plane = plane;

            // Maps the panel-local parameter into the whole boundary; for example, with UInterval
            // [0.25, 0.5] a local X of 0.5 gives a global X of 0.375.
            var globalParameter = new Point2d(intervals.UInterval.ParameterAt(localParameter.X), intervals.VInterval.ParameterAt(localParameter.Y));
            Parameter = globalParameter;

            // For example, size 30 gives width 20.
            double width = size * 2.0 / 3.0; // радиус описанной окружности ячейки
            // √3·width is the hexagon's width across flats, so this shrinks the cell to leave half
            // the gap on each side; width 20 with gap 2 gives 1 − 2/34.64 ≈ 0.942.
            double scaleFactor = 1.0 - (2.0 * (gapBetweenCells / 2.0)) / (Math.Sqrt(3) * width);
            // A gap of √3·width or more would make the factor negative, so it is held at zero.
            scaleFactor = Math.Max(0.0, scaleFactor);
            double actualSize;

            if (image != null)
            {
                int imgW = image.Width;
                int imgH = image.Height;
                // For example, imgW 100 and X 0.375 give pixel 38; X 1.0 gives 100, which is
                // capped to 99. Y is taken from 1 − Y because image rows run from the top down.
                int px = Math.Min(imgW - 1, (int)Math.Round(globalParameter.X * imgW));
                int py = Math.Min(imgH - 1, (int)Math.Round((1.0 - globalParameter.Y) * imgH));

                float brightness = image.GetBrightnessAt(px, py);
                // Black pixels (brightness 0) give the largest hole and white pixels (brightness
                // 1) give none.
                actualSize = (1f - brightness) * width * scaleFactor;
            }
            else
            {
                actualSize = width * scaleFactor;
            }

            // Holes smaller than minCut are dropped to zero, which later selects the solid mesh.
            if (actualSize < minCut)
                Size = 0;
            else
                Size = actualSize;

            var circleWidth = new Circle(Plane, width);
            // The inscribed polygon repeats its first corner at the end, so Take(6) below keeps
            // only the six distinct corners.
            var outerHex = Polyline.CreateInscribedPolygon(circleWidth, 6);
            OuterGeo = outerHex;

            // Inner and outer hexagons are built on the same plane, so corner i of one lines up
            // with corner i of the other, which the ring faces rely on.
            var circleActual = new Circle(Plane, Size);
            var innerHex = Polyline.CreateInscribedPolygon(circleActual, 6);
            InnerGeo = innerHex;

            Mesh = new Mesh();
            // With the hole at full width, Mesh stays an empty Mesh.
            if (Size == 0)
                Mesh = ConstructSolidHexMesh(outerHex.Take(6).ToList(), plane.Origin);
            else if (Size == width)
            {
                // под кисть не создавать
            }
            else
                Mesh = ConstructTypicalHexMesh(outerHex.Take(6).ToList(), innerHex.Take(6).ToList());
        }
        /// <summary>
        /// Создаёт кольцевую шестиугольную сетку между внешним и внутренним шестиугольниками.
        /// </summary>
        private Mesh ConstructTypicalHexMesh(List<Point3d> ePoints, List<Point3d> iPoints)
        {
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(ePoints);
            mesh.Vertices.AddVertices(iPoints);
            for (int i = 0; i < 6; i++)
            {
                int next = (i + 1) % 6;
                // Outer corners are vertices 0..5 and inner corners 6..11; for i = 5 the quad is
                // 5, 0, 6, 11, which closes the ring.
                mesh.Faces.AddFace(i, next, next + 6, i + 6);
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }
    
        /// <summary>
        /// Создаёт сплошную шестиугольную мешу из трёх четырёхугольников, сходящихся в центре
        /// </summary>
        private Mesh ConstructSolidHexMesh(List<Point3d> hexPoints, Point3d centerPoint)
        {
            var mesh = new Mesh();
            mesh.Vertices.Add(centerPoint);
            mesh.Vertices.AddVertices(hexPoints);

            for (int i = 1; i <= 6; i += 2)
            {
                // Vertex 0 is the centre and corners are 1..6; i = 1, 3 and 5 give quads
                // (1,2,3,0), (3,4,5,0) and (5,6,1,0), which together cover the hexagon.
                int a = i % 6 + 1;
                int b = a % 6 + 1;
                mesh.Faces.AddFace(i, a, b, 0);
            }
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }
    }
}
