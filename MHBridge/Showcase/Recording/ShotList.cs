/*
 * Defines the run modes and the ScriptableObject asset that holds the settings shared by every
 * shot of a run, followed by the shots in play order. The asset holds data only. Its capture size,
 * frame rate and warm-up count apply to all shots. Its scenePath serves every shot whose own scene
 * field is left empty.
 */
using System;
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Preview is the zero value, so a field of this type defaults to it.
    /// </summary>
    public enum ShotRunMode
    {
        Preview,
        Record,
        TestFrames,
        FaceBoardStills,
    }

    /// <summary>
    /// CreateAssetMenu adds an entry to Unity's Create asset menu that makes a new asset named
    /// VideoShots.
    /// </summary>
    [CreateAssetMenu(fileName = "VideoShots", menuName = "MHBridge Showcase/Video Shot List")]
    public sealed class ShotList : ScriptableObject
    {
        [Tooltip("Controller every placed actor runs. The shot's body and face clips replace the clips of its Idle and face states. Actors that are already in the scene keep their own controllers.")]
        public RuntimeAnimatorController animatorController;

        /// <summary>
        /// At the default 30 fps, 60 warm-up frames give each shot 2 seconds of game time.
        /// </summary>
        [Tooltip("Frames each shot runs with the animation held on its first pose before recording starts. Hair, exposure, and temporal anti-aliasing settle during these frames.")]
        public int warmUpFrames = 60;

        [Tooltip("Second of the animation that Record Test Frames captures. The same frame, at the same frame rate, is what the Unreal render compares against.")]
        public float testFrameSeconds = 3f;

        [Header("Output")]
        [Tooltip("Folder for recordings, relative to the project folder. Each run writes into a subfolder named after its start time.")]
        public string outputFolder = "../Capture/Video";

        /// <summary>
        /// Together with the default height, 2560 by 1440 gives a 16:9 frame.
        /// </summary>
        [Tooltip("Width of the recording, in pixels. The Recorder resizes the Game view to it.")]
        public int width = 2560;

        [Tooltip("Height of the recording, in pixels.")]
        public int height = 1440;

        /// <summary>
        /// At 30, every rendered frame moves the game clock by 1/30 s, about 33.3 ms.
        /// </summary>
        [Tooltip("Frame rate of the recording. Every frame advances the game by exactly one frame of this rate, however long it takes to render, so a slow scene records slowly but plays back at full speed. Keep it equal to the Unreal render.")]
        public int frameRate = 30;

        [Tooltip("Face Board layout the pose files were saved with.")]
        public FaceBoardAsset faceBoard;

        [Header("Face Board stills")]
        [Tooltip("Character placed in the scene for the Face Board stills. The panel drives its face.")]
        public GameObject faceBoardCharacter;

        [Tooltip("Face Board panel prefab to place on screen.")]
        public GameObject faceBoardPanel;

        /// <summary>
        /// With the defaults, the panel spans x from 0.175 to 0.825 of the screen. That leaves
        /// 0.175 on each side, so it sits centred and covers the full height from the bottom.
        /// </summary>
        [Tooltip("Panel position from the bottom left, as a 0 to 1 fraction of the screen.")]
        public Vector2 faceBoardPanelPosition = new(0.175f, 0f);

        [Tooltip("Panel size, as a 0 to 1 fraction of the screen.")]
        public Vector2 faceBoardPanelSize = new(0.65f, 1f);

        [Tooltip("Folder for the stills, relative to the project folder. Files are named <number>_<pose>.png, starting with 00_Neutral, and replace earlier ones.")]
        public string faceBoardStillsFolder = "../Capture/FaceBoard";

        [Header("Scene")]
        [Tooltip("Scene for every shot that leaves its own Scene field empty. Its lighting is set up for a character that stands at the origin.")]
        public string scenePath = "Assets/MHBridge/Demo/DemoScene.unity";

        [Header("Shots")]
        [Tooltip("Shots in play order. When any shot is marked Solo, the runner plays the solo shots only. Keep shots of one scene together, so that the scene loads once.")]
        public Shot[] shots = Array.Empty<Shot>();
    }
}
