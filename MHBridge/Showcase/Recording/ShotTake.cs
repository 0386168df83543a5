using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// One take of the recorded run: the shot, which take this is, the frame rate and count, the size,
    /// when the animation starts, the camera at the start and end, and the actors.
    /// </summary>
    public sealed class ShotTake
    {
        /// <summary>The shot.</summary>
        public Shot shot;

        /// <summary>Which take this is, counting from zero.</summary>
        public int index;

        /// <summary>How many takes of this shot the run takes.</summary>
        public int count;

        /// <summary>
        /// How many frames per second the take plays at, and how many frames it takes.
        /// </summary>
        public int frameRate;
        /// <summary>
        /// Take length in seconds is frameCount divided by frameRate, so 120 frames at 24 is 5
        /// seconds.
        /// </summary>
        public int frameCount;

        /// <summary>
        /// The size of the take, width first, then height.
        /// </summary>
        public int width;
        public int height;

        /// <summary>
        /// Where the animation starts, in seconds from the start of the take.
        /// </summary>
        public float animationStartSeconds;

        /// <summary>The camera at the start and at the end of the take.</summary>
        public CameraSample cameraStart;
        public CameraSample cameraEnd;

        /// <summary>The actors placed in the take.</summary>
        public ActorPlacement[] actors;
    }
}
