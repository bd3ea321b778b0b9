/*
 * Pipeline stage that checks the ArcGIS API key stored on UserHolder.UserInfo by loading an
 * imagery basemap into the scene's map component. Two map events, DoneLoading and
 * LoadStatusChanged, both complete one TaskCompletionSource, and whichever reports first decides
 * the result; both handlers are then detached. A valid key runs the next stage. Any load failure
 * hides the connection view and shows the map-service-unavailable screen. A StartOverMsg received
 * meanwhile tells the first stage to skip its local-hash check and runs the next stage.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MVC.Login.Messages;
using Nenuacho.SimpleMessenger.Scripts;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine;
using Esri.GameEngine.Map;
using Shared;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace MVC.Login.Pipelines
{
    public class CheckArcgisStage : IPipelineStage
    {
        private LaunchBootstrap _view;
        private LoginFailedView _loginFailedView;
        private ConnectView _connectView;
        private IPipelineStage _next;
        /// <summary>
        /// Set through SetFirstStage rather than the constructor. It must be set before a
        /// StartOverMsg arrives, because OnStartOver writes to it.
        /// </summary>
        private GetLocalHashStage _first;
        ArcGISMapComponent _map;

        /// <summary>
        /// Created once per instance and never replaced. After the first result, a later Run awaits
        /// an already completed task and gets the same answer without waiting for the new load.
        /// </summary>
        private TaskCompletionSource<bool> _keyValidationTCS = new TaskCompletionSource<bool>();

        public CheckArcgisStage(LaunchBootstrap view, ConnectView connectView, IPipelineStage next)
        {
            _view = view;
            _next = next;
            _connectView = connectView;
        }

        public void SetFirstStage(GetLocalHashStage first)
        {
            _first = first;
        }


        public async Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            var sw = Stopwatch.StartNew();
            Dispatcher.Default.Sub<StartOverMsg>(OnStartOver);
            // FindObjectOfType returns null when no ArcGISMapComponent exists in the loaded
            // scenes, and the next assignment would then throw.
            _map = Object.FindObjectOfType<ArcGISMapComponent>();
            string apiKey = null;

            apiKey = UserHolder.UserInfo.ArcGisKey;
            _map.APIKey = apiKey;
            _map.Map.Basemap = new ArcGISBasemap(
                ArcGISBasemapStyle.ArcGISImagery,
                apiKey
            );

            // Both handlers are attached before Load is called, so an event raised during loading
            // reaches them.
            _map.Map.DoneLoading += OnMapDoneLoading;
            _map.Map.LoadStatusChanged += OnLoadStatusChanged;
            _map.Map.Load();


            // Completes as soon as either handler calls TrySetResult. Later TrySetResult calls
            // return false and are ignored, so the first report wins.
            var res = await _keyValidationTCS.Task;
            _map.Map.DoneLoading -= OnMapDoneLoading;
            _map.Map.LoadStatusChanged -= OnLoadStatusChanged;

            Debug.Log($"Валидность ключа: {res}");

            if (res)
            {
                await _next.Run();
                return;
            }

            Debug.LogError("ключ невалидный");

            _connectView.Hide();

            _view.ShowMapSvcUnavailable();
        }

        private void Unsub()
        {
            Dispatcher.Default.Unsub<StartOverMsg>(OnStartOver);
        }

        /// <summary>
        /// Unlike Run, this path does not wait for key validation and goes straight to the next
        /// stage.
        /// </summary>
        private async void OnStartOver(StartOverMsg obj)
        {
            Unsub();
            _first.DoNotCheckLocalHash = true;
            await _next.Run();
        }

        private void OnLoadStatusChanged(ArcGISLoadStatus status)
        {
            if (status == ArcGISLoadStatus.FailedToLoad)
            {
                var error = _map.Map.LoadError;
                Debug.LogError("Ошибка загрузки: " + error.Message);

                // Key-related and other failures both set false; the message check only changes
                // what is logged.
                if (error.Message.Contains("403") ||
                    error.Message.Contains("Invalid API key") ||
                    error.Message.Contains("Token Required"))
                {
                    Debug.LogError("ключ невалидный");
                    _keyValidationTCS.TrySetResult(false);
                    return;
                }

                Debug.LogError("Ошибка загрузки, не связанная с ключом. Проблема в данных карты или сети.");
                _keyValidationTCS.TrySetResult(false);
                return;
            }

            // Statuses other than FailedToLoad and Loaded leave the task pending.
            if (status == ArcGISLoadStatus.Loaded)
            {
                Debug.Log("✅ Карта загружена. Ключ, скорее всего, валидный.");
                _keyValidationTCS.TrySetResult(true);
            }
        }

        /// <summary>
        /// A null loaderror means success. A non-null one is handled the same way as FailedToLoad
        /// in OnLoadStatusChanged.
        /// </summary>
        private void OnMapDoneLoading(Exception loaderror)
        {
            if (loaderror != null)
            {
                Debug.LogError("Ошибка при загрузке карты (DoneLoading): " + loaderror.Message);
                if (loaderror.Message.Contains("403") ||
                    loaderror.Message.Contains("Invalid API key") ||
                    loaderror.Message.Contains("Token Required"))
                {
                    Debug.LogError("ключ невалидный");
                    _keyValidationTCS.TrySetResult(false);
                    return;
                }

                Debug.LogError(loaderror.Message ?? "");
                _keyValidationTCS.TrySetResult(false);
                return;
            }

            Debug.Log("Ключ валидный.");
            _keyValidationTCS.TrySetResult(true);
        }
    }
}
