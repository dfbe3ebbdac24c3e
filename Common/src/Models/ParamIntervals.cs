using Rhino.Geometry;

namespace Common.Models
{
    /// <summary>
    /// Положение панели внутри всей границы в нормализованных параметрах (0..1),
    /// чтобы ячейки брали изображение по всей поверхности, а не по одной панели
    /// </summary>
    public class ParamIntervals
    {
        public Interval UInterval { get; }
        public Interval VInterval { get; }

        public ParamIntervals(Interval u, Interval v)
        {
            UInterval = u;
            VInterval = v;
        }
    }
}
