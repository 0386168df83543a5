using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Takes Face Board stills of a copy of the shot list's Face Board character.
    ///
    /// The pose sequence is Neutral, then every pose of the first shot whose id starts with "R5", in the
    /// order its Face Board poses list them. Each still is written into the given folder as
    /// `NN_label.png`, where the label is the pose's own name.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class FaceBoardStills : MonoBehaviour
    {
        /// <summary>Announced after the last still is taken, or after the attempt is abandoned.</summary>
        public event Action Finished;

        /// <summary>
        /// Frames to let the character and panel settle before the first still.
        /// </summary>
        private const int SettleFrames = 4;

        public void Run(ShotList list, string folder)
        {
            StartCoroutine(TakeAll(list, folder));
        }

        /// <summary>
        /// Finished fires on every return path, the early failures included, so a caller waiting on
        /// it is released.
        /// </summary>
        private IEnumerator TakeAll(ShotList list, string folder)
        {
            const string tag = "[Video] Face Board stills";
            var poses = FindPoses(list);

            // Checked in this order, and only the first thing missing is reported.
            string missing = list.faceBoardCharacter == null
                ? "the shot list has no Face Board character"
                : list.faceBoardPanel == null
                    ? "the shot list has no Face Board panel prefab"
                    : poses == null
                        ? "no shot whose id starts with R5 has Face Board poses"
                        : null;
            if (missing != null)
            {
                Debug.LogError($"{tag}: nothing to take, because {missing}.", list);
                Finished?.Invoke();
                yield break;
            }

            Directory.CreateDirectory(folder);

            // A copy of the list's character, with its own panel bound to it.
            var source = list.faceBoardCharacter.transform;
            var character = Instantiate(list.faceBoardCharacter, source.position, source.rotation);
            var face = character.GetComponentInChildren<MHFace>(true);
            // One frame so the copy's Start has run before the face is checked.
            yield return null;
            if (face == null || !face.EnsureInitialized())
            {
                Debug.LogError($"{tag}: '{character.name}' has no working MHFace, so there is nothing "
                    + "to bind the panel to.", list);
                Finished?.Invoke();
                yield break;
            }
            face.enableGuiControls = true;

            var panelObject = Instantiate(list.faceBoardPanel);
            var panel = panelObject.GetComponent<FaceBoardPanel>();
            if (panel == null)
            {
                Debug.LogError($"{tag}: the panel prefab has no {nameof(FaceBoardPanel)} component.", list);
                Finished?.Invoke();
                yield break;
            }
            panel.face = face;
            panel.panelPosition = list.faceBoardPanelPosition;
            panel.panelSize = list.faceBoardPanelSize;
            var state = FaceBoardStates.For(face, panel.asset);

            // Ten frames for the copy and its panel to settle before the first still.
            for (int i = 0; i < 10; i++)
            {
                yield return null;
            }

            Debug.Log($"{tag}: {poses.Length + 1} still(s) at {Screen.width}x{Screen.height} into {folder}.", list);

            // Index 0 is Neutral and index i is poses[i - 1], so a file's number is its place in
            // the list. A skipped pose leaves a gap, as in 00_Neutral, 01_a, 03_c.
            for (int i = 0; i <= poses.Length; i++)
            {
                string poseName;
                if (i == 0)
                {
                    // One call, so a still is never of some mixture of two poses' channels.
                    state.Reset();
                    poseName = "Neutral";
                }
                else
                {
                    var pose = poses[i - 1];
                    if (pose == null)
                    {
                        // A null pose slot gets no still and no log, and its number is not reused.
                        continue;
                    }
                    var parsed = FaceBoardPose.FromJson(pose.text);
                    if (parsed == null)
                    {
                        Debug.LogWarning($"{tag}: '{pose.name}' is not a Face Board pose file, so it is "
                            + "skipped.", pose);
                        continue;
                    }
                    parsed.ApplyTo(state);
                    poseName = pose.name;
                }

                // A few frames for the new pose to render before the grab.
                for (int j = 0; j < 4; j++)
                {
                    yield return null;
                }

                // The index is padded to two digits, so 7 becomes 07. From 100 on it takes three
                // digits.
                var path = Path.Combine(folder, $"{i:00}_{poseName}.png");
                ScreenCapture.CaptureScreenshot(path);

                // The capture is written at the end of the frame, so wait before reporting it.
                yield return null;
                yield return null;

                Debug.Log($"{tag}: saved {path}.", list);
            }

            Finished?.Invoke();
        }

        /// <summary>
        /// The Face Board poses of the first shot whose id starts with "R5" and has any, or null when
        /// no shot does.
        /// </summary>
        private static TextAsset[] FindPoses(ShotList list)
        {
            // Ids match ignoring case. A matching shot with no poses is passed over, so a later R5
            // shot can still supply them.
            foreach (var shot in list.shots)
            {
                if (shot != null
                    && shot.id != null
                    && shot.id.StartsWith("R5", StringComparison.OrdinalIgnoreCase)
                    && shot.faceBoardPoses != null
                    && shot.faceBoardPoses.poses is { Length: > 0 } poses)
                {
                    return poses;
                }
            }
            return null;
        }
    }
}
