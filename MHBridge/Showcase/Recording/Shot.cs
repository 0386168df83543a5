/*
 * Holds the editable settings of one filmed shot as plain serializable data; its only logic is a
 * derived pose-sequence length. A Shot owns an array of ShotActor placements, one CameraMove and
 * one FaceBoardSequence. The field initializers give a new Shot an empty actor list and its own
 * camera and pose objects. CameraMove carries two groups of values, and its start field picks
 * which group applies.
 */
using System;
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Unity serializes the public fields of this [Serializable] class inline in the asset or
    /// component that holds it, so the initializers below are the values a newly added shot starts
    /// with.
    /// </summary>
    [Serializable]
    public sealed class Shot
    {
        [Tooltip("Shot name. The recording is saved under this name.")]
        public string id = "Shot";

        [Tooltip("Plays this shot. Turn it off to skip the shot without deleting it.")]
        public bool enabled = true;

        [Tooltip("Plays only the shots marked Solo, when at least one shot is marked.")]
        public bool solo;

        [Tooltip("Scene the shot plays in. Leave it empty to use the scene of the shot list.")]
        public string scenePath = "";

        [Tooltip("Characters to place for this shot. Leave the list empty to film the characters already in the scene, with the animation their own controllers play.")]
        public ShotActor[] actors = Array.Empty<ShotActor>();

        [Tooltip("Body clip every placed actor plays, unless the actor names its own. Leave it empty to keep the controller's Idle clip. Ignored for scene characters.")]
        public AnimationClip bodyClip;

        [Tooltip("Face clip every placed actor plays. Leave it empty to switch the face layer off, as a Face Board shot needs. Ignored for scene characters.")]
        public AnimationClip faceClip;

        [Tooltip("Length of the shot, in seconds. Zero plays the Face Board poses, the face clip, or the body clip once, whichever exists first; for scene characters, the longest state they start in.")]
        public float duration;

        /// <summary>
        /// Target-typed new() builds each object with its own field defaults, so every new Shot
        /// gets its own CameraMove and FaceBoardSequence rather than a null reference.
        /// </summary>
        public CameraMove camera = new();
        public FaceBoardSequence faceBoardPoses = new();
    }

    [Serializable]
    public sealed class ShotActor
    {
        [Tooltip("Character prefab to place. The runner creates it for the shot and removes it after.")]
        public GameObject prefab;
        [Tooltip("Offset from the prefab's own position, in metres.")]
        public Vector3 offset;
        [Tooltip("Turn around the vertical axis, in degrees. Zero faces the default camera.")]
        public float yaw;
        [Tooltip("Body clip for this actor alone, such as a clip retargeted to its proportions. Leave it empty to use the shot's body clip.")]
        public AnimationClip bodyClip;
        [Tooltip("Second of the face clip this actor starts from. Different values keep several actors from making the same face at the same time.")]
        public float faceStartSeconds;
    }

    /// <summary>
    /// LookAtBone is the zero value, so CameraMove.start holds it until it is set.
    /// </summary>
    public enum CameraStart
    {
        LookAtBone,
        SceneCamera,
    }

    /// <summary>
    /// FocusPoint is the zero value and so is the default pivot.
    /// </summary>
    public enum SceneCameraPivot
    {
        FocusPoint,
        SceneObject,
        WorldPoint,
    }

    [Serializable]
    public sealed class CameraMove
    {
        [Tooltip("Look At Bone frames the actors from the values below. Scene Camera starts where the scene camera stands and uses only the Scene camera values.")]
        public CameraStart start;

        [Header("Scene camera")]
        [Tooltip("Focus Point orbits the point Focus Distance ahead of the scene camera and keeps the camera's own angle. Scene Object and World Point orbit that point and keep the camera looking straight at it.")]
        public SceneCameraPivot pivot;

        [Tooltip("World point to orbit and look at, in metres. Used with the World Point pivot.")]
        public Vector3 pivotPoint;

        [Tooltip("Name of the scene object to orbit and look at. Used with the Scene Object pivot.")]
        public string pivotObject = "";

        [Tooltip("Ends the orbit at the start position mirrored across the vertical plane through the pivot along world Z, the direction the characters face. A camera that starts at x = -1 ends at x = +1, at the same distance. Orbit Yaw is ignored. Used with the Scene Object and World Point pivots.")]
        public bool mirrorEnd;

        [Tooltip("Degrees the camera circles around the pivot by the end of the shot. A positive value moves the camera to its right.")]
        public float orbitYaw;

        [Tooltip("Degrees the camera swings up around the pivot by the end of the shot.")]
        public float orbitPitch;

        [Tooltip("Metres the camera and its pivot rise by the end of the shot.")]
        public float lift;

        [Tooltip("Moves the Scene Object or World Point pivot to the height of the scene camera, so the camera stays level while it orbits.")]
        public bool keepCameraHeight = true;

        /// <summary>
        /// Worked example: for a camera that starts 4 m from the pivot, 0.75 ends it 3 m away and 2
        /// ends it 8 m away. Values above 1 therefore pull the camera back.
        /// </summary>
        [Tooltip("Distance to the pivot at the end, as a fraction of the start. 0.5 pushes in halfway; 1 keeps the distance.")]
        public float dolly = 1f;

        [Header("Look at bone")]
        [Tooltip("Bone the camera looks at. With several actors the camera looks at the average position of this bone. The position is read on the posed skeleton.")]
        public string targetBone = "head";

        /// <summary>
        /// The From and To defaults are equal here, and likewise for framing, yaw and pitch. A new
        /// CameraMove therefore keeps the same offset, framing and angles for the whole shot.
        /// </summary>
        [Tooltip("Offset added to the bone position at the start of the shot, in metres.")]
        public Vector3 offsetFrom = new(0, 0.06f, 0);

        [Tooltip("Offset added to the bone position at the end of the shot, in metres.")]
        public Vector3 offsetTo = new(0, 0.06f, 0);

        [Tooltip("Height the frame covers at the look-at point at the start, in metres. The camera distance follows from it and the lens.")]
        public float framingFrom = 0.42f;

        [Tooltip("Height the frame covers at the look-at point at the end, in metres. A smaller value than the start pushes the camera in.")]
        public float framingTo = 0.42f;

        [Tooltip("Horizontal angle at the start, in degrees. Zero faces the character head on.")]
        public float yawFrom;

        [Tooltip("Horizontal angle at the end, in degrees.")]
        public float yawTo;

        [Tooltip("Vertical angle at the start, in degrees. A positive angle raises the camera.")]
        public float pitchFrom;

        [Tooltip("Vertical angle at the end, in degrees.")]
        public float pitchTo;

        /// <summary>
        /// Example: with the look-at point 1.5 m away, the default of -0.05 gives a focus distance
        /// of 1.45 m.
        /// </summary>
        [Tooltip("Metres added to the look-at distance to get the lens focus distance. A negative value focuses in front of the look-at point.")]
        public float focusOffset = -0.05f;

        [Tooltip("Focal length in millimetres. Zero keeps the lens of the scene camera.")]
        public float focalLength;

        [Header("Both")]
        [Tooltip("Starts and ends the move slowly instead of at a constant speed.")]
        public bool ease = true;
    }

    [Serializable]
    public sealed class FaceBoardSequence
    {
        [Tooltip("Face Board pose files in play order. Leave the list empty to let the face clip drive the face.")]
        public TextAsset[] poses = Array.Empty<TextAsset>();
        [Tooltip("Seconds of neutral face before the first pose.")]
        public float leadIn = 0.8f;
        [Tooltip("Seconds each pose holds after its blend ends.")]
        public float hold = 1.2f;
        [Tooltip("Seconds the blend into each pose takes. Zero snaps from pose to pose.")]
        public float blend = 0.35f;

        /// <summary>
        /// The property pattern treats a null poses array like an empty one and returns 0.
        /// Otherwise the sum adds one more blend and a second leadIn after the last hold. With the
        /// defaults and three poses: 0.8 + 3 × (0.35 + 1.2) + 0.35 + 0.8 = 6.6 s.
        /// </summary>
        public float Length => poses is { Length: > 0 } ? leadIn + poses.Length * (blend + hold) + blend + leadIn : 0f;
    }
}
