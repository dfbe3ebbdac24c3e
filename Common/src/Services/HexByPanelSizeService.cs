using Common.Models;
using Common.Utilities;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// Builds the panel grid on a rectangle together with the vertical support profiles placed in
    /// the X gaps.
    /// </summary>
    public static class HexByPanelSizeService
    {
        /// <summary>
        /// Берёт прямоугольную границу и размеры панели, режет по 2D-сетке,
        /// создаёт панели и вертикальные профили опор посередине каждого зазора по X.
        /// </summary>
        public static HexByPanelSize CreateHexByPanelSize(
            Rectangle3d boundary,
            double panelWidth, double panelHeight,
            double horizontalStep, double minCut,
            double gap, double offset, double gapBetweenCells,
            ImageCache image)
        {
            //Защита от нулей
            if (panelWidth <= 0 || panelHeight <= 0)
            {
                throw new ArgumentException("Размеры панели должны быть положительными");
            }

            // Сдвигаем так, чтобы Corner(0) оказался в начале координат
            boundary.RecenterPlane(boundary.Corner(0));
            Plane parentPlane = boundary.Plane;

            // Готовим трансформацию из WorldXY в plane 
            // Все панели создаём в XY-плоскости, потом применяем эту трансформацию
            var worldToParent = Transform.PlaneToPlane(Plane.WorldXY, parentPlane);



            // Нарезаем размеры панели на сегменты по границе и получаем заранее отфильтрованные
            // горизонтальные и вертикальные куски, которые действительно нужно «заполнять»
            var hSegsAll = PanelIntervalDivider.DivideSymmetricallyBySize(boundary.Width, panelWidth, gap);
            var vSegsAll = PanelIntervalDivider.DivideFromStartBySize(boundary.Height, panelHeight, gap);

            var hFillSegs = hSegsAll.Where(s => s.Type == SegmentType.Fill).ToList();
            var vFillSegs = vSegsAll.Where(s => s.Type == SegmentType.Fill).ToList();

            int cols = hFillSegs.Count;
            int rows = vFillSegs.Count;

            // Создаём двумерный массив для результата, но не List Of List,
            // чтобы можно было безопасно присваивать [iY][iX] из Parallel.For.
            var panelsArray = new Panel[rows][];

            // Параллельно по строкам 
            Parallel.For(0, rows, iY =>
            {
                // На каждую строку создаём свой массив длины cols
                var rowArray = new Panel[cols];

                var yInt = vFillSegs[iY];

                for (int iX = 0; iX < cols; iX++)
                {
                    var xInt = hFillSegs[iX];

                    // Абсолютный и относительный интервал X:
                    var absX = xInt.Absolute;
                    var absY = yInt.Absolute;
                    var relX = xInt.Relative;
                    var relY = yInt.Relative;

                    var panelRect = new Rectangle3d(Plane.WorldXY, absX, absY);
                    // The relative intervals place each panel within the whole boundary, so holes
                    // sample the image over the full surface rather than per panel.
                    var intervals = new ParamIntervals(relX, relY);

                    // Создаём панель в локальной 2D-плоскости
                    var panel = new Panel(panelRect, intervals, horizontalStep, minCut, offset, gapBetweenCells, image);

                    // Перемещаем панель в итоговую плоскость boundary.Plane
                    panel.Transform(worldToParent);

                    // Записываем в свой слот
                    rowArray[iX] = panel;
                }

                // Готовую строку в общий массив
                panelsArray[iY] = rowArray;
            });

            // После Parallel.For у нас есть панели, теперь собираем их в список строк
            List<List<Panel>> guidePanels = panelsArray.Select(row => row.ToList()).ToList();

            var gapSegs = hSegsAll.Where(s => s.Type == SegmentType.Gap).ToList();

            // Середины пробелов
            var supportXs = gapSegs.Select(s => s.Relative.Mid).ToList();

            // Создаём профили поддержек: по одному на середину каждого пробела
            var profiles = new List<VerticalProfile>();
            foreach (var t in supportXs)
            {
                var midPt = boundary.PointAt(t, 0);
                // The profile plane uses the panel X axis and the downward normal, and each
                // profile runs the full boundary height.
                var plane = new Plane(midPt, parentPlane.XAxis, -parentPlane.ZAxis);
                var profile = new VerticalProfile(plane, boundary.Height);
                profiles.Add(profile);
            }

            var result = new HexByPanelSize(new Support(profiles));
            result.Panels.AddRange(guidePanels);

            return result;
        }



    }
}
