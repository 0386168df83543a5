// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
using UnityEngine;

namespace UnityEngine.UIElements
{
    // A live panel while enabled on an active object: its root fills the screen in RuntimePanels.Update.
    public class UIDocument : MonoBehaviour
    {
        // Panels with a higher sortingOrder are on top (equal ones: the later enabled is on top).
        public float sortingOrder;

        /// <summary>
        /// No visualTreeAsset or panelSettings here, so the root starts empty, where Unity clones
        /// the visualTreeAsset into it.
        /// </summary>
        VisualElement _root;

        public VisualElement rootVisualElement => _root;

        void OnEnable()
        {
            if (_root == null)
            {
                // The root itself is never picked; its descendants are.
                _root = new VisualElement { name = "UIDocument-root", pickingMode = PickingMode.Ignore };
                _root.document = this;
            }
            RuntimePanels.Register(this);
        }

        void OnDisable()
        {
            RuntimePanels.Unregister(this);
            if (_root != null)
            {
                _root.Clear();
                _root.document = null;
            }
            _root = null;
        }
    }
}
