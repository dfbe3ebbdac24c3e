/*
 * Samples the sun's position over one day of a leap year at a fixed step, keeps direction vectors
 * only for samples above the horizon, and estimates sunrise and sunset by linear interpolation at
 * the horizon crossings. GenerateSunVectorsAndTimes does all the sampling. The two wrapper methods
 * pack its vector list into a SunVectors tagged with the step, and GenerateSunVectorsWithInfo also
 * adds a declination and noon-elevation estimate for display.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services
{
    /// <summary>
    /// Carries the per-date summary built by GenerateSunVectorsWithInfo; ToText prints only the
    /// date, sunrise, sunset and noon elevation, with times as hh:mm and elevation to one decimal.
    /// </summary>
    public class SunCalcInfo
    {
        public int Month { get; set; }
        public int Day { get; set; }
        public double Latitude { get; set; }
        public double Declination { get; set; }
        public TimeSpan Sunrise { get; set; }
        public TimeSpan Sunset { get; set; }
        public double NoonElevation { get; set; }
        public string ToText()
        {
            return $"Date: {Month:00}/{Day:00}\n" +
                   $"Sunrise: {Sunrise:hh\\:mm}\n" +
                   $"Sunset: {Sunset:hh\\:mm}\n" +
                   $"Noon elevation: {NoonElevation:F1}°";
        }
    }

    public class SunVectorSunCalcService
    {
        public (SunVectors, SunCalcInfo) GenerateSunVectorsWithInfo(double latitude, int month, int day, int intervalMinutes)
        {
            var (vectors, sunrise, sunset) = GenerateSunVectorsAndTimes(latitude, month, day, intervalMinutes);
            var sunVectors = new SunVectors { Vectors = vectors, MinutesPerVector = intervalMinutes };
            // Year 2000 is a leap year, so February 29 is accepted; an impossible month or day
            // makes the DateTime constructor throw.
            int year = 2000;
            var date = new DateTime(year, month, day);
            int n = date.DayOfYear;
            // Approximate declination from the day of year: March 21 is day 81 in 2000, which
            // gives sin(0) and 0°, and day 172 gives about +23.45°.
            double decl = 23.45 * Math.Sin(2 * Math.PI * (n - 81) / 365.0);
            // Latitude 55° with declination 0° gives a noon elevation of 35°.
            double noonElevation = 90.0 - Math.Abs(latitude - decl);

            var info = new SunCalcInfo
            {
                Month = month,
                Day = day,
                Latitude = latitude,
                Declination = decl,
                Sunrise = sunrise,
                Sunset = sunset,
                NoonElevation = noonElevation
            };
            return (sunVectors, info);
        }

        public (SunVectors, TimeSpan, TimeSpan) GenerateSunVectorsObjectAndTimes(double latitude, int month, int day, int intervalMinutes)
        {
            var (vectors, sunrise, sunset) = GenerateSunVectorsAndTimes(latitude, month, day, intervalMinutes);
            var sunVectors = new SunVectors { Vectors = vectors, MinutesPerVector = intervalMinutes };
            return (sunVectors, sunrise, sunset);
        }

        public (List<Vector3d>, TimeSpan, TimeSpan) GenerateSunVectorsAndTimes(double latitude, int month, int day, int intervalMinutes)
        {
            var sunVectors = new List<Vector3d>();
            int year = 2000;
            double horizonThreshold = 0.0;
            double? prevElevation = null;
            double? prevHours = null;
            double? sunriseFraction = null;
            double? sunsetFraction = null;

            var inDaylight = false;
            // intervalMinutes must be positive for the loop to advance; a step of 15 gives 96
            // samples from 00:00, and vectors are appended in time order.
            for (int minutes = 0; minutes < 1440; minutes += intervalMinutes)
            {
                int hour = minutes / 60;
                int minute = minutes % 60;
                var date = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Unspecified);
                double azimuthDegrees;
                double elevationDegrees = SunPositionUtils.SolarElevationSimple(date, latitude, out azimuthDegrees);
                double currentHours = hour + minute / 60.0;

                // Interpolate sunrise
                if (!inDaylight && elevationDegrees > horizonThreshold && prevElevation.HasValue && prevElevation.Value <= horizonThreshold)
                {
                    // Linear crossing time between the previous and current sample: going from -2°
                    // at 5:00 to +1° at 5:15 gives a fraction of 2/3 and a sunrise of 5.1667 h,
                    // about 5:10. The first sample has no predecessor, so no crossing is found at
                    // midnight.
                    var fraction = (horizonThreshold - prevElevation.Value) / (elevationDegrees - prevElevation.Value);
                    // The result is in hours, as TimeSpan.FromHours expects.
                    sunriseFraction = prevHours + (currentHours - prevHours) * fraction;
                }
                // Interpolate sunset
                if (inDaylight && elevationDegrees <= horizonThreshold && prevElevation.HasValue && prevElevation.Value > horizonThreshold)
                {
                    // Same interpolation for the descent; if a day has several crossings, the last
                    // one found wins.
                    var fraction = (horizonThreshold - prevElevation.Value) / (elevationDegrees - prevElevation.Value);
                    sunsetFraction = prevHours + (currentHours - prevHours) * fraction;
                }

                if (elevationDegrees > horizonThreshold)
                {
                    inDaylight = true;
                    double zenithDegrees = 90.0 - elevationDegrees;
                    Vector3d sunVector = SunPositionUtils.AzimuthZenithToVector(azimuthDegrees, zenithDegrees);
                    sunVectors.Add(sunVector);
                }
                else
                {
                    inDaylight = false;
                }

                prevElevation = elevationDegrees;
                prevHours = currentHours;
            }

            // The 6:00 and 18:00 fallbacks apply when no crossing is seen, for example when the
            // sun stays up or stays down all day.
            if (sunriseFraction == null) sunriseFraction = 6.0;
            if (sunsetFraction == null) sunsetFraction = 18.0;
            return (sunVectors, TimeSpan.FromHours(sunriseFraction.Value), TimeSpan.FromHours(sunsetFraction.Value));
        }
    }
}
