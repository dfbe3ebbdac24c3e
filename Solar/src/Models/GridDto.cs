/*
 * Flat data shape for JSON: a grid is a list of cells, each with two integer index pairs, an id, a
 * point split into X, Y and Z, and a height.
 */
using System.Collections.Generic;

namespace Solar.Models
{
    public sealed class GridDto
    {
        /// <summary>
        /// Starts as an empty list, so JSON without a Cells property yields a grid with no cells.
        /// </summary>
        public List<CellDto> Cells { get; set; } = new();
    }

    public sealed class CellDto
    {
        public int GI { get; set; }          // Global.I
        public int GJ { get; set; }          // Global.J
        public int LI { get; set; }          // Local.I
        public int LJ { get; set; }          // Local.J
        public string Id { get; set; } = ""; // Optional
        public double X { get; set; }        // Context points
        public double Y { get; set; }
        public double Z { get; set; }
        public double Height { get; set; } // Target point 
    }

}
