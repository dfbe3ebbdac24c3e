/*
 * An internal class with no members, data or behavior.
 */
using Grasshopper.Kernel.Types;
using Solar.Models;

namespace GrasshopperComponents.Components.Types
{
    class SunGoo
    {
    }
}
