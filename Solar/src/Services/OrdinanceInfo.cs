/*
 * Carries ordinance calculation results as settable values and formats them into a nine-line text
 * block through ToText.
 */
using System;

namespace Solar.Services;

/// <summary>
/// Holds optional ordinance-based information displayed separately from the main info panel.
/// </summary>
public class OrdinanceInfo
{
    public int RequiredMinutes { get; set; }
    public string LatitudeZone { get; set; } = "";
    public string CalculationDate { get; set; } = "";
    public double Declination { get; set; }
    public TimeSpan Sunrise { get; set; }
    public TimeSpan Sunset { get; set; }
    public TimeSpan CalculationStart { get; set; }
    public TimeSpan CalculationEnd { get; set; }
    public double NoonElevation { get; set; }
    public int ExclusionMinutes { get; set; }

    /// <summary>
    /// Declination and noon elevation are rounded to one decimal, and each TimeSpan prints as hours
    /// and minutes with an escaped colon, so seconds are dropped and any whole days in a TimeSpan
    /// do not appear.
    /// </summary>
    public string ToText()
    {
        return $"Zone: {LatitudeZone}\n" +
               $"Required: {RequiredMinutes} min\n" +
               $"Date: {CalculationDate}\n" +
               $"Declination: {Declination:F1}°\n" +
               $"Sunrise: {Sunrise:hh\\:mm}\n" +
               $"Sunset: {Sunset:hh\\:mm}\n" +
               $"Calc window: {CalculationStart:hh\\:mm} - {CalculationEnd:hh\\:mm}\n" +
               $"Exclusion: {ExclusionMinutes} min from sunrise/sunset\n" +
               $"Noon elevation: {NoonElevation:F1}°";
    }
}
