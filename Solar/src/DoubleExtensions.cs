namespace Solar;

/// <summary>
/// double.IsFinite for net48, where the framework does not have it (seen by every Solar namespace).
/// </summary>
internal static class DoubleExtensions
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }
}
