/*
 * Data holder pairing an identifier and height with a Rhino mesh and outline.
 */
using Rhino.Geometry;

namespace Core.Models {
    public class Context {
        public string Id { get; set; }
        public Mesh Mesh { get; set; }
        /// <summary>
        /// Null when no outline is set.
        /// </summary>
        public Polyline? Contour { get; set; }
        public double Height { get; set; }
    }
}
