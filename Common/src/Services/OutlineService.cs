/*
 * Turns a set of curves into planar region outlines. Every curve is broken into straight segments,
 * segments that are too short or that repeat are removed, and the rest are flattened to Z = 0 and
 * optionally lengthened at both ends. Curve.CreateBooleanRegions then finds the regions in
 * WorldXY, and all their boundary curves come back as one flat list. On failure the method returns
 * null, sets ok to false and explains why in warningMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Geometry;

namespace Common.Services
{
    public static class OutlineService
    {
        /// <summary>
        /// Angle tolerance for turning curves that are neither lines nor polylines into polylines.
        /// </summary>
        private static readonly double MaxAngleRad = Math.PI / 36; // ≈ 0.087 рад (5 градусов)
        private const bool ENABLE_SEGMENT_DEDUP = true;
        private const double MaxAngleDeg = 5.0;
        /* --------------------------------------------------------------------- */
        /*  БЫСТРАЯ ПАРАЛЛЕЛЬНАЯ ВЕРСИЯ 1.  
            Один проход: (1) разбиваем всё на отрезки → Параллельный дедуп;
            (2) собираем LineCurve‐кривые → Curve.CreateBooleanRegions; 
            (3) Добавляем результаты регионов в итоговый список       */
        /* --------------------------------------------------------------------- */
        public static List<Curve> CreateOutline(
            List<Curve> inputCurves,
            double extendLen,
            double tolerance,
            out bool ok,
            out string warningMessage)
        {
            
            // Set before any work, so each early return reports failure.
            ok = false;
            warningMessage = string.Empty;

            // ----------------------------------------------------------
            // 1.1 Рекурсивный разбор: никакой деформации исходных кривых
            // ----------------------------------------------------------
            var lines = new List<Line>();

            foreach (var c in inputCurves)
                ExplodeToLines(c, lines);

            // Returns null when no input curve produced a segment, for example when all were null
            // or invalid.
            if (lines.Count == 0)
            {
                warningMessage = "После разбиения на сегменты линий не получилось.";
                return null;
            }

            // -----------------------------------------------------------
            // 1.2 Быстрый удаление «почти дубликатов», параллельно
            // -----------------------------------------------------------
            lines = DeduplicateLinesParallel(lines, tolerance);

            // --------------------------------------------------------------
            // 2) Однопроходная постройка LineCurve (2D→3D)
            // --------------------------------------------------------------
            var regionCurves = new List<Curve>(lines.Count);

            foreach (var line in lines)
            {
                // Проецируем оба конца линии на Z = 0:
                var p0 = line.From;
                var p1 = line.To;
                // Flattening happens after the duplicate check, whose keys already ignore Z, so
                // segments that differ only in height have been merged by then.
                p0.Z = 0;
                p1.Z = 0;

                // Если нужно «удлинить» — делаем это вдоль нового направления
                if (extendLen > 0 &&
                    p0.DistanceTo(p1) > Rhino.RhinoMath.ZeroTolerance)
                {
                    // Lengthens both ends along the segment's own direction; (0,0)–(10,0) with
                    // extendLen 1 becomes (−1,0)–(11,0), so segments that stop short of a
                    // neighbour by up to extendLen now cross it.
                    var dir = p1 - p0;
                    if (dir.Unitize())
                    {
                        p0 = p0 - dir * extendLen;
                        p1 = p1 + dir * extendLen;
                    }
                }

                // Создаём LineCurve (3D‐кривая)
                var lineCurve = new LineCurve(new Line(p0, p1));
                regionCurves.Add(lineCurve);
            }

            


            // --------------------------------------------------------------
            // 3) Один вызов Curve.CreateBooleanRegions
            // --------------------------------------------------------------
            var plane = Plane.WorldXY;
            // Passed as CreateBooleanRegions' combine-regions flag, so adjacent regions are
            // merged.
            bool singleSide = true;
            // tolerance совпадает с tol, которая использовалась для дедупа
            var regions = Curve.CreateBooleanRegions(
                regionCurves,
                plane,
                singleSide,
                tolerance
            );

            if (regions == null)
            {
                warningMessage = "Curve.CreateBooleanRegions вернул null.";
                return null;
            }

            var outline = new List<Curve>();
            // Each region can have several boundary curves. They are all added to one list, so the
            // result no longer shows which curve belongs to which region.
            for (int i = 0; i < regions.RegionCount; i++)
            {
                outline.AddRange(regions.RegionCurves(i));
            }

            ok = true;
            return outline;
        }

        // -------------------------------------------------------------------------
        //  Разворачивает Curve c в плоские List<Line>
        //   (LineCurve → сразу, PolylineCurve → по сегментам, прочие → ToPolyline → по сегментам)
        // -------------------------------------------------------------------------
        private static void ExplodeToLines(Curve c, List<Line> acc)
        {
            // Null or invalid curves add nothing and produce no warning.
            if (c == null || !c.IsValid) return;

            switch (c)
            {
                case LineCurve lc:
                    acc.Add(lc.Line);
                    break;

                case PolylineCurve plc:
                    // Each pair of consecutive points becomes a segment; a closed polyline repeats
                    // its first point, so its closing side is included.
                    if (plc.TryGetPolyline(out var segments) && segments.Count >= 2)
                    {
                        for (int i = 0; i < segments.Count - 1; i++)
                            acc.Add(new Line(segments[i], segments[i + 1]));
                    }
                    break;

                default:
                    // Попытка аппроксимировать любую Curve в PolylineCurve:
                    var pln = c.ToPolyline(1.0, MaxAngleRad, 0.0, 0.0);
                    if (pln != null && pln.TryGetPolyline(out var poly))
                    {
                        int cnt = poly.Count;
                        if (cnt >= 2) // хотя бы две точки
                        {
                            for (int i = 0; i < cnt - 1; i++)
                            {
                                var a = poly[i];
                                var b = poly[i + 1];
                                acc.Add(new Line(a, b));
                            }
                            if (poly.IsClosed)
                                acc.Add(new Line(poly.Last, poly.First));
                        }
                    }
                    break;
            }
        }

        // ------------------------------------------------------------------------
        // ------------------------------------------------------------------------
        /// <summary>
        /// Параллельно удаляет вырожденные отрезки и отрезки,
        /// концы которых совпадают с точностью до tol
        /// </summary>
        private static List<Line> DeduplicateLinesParallel(List<Line> lines, double tol)
        {
            // With zero or one line nothing is filtered, so a single zero-length line passes
            // through.
            if (lines == null || lines.Count <= 1) return lines ?? new List<Line>();

            // TryAdd keeps whichever line with a given key is added first. Under Parallel.ForEach
            // that depends on thread order, and the result does not keep the input order.
            var dict = new ConcurrentDictionary<string, Line>();
            // The floor at ZeroTolerance keeps Quantize from dividing by zero when tol is 0.
            double eps = Math.Max(tol, Rhino.RhinoMath.ZeroTolerance);

            Parallel.ForEach(lines, ln =>
            {
                // Segments no longer than eps are discarded as degenerate.
                if (ln.From.DistanceToSquared(ln.To) <= eps * eps) return;
                string key = LineKey(ln, eps);
                dict.TryAdd(key, ln);
            });

            return dict.Values.ToList();
        }

        /// <summary>
        /// Both endpoints are snapped to a grid of size tol and sorted, so a reversed line gets the
        /// same key; with tol 0.01, (0,0)–(1,0) and (1,0)–(0,0) both give "0,0;100,0".
        /// </summary>
        private static string LineKey(Line ln, double tol)
        {
            var qA = Quantize(ln.From, tol);
            var qB = Quantize(ln.To, tol);

            if (LexCompare(qA, qB) > 0)
            {
                var tmp = qA; qA = qB; qB = tmp;
            }
            return $"{qA.Item1},{qA.Item2};{qB.Item1},{qB.Item2}";
        }

        /// <summary>
        /// Only X and Y are used, so points that differ only in Z share a grid cell.
        /// </summary>
        private static (long, long) Quantize(Point3d p, double tol)
        {
            double inv = 1.0 / tol;
            long x = (long)Math.Round(p.X * inv);
            long y = (long)Math.Round(p.Y * inv);
            return (x, y);
        }

        /// <summary>
        /// Orders by X and then by Y, returning −1, 0 or 1.
        /// </summary>
        private static int LexCompare((long, long) u, (long, long) v)
        {
            if (u.Item1 != v.Item1) return u.Item1 < v.Item1 ? -1 : 1;
            if (u.Item2 != v.Item2) return u.Item2 < v.Item2 ? -1 : 1;
            return 0;
        }
    }
}
