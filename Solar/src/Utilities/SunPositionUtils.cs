using System;
using Rhino.Geometry;

namespace Solar.Utilities;

/// <summary>
/// 提供根据地理位置及时间计算太阳方位角和高度角的工具方法。
/// </summary> 
public static class SunPositionUtils
{
    /// <summary>
    /// Simplified solar elevation calculation (returns angle in degrees)
    /// For full precision, refine with equation of time corrections.
    /// </summary>
    public static double SolarElevationSimple(DateTime dt, double latitude, out double azimuth)
    {
        double latRad = Math.PI * latitude / 180.0;
        int dayOfYear = dt.DayOfYear;
        double hour = dt.Hour + (dt.Minute / 60.0) + (dt.Second / 3600.0);
        // Declination in radians from a sine fit over the day number, peaking near ±23.45 degrees.
        double decl = 23.45 * Math.Sin(2.0 * Math.PI * (284 + dayOfYear) / 365.0) * Math.PI / 180.0;
        // Hour angle uses the clock time as solar time: 15 degrees per hour from noon, with no
        // longitude or equation-of-time shift.
        double hourAngleDeg = 15.0 * (hour - 12.0);
        double hourAngleRad = Math.PI * hourAngleDeg / 180.0;
        double elevation = Math.Asin(Math.Sin(latRad) * Math.Sin(decl) +
            Math.Cos(latRad) * Math.Cos(decl) * Math.Cos(hourAngleRad));

        // The clamp keeps rounding from pushing cosAz outside [-1, 1], where Acos returns NaN. At
        // the poles or with the sun at zenith the denominator is zero.
        double cosAz = (Math.Sin(decl) - Math.Sin(latRad) * Math.Sin(elevation)) / (Math.Cos(latRad) * Math.Cos(elevation));
        cosAz = Math.Max(-1, Math.Min(1, cosAz));
        double az = Math.Acos(cosAz);

        // Adjust azimuth side: the morning sun is east of the meridian, the afternoon sun west
        if (hour < 12.0)
        {
            // Acos gives 0..180 measured from north; before noon that is already the bearing
            // (east side), after noon it is mirrored to the west side (above 180).
            azimuth = az * 180.0 / Math.PI;
        }
        else
        {
            azimuth = 360.0 - (az * 180.0 / Math.PI);
        }

        // Normalize azimuth [0,360)
        azimuth = (azimuth + 360) % 360;

        return elevation * 180.0 / Math.PI;
    }

    /// <summary>
    /// Converts azimuth and zenith angles to a unit direction vector.
    /// Azimuth measured clockwise from North (0) to East (90 degrees),
    /// Zenith measured from straight overhead (0) downwards to horizon (90 degrees).
    /// </summary>
    /// <param name="azimuth">azimuth in degrees (0 = North, 90 = East)</param>
    /// <param name="zenith">zenith in degrees (0 = Zenith/Up, 90 = Horizon)</param>
    /// <returns>Unit vector corresponding to sun direction</returns>
    public static Vector3d AzimuthZenithToVector(double azimuth, double zenith)
    {
        // Convert degrees to radians
        double azimuthRad = azimuth * Math.PI / 180.0;
        double zenithRad = zenith * Math.PI / 180.0;

        // Spherical coordinate to Cartesian vector
        double x = Math.Sin(zenithRad) * Math.Sin(azimuthRad);
        // North is +Y, so azimuth 0 (north) maps to +Y and 180 to -Y. Example: azimuth 90,
        // zenith 90 gives (1, 0, 0).
        double y = Math.Sin(zenithRad) * Math.Cos(azimuthRad);
        double z = Math.Cos(zenithRad);

        return new Vector3d(x, y, z);
    }
    /// <summary>
    /// 计算指定日期和地理位置的太阳方位角和高度角。
    /// </summary>
    /// <param name="dateTime">需要计算太阳位置的 <see cref="DateTime"/>，应为日期和时间的组合（如正午时间）。</param>
    /// <param name="latitude">观测点的地理纬度，单位：度。</param>
    /// <param name="longitude">观测点的地理经度，单位：度。</param>
    /// <param name="azimuth">输出参数，返回计算的太阳方位角，单位：度，范围 0 到 360，指向正北。</param>
    /// <param name="elevation">输出参数，返回计算的太阳高度角，单位：度，正值表示水平面以上，负值表示水平以下。</param>
    public static void SunCalcSunPosition(DateTime dateTime, double latitude, double longitude,
    out double azimuth, out double elevation)
    {
        // 内部函数： azimuthFn
        double azimuthFn(double H, double phi, double dec)
        {
            return Math.Atan2(Math.Sin(H), Math.Cos(H) * Math.Sin(phi) - Math.Tan(dec) * Math.Cos(phi));
        }

        // 内部函数： altitudeFn
        double altitudeFn(double H, double phi, double dec)
        {
            return Math.Asin(Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(H));
        }

        // 内部变量
        double rad = Math.PI / 180.0;
        double dayMs = 24 * 3600 * 1000;
        double J1970 = 2440588;
        double J2000 = 2451545;
        double e = rad * 23.4397;

        // 内部函数： toJulian
        double toJulian(DateTime date)
        {
            // ToUniversalTime treats an Unspecified kind as local time, so the machine's time zone
            // shifts the result unless a UTC DateTime is passed.
            double unixMs = (date.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            // Days since the Unix epoch plus the Julian day of 1970-01-01 at midnight; the -0.5
            // accounts for Julian days starting at noon.
            return (unixMs / dayMs) - 0.5 + J1970;
        }

        // 内部函数： toDays
        double toDays(DateTime date)
        {

            return toJulian(date) - J2000;
        }

        // 内部函数： rightAscension
        double rightAscension(double l, double b)
        {
            return Math.Atan2(Math.Sin(l) * Math.Cos(e) - Math.Tan(b) * Math.Sin(e), Math.Cos(l));
        }

        // 内部函数： declination
        double declination(double l, double b)
        {
            return Math.Asin(Math.Sin(b) * Math.Cos(e) + Math.Cos(b) * Math.Sin(e) * Math.Sin(l));
        }

        double d = toDays(dateTime);
        // Mean anomaly M, equation of centre C and perihelion P give the sun's ecliptic longitude
        // L; the ecliptic latitude is taken as 0.
        double M = rad * (357.5291 + 0.98560028 * d);
        double C = rad * (1.9148 * Math.Sin(M) + 0.02 * Math.Sin(2 * M) + 0.0003 * Math.Sin(3 * M));
        double P = rad * 102.9372;
        double L = M + C + P + Math.PI;
        double dec = declination(L, 0);
        double ra = rightAscension(L, 0);
        double lw = rad * -longitude;
        double phi = rad * latitude;
        double jd = toJulian(dateTime);
        // Local sidereal time minus right ascension gives the hour angle; lw is west longitude, so
        // east longitudes raise H.
        double H = rad * (280.16 + 360.9856235 * (jd - J2000)) - lw - ra;
        double altitude = altitudeFn(H, phi, dec);
        double azimuthCalc = azimuthFn(H, phi, dec);

        // 输出结果
        azimuth = (azimuthCalc * 180.0 / Math.PI + 180) % 360.0;  // 返回度数 [0,360)
        elevation = altitude * 180.0 / Math.PI;                   // 返回度数，注意单位是度
    }
}
