/*
 * Immutable value that pairs a screen-space click position with an ArcGIS map point, passed to the
 * entity creators' Execute.
 */
using Esri.GameEngine.Geometry;
using UnityEngine;

namespace Enviroment
{
  public struct MapEnviroment
  {
    public readonly Vector3 ScreenClickPosition;
    public readonly ArcGISPoint ArcGISPoint;

    public MapEnviroment(Vector3 screenClickPosition, ArcGISPoint arcGISPoint)
    {
      ScreenClickPosition = screenClickPosition;
      ArcGISPoint = arcGISPoint;
    }
  }
}
