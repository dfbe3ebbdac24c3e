using System.Collections.Generic;

namespace Common.Models
{
    /// <summary>
    /// Опорная система: набор вертикальных профилей
    /// </summary>
    public class Support
    {
        public List<VerticalProfile> VerticalProfiles { get; }

        public Support(List<VerticalProfile> verticalProfiles)
        {
            // A null list becomes an empty one, so callers can always read Count.
            VerticalProfiles = verticalProfiles ?? new List<VerticalProfile>();
        }
    }
}
