using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Plays a <see cref="ShotList"/> and hands each shot's frames to a recorder.
    /// </summary>
    /// <remarks>
    /// The run drives the movie itself, one frame at a time: it places the actors and the camera
    /// for every frame and lets the recorder capture it. A dry run plays the same frames without
    /// recording them.
    /// </remarks>
    [DisallowMultipleComponent]
    public sealed class ShotDirector : MonoBehaviour
    {
        /// <summary>Every line this component logs starts with this, so a batch log is easy to read.</summary>
        public const string LogPrefix = "[Video]";

        const string BodyLayerName = "Body";
        const string FaceLayerName = "Head";
        const string BodyStateName = "Idle";
        const string FaceStateName = "Demo_FacialTake_Full";

        /// <summary>
        /// The stock body clip. A shot that names another body clip replaces only this clip's
        /// state, through an override controller, and never edits the controller's own asset.
        /// </summary>
        const string BodyClipName = "Demo_BodyIdle";

        /// <summary>The stock face clip. A shot's own clip is swapped into the same state.</summary>
        const string FaceClipName = "Demo_FacialTake_Full";

        /// <summary>
        /// The controller's speed parameters. They are set to 1 when the controller has them.
        /// </summary>
        const string FaceSpeedParam = "FaceSpeed";
        const string BodySpeedParam = "BodySpeed";

        /// <summary>How long one shot plays when its duration and its clips all say zero.</summary>
        const float FallbackDuration = 5f;

        /// <summary>How many frames scene characters get to finish their transitions.</summary>
        const int MaxSettleFrames = 90;

        /// <summary>The frames a test run records.</summary>
        const int TestFrameCount = 3;

        /// <summary>The shortest focus distance a take is allowed to dial in.</summary>
        const float MinFocusDistance = 0.01f;

        ShotList _list;
        ShotRunMode _mode;
        IShotRecorder _recorder;
        string _group;
        Camera _camera;

        /// <summary>Fires once, after the last shot has played.</summary>
        public event System.Action Finished;

        /// <summary>
        /// True while a list is being played. A menu item uses it so two runs cannot be asked for
        /// at once: a second one would wreck the first one's placement.
        /// </summary>
        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Plays the list.
        ///
        /// <paramref name="group"/> narrows the run to the shots whose <see cref="Shot.id"/> carries
        /// that prefix. When it is given, the solo flags are ignored.
        /// </summary>
        public void Run(ShotList list, ShotRunMode mode, IShotRecorder recorder, string group = null)
        {
            _list = list;
            _mode = mode;
            // A dry run does not record at all, whatever it was handed, so callers can build the
            // recorder unconditionally and let the mode decide.
            _recorder = mode == ShotRunMode.Preview ? null : recorder;
            _group = group;
            // Cleared only in OnDestroy, so it stays true after Finished until this object is
            // destroyed.
            IsRunning = true;

            // The run survives scene loads.
            DontDestroyOnLoad(gameObject);

            StartCoroutine(RunAll());
        }

        /// <summary>
        /// The scene a shot plays in: its own when it names one, otherwise the list's.
        /// </summary>
        public static string SceneOf(ShotList list, Shot shot)
        {
            return string.IsNullOrEmpty(shot.scenePath) ? list.scenePath : shot.scenePath;
        }

        /// <summary>The shots a run plays, in list order.</summary>
        /// <remarks>
        /// A group overrides solo, rather than being narrowed by it, so rendering one group never
        /// depends on how the flag was left in the list.
        ///
        /// <paramref name="group"/> matches an id that starts with it, ignoring case, unless the
        /// next character is a digit: <c>take_003</c> plays <c>take_003</c> and
        /// <c>take_003_body</c>, not <c>take_0030</c>.
        /// </remarks>
        public static List<Shot> PickShots(ShotList list, string group = null)
        {
            List<Shot> picked = new List<Shot>();

            if (!string.IsNullOrEmpty(group))
            {
                foreach (Shot shot in list.shots)
                {
                    if (shot != null && shot.enabled && InGroup(shot.id, group))
                    {
                        picked.Add(shot);
                    }
                }

                return picked;
            }

            // A solo flag counts only on an enabled shot. Once one counts, every shot without solo
            // is left out.
            bool soloActive = false;
            foreach (Shot shot in list.shots)
            {
                if (shot != null && shot.enabled && shot.solo)
                {
                    soloActive = true;
                }
            }

            foreach (Shot shot in list.shots)
            {
                if (shot == null || !shot.enabled)
                {
                    continue;
                }

                if (soloActive == false || shot.solo)
                {
                    picked.Add(shot);
                }
            }

            return picked;
        }

        /// <summary>
        /// An id matches when it starts with the group, ignoring case, and the next character, if
        /// there is one, is not a digit. For group take_003, TAKE_003_body matches, but take_0030
        /// does not, because its character at index 8 is a digit.
        /// </summary>
        static bool InGroup(string id, string group)
        {
            return id != null && id.StartsWith(group, System.StringComparison.OrdinalIgnoreCase) &&
                   (id.Length == group.Length || char.IsDigit(id[group.Length]) == false);
        }

        void OnDestroy()
        {
            IsRunning = false;
        }

        IEnumerator RunAll()
        {
            List<Shot> shots = PickShots(_list, _group);

            if (shots.Count == 0)
            {
                Debug.LogError(string.IsNullOrEmpty(_group)
                    ? LogPrefix + " Nothing to play: no shot is enabled."
                    : LogPrefix + " Nothing to play: no enabled shot id starts with '" + _group + "'.", _list);
                Finished?.Invoke();
                yield break;
            }

            Debug.Log(LogPrefix + " " + _mode +
                      (string.IsNullOrEmpty(_group) ? "" : " " + _group) + ": " +
                      shots.Count + " shot(s), " + _list.frameRate + " fps, " +
                      _list.width + "x" + _list.height + ".", _list);

            // Wall-clock time, because captureDeltaTime fixes game time per frame however long a
            // frame takes to render.
            float runStart = Time.realtimeSinceStartup;

            for (int i = 0; i < shots.Count; i++)
            {
                yield return RunShot(shots[i], i + 1, shots.Count);
            }

            // Back to wall clock, and out of the movie's way.
            Time.captureDeltaTime = 0f;

            Debug.Log(LogPrefix + " Finished " + shots.Count + " shot(s) in " +
                      FormatSeconds(Time.realtimeSinceStartup - runStart) + ".", _list);

            Finished?.Invoke();
        }

        /// <summary>
        /// A shot skipped for a missing camera or controller returns before anything is spawned or
        /// moved, so it has nothing to clean up.
        /// </summary>
        IEnumerator RunShot(Shot shot, int index, int count)
        {
            float shotStart = Time.realtimeSinceStartup;
            bool test = _mode == ShotRunMode.TestFrames;
            string tag = LogPrefix + " [" + index + "/" + count + "] " + shot.id;

            // --- Scene ----------------------------------------------------------------

            string scene = SceneOf(_list, shot);
            yield return LoadScene(scene, tag);

            // The movie clock at the list's frame rate.
            Time.captureDeltaTime = 1f / _list.frameRate;

            // Read after the scene step, for every shot, so each shot films the camera of its own
            // scene.
            _camera = Camera.main;
            if (_camera == null)
            {
                Debug.LogError(tag + ": the scene has no camera tagged MainCamera, so the shot is skipped.", _list);
                yield break;
            }

            // The untouched pose. Every sample is taken relative to it, and it is written back
            // when the shot ends.
            CameraPose scenePose = ReadPose(_camera);

            // --- Placement ------------------------------------------------------------

            float startSeconds = test ? _list.testFrameSeconds : 0f;
            List<Actor> actors;

            if (shot.actors.Length > 0)
            {
                if (_list.animatorController == null)
                {
                    Debug.LogError(tag + ": the shot places actors, but the shot list has no animator controller, " +
                                   "so the shot is skipped.", _list);
                    yield break;
                }

                Debug.Log(tag + ": placing " + shot.actors.Length + " actor(s).", _list);
                actors = Spawn(shot, startSeconds, tag);

                // Give Unity's animators a frame to pick the state up.
                yield return null;
            }
            else
            {
                actors = FindSceneActors();
                Debug.Log(tag + ": filming " + actors.Count + " character(s) already in the scene.", _list);

                // A scene character was playing before the run got here. Its machine sits mid-clip,
                // so the state it is already in is started again at the shot's start time rather
                // than resumed.
                yield return RestartSceneActors(actors, startSeconds, tag);
            }

            if (shot.camera.start == CameraStart.SceneCamera && shot.camera.focalLength > 0f)
            {
                _camera.focalLength = shot.camera.focalLength;
            }

            // What the camera is about. A shot that looks at a bone reads the bone again halfway
            // through the warm-up, once the animators have posed the actors.
            bool followBone = shot.camera.start == CameraStart.LookAtBone;
            Vector3 lookAt = followBone ? ReadLookAt(shot, actors, tag) : ScenePivot(shot.camera, scenePose, tag);
            // Integer halving: 10 warm-up frames read the bone again at frame 5, and a single
            // frame reads it again at frame 0.
            int settleFrame = _list.warmUpFrames / 2;

            // --- Face Board -----------------------------------------------------------

            FacePoses poses = FacePoses.Create(shot, _list.faceBoard, actors, tag);

            // --- Warm-up --------------------------------------------------------------

            Debug.Log(tag + ": warming up for " + _list.warmUpFrames + " frame(s).", _list);

            for (int f = 0; f < _list.warmUpFrames; f++)
            {
                if (followBone && f == settleFrame)
                {
                    lookAt = ReadLookAt(shot, actors, null);
                }

                PlaceCamera(shot.camera, scenePose, lookAt, 0f);
                poses?.Apply(startSeconds);
                yield return null;
            }

            // With no warm-up the loop never ran, so the bone is read once more here, still
            // without warnings.
            if (followBone && _list.warmUpFrames == 0)
            {
                lookAt = ReadLookAt(shot, actors, null);
            }

            // --- The take -------------------------------------------------------------

            float duration = Duration(shot, actors);
            // Rounded to whole frames and never below one, so 4.2 s at 30 fps gives 126 frames. A
            // test run always takes three.
            int frameCount = test ? TestFrameCount : Mathf.Max(1, Mathf.RoundToInt(duration * _list.frameRate));

            // A test run holds the camera, so both ends of the move are sampled at t = 0.
            ShotTake take = new ShotTake
            {
                shot = shot,
                index = index,
                count = count,
                frameRate = _list.frameRate,
                frameCount = frameCount,
                width = _list.width,
                height = _list.height,
                animationStartSeconds = startSeconds,
                cameraStart = Sample(shot.camera, scenePose, lookAt, 0f),
                cameraEnd = Sample(shot.camera, scenePose, lookAt, test ? 0f : 1f),
                actors = actors.ConvertAll(Placement).ToArray()
            };

            // The animators have been held at speed 0 since their clips started. Only a real take
            // releases them, and only after the take record is filled.
            if (test == false)
            {
                // The actors move during the take; a test run keeps them held.
                SetSpeed(actors, 1f);
            }

            // Placed at t = 0 again just before the recorder starts, so the first frame matches
            // cameraStart.
            PlaceCamera(shot.camera, scenePose, lookAt, 0f);
            poses?.Apply(startSeconds);

            if (_recorder != null)
            {
                Time.captureDeltaTime = 0f;
            }

            _recorder?.BeginShot(take);

            Debug.Log(tag + ": " +
                      (_mode == ShotRunMode.Preview
                          ? "playing " + duration.ToString("0.0") + " s (" + frameCount + " frames)."
                          : "recording " + (test ? "a test frame" : duration.ToString("0.0") + " s") +
                            " (" + frameCount + " frames)."), _list);

            int nextReport = 1;
            float elapsed = 0f;

            for (int f = 0; f < frameCount; f++)
            {
                // The first frame is 0 and the last is exactly 1, so five frames give 0, 0.25,
                // 0.5, 0.75 and 1. A one-frame take or a test stays at 0.
                float t = test == false && frameCount > 1 ? (float)f / (frameCount - 1) : 0f;

                PlaceCamera(shot.camera, scenePose, lookAt, t);
                // elapsed grows only after the yield, so the first frame shows the poses at
                // startSeconds. In a test run it stays 0.
                poses?.Apply(startSeconds + elapsed);

                // Only takes of 40 frames or more report. Integer division sets the marks: for 100
                // frames it logs 25% at frame 25, 50% at 50 and 75% at 75.
                if (frameCount >= 40 && f >= frameCount * nextReport / 4)
                {
                    Debug.Log(tag + ": " + (nextReport * 25) + "%.", _list);
                    nextReport++;
                }

                // One frame per step.
                yield return null;

                if (test == false)
                {
                    elapsed += Time.deltaTime;
                }
            }

            _recorder?.EndShot(take);

            yield return null;

            // --- Clean up -------------------------------------------------------------

            // A spawned actor was made for this take and goes with it; a scene actor has its face
            // controls switched off.
            foreach (Actor actor in actors)
            {
                if (actor.placed)
                {
                    // Destroy takes effect at the end of the frame, which the yield below lets
                    // pass.
                    Destroy(actor.root);
                }
                else if (actor.face != null)
                {
                    actor.face.enableGuiControls = false;
                }
            }

            // Restores the pose read before the shot, so a following shot in the same scene starts
            // from the same camera.
            WritePose(_camera, scenePose);
            yield return null;

            Debug.Log(tag + ": done in " + FormatSeconds(Time.realtimeSinceStartup - shotStart) + ".", _list);
        }

        IEnumerator LoadScene(string path, string tag)
        {
            if (SceneManager.GetActiveScene().path == path)
            {
                yield break;
            }

            Debug.Log(tag + ": loading " + path + ".", _list);

            Debug.LogError(tag + ": scenes switch in the Editor only, so the shot plays in the current scene.", _list);
            yield break;
        }

        static CameraPose ReadPose(Camera camera)
        {
            return new CameraPose
            {
                position = camera.transform.position,
                rotation = camera.transform.rotation,
                focalLength = camera.focalLength,
                focusDistance = camera.focusDistance
            };
        }

        static void WritePose(Camera camera, CameraPose pose)
        {
            camera.transform.SetPositionAndRotation(pose.position, pose.rotation);
            camera.focalLength = pose.focalLength;
            camera.focusDistance = pose.focusDistance;
        }

        // ==== Actors

        List<Actor> Spawn(Shot shot, float startSeconds, string tag)
        {
            // An empty slot is skipped, so the list can be shorter than shot.actors.
            List<Actor> actors = new List<Actor>();

            foreach (ShotActor entry in shot.actors)
            {
                if (entry == null || entry.prefab == null)
                {
                    Debug.LogWarning(tag + ": an actor slot has no prefab, so it stays empty.", _list);
                    continue;
                }

                Transform prefabTransform = entry.prefab.transform;
                // The yaw is multiplied on the left, so it turns the prefab's own rotation about
                // world up.
                GameObject instance = Object.Instantiate(entry.prefab,
                    prefabTransform.position + entry.offset,
                    Quaternion.Euler(0f, entry.yaw, 0f) * prefabTransform.rotation);
                // Drops the "(Clone)" suffix that Instantiate adds, so logs and the placement
                // record carry the prefab's name.
                instance.name = entry.prefab.name;

                Actor actor = new Actor
                {
                    root = instance,
                    animator = instance.GetComponentInChildren<Animator>(true),
                    face = instance.GetComponentInChildren<MHFace>(true),
                    faceStart = entry.faceStartSeconds,
                    placed = true
                };

                if (actor.animator == null)
                {
                    Debug.LogWarning(tag + ": '" + instance.name + "' has no Animator, so it stands still.", instance);
                }
                else
                {
                    StartClips(shot, entry, actor, startSeconds);
                }

                actors.Add(actor);
            }

            return actors;
        }

        void StartClips(Shot shot, ShotActor entry, Actor actor, float startSeconds)
        {
            Animator animator = actor.animator;

            // An actor's own body clip wins over the shot's.
            AnimationClip body = entry.bodyClip != null ? entry.bodyClip : shot.bodyClip;
            // A fresh override controller for each actor, so actors with different body clips
            // never share one.
            AnimatorOverrideController overrides = new AnimatorOverrideController(_list.animatorController);

            if (body != null)
            {
                overrides[BodyClipName] = body;
            }

            if (shot.faceClip != null)
            {
                overrides[FaceClipName] = shot.faceClip;
            }

            animator.runtimeAnimatorController = overrides;

            SetIfPresent(animator, FaceSpeedParam, 1f);
            SetIfPresent(animator, BodySpeedParam, 1f);

            int bodyLayer = animator.GetLayerIndex(BodyLayerName);
            int faceLayer = animator.GetLayerIndex(FaceLayerName);
            AnimationClip bodyClip = body != null ? body : overrides[BodyClipName];

            if (bodyLayer >= 0)
            {
                animator.Play(BodyStateName, bodyLayer, Normalized(bodyClip, startSeconds));
            }

            if (faceLayer >= 0)
            {
                if (shot.faceClip == null)
                {
                    // No face clip: keep the layer out of the pose rather than playing a clip
                    // the shot did not ask for.
                    animator.SetLayerWeight(faceLayer, 0f);
                }
                else
                {
                    animator.SetLayerWeight(faceLayer, 1f);

                    // The actor's face offset is added to the shot's start. With faceStart 2 and a
                    // start of 1.5, the clip plays from 3.5 s, which is 0.5 of a 7 s clip.
                    animator.Play(FaceStateName, faceLayer, Normalized(shot.faceClip, actor.faceStart + startSeconds));
                }
            }

            // Held at the start frame until the take begins.
            animator.speed = 0f;
        }

        /// <summary>
        /// Only active root objects with an Animator on the root itself count; an Animator further
        /// down is not found. These actors keep placed false, so clean-up never destroys them.
        /// </summary>
        static List<Actor> FindSceneActors()
        {
            List<Actor> found = new List<Actor>();

            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (root.activeInHierarchy == false)
                {
                    continue;
                }

                Animator animator = root.GetComponent<Animator>();
                if (animator == null)
                {
                    continue;
                }

                found.Add(new Actor { root = root, animator = animator, face = root.GetComponentInChildren<MHFace>(true) });
            }

            return found;
        }

        /// <summary>
        /// Lets the scene characters finish their transitions, then starts the current state of
        /// every layer again at the shot's start time and holds it there.
        ///
        /// The wait lasts at least three frames and at most <see cref="MaxSettleFrames"/>; a
        /// character still in a transition after that is logged, since its first frame may be a
        /// blend. Restarting from the start time makes the first filmed frame the same on every
        /// run, whatever moment the character had reached.
        /// </summary>
        IEnumerator RestartSceneActors(List<Actor> actors, float startSeconds, string tag)
        {
            int frame = 0;
            while (frame < MaxSettleFrames)
            {
                yield return null;

                // frame is one less than the number of yields passed, so frame >= 2 means at least
                // three frames have gone by.
                if (frame >= 2 && AnyInTransition(actors) == false)
                {
                    break;
                }

                // Logged on the last pass, after 90 frames. The loop then ends without a break.
                if (frame == MaxSettleFrames - 1)
                {
                    Debug.LogWarning(tag + ": a character is still in a transition after " + MaxSettleFrames +
                                     " frames, so its first frame may be a blend.", _list);
                }

                frame++;
            }

            for (int i = 0; i < actors.Count; i++)
            {
                Animator animator = actors[i].animator;

                // Every layer is restarted rather than layer 0 alone: a body and a face clip can
                // play on two layers, and the shot's start time applies to both.
                for (int layer = 0; layer < animator.layerCount; layer++)
                {
                    AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);
                    // Not clamped, unlike Normalized: 3 s into a 2 s state gives 1.5. A
                    // zero-length state starts at 0.
                    float normalized = state.length > 0f ? startSeconds / state.length : 0f;

                    animator.Play(state.fullPathHash, layer, normalized);
                }

                animator.speed = 0f;
            }

            yield return null;
        }

        static bool AnyInTransition(List<Actor> actors)
        {
            for (int i = 0; i < actors.Count; i++)
            {
                Animator animator = actors[i].animator;

                for (int layer = 0; layer < animator.layerCount; layer++)
                {
                    if (animator.IsInTransition(layer))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        static ActorPlacement Placement(Actor actor)
        {
            Transform t = actor.root.transform;
            return new ActorPlacement
            {
                name = actor.root.name,
                position = t.position,
                yaw = t.eulerAngles.y
            };
        }

        static void SetSpeed(List<Actor> actors, float speed)
        {
            foreach (Actor actor in actors)
            {
                if (actor.animator != null)
                {
                    actor.animator.speed = speed;
                }
            }
        }

        static void SetIfPresent(Animator animator, string parameter, float value)
        {
            foreach (AnimatorControllerParameter p in animator.parameters)
            {
                if (p.name == parameter && p.type == AnimatorControllerParameterType.Float)
                {
                    animator.SetFloat(parameter, value);
                }
            }
        }

        /// <summary>
        /// A looping clip keeps the raw fraction, while a non-looping one is clamped to its end.
        /// For 6 s into a 4 s clip, that is 1.5 when looping and 1 otherwise.
        /// </summary>
        static float Normalized(AnimationClip clip, float seconds)
        {
            if (clip == null || clip.length <= 0f)
            {
                return 0f;
            }

            float t = seconds / clip.length;

            return clip.isLooping ? t : Mathf.Clamp01(t);
        }

        // ==== Timing and camera

        static float Duration(Shot shot, List<Actor> actors)
        {
            // Checked in order: the shot's duration, the pose sequence's Length, the face clip,
            // the body clip, then the fallback. Only the shot's clips count, so an actor's own
            // body clip never sets the length.
            if (shot.duration > 0f)
            {
                return shot.duration;
            }

            // A take carrying a pose sequence is as long as the sequence.
            float poses = shot.faceBoardPoses != null ? shot.faceBoardPoses.Length : 0f;
            if (poses > 0f)
            {
                return poses;
            }

            if (shot.actors.Length > 0)
            {
                if (shot.faceClip != null)
                {
                    return shot.faceClip.length;
                }

                if (shot.bodyClip != null)
                {
                    return shot.bodyClip.length;
                }

                // No clip says how long to hold the actors, so the stock duration is used.
                return FallbackDuration;
            }

            // A scene character keeps playing whatever clip its own machine is in.
            float longest = 0f;
            // Scene actors always carry an Animator, because FindSceneActors keeps only those. The
            // longest current state on any layer wins.
            foreach (Actor actor in actors)
            {
                for (int layer = 0; layer < actor.animator.layerCount; layer++)
                {
                    longest = Mathf.Max(longest, actor.animator.GetCurrentAnimatorStateInfo(layer).length);
                }
            }

            return longest > 0f ? longest : FallbackDuration;
        }

        /// <summary>
        /// The point a bone-following camera looks at: the average position of the target bone
        /// across the actors. Zero when the shot does not look at a bone or no actor carries it.
        /// An actor without the bone is skipped, with a warning when <paramref name="tag"/> is given.
        /// </summary>
        static Vector3 ReadLookAt(Shot shot, List<Actor> actors, string tag)
        {
            if (shot.camera.start != CameraStart.LookAtBone)
            {
                return Vector3.zero;
            }

            Vector3 centroid = Vector3.zero;
            int found = 0;
            foreach (Actor actor in actors)
            {
                // The first transform with that name in GetComponentsInChildren order, inactive
                // ones included.
                Transform bone = FindBone(actor.root.transform, shot.camera.targetBone);
                if (bone == null)
                {
                    if (tag != null)
                    {
                        Debug.LogWarning(tag + ": '" + actor.root.name + "' has no bone named '" +
                                         shot.camera.targetBone + "', so the camera ignores it.", actor.root);
                    }

                    continue;
                }

                centroid += bone.position;
                found++;
            }

            if (found > 0)
            {
                return centroid / found;
            }

            return Vector3.zero;
        }

        static Transform FindBone(Transform root, string boneName)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == boneName)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// The point the scene-camera orbit turns about: a named scene object, a world point, or
        /// otherwise the point the scene camera is focused on.
        /// </summary>
        Vector3 ScenePivot(CameraMove move, CameraPose scenePose, string tag)
        {
            // The point the scene camera is already looking at.
            Vector3 aim = scenePose.position + scenePose.rotation * Vector3.forward *
                          Mathf.Max(MinFocusDistance, scenePose.focusDistance);

            Vector3 pivot;

            switch (move.pivot)
            {
                case SceneCameraPivot.SceneObject:
                    // GameObject.Find sees active objects only, so an inactive pivot object falls
                    // back to the focus point just like a missing one.
                    GameObject target = string.IsNullOrEmpty(move.pivotObject) ? null : GameObject.Find(move.pivotObject);
                    if (target == null)
                    {
                        Debug.LogWarning(tag + ": no active scene object named '" + move.pivotObject +
                                         "', so the camera orbits its focus point.", _list);
                        return aim;
                    }

                    pivot = target.transform.position;
                    break;

                case SceneCameraPivot.WorldPoint:
                    pivot = move.pivotPoint;
                    break;

                default:
                    // FocusPoint, or any other value, orbits the focus point, and keepCameraHeight
                    // is not applied to it.
                    return aim;
            }

            // The pivot can be taken at the scene camera's height, so the take looks level.
            if (move.keepCameraHeight)
            {
                pivot.y = scenePose.position.y;
            }

            return pivot;
        }

        /// <summary>
        /// Sets only position, rotation and focus distance; the focal length and field of view stay
        /// as the camera has them.
        /// </summary>
        void PlaceCamera(CameraMove move, CameraPose scenePose, Vector3 lookAt, float t)
        {
            CameraSample sample = Sample(move, scenePose, lookAt, t);

            _camera.transform.SetPositionAndRotation(sample.position, sample.rotation);
            _camera.focusDistance = sample.focusDistance;
        }

        CameraSample Sample(CameraMove move, CameraPose scenePose, Vector3 lookAt, float t)
        {
            // Eased, t 0.25 becomes 0.15625 and 0.5 stays 0.5, while the ends are unchanged.
            float k = move.ease ? Mathf.SmoothStep(0f, 1f, t) : t;
            // Lens values are copied from the live camera, so a sample reports what the camera has
            // at the moment it is taken.
            CameraSample sample = new CameraSample
            {
                verticalFov = _camera.fieldOfView,
                focalLength = _camera.focalLength,
                sensorSize = _camera.sensorSize,
                aperture = _camera.aperture
            };

            if (move.start == CameraStart.SceneCamera)
            {
                // Whether the camera keeps looking at its pivot while it swings around it.
                bool follow = move.pivot != SceneCameraPivot.FocusPoint;

                // The scene camera's own offset from the point it looks at, kept through the
                // dolly and the orbit below, so both move the camera rather than reframe it.
                Vector3 pivotOffset = scenePose.position - lookAt;

                // The flat direction of that offset, which a mirrored orbit reads.
                Vector3 flat = new Vector3(pivotOffset.x, 0f, pivotOffset.z);

                // The axis the orbit tilts about: across the flat offset when the camera follows
                // its pivot, otherwise the scene camera's own right.
                Vector3 tiltAxis = follow && flat.sqrMagnitude > 1e-6f
                    ? Vector3.Cross(Vector3.up, -flat).normalized
                    : scenePose.rotation * Vector3.right;

                // Mirroring needs a following camera; without one the plain orbitYaw is used.
                float yawEnd = follow && move.mirrorEnd ? MirrorYaw(flat) : move.orbitYaw;

                float yaw = Mathf.Lerp(0f, yawEnd, k);
                float pitch = Mathf.Lerp(0f, move.orbitPitch, k);

                // The horizontal turn is taken about world up, the tilt about the axis above.
                Quaternion rotation = Quaternion.AngleAxis(-yaw, Vector3.up) *
                                      Quaternion.AngleAxis(pitch, tiltAxis);

                // Runs from 1 to move.dolly, so a dolly of 0.5 ends the take at half the scene
                // camera's distance from its pivot.
                float dolly = Mathf.Lerp(1f, move.dolly, k);

                // The focus point rises with the lift.
                Vector3 rise = Vector3.up * Mathf.Lerp(0f, move.lift, k);

                sample.lookAt = lookAt + rise;
                // Floored at 0.01, so the focus distance stays positive when the camera sits on
                // its pivot.
                sample.distance = Mathf.Max(MinFocusDistance, pivotOffset.magnitude) * dolly;
                sample.position = sample.lookAt + rotation * pivotOffset * dolly;

                // A following camera aims at the lifted point; otherwise the scene camera's own
                // rotation is turned with the orbit.
                sample.rotation = follow
                    ? Quaternion.LookRotation(sample.lookAt - sample.position, Vector3.up)
                    : rotation * scenePose.rotation;
                sample.focusDistance = sample.distance;
                sample.yaw = yaw;
                sample.pitch = pitch;

                return sample;
            }

            sample.lookAt = lookAt + Vector3.Lerp(move.offsetFrom, move.offsetTo, k);
            // The distance below is half the framing over the tangent of half the field of view,
            // so 2 m of framing at 60 degrees gives about 1.73 m.
            float framing = Mathf.Lerp(move.framingFrom, move.framingTo, k);

            sample.yaw = Mathf.Lerp(move.yawFrom, move.yawTo, k);
            sample.pitch = Mathf.Lerp(move.pitchFrom, move.pitchTo, k);

            // Backed off far enough that the framing height spans the whole height of the frame.
            sample.distance = framing * 0.5f / Mathf.Tan(sample.verticalFov * 0.5f * Mathf.Deg2Rad);

            // Yaw 0 and pitch 0 put the camera on the +z side of the target, and a positive pitch
            // raises it.
            sample.position = sample.lookAt + Quaternion.Euler(-sample.pitch, sample.yaw, 0f) *
                              new Vector3(0f, 0f, sample.distance);
            sample.rotation = Quaternion.LookRotation(sample.lookAt - sample.position, Vector3.up);

            // The focus distance moves with the camera.
            sample.focusDistance = Mathf.Max(MinFocusDistance, sample.distance + move.focusOffset);

            return sample;
        }

        /// <summary>
        /// The yaw of a mirrored orbit: twice the signed angle, about world up, from the world
        /// forward to <paramref name="flatOffset"/>, the camera's flattened offset from its pivot.
        /// Zero when the offset is too short to give a direction.
        /// </summary>
        static float MirrorYaw(Vector3 flatOffset)
        {
            if (flatOffset.sqrMagnitude < 1e-6f)
            {
                return 0f;
            }

            // An offset along world right is 90 degrees from forward. The orbit then turns 180
            // degrees and ends mirrored across the forward axis.
            return 2f * Vector3.SignedAngle(Vector3.forward, flatOffset, Vector3.up);
        }

        static string FormatSeconds(float seconds)
        {
            // 125.4 gives "2 min 5 s", and 42.36 gives "42.4 s".
            return seconds >= 60f
                ? ((int)(seconds / 60f)) + " min " + ((int)(seconds % 60f)) + " s"
                : seconds.ToString("0.0") + " s";
        }

        /// <summary>
        /// placed is true only for actors Spawn made. Clean-up destroys those and leaves scene
        /// actors in place.
        /// </summary>
        sealed class Actor
        {
            public GameObject root;
            public Animator animator;
            public MHFace face;
            public float faceStart;
            public bool placed;
        }

        /// <summary>
        /// The poses of one face take, resolved against the rig the take films.
        ///
        /// Everything a pose needs is worked out once, before the warm-up.
        /// </summary>
        sealed class FacePoses
        {
            FaceBoardSequence _sequence;
            Vector2[] _neutral;
            readonly List<(MHFace face, FaceBoardState state)> _targets = new List<(MHFace face, FaceBoardState state)>();
            readonly List<Vector2[]> _poses = new List<Vector2[]>();

            /// <summary>
            /// Turns the controls on and resolves the board state, for every actor that has a
            /// face. Returns null when nothing is there to drive.
            /// </summary>
            public static FacePoses Create(Shot shot, FaceBoardAsset board, List<Actor> actors, string tag)
            {
                FaceBoardSequence sequence = shot.faceBoardPoses;
                if (sequence == null || sequence.poses == null || sequence.poses.Length == 0)
                {
                    return null;
                }

                if (board == null)
                {
                    Debug.LogWarning(tag + ": the shot has Face Board poses, but the shot list has no Face Board asset, " +
                                     "so the poses are skipped.");
                    return null;
                }

                FacePoses result = new FacePoses { _sequence = sequence };

                foreach (Actor actor in actors)
                {
                    if (actor.face == null || actor.face.EnsureInitialized() == false)
                    {
                        continue;
                    }

                    // The controls stay on for the take. Clean-up turns them off again for scene
                    // actors, and placed actors are destroyed.
                    actor.face.enableGuiControls = true;
                    result._targets.Add((actor.face, FaceBoardStates.For(actor.face, board)));
                }

                if (result._targets.Count == 0)
                {
                    return null;
                }

                // Poses are resolved on the first face's state only, and every face is later
                // driven with those same translations.
                FaceBoardState state = result._targets[0].state;

                // The resting pose is read off a freshly reset board.
                state.Reset();
                result._neutral = Snapshot(state);

                foreach (TextAsset asset in sequence.poses)
                {
                    if (asset == null)
                    {
                        continue;
                    }

                    FaceBoardPose pose = FaceBoardPose.FromJson(asset.text);
                    if (pose == null)
                    {
                        Debug.LogWarning(tag + ": '" + asset.name + "' is not a Face Board pose file, " +
                                         "so it is skipped.", asset);
                        continue;
                    }

                    List<string> missing = pose.ApplyTo(state);
                    if (missing.Count > 0)
                    {
                        Debug.LogWarning(tag + ": '" + asset.name + "' names " + missing.Count + " handle(s) the board " +
                                         "does not have. They are skipped.", asset);
                    }

                    result._poses.Add(Snapshot(state));
                }

                // Null when no pose file parsed, so a caller gets either nothing or at least one
                // pose.
                return result._poses.Count > 0 ? result : null;
            }

            static Vector2[] Snapshot(FaceBoardState state)
            {
                Vector2[] translations = new Vector2[state.Count];
                for (int i = 0; i < translations.Length; i++)
                {
                    translations[i] = state.GetTranslation(i);
                }

                return translations;
            }

            /// <summary>
            /// Places the board for film time <paramref name="seconds"/>.
            /// </summary>
            /// <remarks>
            /// Before <see cref="FaceBoardSequence.leadIn"/> every handle is the resting pose. Beat
            /// n begins at <c>leadIn + n * (blend + hold)</c>, blends from the previous pose to its
            /// own over <c>blend</c> seconds and then holds it. After the last pose the board
            /// blends back to the resting pose and stays there.
            /// </remarks>
            public void Apply(float seconds)
            {
                Vector2[] from = _neutral;
                Vector2[] to = _neutral;
                float blend = 0f;

                // For example, leadIn 1, blend 0.5 and hold 1.5 give a 2 s beat. At 4 s the board
                // is 3 s past the lead-in, 1 s into beat 1, so its blend is done and pose 1 holds.
                // With two poses, beat 2 returns to rest and every later beat stays there.
                float afterLeadIn = seconds - _sequence.leadIn;
                if (afterLeadIn > 0f)
                {
                    float beat = _sequence.blend + _sequence.hold;
                    int index = Mathf.FloorToInt(afterLeadIn / beat);
                    float s = afterLeadIn - index * beat;

                    // Min keeps the index in range for beats past the last pose.
                    from = index == 0 ? _neutral : _poses[Mathf.Min(index - 1, _poses.Count - 1)];
                    to = index < _poses.Count ? _poses[index] : _neutral;

                    // Past the beat that returns to rest, the board stays at rest.
                    if (index > _poses.Count)
                    {
                        from = _neutral;
                    }

                    // A zero blend jumps straight to the target at the beat's start. SmoothStep
                    // clamps past 1, so the hold keeps the target.
                    blend = _sequence.blend > 0f
                        ? Mathf.SmoothStep(0f, 1f, s / _sequence.blend)
                        : 1f;
                }

                foreach ((MHFace face, FaceBoardState state) in _targets)
                {
                    // Bounded by both lengths, so a face whose board has a different handle count
                    // is never indexed past either array.
                    for (int i = 0, n = Mathf.Min(state.Count, from.Length); i < n; i++)
                    {
                        state.SetTranslation(i, Vector2.Lerp(from[i], to[i], blend));
                    }

                    state.Apply(face);
                }
            }
        }

        struct CameraPose
        {
            public Vector3 position;
            public Quaternion rotation;
            public float focalLength;
            public float focusDistance;
        }
    }
}
