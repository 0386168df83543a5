/*
 * Runs a character showcase scene. A UI built at runtime lets the user pick a prefab, and a
 * coroutine spawns it in place of the previous one, hides its hair and outfit, caches its renderer
 * materials and finds the camera pivots. Button handlers then switch between hair cards and
 * strands, swap clothing materials, set animator speed floats and triggers, and open the face
 * board. Each frame, LateUpdate turns mouse drag and wheel input into yaw, pitch and distance, and
 * eases a sideways shift while the board is open. ApplyCamera then places the camera and sets its
 * focus distance. Most handlers end with RefreshLabels or RefreshNotices so the panel texts follow
 * the shared state fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem.UI;

namespace MHBridge.Showcase
{
    /// <summary>
    /// Demo glue only; all MH animation/material logic stays in the shipped plugin libraries.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ShowcaseDemoController : MonoBehaviour
    {
        /// <summary>
        /// One selectable entry. SelectCharacter skips entries that are null or have no safePrefab,
        /// and a null clothed material makes SetClothing keep each renderer's own material.
        /// </summary>
        [Serializable]
        public sealed class CharacterOption
        {
            public string displayName;
            /// <summary>
            /// SwitchCharacter looks up parts of the spawned instance by name: direct children
            /// MHCards, MHHair and a child ending in _Outfits, a SphereCollider named Focus, and
            /// renderers under body_LodGroup or head_LodGroup.
            /// </summary>
            public GameObject safePrefab;
            [Tooltip("World position where this character appears. Set each entry in the scene Inspector.")]
            public Vector3 spawnPosition;
            /// <summary>
            /// Applied to every cached body renderer while clothing is on; clothedHead does the
            /// same for head renderers.
            /// </summary>
            public Material clothedBody;
            public Material clothedHead;
        }

        [Header("Demo assets")]
        public CharacterOption[] characters = Array.Empty<CharacterOption>();
        /// <summary>
        /// Replaces the spawned animator's controller; SetAnimationSpeed and PlayTake drive its
        /// FaceSpeed, BodySpeed and trigger parameters by name.
        /// </summary>
        public RuntimeAnimatorController animationController;
        public FaceBoardPanel faceBoard;

        [Header("Camera")]
        public Camera viewCamera;
        /// <summary>
        /// Searched by exact name anywhere under the character; if absent, the body pivot falls
        /// back to 1.1 units above the character root.
        /// </summary>
        public string bodyBone = "spine_05";
        [Tooltip("Bone used to center the head view. FACIAL_C_Nose places the face around the middle of the frame; the head bone is used if this bone is absent.")]
        public string headBone = "FACIAL_C_Nose";
        /// <summary>
        /// Vertical world span that a view fits into the camera's field of view; SetView turns this
        /// value and headFraming into an orbit distance.
        /// </summary>
        public float bodyFraming = 3f;
        public float headFraming = 0.62f;
        /// <summary>
        /// x is the minimum and y the maximum for every distance, both from SetView and from wheel
        /// zoom.
        /// </summary>
        public Vector2 distanceLimits = new Vector2(0.3f, 12f);
        /// <summary>
        /// Degrees of turn per full screen width or height of drag; at 240, dragging across the
        /// whole screen width turns the camera by 240 degrees.
        /// </summary>
        public float orbitSpeed = 240f;
        public float zoomSpeed = 0.3f;
        public float focusOffset = -0.05f;
        [Tooltip("The camera cannot move behind this world Z coordinate.")]
        public float minCameraZ = -0.9f;
        [Tooltip("Horizontal camera shift in view space while Face Board is open. " +
                 "Negative values move the camera left and keep the character visible " +
                 "to the right of the board. Head views limit the magnitude to keep the face framed.")]
        public float faceBoardCameraShift = -0.30f;

        /// <summary>
        /// Spawned instance; null until the first switch spawns one, and most handlers return early
        /// while it is null.
        /// </summary>
        private GameObject current;
        private Animator animator;
        /// <summary>
        /// Collider named Focus on the current character; in head view ApplyCamera raycasts it to
        /// set the focus distance.
        /// </summary>
        private SphereCollider headFocusSphere;
        /// <summary>
        /// Parallel to bareBody: index i in both lists refers to the same renderer, which
        /// SetClothing relies on to restore materials; headRenderers and bareHead pair up the same
        /// way.
        /// </summary>
        private readonly List<SkinnedMeshRenderer> bodyRenderers = new List<SkinnedMeshRenderer>();
        private readonly List<SkinnedMeshRenderer> headRenderers = new List<SkinnedMeshRenderer>();
        private readonly List<Material> bareBody = new List<Material>();
        private readonly List<Material> bareHead = new List<Material>();
        /// <summary>
        /// Head framing target: the headBone transform, or the bone named head when headBone is
        /// absent.
        /// </summary>
        private Transform headAnchor;
        private Transform cards;
        private Transform strands;
        /// <summary>
        /// Last direct child of the root whose name ends in _Outfits; it is shown only while
        /// clothed.
        /// </summary>
        private GameObject outfit;

        private CharacterOption selected;
        private GameObject selectionPanel;
        private GameObject controlsPanel;
        private GameObject warningPanel;
        private Text statusText, hairText, clothingText, faceToggleText, bodyToggleText;
        private GameObject presetPanel;
        private GameObject hairNoticePanel;
        private Text hairNoticeText;
        /// <summary>
        /// Set once the strands warning is confirmed and not cleared on a character switch, so the
        /// warning appears once per component lifetime.
        /// </summary>
        private bool warnedStrands;
        private bool facePlaying = true;
        private bool bodyPlaying = true;
        private bool clothed;
        /// <summary>
        /// Generation counter that each SetHair and each switch increments. A CleanupStrands
        /// coroutine started earlier then sees a different number and skips its unload and
        /// collection.
        /// </summary>
        private int hairCleanupVersion;
        /// <summary>
        /// bodyPivot and headPivot are computed per character; pivot is whichever one the last
        /// ShowBody or ShowHead chose, and the camera orbits it.
        /// </summary>
        private Vector3 bodyPivot, headPivot, pivot;
        private float distance, yaw, pitch;
        /// <summary>
        /// Eased value between 0 and faceBoardCameraShift; it is reset to 0 on a switch so a new
        /// character starts unshifted.
        /// </summary>
        private float currentBoardShift;
        private bool headViewActive;
        private bool dragging;
        private Vector2 previousMouse;
        /// <summary>
        /// Running switch coroutine, kept so a new selection can stop it; SwitchCharacter clears it
        /// when it finishes.
        /// </summary>
        private Coroutine switchRoutine;

        private static readonly Color PanelColor = new Color(0.07f, 0.10f, 0.14f, 0.94f);
        private static readonly Color ButtonColor = new Color(0.17f, 0.25f, 0.32f, 0.98f);
        private static readonly Color TextColor = new Color(0.94f, 0.96f, 0.98f);
        /// <summary>
        /// Shared by the static UI helpers; BuildInterface assigns it before any label is created.
        /// </summary>
        private static Font font;

        void Start()
        {
            Application.runInBackground = true;
            if (viewCamera == null) viewCamera = Camera.main;
            // The board starts hidden; ToggleFaceBoard opens it once a character with an MHFace is
            // loaded.
            if (faceBoard != null) faceBoard.gameObject.SetActive(false);
            // BuildInterface must run first, because ShowSelection and every handler use the
            // panels and Text fields it creates.
            BuildInterface();
            ShowSelection();
        }

        /// <summary>
        /// Entry point for the selection buttons. Out-of-range indexes, null entries and entries
        /// without a prefab do nothing, so a "Missing character" button has no effect. A switch
        /// already in progress is stopped and replaced by the new one.
        /// </summary>
        public void SelectCharacter(int index)
        {
            if (index < 0 || index >= characters.Length || characters[index] == null ||
                characters[index].safePrefab == null) return;
            if (switchRoutine != null) StopCoroutine(switchRoutine);
            switchRoutine = StartCoroutine(SwitchCharacter(characters[index]));
        }

        private IEnumerator SwitchCharacter(CharacterOption choice)
        {
            // Hides every panel and unbinds the face board from the old face before that character
            // is destroyed.
            warningPanel.SetActive(false); selectionPanel.SetActive(false); controlsPanel.SetActive(false);
            if (faceBoard != null) {
                if (faceBoard.face != null) faceBoard.face.enableGuiControls = false;
                faceBoard.gameObject.SetActive(false);
                faceBoard.face = null;
            }
            currentBoardShift = 0f;
            // Bumping the version cancels any strand cleanup still waiting from the old character.
            presetPanel.SetActive(false); hairNoticePanel.SetActive(false); hairCleanupVersion++;
            // Destroy takes effect at the end of the frame, so the routine waits one frame before
            // unloading assets that are no longer referenced, then forces a managed collection.
            if (current != null) { current.SetActive(false); Destroy(current); current = null; yield return null; yield return Resources.UnloadUnusedAssets(); System.GC.Collect(); }
            selected = choice;
            current = Instantiate(choice.safePrefab, choice.spawnPosition, Quaternion.identity);
            current.name = choice.displayName; current.transform.position = choice.spawnPosition;
            headFocusSphere = null;
            // Takes the first SphereCollider named Focus, including on inactive objects; when
            // there is none, the field stays null and raycast focusing is off.
            foreach (SphereCollider s in current.GetComponentsInChildren<SphereCollider>(true)) {
                if (s.name == "Focus") { headFocusSphere = s; break; }
            }
            // Transform.Find with a plain name checks direct children only. Both hair roots start
            // hidden, so every character opens with hair Off.
            cards = current.transform.Find("MHCards"); strands = current.transform.Find("MHHair");
            if (cards != null) cards.gameObject.SetActive(false);
            if (strands != null) strands.gameObject.SetActive(false);
            // Hair helper components are disabled on spawn, and nothing in this class enables them
            // again.
            foreach (MHHairLodHelper helper in current.GetComponentsInChildren<MHHairLodHelper>(true)) helper.enabled = false;
            foreach (MHHairTopologyPin pin in current.GetComponentsInChildren<MHHairTopologyPin>(true)) pin.enabled = false;
            outfit = null;
            // When more than one child ends in _Outfits, the loop keeps the last match.
            foreach (Transform child in current.transform)
                if (child.name.EndsWith("_Outfits", StringComparison.OrdinalIgnoreCase)) outfit = child.gameObject;
            if (outfit != null) outfit.SetActive(false);
            // Materials are cached before any clothing is applied, so the cached ones are the bare
            // materials.
            CacheBodyAndHead(); clothed = false;
            animator = current.GetComponentInChildren<Animator>(true);
            // If either object is missing, the assignment is skipped and the speed and trigger
            // calls go to whatever controller the Animator already has.
            if (animator != null && animationController != null) animator.runtimeAnimatorController = animationController;
            facePlaying = bodyPlaying = true;
            if (faceBoard != null) faceBoard.face = current.GetComponentInChildren<MHFace>(true);
            // The body pivot is read from the pose at instantiation, before any animation frame
            // has run.
            bodyPivot = BonePosition(bodyBone, current.transform.position + Vector3.up * 1.1f);
            headAnchor = FindBone(headBone) ?? FindBone("head");
            // Both speed floats are set to 1 so the animator matches facePlaying and bodyPlaying,
            // which were just reset to true.
            current.SetActive(true); SetAnimationSpeed("FaceSpeed", true); SetAnimationSpeed("BodySpeed", true);
            // Two frames pass so the animator has updated the pose before the head position is
            // read, unlike bodyPivot above; without a head bone, the fallback is 1.6 units above
            // the root.
            yield return null; yield return null;
            headPivot = headAnchor != null ? headAnchor.position : current.transform.position + Vector3.up * 1.6f;
            // Head view is the starting view, with yaw and pitch at zero. The controls appear only
            // now, once the pivots and labels are ready.
            yaw = pitch = 0f; ShowHead(); RefreshLabels(); RefreshNotices(); controlsPanel.SetActive(true);
            switchRoutine = null;
        }

        private Vector3 BonePosition(string boneName, Vector3 fallback)
        {
            Transform bone = FindBone(boneName); return bone != null ? bone.position : fallback;
        }

        /// <summary>
        /// Scans the whole hierarchy, including inactive objects and the root itself, on every call
        /// and returns the first exact name match.
        /// </summary>
        private Transform FindBone(string boneName)
        {
            foreach (Transform child in current.GetComponentsInChildren<Transform>(true))
                if (child.name == boneName) return child;
            return null;
        }

        /// <summary>
        /// Assigns each skinned renderer to the nearest ancestor named body_LodGroup or
        /// head_LodGroup, walking parents up to but not including the root. Renderers under neither
        /// are ignored and never receive clothing materials. Each kept renderer's current
        /// sharedMaterial is stored at the same index.
        /// </summary>
        private void CacheBodyAndHead()
        {
            bodyRenderers.Clear(); headRenderers.Clear(); bareBody.Clear(); bareHead.Clear();
            foreach (SkinnedMeshRenderer renderer in current.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                for (Transform t = renderer.transform.parent; t != null && t != current.transform; t = t.parent) {
                    if (t.name == "body_LodGroup") { bodyRenderers.Add(renderer); bareBody.Add(renderer.sharedMaterial); break; }
                    if (t.name == "head_LodGroup") { headRenderers.Add(renderer); bareHead.Add(renderer.sharedMaterial); break; }
                }
            }
        }

        /// <summary>
        /// When enabling, body renderers get clothedBody and head renderers get clothedHead; when
        /// disabling, or when a clothed material is null, each renderer gets its cached bare
        /// material back. Example: with clothedHead null, enabling clothes the body while head
        /// renderers keep their bare materials.
        /// </summary>
        public void SetClothing(bool enabled)
        {
            if (current == null || selected == null) return;
            clothed = enabled;
            for (int i = 0; i < bodyRenderers.Count; i++)
                bodyRenderers[i].sharedMaterial = enabled && selected.clothedBody != null ? selected.clothedBody : bareBody[i];
            for (int i = 0; i < headRenderers.Count; i++)
                headRenderers[i].sharedMaterial = enabled && selected.clothedHead != null ? selected.clothedHead : bareHead[i];
            if (outfit != null) outfit.SetActive(enabled);
            RefreshLabels();
        }

        /// <summary>
        /// No hair hides both hair roots; Cards shows card hair and hides strands.
        /// </summary>
        public void ShowNoHair() => SetHair(false, false);
        public void ShowCards() => SetHair(true, false);

        /// <summary>
        /// The first strand request only opens the warning. ConfirmStrands then shows the strands
        /// and sets warnedStrands, so later requests skip the warning.
        /// </summary>
        public void RequestStrands()
        {
            if (current == null) return;
            if (!warnedStrands) { warningPanel.SetActive(true); return; }
            SetHair(false, true);
        }

        public void ConfirmStrands(){ warnedStrands = true; warningPanel.SetActive(false); SetHair(false, true); }

        /// <summary>
        /// Shows at most one hair type. Turning cards on first activates each direct child of
        /// cards, so children hidden individually become visible again.
        /// </summary>
        private void SetHair(bool showCards, bool showStrands)
        {
            if (current == null) return;
            hairCleanupVersion++;
            // Read before the change, so cleanup is scheduled only when strands go from shown to
            // hidden, not when they were already hidden.
            bool strandsWereShown = strands != null && strands.gameObject.activeSelf;
            if (cards != null) { if (showCards) foreach (Transform child in cards) child.gameObject.SetActive(true); cards.gameObject.SetActive(showCards); }
            if (strands != null) strands.gameObject.SetActive(showStrands);
            // Release unused strand assets only after the switch has completed.
            if (strandsWereShown && !showStrands) StartCoroutine(CleanupStrands(hairCleanupVersion));
            RefreshLabels(); RefreshNotices();
        }

        /// <summary>
        /// Waits one frame after deactivation, then unloads unused assets and collects. The version
        /// is checked both before the unload and after it, and a hair change or switch in between
        /// cancels the remaining work.
        /// </summary>
        private IEnumerator CleanupStrands(int version)
        {
            yield return null;
            if (version != hairCleanupVersion) yield break;
            yield return Resources.UnloadUnusedAssets();
            if (version == hairCleanupVersion) System.GC.Collect();
        }

        /// <summary>
        /// The named float parameter is set to 1 for playing and 0 for stopped.
        /// </summary>
        private void SetAnimationSpeed(string parameter, bool playing)
        {
            if (animator != null) animator.SetFloat(parameter, playing ? 1f : 0f);
        }

        public void ToggleFace(){ facePlaying = !facePlaying; SetAnimationSpeed("FaceSpeed", facePlaying); RefreshLabels(); }
        public void ToggleBody(){ bodyPlaying = !bodyPlaying; SetAnimationSpeed("BodySpeed", bodyPlaying); RefreshLabels(); }
        /// <summary>
        /// A take first forces its part, face or body, back to full speed, so a trigger fired while
        /// that part is stopped still plays.
        /// </summary>
        private void PlayTake(string parameter, bool face){ if (animator==null) return; if (face){facePlaying=true;SetAnimationSpeed("FaceSpeed", true);} else {bodyPlaying=true;SetAnimationSpeed("BodySpeed", true);}
            // Triggers are consumed by the state machine, so repeated button
            // presses behave like repeated performances.
            animator.SetTrigger(parameter); RefreshLabels(); }
        public void PlaySmile() => PlayTake("PlaySmile", true);
        public void PlayScream() => PlayTake("PlayScream", true);
        public void PlayFear() => PlayTake("PlayFear", true);
        public void PlayExercise() => PlayTake("MoveBody", false);
        /// <summary>
        /// Opens the board if it is hidden and closes it if it is shown, binding it to the current
        /// character's MHFace and turning that face's GUI controls on or off to match. Without an
        /// MHFace nothing changes. RefreshNotices then shows the preset hint and moves the hair
        /// notice below it.
        /// </summary>
        public void ToggleFaceBoard()
        {
            if (faceBoard == null || current == null) return;
            bool show = !faceBoard.gameObject.activeSelf;
            MHFace face = current.GetComponentInChildren<MHFace>(true);
            if (face == null) return;
            face.enableGuiControls = show;
            faceBoard.face = face;
            faceBoard.gameObject.SetActive(show);
            RefreshNotices();
        }
        public void ShowBody() => SetView(bodyPivot, bodyFraming, false);
        public void ShowHead() => SetView(headPivot, headFraming, true);

        private void SetView(Vector3 target, float framing, bool head)
        {
            if (viewCamera == null) return;
            headViewActive = head;
            pivot = target;
            // The distance fits framing units into the vertical field of view. At 60 degrees, tan
            // 30° ≈ 0.577, so head framing 0.62 gives 0.31 / 0.577 ≈ 0.54 and body framing 3 gives
            // about 2.6, both inside the 0.3 to 12 limits.
            distance = Mathf.Clamp(framing * 0.5f / Mathf.Tan(viewCamera.fieldOfView * Mathf.Deg2Rad * 0.5f), distanceLimits.x, distanceLimits.y);
            // Yaw is kept so switching views does not spin the orbit; only pitch resets to level.
            pitch = 0f; ApplyCamera();
        }

        void LateUpdate()
        {
            if (current == null || viewCamera == null) return;
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse != null)
            {
                // A drag starts only when the press lands outside UI, then continues until
                // release, even across panels.
                if (mouse.leftButton.wasPressedThisFrame && !PointerOverUi()) {
                    dragging = true;
                    previousMouse = mouse.position.ReadValue();
                }
                if (!mouse.leftButton.isPressed) dragging = false;
                if (dragging) {
                    Vector2 mousePosition = mouse.position.ReadValue();
                    Vector2 delta = mousePosition - previousMouse; previousMouse = mousePosition;
                    // Movement is divided by the screen size, with a floor of 1 to avoid dividing
                    // by zero. On a 1920-pixel-wide screen, a 480-pixel drag to the right lowers
                    // yaw by 60 degrees; pitch stays between -30 and 60.
                    yaw -= delta.x / Mathf.Max(1, Screen.width) * orbitSpeed;
                    pitch = Mathf.Clamp(pitch + delta.y / Mathf.Max(1, Screen.height) * orbitSpeed, -30f, 60f);
                }
                if (!PointerOverUi()) {
                    float wheel = mouse.scroll.ReadValue().y;
                    // Scroll magnitudes of 100 or more are treated as multiples of 120 per notch,
                    // so 120 becomes 1 and -240 becomes -2; smaller values are used unchanged.
                    // Each unit moves the camera zoomSpeed closer or farther.
                    float zoomInput = Mathf.Abs(wheel) >= 100f ? wheel / 120f : wheel;
                    distance = Mathf.Clamp(distance - zoomInput * zoomSpeed, distanceLimits.x, distanceLimits.y);
                }
            }
            float targetBoardShift =
                faceBoard != null && faceBoard.gameObject.activeSelf
                    ? faceBoardCameraShift
                    : 0f;
            // Ease toward the target over unscaled time so showing/hiding the
            // board does not pop the camera. Shift sideways only, so
            // the view direction is unchanged.
            currentBoardShift = Mathf.Lerp(
                currentBoardShift,
                targetBoardShift,
                1f - Mathf.Exp(-8f * Time.unscaledDeltaTime));
            // Runs every frame, so pivot, distance, yaw, pitch and shift changes made anywhere
            // take effect here.
            ApplyCamera();
        }

        private void ApplyCamera()
        {
            // With yaw and pitch at zero, the camera sits distance units along +Z from the pivot;
            // positive pitch raises it.
            Vector3 direction = Quaternion.Euler(-pitch, yaw, 0f) * new Vector3(0f, 0f, distance);
            // Height is kept at 0.05 or more and Z at minCameraZ or more. The look rotation is
            // computed after these clamps, so the camera still faces the pivot from wherever it
            // ends up.
            Vector3 worldPosition = pivot + direction; worldPosition.y = Mathf.Max(0.05f, worldPosition.y);
            worldPosition.z = Mathf.Max(minCameraZ, worldPosition.z);
            Quaternion lookRotation = Quaternion.LookRotation(pivot - worldPosition, Vector3.up);
            // boardSpace is the body-view distance, so the shift equals faceBoardCameraShift at
            // that distance and scales with distance otherwise. Example: at a head distance of
            // 0.54, -0.30 × 0.54 / 2.6 ≈ -0.062, inside the ±0.16 clamp.
            float boardSpace =
                bodyFraming * 0.5f /
                Mathf.Tan(viewCamera.fieldOfView * Mathf.Deg2Rad * 0.5f);
            float appliedBoardShift =
                currentBoardShift * distance / Mathf.Max(0.01f, boardSpace);
            // Keep the character well inside the frame even when the board
            // is larger than the side margin; clamping here keeps the
            // horizontal push and the focus estimate consistent.
            appliedBoardShift = Mathf.Clamp(
                appliedBoardShift,
                -distance * 0.30f,
                distance * 0.30f);
            // The shift runs along the camera's right axis, so the view direction is unchanged. Z
            // is clamped again because the sideways move can cross minCameraZ.
            Vector3 shift = lookRotation * Vector3.right * appliedBoardShift;
            Vector3 shiftedPosition = worldPosition + shift;
            shiftedPosition.z = Mathf.Max(minCameraZ, shiftedPosition.z);
            viewCamera.transform.position = shiftedPosition; viewCamera.transform.rotation = lookRotation;
            // The default focus distance uses the unshifted orbit position plus focusOffset.
            float hitDistance = Vector3.Distance(worldPosition, pivot) + focusOffset;
            if (headViewActive && headFocusSphere != null && headFocusSphere.enabled &&
                headFocusSphere.gameObject.activeInHierarchy)
            {
                // Bones can move between physics steps, so syncing updates the collider before the
                // raycast.
                Physics.SyncTransforms();
                // Unshift along the same horizontal axis used for the camera,
                // then read the focal plane from the head focus sphere.
                Vector3 hitOrigin = shiftedPosition - shift;
                Ray ray = new Ray(hitOrigin, lookRotation * Vector3.forward);
                // A miss within 100 units keeps the default distance; either result is floored at
                // 0.01.
                if (headFocusSphere.Raycast(ray, out RaycastHit hit, 100f)) hitDistance = hit.distance;
            }
            viewCamera.focusDistance = Mathf.Max(0.01f, hitDistance);
        }

        /// <summary>
        /// Returns false when no EventSystem exists, so the mouse then always drives the camera.
        /// </summary>
        private static bool PointerOverUi() =>
            EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        /// <summary>
        /// Called from Start and from the Change character button.
        /// </summary>
        private void ShowSelection()
        {
            selectionPanel.SetActive(true);
            // Returning from another character should not hide controls
            // for the character still loaded.
            controlsPanel.SetActive(current != null);
        }

        /// <summary>
        /// Does nothing until a character has been chosen. Strands are checked before cards, so
        /// Strands wins if both are active.
        /// </summary>
        private void RefreshLabels()
        {
            if (selected == null) return;
            statusText.text = selected.displayName;
            hairText.text = strands!=null && strands.gameObject.activeSelf ? "Strands" : cards!=null && cards.gameObject.activeSelf ? "Cards" : "Off";
            clothingText.text = clothed ? "On" : "Off"; faceToggleText.text = facePlaying ? "Stop face" : "Play face"; bodyToggleText.text = bodyPlaying ? "Stop body" : "Play body";
        }

        /// <summary>
        /// Both notice panels share the top-left anchor and offset. While the board is open, the
        /// preset hint takes the top slot and the hair notice drops to -122, below the 95-unit-tall
        /// hint. Card text wins when cards and strands are both visible; when neither is, the panel
        /// hides and keeps its old text.
        /// </summary>
        private void RefreshNotices()
        {
            bool boardOpen = faceBoard != null && faceBoard.gameObject.activeSelf;
            bool cardsVisible = current != null && cards != null && cards.gameObject.activeSelf;
            bool strandsVisible = current != null && strands != null && strands.gameObject.activeSelf;
            presetPanel.SetActive(boardOpen);
            hairNoticePanel.SetActive(cardsVisible || strandsVisible);
            if (cardsVisible) hairNoticeText.text = "Hair cards on the face are not skinned. They follow bones and may move oddly with facial animation. Cards are mainly intended for distant LODs.";
            else if (strandsVisible) hairNoticeText.text = "Strands use the standard, unoptimized settings. Performance may be poor and memory use may be high.";
            ((RectTransform)hairNoticePanel.transform).anchoredPosition = new Vector2(18f, boardOpen ? -122f : -18f);
        }

        /// <summary>
        /// An EventSystem with the Input System UI module is created only if the scene has none.
        /// The overlay canvas scales from a 1920 by 1080 reference, weighting width and height
        /// equally.
        /// </summary>
        private void BuildInterface()
        {
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (FindFirstObjectByType<EventSystem>() == null)
                new GameObject("Showcase EventSystem",
                    typeof(EventSystem), typeof(InputSystemUIInputModule)).GetComponent<EventSystem>();
            GameObject canvasObject = new GameObject("Showcase UI", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = canvasObject.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 50;
            CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920, 1080); scaler.matchWidthOrHeight = 0.5f;

            selectionPanel = Panel(canvasObject.transform, "Select character", new Vector2(.5f,.5f), new Vector2(.5f,.5f), new Vector2(400,280), Vector2.zero);
            Label(selectionPanel.transform, "Choose a character",25,40,FontStyle.Bold);
            for (int i=0;i<characters.Length;i++)
            {
                // index is copied per iteration so each lambda passes its own value; null entries
                // still get a button.
                int index=i; string title=characters[i]!=null?characters[i].displayName:"Missing character";
                Button(selectionPanel.transform,title,()=>SelectCharacter(index));
            }

            // Anchored to the top-right corner, 18 units in from each edge.
            controlsPanel = Panel(canvasObject.transform, "Demo controls", Vector2.one, Vector2.one, new Vector2(320,920), new Vector2(-18,-18));
            controlsPanel.GetComponent<VerticalLayoutGroup>().spacing = 8;
            statusText = Label(controlsPanel.transform, "Character",22,38,FontStyle.Bold);
            Button(controlsPanel.transform,"Change character",ShowSelection);
            // Each section gets its preferred height inside the controls panel. Button returns its
            // label Text, which is how faceToggleText and bodyToggleText are kept for relabeling.
            GameObject hair = Section(controlsPanel.transform,"HAIR",178); hairText=Label(hair.transform,"Off",16,25,FontStyle.Normal);
            Button(hair.transform,"No hair",ShowNoHair);Button(hair.transform,"Cards",ShowCards);Button(hair.transform,"Strands",RequestStrands);
            GameObject clothes = Section(controlsPanel.transform,"CLOTHING",110);clothingText=Label(clothes.transform,"Off",16,25,FontStyle.Normal);Button(clothes.transform,"Toggle clothing",()=>SetClothing(!clothed));
            GameObject ftake = Section(controlsPanel.transform,"FACE ANIMATION",195);faceToggleText=Button(ftake.transform,"Stop face",ToggleFace);Button(ftake.transform,"Smile",PlaySmile);Button(ftake.transform,"Scream",PlayScream);Button(ftake.transform,"Fear",PlayFear);
            GameObject btake = Section(controlsPanel.transform,"BODY ANIMATION",119);bodyToggleText=Button(btake.transform,"Stop body",ToggleBody);Button(btake.transform,"Exercise",PlayExercise);
            GameObject cam = Section(controlsPanel.transform,"CAMERA & FACE",157);Button(cam.transform,"Body view",ShowBody);Button(cam.transform,"Head view",ShowHead);Button(cam.transform,"Face Board",ToggleFaceBoard);

            warningPanel = Panel(canvasObject.transform,"Strands warning",new Vector2(.5f,.5f),new Vector2(.5f,.5f),new Vector2(530,230),Vector2.zero);
            // Continue calls ConfirmStrands; Cancel only hides the panel and leaves warnedStrands
            // unset, so the next request warns again.
            Label(warningPanel.transform,"Strands may run slowly and use substantial memory with the standard, unoptimized settings.",19,105,FontStyle.Normal);Button(warningPanel.transform,"Continue",ConfirmStrands);Button(warningPanel.transform,"Cancel",()=>warningPanel.SetActive(false));warningPanel.SetActive(false);
            presetPanel = Panel(canvasObject.transform, "Preset hint", new Vector2(0,1), new Vector2(0,1), new Vector2(670,95), new Vector2(18,-18));
            Label(presetPanel.transform, "Face Board presets are in the project's StreamingAssets/FaceBoardPresets folder. Use Load Pose in the board to open one.", 17,78,FontStyle.Normal);
            presetPanel.SetActive(false);
            hairNoticePanel = Panel(canvasObject.transform, "Hair notice", new Vector2(0,1), new Vector2(0,1), new Vector2(670,95), new Vector2(18,-18));
            hairNoticeText = Label(hairNoticePanel.transform,"",17,78,FontStyle.Normal); hairNoticePanel.SetActive(false);
        }

        /// <summary>
        /// Anchor and pivot are the same point, so offset is measured from that screen point. The
        /// layout sizes each child from its preferred height without stretching it.
        /// </summary>
        private static GameObject Panel(Transform parent,string name,Vector2 anchor,Vector2 pivotPoint,Vector2 size,Vector2 offset)
        {
            GameObject panel=new GameObject(name,typeof(RectTransform),typeof(Image),typeof(VerticalLayoutGroup));panel.transform.SetParent(parent,false);RectTransform rt=(RectTransform)panel.transform;rt.anchorMin=rt.anchorMax=anchor;rt.pivot=pivotPoint;rt.sizeDelta=size;rt.anchoredPosition=offset;panel.GetComponent<Image>().color=PanelColor;
            VerticalLayoutGroup layout=panel.GetComponent<VerticalLayoutGroup>();layout.padding=new RectOffset(14,14,10,10);layout.spacing=3;layout.childControlHeight=true;layout.childForceExpandHeight=false;return panel;
        }

        /// <summary>
        /// Adds its heading as the first child label; later children stack beneath it.
        /// </summary>
        private static GameObject Section(Transform parent,string heading,float height)
        {
            GameObject section=new GameObject(heading,typeof(RectTransform),typeof(Image),typeof(VerticalLayoutGroup),typeof(LayoutElement));section.transform.SetParent(parent,false);section.GetComponent<Image>().color=new Color(.11f,.16f,.21f,.98f);section.GetComponent<LayoutElement>().preferredHeight=height;
            VerticalLayoutGroup layout=section.GetComponent<VerticalLayoutGroup>();layout.padding=new RectOffset(10,10,8,8);layout.spacing=4;layout.childControlHeight=true;layout.childForceExpandHeight=false;Label(section.transform,heading,16,27,FontStyle.Bold);return section;
        }

        /// <summary>
        /// Reads the static font, so BuildInterface must assign it before any label is created.
        /// </summary>
        private static Text Label(Transform parent,string text,int size,float height,FontStyle style)
        {
            GameObject labelObject=new GameObject(text,typeof(RectTransform),typeof(Text),typeof(LayoutElement));labelObject.transform.SetParent(parent,false);labelObject.GetComponent<LayoutElement>().preferredHeight=height;
            Text label=labelObject.GetComponent<Text>();label.font=font;label.fontSize=size;label.fontStyle=style;label.color=TextColor;label.alignment=TextAnchor.MiddleLeft;label.text=text;return label;
        }

        /// <summary>
        /// The caption label is stretched over the whole button and centred. It is returned so
        /// callers can change the caption later.
        /// </summary>
        private static Text Button(Transform parent,string title,UnityAction action)
        {
            GameObject buttonObject=new GameObject(title,typeof(RectTransform),typeof(Image),typeof(Button),typeof(LayoutElement));buttonObject.transform.SetParent(parent,false);buttonObject.GetComponent<LayoutElement>().preferredHeight=34;buttonObject.GetComponent<Image>().color=ButtonColor;buttonObject.GetComponent<Button>().onClick.AddListener(action);
            Text text=Label(buttonObject.transform,title,17,34,FontStyle.Normal);RectTransform textRect=(RectTransform)text.transform;textRect.anchorMin=Vector2.zero;textRect.anchorMax=Vector2.one;textRect.offsetMin=textRect.offsetMax=Vector2.zero;text.alignment=TextAnchor.MiddleCenter;return text;
        }
    }
}
