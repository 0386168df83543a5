using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace MHBridge
{
    /// <summary>A Face Board pose file: the board's rigDef and each handle's translation, by name, as JSON.</summary>
    [Serializable]
    public sealed class FaceBoardPose
    {
        [Serializable]
        public sealed class Handle
        {
            public string name;
            public float x, y;
        }

        public string rigDef;
        public List<Handle> handles;

        static string PresetFolder => Path.Combine(Application.streamingAssetsPath, "FaceBoardPresets");

        /// <summary>The pose in the text, or null when the text is not a pose file.</summary>
        public static FaceBoardPose FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                // JsonUtility throws ArgumentException on malformed text, which is caught below.
                // Text that parses but has no handles list is also rejected.
                var pose = JsonUtility.FromJson<FaceBoardPose>(json);
                return pose != null && pose.handles != null ? pose : null;
            }
            catch (ArgumentException) { return null; }
        }

        public static FaceBoardPose From(FaceBoardState state)
        {
            // Handles are written in board control order as translations (offsets from rest), not
            // as absolute positions.
            var pose = new FaceBoardPose { rigDef = state.Asset.rigDef, handles = new List<Handle>(state.Count) };
            for (int i = 0; i < state.Count; i++)
            {
                var t = state.GetTranslation(i);
                pose.handles.Add(new Handle { name = state.Asset.controls[i].name, x = t.x, y = t.y });
            }
            return pose;
        }

        /// <summary>Sets the whole board to this pose; handles the pose does not name go to rest. Returns the names the board lacks.</summary>
        public List<string> ApplyTo(FaceBoardState state)
        {
            var missing = new List<string>();
            // Reset first so handles the file omits go back to rest instead of keeping the
            // previous pose.
            state.Reset();
            foreach (var h in handles)
            {
                // A null entry is reported as a null name in the missing list.
                int i = h != null ? state.IndexOf(h.name) : -1;
                // SetTranslation clamps to the board's axis ranges, so out-of-range values in a
                // file are clamped on load.
                if (i >= 0) state.SetTranslation(i, new Vector2(h.x, h.y));
                else missing.Add(h?.name);
            }
            return missing;
        }

        public static void SaveWithDialog(FaceBoardState state)
        {
            if (state == null) return;
            string path = FileDialogs.SaveFile("Save Face Board Pose", PresetFolder, "FaceBoardPose", "json");
            // An empty path means the dialog was cancelled, or that no dialog exists outside the
            // Editor.
            if (string.IsNullOrEmpty(path)) return;
            File.WriteAllText(path, JsonUtility.ToJson(From(state), true));
        }

        /// <summary>Loads a pose file chosen in a dialog onto the board; false when cancelled or not a pose file.</summary>
        public static bool LoadWithDialog(FaceBoardState state)
        {
            if (state == null) return false;
            string path = FileDialogs.OpenFile("Load Face Board Pose", PresetFolder, "json");
            if (string.IsNullOrEmpty(path)) return false;
            var pose = FromJson(File.ReadAllText(path));
            if (pose == null)
            {
                Debug.LogWarning("[FaceBoard] '" + path + "' is not a Face Board pose file.");
                return false;
            }
            var missing = pose.ApplyTo(state);
            if (missing.Count > 0)
                Debug.LogWarning("[FaceBoard] '" + path + "' names " + missing.Count + " handle(s) the board does not have. They are skipped.");
            return true;
        }
    }
}
