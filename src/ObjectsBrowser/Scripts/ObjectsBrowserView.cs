/*
 * A chooser of 3D models that opens on Open3DBrowserMsg and keeps that request until a model is
 * clicked. For a new-object request, a click builds an ObjectContext from the request's
 * coordinates and the prefab's default properties. It then creates the entity through the upload
 * provider and opens the property panel with a confirm button. Every path out goes through Close.
 */
using System.Collections.Generic;
using MVC;
using MVC.Controllers.EntityFactory;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Shared;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace ObjectsBrowser.Scripts
{
    /// <summary>
    /// The 3D object browser: a button per model, named by its prefab id, and "CloseBtn". Must be
    /// active at load; it hides itself in Awake and shows on Open3DBrowserMsg.
    /// </summary>
    public class ObjectsBrowserView : MonoBehaviour
    {
        private EntityUploadProvider _provider;
        private PropPanelController _panel;
        private Open3DBrowserMsg _request;

        /// <summary>
        /// This must be called before any model click, because OnModelClicked uses both references.
        /// </summary>
        public void Init(EntityUploadProvider provider, PropPanelController panel)
        {
            _provider = provider;
            _panel = panel;
        }

        private void Awake()
        {
            // Passing true also wires inactive buttons; each button's name is taken as its prefab
            // id.
            foreach (var button in GetComponentsInChildren<Button>(true))
            {
                // The name is copied into a local for each loop pass, so each lambda keeps its own
                // id.
                var id = button.name;
                button.onClick.AddListener(id == "CloseBtn" ? Close : () => OnModelClicked(id));
            }
            // Awake runs while the object is still active, so the subscription exists before the
            // object hides itself; OnDestroy removes it.
            Dispatcher.Default.Sub<Open3DBrowserMsg>(Open);
            gameObject.SetActive(false);
        }

        private void OnDestroy() => Dispatcher.Default.Unsub<Open3DBrowserMsg>(Open);

        private void Open(Open3DBrowserMsg msg)
        {
            // A later message replaces the request, so a click always uses the latest one.
            _request = msg;
            gameObject.SetActive(true);
        }

        private async void OnModelClicked(string prefabId)
        {
            // Only new-object requests create anything; any other request just closes.
            if (_request.NewObject)
            {
                // X and Y are floats that widen to the table's double fields, so coordinates keep
                // only float precision.
                var context = new ObjectContext
                {
                    Table = new ObjectTable { Longitude = _request.X, Latitude = _request.Y, PrefabId = prefabId },
                    PropertyTable = PropertiesDataStorage.GetDefaultTable(prefabId)
                };
                // Creation is awaited, so the panel opens only after the provider has finished.
                await _provider.CreateEntities(new List<IEntityClipContext> { context });
                _panel.OpenPanel(context, showConfirm: true);
            }
            Close();
        }

        private void Close()
        {
            gameObject.SetActive(false);
            Dispatcher.Default.Pub(new Close3DBrowserMsg());
        }
    }
}
