/*
 * Resamples polylines at fixed spacing. ResampleByStep walks 3D points and emits one every step
 * units of path length. AddIntermediateArcgisPoints counts evenly spaced points per segment from
 * great-circle meters but places them by linear X/Y interpolation, and it gives every output point
 * height 0.
 */
using System;
using System.Collections.Generic;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;

namespace Manager
{
  internal static class GeoMath
  {
    public static List<double3> ResampleByStep(List<double3> originalPoints, float step)
    {
      var resampledPoints = new List<double3>();

      // Null input, fewer than two points or a non-positive step give an empty list, not a copy of
      // the input.
      if (originalPoints == null || originalPoints.Count < 2 || step <= 0f)
        return resampledPoints;

      resampledPoints.Add(originalPoints[0]);

      // accumulatedDistance is the path length covered up to p0; nextSampleDistance is the path
      // length where the next sample goes.
      float accumulatedDistance = 0f;
      float nextSampleDistance = step;
      for (int i = 1; i < originalPoints.Count; i++)
      {
        double3 p0 = originalPoints[i - 1];
        double3 p1 = originalPoints[i];

        float distance = (float)math.distance(p0, p1);

        // Example with step 1 and points (0,0,0) and (2.5,0,0): samples land at 1 and 2. The
        // leftover 0.5 is added to accumulatedDistance, and the endpoint 2.5 is appended after the
        // loop.
        while (accumulatedDistance + distance >= nextSampleDistance)
        {
          float segmentDistance = nextSampleDistance - accumulatedDistance;
          // After p0 moves to the new sample, the fraction is taken over the remaining distance,
          // so every sample stays on the original segment.
          float segmentFraction = segmentDistance / distance;

          double3 newPoint = math.lerp(p0, p1, segmentFraction);
          resampledPoints.Add(newPoint);

          p0 = newPoint;
          distance -= segmentDistance;
          accumulatedDistance = nextSampleDistance;
          nextSampleDistance += step;
        }

        accumulatedDistance += distance;
      }

      // Contains compares exactly, so an endpoint already hit by the last sample is not added
      // twice.
      if (!resampledPoints.Contains(originalPoints[^1]))
        resampledPoints.Add(originalPoints[^1]);

      return resampledPoints;
    }
    
    public static List<ArcGISPoint> AddIntermediateArcgisPoints(List<ArcGISPoint> originalPoints, double stepMeters)
    {
      // Null gives an empty list. A single point is copied unchanged and keeps its height, unlike
      // longer inputs, whose points are all flattened.
      if (originalPoints == null || originalPoints.Count < 2)
        return originalPoints == null ? new List<ArcGISPoint>() : new List<ArcGISPoint>(originalPoints);

      var resampledPoints = new List<ArcGISPoint>();
    
      resampledPoints.Add(CreatePointWithZeroHeight(originalPoints[0]));

      for (int i = 0; i < originalPoints.Count - 1; i++)
      {
        var start = originalPoints[i];
        var end = originalPoints[i + 1];

        double distance = CalculateDistanceMeters(start, end);
        // A segment no longer than one step gets only its end point.
        if (distance <= stepMeters)
        {
          resampledPoints.Add(CreatePointWithZeroHeight(end));
          continue;
        }

        // Example: 250 m with a 100 m step gives 2 inserted points at fractions 0.4 and 0.8, then
        // the end point.
        int pointsBetween = (int)Math.Floor(distance / stepMeters);
        
        for (int j = 1; j <= pointsBetween; j++)
        {
          double fraction = (j * stepMeters) / distance;
          var intermediatePoint = InterpolatePoint(start, end, fraction);
          resampledPoints.Add(CreatePointWithZeroHeight(intermediatePoint));
        }
        
        resampledPoints.Add(CreatePointWithZeroHeight(end));
      }

      return resampledPoints;
    }
    
    /// <summary>
    /// Haversine great-circle distance on a sphere of radius 6,371,000 m, reading Y as latitude and
    /// X as longitude in degrees; one degree of latitude is about 111,195 m.
    /// </summary>
    private static double CalculateDistanceMeters(ArcGISPoint point1, ArcGISPoint point2)
    {
      double earthRadius = 6371000;
      
      double lat1 = point1.Y * Math.PI / 180.0;
      double lon1 = point1.X * Math.PI / 180.0;
      double lat2 = point2.Y * Math.PI / 180.0;
      double lon2 = point2.X * Math.PI / 180.0;

      double deltaLat = lat2 - lat1;
      double deltaLon = lon2 - lon1;

      double a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
                 Math.Cos(lat1) * Math.Cos(lat2) *
                 Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2);
      
      double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

      return earthRadius * c;
    }
    
    /// <summary>
    /// Interpolates linearly in X/Y, not along the great circle, and sets the height to 0.
    /// </summary>
    private static ArcGISPoint InterpolatePoint(ArcGISPoint start, ArcGISPoint end, double fraction)
    {
      double x = start.X + (end.X - start.X) * fraction;
      double y = start.Y + (end.Y - start.Y) * fraction;
    
      return new ArcGISPoint(x, y, 0, start.SpatialReference);
    }

    private static ArcGISPoint CreatePointWithZeroHeight(ArcGISPoint point)
    {
      return new ArcGISPoint(point.X, point.Y, 0, point.SpatialReference);
    }
  }
}
