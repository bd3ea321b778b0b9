using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Shared
{
    /// <summary>
    /// One section of the property panel. Init binds it to an object's context: BeforeInit loads
    /// the data, AfterInit shows it, and Inited is set only after both.
    /// </summary>
    public abstract class SectionViewBase : MonoBehaviour
    {
        protected bool Inited { get; private set; }
        protected IEntityClipContext Context { get; private set; }
        protected ObjectTable ObjectTable { get; private set; }
        protected PropertyObjectTable PropertyTable { get; private set; }

        public IPropertyData CurrentData { get; protected set; }
        public IPropertyData InitialData { get; protected set; }

        public abstract event Action Changed;

        protected void Awake() => AwakeInternal();

        protected abstract void AwakeInternal();

        protected abstract Task BeforeInit();

        protected abstract void AfterInit();

        public async Task Init(IEntityClipContext context)
        {
            Inited = false;
            Context = context;
            ObjectTable = context.Table as ObjectTable;
            PropertyTable = (context as ObjectContext)?.PropertyTable;
            await BeforeInit();
            AfterInit();
            Inited = true;
        }

        /// <summary>
        /// Sets the table's field propName back to the object's prefab default and shows the section
        /// again, so input holds the default in the section's own units (AfterInit drops its
        /// listeners first and sets the fields without notifying).
        /// </summary>
        protected void ResetProperty(string propName, TMP_InputField input)
        {
            var field = typeof(PropertyObjectTable).GetField(propName);
            var value = field.GetValue(PropertiesDataStorage.GetDefaultTable(ObjectTable?.PrefabId));
            field.SetValue(PropertyTable, value);
            CurrentData.UpdateFrom(PropertyTable);
            AfterInit();
        }
    }
}
