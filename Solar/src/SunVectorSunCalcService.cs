using System;
using System.Collections.Generic;
using System.Linq;
using Solar.Models;
using Solar.Utilities;
using Rhino.Geometry;

/// <summary>
/// Turns one day's sun positions into direction vectors plus interpolated sunrise and sunset times.
/// </summary>
public class SunVectorSunCalcService
{
    /// <summary>
    /// Wraps the vector list with the sampling interval so later code can convert a vector count
    /// back into minutes.
    /// </summary>
    public (SunVectors sunVectors, TimeSpan sunrise, TimeSpan sunset) GenerateSunVectorsObjectAndTimes(double latitude, int month, int day, int intervalMinutes)
    {
        // Call the existing method to generate sun vectors and times
        var (vectors, sunrise, sunset) = GenerateSunVectorsAndTimes(latitude, month, day, intervalMinutes);

        // Create the SunVectors object
        SunVectors sunVectorList = new SunVectors
        {
            Vectors = vectors,
            MinutesPerVector = intervalMinutes
        };

        // Return the results
        return (sunVectorList, sunrise, sunset);
    }

    /// <summary>
    /// Samples the day from 00:00 in steps of intervalMinutes; a zero or negative interval never
    /// ends the loop. Only samples above the horizon become vectors.
    /// </summary>
    public (List<Vector3d> sunVectors, TimeSpan sunrise, TimeSpan sunset) GenerateSunVectorsAndTimes(double latitude, int month, int day, int intervalMinutes)
    {
        List<Vector3d> result = new List<Vector3d>();
        // The year only fills the DateTime; 2000 is a leap year, so 29 February is accepted.
        int year = 2000;  // Arbitrary, the year is not a factor on the position of the sun
        double horizon = 0.0;

        // Variables to track sunrise and sunset times
        double? prevElevation = null;
        double? prevTime = null;
        double? sunriseTime = null;
        double? sunsetTime = null;

        bool isDaytime = false;

        // Example: an interval of 15 gives 96 samples, the last at 23:45, so a sunset after that
        // is never seen.
        for (int minute = 0; minute < 1440; minute += intervalMinutes)
        {
            int hour = minute / 60;
            int min = minute % 60;

            // Call the service to calculate sun position
            double elevation = SunPositionUtils.SolarElevationSimple(new DateTime(year, month, day, hour, min, 0), latitude, out double azimuth);

            // Calculate time in fractional hours for this measurement
            double timeInHours = hour + (min / 60.0);

            // Detect sunrise - transition from below horizon to above horizon
            if (!isDaytime && elevation > horizon && prevElevation.HasValue && prevElevation.Value <= horizon)
            {
                // Interpolate the exact time of sunrise
                double fraction = (horizon - prevElevation.Value) / (elevation - prevElevation.Value);
                // Linear interpolation between samples. Example: elevations of -1 at 6.0 h and 3
                // at 6.25 h give a fraction of 0.25 and a sunrise at 6.0625 h.
                sunriseTime = prevTime.Value + (timeInHours - prevTime.Value) * fraction;
            }

            // Detect sunset - transition from above horizon to below horizon
            if (isDaytime && elevation <= horizon && prevElevation.HasValue && prevElevation.Value > horizon)
            {
                // Interpolate the exact time of sunset
                double fraction = (horizon - prevElevation.Value) / (elevation - prevElevation.Value);
                // The fraction stays between 0 and 1 because the previous sample was above the
                // horizon and this one is not.
                sunsetTime = prevTime.Value + (timeInHours - prevTime.Value) * fraction;
            }

            // Sunrise and sunset are tested before isDaytime changes, since both tests need the
            // previous state.
            if (elevation > horizon)
            {
                // The sun is above the horizon, so we're in daytime
                isDaytime = true;

                // The vector conversion takes a zenith angle, so the elevation is turned into its
                // complement here.
                var zenith = 90.0 - elevation;
                // Convert sun angles to a vector and add it to the result list
                Vector3d sunVector = SunPositionUtils.AzimuthZenithToVector(azimuth, zenith);
                result.Add(sunVector);
            }
            else
            {
                // The sun is below the horizon, indicating nighttime
                isDaytime = false;
            }

            // Store current values for next iteration's crossing detection
            prevElevation = elevation;
            prevTime = timeInHours;
        }

        // Handle cases where sunrise/sunset wasn't detected 
        if (!sunriseTime.HasValue)
        {
            // Polar night, midnight sun or a sun already up at midnight all end here with fixed
            // times, not real ones.
            sunriseTime = 6.0; // Default fallback if sunrise not detected
        }

        if (!sunsetTime.HasValue)
        {
            sunsetTime = 18.0; // Default fallback if sunset not detected
        }
        // Return the result
        return (result, TimeSpan.FromHours(sunriseTime.Value), TimeSpan.FromHours(sunsetTime.Value));
    }
}
