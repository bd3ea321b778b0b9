/*
 * Edits a 3D object through the panel's sections while the scene drag controller follows the same
 * object. OpenPanel shows the sections only for object contexts and initialises them one after
 * another; ClosePanel, reached only through the confirm button, turns off dragging and hides the
 * panel.
 */
using Extentions;
using MVC.EntityProperty.Object3D.Movement;
using MVC.EntityProperty.Object3D.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty
{
    /// <summary>
    /// The property panel: its sections edit an open 3D object, which can then be dragged on the
    /// map. Must be active at load; it hides itself in Awake.
    /// </summary>
    public class PropPanelController : MonoBehaviour
    {
        private SectionViewBase[] _sections;
        private Button _confirmBtn;
        private SceneObjectDragController _dragController;

        public IEntityClipContext Context { get; private set; }

        private void Awake()
        {
            // Passing true also collects sections under inactive children, so sections that start
            // hidden are still initialised.
            _sections = GetComponentsInChildren<SectionViewBase>(true);
            _confirmBtn = this.GetInChildren<Button>("ConfirmBtn", true);
            _confirmBtn.onClick.AddListener(ClosePanel);
            _dragController = FindObjectOfType<SceneObjectDragController>();
            // The drag controller is initialised once here, so OpenPanel and ClosePanel only
            // switch it on and off.
            _dragController.Init();
            gameObject.SetActive(false);
        }

        public async void OpenPanel(IEntityClipContext context, bool showConfirm = false)
        {
            // Dragging for any earlier context is stopped before the new context is shown.
            _dragController.Disable();
            Context = context;
            gameObject.SetActive(true);
            _confirmBtn.gameObject.SetActive(showConfirm);
            var isObject = context is ObjectContext;
            foreach (var section in _sections)
            {
                section.gameObject.SetActive(isObject);
            }
            // Placemarks and other non-object contexts get an empty panel with no sections and no
            // dragging.
            if (!isObject)
            {
                return;
            }
            _dragController.Enable(context);
            foreach (var section in _sections)
            {
                // Each Init is awaited before the next starts, so sections load in child order,
                // never in parallel.
                await section.Init(context);
            }
        }

        private void ClosePanel()
        {
            _dragController.Disable();
            Context = null;
            gameObject.SetActive(false);
        }
    }
}
