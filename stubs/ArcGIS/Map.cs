// Stand-in for the ArcGIS Maps SDK's map and load status (Esri.GameEngine.Map), written for this project's scripts; loads offline.
using System;

namespace Esri.GameEngine
{
    public enum ArcGISLoadStatus { NotLoaded, Loading, Loaded, FailedToLoad }
}

namespace Esri.GameEngine.Map
{
    public enum ArcGISBasemapStyle { ArcGISImagery }

    public class ArcGISBasemap
    {
        public ArcGISBasemap(ArcGISBasemapStyle style, string apiKey) => APIKey = apiKey;

        public string APIKey { get; }
    }

    public class ArcGISMap
    {
        internal Func<string> FallbackKey;

        public ArcGISBasemap Basemap { get; set; }
        public ArcGISLoadStatus LoadStatus { get; private set; }
        public Exception LoadError { get; private set; }
        public event Action<Exception> DoneLoading;
        public event Action<ArcGISLoadStatus> LoadStatusChanged;

        /// <summary>Any non-blank key (the basemap's, else the map component's) loads; a blank one fails with "Token Required".</summary>
        public void Load()
        {
            var key = string.IsNullOrWhiteSpace(Basemap?.APIKey) ? FallbackKey?.Invoke() : Basemap.APIKey;
            SetStatus(ArcGISLoadStatus.Loading);
            LoadError = string.IsNullOrWhiteSpace(key) ? new Exception("Token Required: the basemap needs an API key") : null;
            SetStatus(LoadError == null ? ArcGISLoadStatus.Loaded : ArcGISLoadStatus.FailedToLoad);
            DoneLoading?.Invoke(LoadError);
        }

        private void SetStatus(ArcGISLoadStatus status)
        {
            LoadStatus = status;
            LoadStatusChanged?.Invoke(status);
        }
    }
}
