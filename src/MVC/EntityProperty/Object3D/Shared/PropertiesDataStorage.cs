using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Shared
{
    /// <summary>
    /// Default properties from Resources/PropertiesDefaults.json: "" holds the generic values, and a
    /// prefab id's entry overrides some of them for that prefab.
    /// </summary>
    public static class PropertiesDataStorage
    {
        private static JObject _defaults;

        private static JObject Defaults => _defaults ??= JObject.Parse(Resources.Load<TextAsset>("PropertiesDefaults").text);

        public static PropertyObjectTable GetDefaultTable(string prefabId)
        {
            var table = Defaults[""].ToObject<PropertyObjectTable>();
            if (!string.IsNullOrEmpty(prefabId) && Defaults[prefabId] is JObject prefab)
            {
                JsonConvert.PopulateObject(prefab.ToString(), table);
            }
            return table;
        }

        public static Task<IPropertyData> GetDefaultData<T>(string prefabId = null) where T : IPropertyData, new() =>
            Task.FromResult(new T().UpdateFrom(GetDefaultTable(prefabId)));
    }
}
