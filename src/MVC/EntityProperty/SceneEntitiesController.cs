/*
 * Creates a map GameObject for each entity context and keeps every created pair so it can be
 * looked up later. Spawn places the object at its geographic position under the map; only object
 * contexts get a collider, selection and movement wired to their property table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using MVC.EntityProperty.Object3D.Movement;
using UnityEngine;

namespace MVC.EntityProperty
{
    /// <summary>
    /// Shows entities on the map as blank placeholder objects (no art), named "PrefabId_Id" or
    /// "Placemark_Id", under the map.
    /// </summary>
    public class SceneEntitiesController : MonoBehaviour
    {
        private readonly List<(IEntityClipContext Context, GameObject Object)> _spawned = new();

        public GameObject Spawn(IEntityClipContext context)
        {
            var map = FindObjectOfType<ArcGISMapComponent>();
            // 4326 is WGS84, so Longitude and Latitude are read as degrees and the third value as
            // metres.
            var wgs84 = new ArcGISSpatialReference(4326);
            // A null PrefabId also falls back to "Placemark", so an object without a prefab gets a
            // name such as "Placemark_7".
            var obj = new GameObject($"{(context.Table as ObjectTable)?.PrefabId ?? "Placemark"}_{context.Table.Id}");
            obj.transform.SetParent(map.transform);
            obj.AddComponent<HPTransform>();
            obj.AddComponent<ArcGISLocationComponent>().Position = context switch
            {
                // An object floats at its Height above the clicked point.
                ObjectContext o => new ArcGISPoint(o.Table.Longitude, o.Table.Latitude, o.PropertyTable.Height, wgs84),
                PlacemarkContext p => new ArcGISPoint(p.Table.Longitude, p.Table.Latitude, p.Table.Altitude, wgs84),
                _ => throw new ArgumentException($"Unknown entity {context.GetType().Name}")
            };
            if (context is ObjectContext objectContext)
            {
                obj.AddComponent<SphereCollider>();
                obj.AddComponent<SelectableObject>();
                // The movement component gets the same PropertyObjectTable instance that the panel
                // sections edit.
                obj.AddComponent<ArcGisObjectMovement2>().Init(objectContext.PropertyTable);
            }
            _spawned.Add((context, obj));
            return obj;
        }

        /// <summary>
        /// A match needs the event table id, the id and the exact runtime context type, so a
        /// subclass never matches. The first pair spawned wins over any later one with the same
        /// keys, and no match gives null through the default tuple.
        /// </summary>
        public GameObject GetObjectById(int eventTableId, int id, Type contextType) =>
            _spawned.FirstOrDefault(x => x.Context.Table.EventTableId == eventTableId && x.Context.Table.Id == id &&
                                         x.Context.GetType() == contextType).Object;
    }
}
