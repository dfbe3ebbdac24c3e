/*
 * Two private methods take a grid and a list of windows; each returns a new Grid with default
 * values without reading its arguments.
 */
using System.Collections.Generic;
using Solar.Models;
using Rhino.Geometry;

namespace Solar.Utilities
{
    internal class EnvelopeCalculator
    {
        private Grid CalculateMinEnvelope(Grid grid, List<Window> windows)
        {
            return new Grid { };
        }

        private Grid CalculateMaxEnvelope(Grid grid, List<Window> windows)
        {
            return new Grid { };
        }
    }
}
