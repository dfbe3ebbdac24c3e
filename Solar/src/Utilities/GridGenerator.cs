/*
 * Private GenerateGrid takes a plot outline, cell size and height, and returns a default Grid.
 */
using Solar.Models;
using Rhino.Geometry;

namespace Solar.Utilities
{
    internal class GridGenerator
    {
        private Grid GenerateGrid(Polyline plot, double cellsize, double maxHeight)
        {
            return new Grid { };
        }
    }
}
