using System;

namespace GrasshopperComponents
{
    /// <summary>
    /// Developer flag read once from the CALVINIX_DEVELOPER environment variable ("1" or "true").
    /// Developer-only components and parameters are hidden unless it is set.
    /// </summary>
    public static class ComponentVisibility
    {
        public static bool IsDeveloper { get; } = IsSet(Environment.GetEnvironmentVariable("CALVINIX_DEVELOPER"));

        private static bool IsSet(string value) =>
            value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }
}
