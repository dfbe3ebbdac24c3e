using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Solar.Models;
using Solar.Utilities;

namespace Solar.Services
{
    /// <summary>
    /// Builds ordinance vectors on a unit sphere from a fixed design declination per zone, rather
    /// than from a calendar date.
    /// </summary>
    public class SunVectorOrdinanceService
    {
        public (SunVectors, OrdinanceInfo) GenerateOrdinanceSunVectorsWithInfo(double latitude, int stepMinutes = 5)
        {
            var sunVectors = GenerateOrdinanceSunVectors(latitude, stepMinutes);
            var info = CalculateOrdinanceInfo(latitude, stepMinutes, sunVectors.Vectors.Count);
            return (sunVectors, info);
        }

        private OrdinanceInfo CalculateOrdinanceInfo(double latitude, int stepMinutes, int vectorCount)
        {
            // Determine latitude zone
            string latitudeZone;
            int requiredMinutes;
            if (latitude > 58)
            {
                latitudeZone = "Northern (>58°)";
                requiredMinutes = 150;
            }
            else if (latitude >= 48)
            {
                latitudeZone = "Central (48-58°)";
                requiredMinutes = 120;
            }
            else
            {
                latitudeZone = "Southern (<48°)";
                requiredMinutes = 90;
            }

            // Determine calculation date and declination
            double declination;
            string calculationDate;
            if (latitude < 48)
            {
                declination = -11.7; // Southern: Feb 22 / Oct 22
                calculationDate = "Feb 22 / Oct 22";
            }
            else
            {
                declination = +11.7; // Central & Northern: Apr 22 / Aug 22
                calculationDate = "Apr 22 / Aug 22";
            }

            int exclusionMinutes = ExclusionMinutes(latitude);

            // Calculate sunrise and sunset for the calculation date
            double latRad = Math.PI * latitude / 180.0;
            double declRad = Math.PI * declination / 180.0;

            // Calculate sunrise/sunset times
            double cosHourAngle = -Math.Tan(latRad) * Math.Tan(declRad);
            // Clamped because at high latitudes the product can leave [-1, 1]; Acos would then
            // return NaN.
            cosHourAngle = Math.Max(-1.0, Math.Min(1.0, cosHourAngle));
            double hourAngle = Math.Acos(cosHourAngle) * 180.0 / Math.PI;
            
            // Convert hour angle to time (15 degrees = 1 hour)
            double sunriseHours = 12.0 - hourAngle / 15.0;
            double sunsetHours = 12.0 + hourAngle / 15.0;

            var sunrise = TimeSpan.FromHours(sunriseHours);
            var sunset = TimeSpan.FromHours(sunsetHours);

            // Calculate calculation start and end times
            var calculationStart = TimeSpan.FromHours(sunriseHours + exclusionMinutes / 60.0);
            var calculationEnd = TimeSpan.FromHours(sunsetHours - exclusionMinutes / 60.0);

            // Calculate noon elevation
            double noonElevation = 90.0 - Math.Abs(latitude - declination);

            return new OrdinanceInfo
            {
                LatitudeZone = latitudeZone,
                RequiredMinutes = requiredMinutes,
                CalculationDate = calculationDate,
                Declination = declination,
                Sunrise = sunrise,
                Sunset = sunset,
                CalculationStart = calculationStart,
                CalculationEnd = calculationEnd,
                NoonElevation = noonElevation,
                ExclusionMinutes = exclusionMinutes
            };
        }
        public SunVectors GenerateOrdinanceSunVectors(double latitude, int stepMinutes = 5)
        {
            // Determine declination based on latitude zone
            double declination;
            if (latitude < 48)
            {
                // Southern zone: use Feb 22 / Oct 22 (declination = -11.7°)
                declination = -11.7;
            }
            else
            {
                // Central and Northern zones: use Apr 22 / Aug 22 (declination = +11.7°)
                declination = 11.7;
            }

            // Generate vectors for the 24-hour day with specified time step
            int steps = (int)Math.Round(1440.0 / stepMinutes);
            var vectorsWithHourAngles = new List<(Point3d, double)>();

            // Create the sun path plane with proper orientation
            var sunPathPlane = CalculateSunPathPlane(latitude, declination);

            for (int i = 0; i < steps; i++)
            {
                double hourAngle = (double)i / steps * 2.0 * Math.PI;
                var sunVector = CalculateSunPoint(sunPathPlane, declination, hourAngle);
                vectorsWithHourAngles.Add((sunVector, hourAngle));
            }

            // FIRST FILTER: Remove all runs where p.z <= 0 (sun below or on horizon)
            vectorsWithHourAngles.RemoveAll(x => x.Item1.Z <= 0);

            // SORTING: Sort by azimuth in compass notation
            vectorsWithHourAngles.Sort((a, b) =>
            {
                // Compass azimuth measured from +Y through +X, kept in [0, 2π), so the order runs
                // east to west for a sun arc that stays away from north.
                double azimuthA = (Math.Atan2(a.Item1.X, a.Item1.Y) + 2 * Math.PI) % (2 * Math.PI);
                double azimuthB = (Math.Atan2(b.Item1.X, b.Item1.Y) + 2 * Math.PI) % (2 * Math.PI);
                return azimuthA.CompareTo(azimuthB);
            });

            // Convert to Vector3d list and apply exclusion zone filter
            var vectors = new List<Vector3d>();
            foreach (var item in vectorsWithHourAngles)
            {
                vectors.Add(new Vector3d(item.Item1.X, item.Item1.Y, item.Item1.Z));
            }

            // LATE FILTER: Exclusion zone filter
            // - If latitude > 58, remove 1.5 hours worth of vectors from each end (sunset/sunrise)
            // - If latitude <= 58, remove 1 hour worth of vectors from each end (sunset/sunrise)
            int exclusionSteps = (int)Math.Round(ExclusionMinutes(latitude) / (double)stepMinutes);
            // Removing the tail first keeps the start index at 0 valid for the second removal.
            vectors.RemoveRange(vectors.Count - exclusionSteps, exclusionSteps); // Remove from sunset end
            vectors.RemoveRange(0, exclusionSteps);                              // Remove from sunrise end

            var sunVectors = new SunVectors { Vectors = vectors, MinutesPerVector = stepMinutes };
            return sunVectors;
        }

