using System;
using System.IO;
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    /// <summary>
    /// Starts a run of a <see cref="ShotList"/> when the scene plays, and quits the player when it finishes.
    /// </summary>
    /// <remarks>
    /// Face Board stills go into the list's stills folder through <see cref="FaceBoardStills"/>; every other mode plays
    /// the list through a <see cref="ShotDirector"/> with this component as its recorder. As recorder it writes each
    /// frame between <see cref="BeginShot"/> and <see cref="EndShot"/> as a PNG into
    /// <c>&lt;outputFolder&gt;/&lt;run start time&gt;/&lt;shot id&gt;/</c>, at the take's size and frame rate.
    /// </remarks>
    [DisallowMultipleComponent]
    public sealed class ShotListRunner : MonoBehaviour, IShotRecorder
    {
        [Tooltip("Shot list to play.")]
        public ShotList shotList;

        [Tooltip("Preview plays the shots without recording; Record and Test Frames record them; Face Board Stills takes the stills.")]
        public ShotRunMode mode = ShotRunMode.Preview;

        [Tooltip("Plays only the shots whose id starts with this. Leave it empty to play the list.")]
        public string group = "";

        string _runFolder;
        string _shotFolder;
        ShotTake _take;
        int _frame;

        void Start()
        {
            if (shotList == null)
            {
                // Application.Quit is ignored in the Editor, so play mode keeps running there.
                Debug.LogError(ShotDirector.LogPrefix + " The runner has no shot list, so there is nothing to play.", this);
                Application.Quit();
                return;
            }

            if (mode == ShotRunMode.FaceBoardStills)
            {
                var stills = gameObject.AddComponent<FaceBoardStills>();
                stills.Finished += Application.Quit;
                // This mode returns before _runFolder is set, so the recorder methods are not used
                // here.
                stills.Run(shotList, ProjectPath(shotList.faceBoardStillsFolder));
                return;
            }

            // The folder name uses dashes and an underscore instead of colons, because colons are
            // not valid in Windows file names. Runs started within the same second share one
            // folder.
            _runFolder = Path.Combine(ProjectPath(shotList.outputFolder), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            if (mode != ShotRunMode.Preview)
            {
                Debug.Log(ShotDirector.LogPrefix + " Recording into " + _runFolder + ".", this);
            }

            var director = gameObject.AddComponent<ShotDirector>();
            director.Finished += Application.Quit;
            // An empty group is passed as null. Per the tooltip, that plays the whole list.
            director.Run(shotList, mode, this, string.IsNullOrEmpty(group) ? null : group);
        }

        /// <summary>A folder given relative to the project folder, the one that holds Assets.</summary>
        static string ProjectPath(string folder)
        {
            // In the Editor, dataPath is the Assets folder, so ".." is the project folder. If
            // folder is already absolute, Path.Combine returns it unchanged.
            return Path.GetFullPath(Path.Combine(Application.dataPath, "..", folder));
        }

        public void BeginShot(ShotTake take)
        {
            _take = take;
            // Numbering restarts at 0000 in each shot's folder.
            _frame = 0;
            _shotFolder = Path.Combine(_runFolder, take.shot.id);
            Directory.CreateDirectory(_shotFolder);
            Screen.SetResolution(take.width, take.height, false);
            // Game time advances by exactly one frame step per rendered frame, however long the
            // capture takes. At 30 fps, each PNG is 1/30 s of animation after the one before.
            Time.captureDeltaTime = 1f / take.frameRate;
        }

        public void EndShot(ShotTake take)
        {
            // Clearing the take stops capture in LateUpdate. The resolution and captureDeltaTime
            // stay as BeginShot set them.
            _take = null;
        }

        void LateUpdate()
        {
            if (_take == null)
            {
                return;
            }

            // Frame numbers are padded to four digits, so frame 7 becomes 0007.png.
            ScreenCapture.CaptureScreenshot(Path.Combine(_shotFolder, _frame.ToString("0000") + ".png"));
            _frame++;
        }
    }
}
