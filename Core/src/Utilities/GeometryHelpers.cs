/*
 * Tests 2D rays against line segments and maps 3D points into a plane's 2D frame by dotting the
 * offset from its origin with the plane axes. TestRayAgainstEdges runs IntersectRaySegment2D on
 * each edge and stops at the first hit.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Core.Utilities;

public static class GeometryHelpers
{
    public static bool IntersectRaySegment2D(Point2d rayOrigin, Vector2d rayDir, Point2d segmentStart, Point2d segmentEnd)
    {
        Vector2d segmentDirection = new(segmentEnd.X - segmentStart.X, segmentEnd.Y - segmentStart.Y);
        Vector2d startToOrigin = new(segmentStart.X - rayOrigin.X, segmentStart.Y - rayOrigin.Y);

        // A cross product near zero means the ray and segment are parallel, and even collinear
        // overlaps count as no hit.
        double det = rayDir.X * segmentDirection.Y - rayDir.Y * segmentDirection.X;
        if (Math.Abs(det) < 1e-9)
        {
            return false;
        }

        // t measures along the ray and u along the segment. For origin (0,0), direction (1,0) and
        // segment (2,-1)-(2,1): det=2, t=2, u=0.5, so it is a hit.
        double t = (startToOrigin.X * segmentDirection.Y - startToOrigin.Y * segmentDirection.X) / det;
        double u = (startToOrigin.X * rayDir.Y - startToOrigin.Y * rayDir.X) / det;
        return t >= 0 && u >= 0 && u <= 1;
    }

    public static Point2d ProjectPointToPlane(Point3d point, Plane plane)
    {
        Vector3d vector = point - plane.Origin;
        return new Point2d(
            vector * plane.XAxis,
            vector * plane.YAxis
        );
    }

    public static bool TestRayAgainstEdges(Point2d rayOrigin, Vector2d rayDir, List<(Point2d start, Point2d end)> edges)
    {
        foreach (var edge in edges)
        {
            var (start, end) = edge;
            if (IntersectRaySegment2D(rayOrigin, rayDir, start, end))
            {
                return true;
            }
        }
        return false;
    }
}
