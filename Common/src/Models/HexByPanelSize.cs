using Rhino.Geometry;
using System.Collections.Generic;

namespace Common.Models
{
    public class HexByPanelSize
    {
        /// <summary>
        /// Рёбра по панелям: каждый элемент - список панелей в одной полосе по Y.
        /// </summary>
        public List<List<Panel>> Panels { get; } = new List<List<Panel>>();

        public Support Support { get; }

        public HexByPanelSize(Support support)
        {
            // A null support becomes an empty profile list, so Support is never null.
            Support = support ?? new Support(new List<VerticalProfile>());
        }
    }
}