        public List<Vector3d> GenerateOrdinanceVectors(double latitude, int stepMinutes = 5)
        {
            return GenerateOrdinanceSunVectors(latitude, stepMinutes).Vectors;
        }

        /// <summary>
        /// Exclusion time: 1.5 hours for northern (above 58 degrees), 1 hour for central/southern.
        /// The info and the vector filter both read it, so they always agree.
        /// </summary>
        private static int ExclusionMinutes(double latitude) => latitude > 58 ? 90 : 60;

        private static Plane CalculateSunPathPlane(double latitude, double declination)
        {
            // Convert degrees to radians
            double latRad = Math.PI * latitude / 180.0;
            double declRad = Math.PI * declination / 180.0;

            // Tilts the horizontal plane by latitude plus 90 degrees about X, so that its normal
            // lines up with the celestial pole.
            double yAngle = latRad + Math.PI / 2.0;

            Vector3d xVector = Vector3d.XAxis;
            Vector3d yVector = Vector3d.YAxis;

            Plane plane = new Plane(Point3d.Origin, xVector, yVector);
            plane.Rotate(yAngle, Vector3d.XAxis);

            Vector3d zVector = plane.ZAxis;
            zVector.Unitize();
            // Flipped so that a positive declination always moves the circle toward the up side.
            if (zVector.Z < 0)
            {
                zVector = -zVector;
            }

            // Transform, i.e. shift the plane
            double displacement = Math.Sin(declRad);
            Point3d newOrigin = plane.Origin + zVector * displacement;

            Vector3d xAxis = plane.XAxis;
            xAxis.Unitize();
            Vector3d yAxis = plane.YAxis;
            yAxis.Unitize();

            Plane sunPathPlane = new Plane(newOrigin, xAxis, yAxis);
            return sunPathPlane;
        }

        private static Point3d CalculateSunPoint(Plane sunPathPlane, double declination, double hourAngle)
        {
            double declRad = Math.PI * declination / 180.0;
            double h0 = Math.Cos(declRad);
            // Hour angle 0 lies on the plane X axis; the points advance with i, and their order is
            // replaced later by the azimuth sort.
            Vector3d xComponent = sunPathPlane.XAxis * (h0 * Math.Cos(hourAngle));
            Vector3d yComponent = sunPathPlane.YAxis * (h0 * Math.Sin(hourAngle));
            Point3d sunVectorPoint = sunPathPlane.Origin + xComponent + yComponent;
            return sunVectorPoint;
        }
    }
}
