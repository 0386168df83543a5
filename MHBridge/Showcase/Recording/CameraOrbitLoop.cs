/*
 * Swings the camera on a level arc around the pivot, from its start position to that position's
 * mirror image across the world Z axis through the pivot, and back, always looking at the pivot at
 * the camera's starting height. Start records the centre, the start offset and the sweep angle,
 * LateUpdate turns elapsed time into a 0–1 fraction, and Place rotates the offset by that fraction
 * of the sweep.
 */
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Sweeps the camera back and forth along a circle around its start position, always facing one spot.
    ///
    /// While a shot list is running the camera holds still; otherwise it keeps swinging.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    [DisallowMultipleComponent]
    public sealed class CameraOrbitLoop : MonoBehaviour
    {
        [Tooltip("Point the camera circles and looks at, in metres. Its height is replaced by the camera's "
            + "starting height, so the camera stays level.")]
        public Vector3 pivot = Vector3.zero;

        [Tooltip("Seconds one pass from one end of the arc to the other takes.")]
        [Min(0.1f)]
        public float passSeconds = 18f;

        [Tooltip("Slows the camera down at both ends of the arc instead of turning it around abruptly.")]
        public bool ease = true;

        [Tooltip("Metres added to the distance to the pivot to get the lens focus distance.")]
        public float focusOffset;

        private Camera _camera;
        private Vector3 _center;
        private Vector3 _offset;
        private float _yawEnd;
        private float _time;

        private void Start()
        {
            _camera = GetComponent<Camera>();
            var position = transform.position;

            _center = new Vector3(pivot.x, position.y, pivot.z);
            _offset = position - _center;

            var flat = new Vector3(_offset.x, 0f, _offset.z);
            // Negating twice the offset's yaw puts the far end on the mirrored side: an offset 30°
            // right of +Z gives -60°, so the sweep ends 30° left. A camera directly above the
            // pivot gets no sweep.
            _yawEnd = flat.sqrMagnitude > 0.000001f
                ? -2f * Vector3.SignedAngle(Vector3.forward, flat, Vector3.up)
                : 0f;

            Place(0f);
        }

        private void LateUpdate()
        {
            if (ShotDirector.IsRunning)
            {
                return;
            }

            // Time only advances here, so after a shot list ends the sweep resumes where it
            // stopped.
            _time += Time.deltaTime;
            // PingPong turns time into 0→1→0, one pass every passSeconds.
            float raw = Mathf.PingPong(_time / passSeconds, 1f);
            Place(ease ? Mathf.SmoothStep(0f, 1f, raw) : raw);
        }

        private void Place(float fraction)
        {
            var position = _center + Quaternion.AngleAxis(_yawEnd * fraction, Vector3.up) * _offset;
            transform.SetPositionAndRotation(position, Quaternion.LookRotation(_center - position, Vector3.up));
            // Rotating about the vertical keeps the offset's length, so the focus distance stays
            // constant. The floor keeps it positive when focusOffset is negative.
            _camera.focusDistance = Mathf.Max(0.01f, _offset.magnitude + focusOffset);
        }
    }
}
