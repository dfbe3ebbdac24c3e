using Common.Models;
using System;
using System.Collections.Generic;

namespace Common.Utilities
{
    public static class PanelIntervalDivider
    {
        /// <summary>
        /// Делит длину на чередующиеся сегменты (Fill/Gap), симметрично относительно центра,
        /// не вылезая края на размер полости, но стараясь, как получится, если размер полости чуть меньше длины
        /// Пример: 321 (Длина),81 (длина детали),1 (длина полости) → (78, 1, 81, 1, 81, 1, 78)
        /// </summary>
        public static List<IntervalSegment> DivideSymmetricallyBySize(double totalLength, double partLength, double gapLength)
        {
            // Если деталь длиннее или равна всей длине, добавляем одну панель
            if (partLength >= totalLength)
            {
                // The whole length becomes a single fill segment, including the case where the
                // length is zero or negative.
                return new List<IntervalSegment>
                {
                    new IntervalSegment(0, totalLength, totalLength, SegmentType.Fill)
                };
            }

            if (totalLength <= 0 || partLength <= 0)
                return new List<IntervalSegment>();

            // 1) Максимально возможное maxParts
            int maxParts = (int)Math.Floor((totalLength - gapLength) / (partLength + gapLength));
            // A gap longer than the total would give a negative count.
            maxParts = Math.Max(maxParts, 0);

            // 2) Вычисляем m (что может стать отрицательным)
            double m = (totalLength - (2.0 * partLength + gapLength)) / (partLength + gapLength);

            // 3) Ограничиваем m в [0..maxParts]
            int midParts = (int)Math.Min(Math.Max(m <= 0 ? 0 : Math.Ceiling(m), 0), maxParts);

            // 4) Вычисляем edge
            double edge = (totalLength - midParts * partLength - (midParts + 1) * gapLength) / 2.0;

            // Если edge отрицательный или длиннее детали, выдаём 1 панель
            if (edge < 0 || edge > partLength)
            {
                return new List<IntervalSegment>
                {
                    new IntervalSegment(0, totalLength, totalLength, SegmentType.Fill)
                };
            }

            // Формируем массив длин: [edge, gap, panel, gap, panel, ..., gap, edge]
            var lengths = new List<double> { edge };
            for (int i = 0; i < midParts; i++)
            {
                lengths.Add(gapLength);
                lengths.Add(partLength);
            }
            // There is always a gap before the final edge, so the list has an odd count and starts
            // and ends with Fill.
            lengths.Add(gapLength);
            lengths.Add(edge);

            // Преобразуем в список IntervalSegment
            var result = new List<IntervalSegment>();
            double current = 0;
            bool fill = true;
            foreach (var len in lengths)
            {
                var type = fill ? SegmentType.Fill : SegmentType.Gap;
                result.Add(new IntervalSegment(current, current + len, totalLength, type));
                current += len;
                // Types alternate starting with Fill, so each segment's type follows from its
                // position in the list.
                fill = !fill;
            }
            return result;
        }

        /// <summary>
        /// Делит длину с первого края и первого сегмента,
        /// если нельзя полностью разместить все сегменты, последний регулируется по длине детали 
        /// </summary>
        public static List<IntervalSegment> DivideFromStartBySize(double totalLength, double partLength, double gapLength)
        {
            var lengths = new List<double>();

            // Проверка валидности размеров
            if (partLength >= totalLength || totalLength <= 0 || partLength <= 0)
            {
                lengths.Add(totalLength);
            }
            else
            {
                // Достаточно ли места для фиксированных сегментов?
                int maxParts = (int)Math.Floor((totalLength + gapLength) / (partLength + gapLength));
                // Count of whole parts that fit with gaps between them, e.g. total 300, part 100,
                // gap 10 gives floor(310/110) = 2, with 90 left.
                maxParts = Math.Max(maxParts, 1);

                // Остаток после полной укладки fixed-сегментов
                double rem = totalLength - (maxParts * partLength + (maxParts - 1) * gapLength);

                // Если остаток существует, но меньше половины панели, перераспределим половинки:
                double half = partLength / 2;
                // A short remainder is not left as a thin last panel; instead the last full panel
                // and the remainder are split into two equal halves with a gap between them.
                if (rem > 0 && rem < half)
                {
                    // For the last panel plus the remainder, less one gap, halved: total 210, part
                    // 100, gap 10 gives rem 0; total 225 gives rem 15 and halves of (100+15-10)/2
                    // = 52.5.
                    double panelHalf = (partLength + rem - gapLength) / 2.0;
                    for (int i = 0; i < maxParts - 1; i++)
                    {
                        if (i > 0) lengths.Add(gapLength);
                        lengths.Add(partLength);
                    }
                    // Only one full part is placed when maxParts is 1, so no gap precedes the
                    // halves.
                    if (maxParts - 1 > 0)
                        lengths.Add(gapLength);
                    lengths.Add(panelHalf);
                    lengths.Add(gapLength);
                    lengths.Add(panelHalf);
                }
                else
                {
                    // Укладываем fixed-сегменты
                    for (int i = 0; i < maxParts; i++)
                    {
                        if (i > 0) lengths.Add(gapLength);
                        lengths.Add(partLength);
                    }

                    // The remainder must also hold a gap; if it is too small for a positive piece
                    // after the gap, no last panel is added.
                    double lastLen = rem - gapLength;
                    if (lastLen > 0)
                    {
                        lengths.Add(gapLength);
                        lengths.Add(lastLen);
                    }
                }
            }

            // Превращаем список длин в интервалы
            var result = new List<IntervalSegment>();
            double current = 0;
            bool fill = true;
            // A non-positive total is replaced by 1 so that Relative stays defined.
            double total = totalLength > 0 ? totalLength : 1.0;
            foreach (var len in lengths)
            {
                var type = fill ? SegmentType.Fill : SegmentType.Gap;
                result.Add(new IntervalSegment(current, current + len, total, type));
                current += len;
                fill = !fill;
            }
            // Удаляем последний Gap-сегмент, если он есть
            if (result.Count > 0 && result[result.Count - 1].Type == SegmentType.Gap)
            {
                result.RemoveAt(result.Count - 1);
            }
            return result;
        }
    }
}
