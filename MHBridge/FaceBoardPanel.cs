/*
 * Places a FaceBoardElement in the UIDocument and drives an MHFace from the board state. On enable
 * it resolves the face from its parents, or else any in the scene, and obtains the shared state
 * from FaceBoardStates.For. The element is built lazily in LateUpdate once the document root
 * exists. Every LateUpdate it rebinds if the face reference changed, mirrors the face's GUI flag
 * into the toggle, repaints when the pose hash changes, reapplies layout edits and applies the
 * state to the face. Board events come back here to reset, save and load poses and to set the
 * face's flag.
 */
using UnityEngine;
using UnityEngine.UIElements;
namespace MHBridge
{
    /// <summary>
    /// This LateUpdate runs after scripts at the default order 0 in the same frame.
    /// </summary>
    [DefaultExecutionOrder(150)]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(UIDocument))]
    public sealed class FaceBoardPanel : MonoBehaviour
    {
        [Tooltip("Baked Face Board data. Re-import the MHBridge package if the asset is missing.")]
        public FaceBoardAsset asset;
        [Tooltip("Character face that this panel drives. If empty, the panel searches its parents.")]
        public MHFace face;
        [Tooltip("Panel position from the bottom-left as a 0 to 1 fraction of the screen. Editable in Play mode.")]
        public Vector2 panelPosition = new(0.01f, 0.01f);
        [Tooltip("Panel size as a 0 to 1 fraction of the screen. Editable in Play mode.")]
        public Vector2 panelSize = new(0.42f, 0.60f);
        const string GuiDisabledMessage = "[FaceBoard] GUI controls are off on this face, so the board changes nothing. Tick \"Control face from GUI\" on the board (or Enable GUI Controls on the MHFace).";
        FaceBoardState _state;
        FaceBoardElement _element;
        VisualElement _wrap;
        UIDocument _doc;
        MHFace _bound;
        /// <summary>
        /// Last pose hash seen; a different hash means the pose changed and the board must repaint.
        /// </summary>
        int _poseHash;
        Vector2 _lastPos, _lastSize;
        void OnEnable()
        {
            _doc = GetComponent<UIDocument>();
            if (face == null) face = GetComponentInParent<MHFace>();
            if (face == null) face = FindAnyObjectByType<MHFace>();
            Rebind();
        }
        void OnDisable()
        {
            // UIDocument may outlive this component; never leave our elements behind.
            if (_wrap != null) _wrap.RemoveFromHierarchy();
            // Rebind runs again on the next OnEnable and creates a new state and element.
            _wrap = null; _element = null; _state = null; _bound = null;
        }
        void Rebind()
        {
            // Recording the bound face lets LateUpdate detect a later reassignment.
            _bound = face;
            _state = FaceBoardStates.For(face, asset);
            if (_wrap != null) _wrap.RemoveFromHierarchy();
            _wrap = null; _element = null;
            // Element is built lazily in EnsureBuilt, once the document's rootVisualElement exists.
        }
        void EnsureBuilt()
        {
            // A built element, missing state or missing document all skip building; it is retried
            // each LateUpdate.
            if (_element != null || _state == null || _doc == null) return;
            var root = _doc.rootVisualElement;
            if (root == null) return; // retried next frame
            _element = new FaceBoardElement(asset, _state);
            _element.onChanged += OnBoardChanged;
            _element.onResetPose += ResetPose;
            _element.onSavePose += SavePose;
            _element.onLoadPose += LoadPose;
            _element.onGuiControlsChanged += SetFaceGuiControls;
            _wrap = new VisualElement();
            _wrap.style.position = Position.Absolute;
            _wrap.Add(_element);
            root.Add(_wrap);
            ApplyLayout();
            _poseHash = _state.PoseHash(); // a fresh element starts clean; nothing to repaint
        }
        void OnBoardChanged()
        {
            // This runs on every pointer move of a drag, so the warning repeats for each move
            // while GUI controls are off.
            if (face != null && !face.enableGuiControls)
                Debug.LogWarning(GuiDisabledMessage, face);
        }
        public void ResetPose()
        {
            if (_state == null) return;
            _state.Reset();
            _element?.Refresh();
        }
        public void SavePose() => FaceBoardPose.SaveWithDialog(_state);
        public void LoadPose()
        {
            if (FaceBoardPose.LoadWithDialog(_state))
                _element?.Refresh(); // Apply pushes next LateUpdate; the panel shows the file now
        }
        void SetFaceGuiControls(bool on)
        {
            if (face != null) face.enableGuiControls = on;
        }
        /// <summary>
        /// Fractions are clamped to 0..1 and turned into percentages of the parent, anchored at the
        /// bottom-left; for example, panelSize.x 0.42 gives a width of 42%.
        /// </summary>
        void ApplyLayout()
        {
            if (_wrap == null) return;
            _wrap.style.left = Length.Percent(Mathf.Clamp01(panelPosition.x) * 100f);
            _wrap.style.bottom = Length.Percent(Mathf.Clamp01(panelPosition.y) * 100f);
            _wrap.style.width = Length.Percent(Mathf.Clamp01(panelSize.x) * 100f);
            _wrap.style.height = Length.Percent(Mathf.Clamp01(panelSize.y) * 100f);
            // Stored so LateUpdate reapplies layout only when the fields change.
            _lastPos = panelPosition; _lastSize = panelSize;
        }
        void LateUpdate()
        {
            if (face != _bound) Rebind(); // face reference assigned in the Inspector after enable
            if (_state == null) return;
            EnsureBuilt();
            // Set every frame, so a change made on the MHFace shows on the board's toggle.
            _element?.SetGuiControlsEnabled(face != null && face.enableGuiControls);
            int h = _state.PoseHash(); // repaint when the pose changed outside the board
            if (h != _poseHash) { _poseHash = h; _element?.Refresh(); }
            if (_wrap != null && (panelPosition != _lastPos || panelSize != _lastSize)) ApplyLayout();
            // Applied every frame while a face is bound, whether or not the board changed.
            if (face != null) _state.Apply(face);
        }
    }
}
