/*
 * Two private static methods take sun vectors or a plot outline along with a window, and each
 * returns a new default Window.
 */
using Solar.Models;
using Rhino.Geometry;


namespace Solar.Utilities
{
    internal static class SunVectorsFilter
    {
        private static Window FilterByWindow(SunVectors sunVectors, Window window)
        {
            return new Window { };
        }
        private static Window FilterByPlot(Polyline plot, Window window)
        {
            return new Window { };
        }
    }
}
