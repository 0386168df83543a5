// The host's part: plays the Unity stand-in. With no arguments it plays the Showcase scene and reads
// a person's input a line at a time, printing what the screen shows after each; with
// `record <mode> [group]` it plays the recording scene until the shot list runner quits.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MHBridge.Showcase.Recording;
using UnityEngine;
using UnityEngine.StandIn;

namespace MHBridge.Example
{
    public static class Program
    {
        // Frames the player runs after a click or a drag, so what it started shows.
        const int SettleFrames = 5;

        public static string ProjectAssets => Path.GetFullPath(Path.Combine("MHBridgeProject", "Assets"));

        public static int Main(string[] args)
        {
            // Only a first argument of exactly "record" takes the recording path. Anything else
            // opens the interactive Showcase.
            if (args.Length > 0 && args[0] == "record") return Record(args);
            Player.Start(Scenes.Showcase, "Assets/Scenes/Showcase.unity", ProjectAssets);
            // The first description comes after the scene has run two frames, not as it stands on
            // load.
            Player.RunFrames(2);
            Console.WriteLine(ScreenText.Describe());
            string line;
            // ReadLine gives null at the end of input, which ends the session the same way "quit"
            // does.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                if (!Perform(line)) Console.WriteLine("Nothing on the screen answers to '" + line + "'.");
                Console.WriteLine(ScreenText.Describe());
            }
            Player.Stop();
            return 0;
        }

        static bool Perform(string line)
        {
            // The line is trimmed and not empty here, so words always has a first entry.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            // A mistyped number leaves the line to the buttons, which answer nothing to it.
            bool Numbers(int from) => words.Skip(from).All(w => float.TryParse(w, CultureInfo.InvariantCulture, out _));
            switch (words[0])
            {
                case "frames" when words.Length == 2 && int.TryParse(words[1], CultureInfo.InvariantCulture, out int frames):
                    Player.RunFrames(frames);
                    return true;
                case "drag" when words.Length == 4 && Numbers(2):
                    bool dragged = Host.Drag(words[1], Number(2), Number(3));
                    Player.RunFrames(SettleFrames);
                    return dragged;
                // Orbit and scroll run no frames afterwards, so their effect shows only after a
                // later command runs frames.
                case "orbit" when words.Length == 3 && Numbers(1):
                    Host.Orbit(Number(1), Number(2));
                    return true;
                case "scroll" when words.Length == 2 && Numbers(1):
                    Host.Scroll(Number(1));
                    return true;
                // The path is the rest of the original line, so spaces inside it survive. A
                // relative path resolves against the working directory.
                case "choose" when words.Length >= 2:
                    Host.Choose(Path.GetFullPath(line.Substring("choose".Length).Trim()));
                    return true;
            }
            // A command whose arguments fail its check, such as "drag x 1 y", falls through to
            // here and is tried as a button label.
            bool clicked = Host.Click(line);
            Player.RunFrames(SettleFrames);
            return clicked;
        }

        static int Record(string[] args)
        {
            // This Enum.TryParse is case-sensitive and also accepts a number. Exit codes are 2 for
            // bad usage, 1 when the run did not finish, and 0 when it did.
            if (args.Length < 2 || !Enum.TryParse(args[1], out ShotRunMode mode))
            {
                Console.Error.WriteLine("usage: record <Preview|Record|TestFrames|FaceBoardStills> [group]");
                return 2;
            }
            ShotList list = null;
            // list is set only when the scene builder passed to Player.Start is called.
            Player.Start(() => list = Recording.Scene(mode, args.Length > 2 ? args[2] : null), Recording.ScenePath, ProjectAssets);
            bool finished = Player.RunUntilQuit(100000);
            string folder = mode == ShotRunMode.FaceBoardStills ? list.faceBoardStillsFolder : list.outputFolder;
            Console.WriteLine((finished ? "Finished" : "Stopped before the run finished") + "; output under " +
                              Path.GetFullPath(Path.Combine(ProjectAssets, "..", folder)));
            Player.Stop();
            return finished ? 0 : 1;
        }
    }
}
