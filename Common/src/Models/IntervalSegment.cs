/*
 * Stores an interval both in absolute units and as a fraction of the total length, tagged fill or
 * gap.
 */
using System;

namespace Common.Models
{
    public class IntervalSegment
    {
        public Rhino.Geometry.Interval Absolute { get; }
        public Rhino.Geometry.Interval Relative { get; }
        public SegmentType Type { get; }

        public IntervalSegment(double start, double end, double total, SegmentType type)
        {
            Absolute = new Rhino.Geometry.Interval(start, end);
            // For example, 78..79 of 321 gives about 0.243..0.246; a total of zero or less gives
            // [0, 0].
            Relative = total > 0 ? new Rhino.Geometry.Interval(start / total, end / total) : new Rhino.Geometry.Interval(0, 0);
            Type = type;
        }
    }
}
