using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace GrasshopperComponents.Utilities
{
    /// <summary>
    /// Safely extracts typed values from Grasshopper data wrappers.
    /// Handles GH_ObjectWrapper, IGH_Goo.ScriptVariable(), chained wrappers,
    /// and reflection-based Value extraction for third-party types.
    /// </summary>
    internal static class GhObjectExtraction
    {
        /// <summary>
        /// Attempts to extract a value of type <typeparamref name="T"/> from a Grasshopper
        /// wrapper or raw object. Handles common Grasshopper wrapper patterns:
        /// <list type="bullet">
        /// <item><description>Direct <typeparamref name="T"/> reference</description></item>
        /// <item><description>GH_ObjectWrapper (chained wrappers)</description></item>
        /// <item><description>IGH_Goo.ScriptVariable()</description></item>
        /// <item><description>Reflection — accesses the public "Value" property</description></item>
        /// </list>
        /// </summary>
        public static bool TryExtract<T>(object source, out T result) where T : class
        {
            // A null source ends the recursion with false. So does a wrapper or Value property
            // whose inner value is null.
            if (source == null)
            {
                result = null;
                return false;
            }

            // Direct reference
            if (source is T direct)
            {
                // The direct check runs before any unwrapping, so requesting a wrapper type itself
                // returns the wrapper rather than its contents.
                result = direct;
                return true;
            }

            // GH_ObjectWrapper — recursively unwrap (handles chained wrappers)
            if (source is GH_ObjectWrapper wrapper)
                return TryExtract(wrapper.Value, out result);

            // Standard GH_Goo<T> wrappers expose ScriptVariable()
            if (source is IGH_Goo goo)
                return TryExtract(goo.ScriptVariable(), out result);

            // Reflection fallback — some types expose "Value" without GH_Goo
            try
            {
                // Reflection is the last resort for objects that are neither T nor Grasshopper
                // wrappers. It reads a public property named Value and recurses on it. Exceptions
                // such as an ambiguous property match or a throwing getter are swallowed, so
                // extraction just reports false.
                var valueProp = source.GetType().GetProperty("Value");
                if (valueProp != null && TryExtract(valueProp.GetValue(source), out result))
                    return true;
            }
            catch (Exception)
            {
                // Continue to fallback
            }

            result = null;
            return false;
        }
    }
}
