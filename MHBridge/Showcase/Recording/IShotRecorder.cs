/*
 * Declares a recorder interface that is called with a take at its start and at its end. It also
 * declares two serializable snapshots: one holds a named actor's position and yaw, the other a
 * camera's pose, lens and orbit values.
 */
using System;
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    public interface IShotRecorder
    {
        void BeginShot(ShotTake take);
        void EndShot(ShotTake take);
    }

    [Serializable]
    public struct ActorPlacement
    {
        public string name;
        public Vector3 position;
        public float yaw;
    }

    [Serializable]
    public struct CameraSample
    {
        public Vector3 position;
        public Quaternion rotation;
        public float verticalFov;
        public float focalLength;
        public Vector2 sensorSize;
        public float aperture;
        public float focusDistance;
        public Vector3 lookAt;
        public float distance;
        public float yaw;
        public float pitch;
    }
}
