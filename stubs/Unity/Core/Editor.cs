// Stand-in for the Unity Editor's file panels: the host chooses what the next panel answers, as a
// person would in the dialog; with no answer chosen, the panel is cancelled ("").
using System.Collections.Generic;
using System.IO;

namespace UnityEditor
{
    public static class EditorUtility
    {
        static readonly Queue<string> s_answers = new Queue<string>();

        // Stand-in only: where the last panel opened.
        public static string lastPanelDirectory { get; private set; } = "";

        // Stand-in only: the path the next panel answers with.
        public static void AnswerNextPanel(string path) => s_answers.Enqueue(path ?? "");

        // Like a real open panel, only a file that exists can be picked; anything else cancels.
        public static string OpenFilePanel(string title, string directory, string extension)
        {
            string path = Answer(directory);
            return File.Exists(path) ? path : "";
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer(directory);

        static string Answer(string directory)
        {
            lastPanelDirectory = directory ?? "";
            return s_answers.Count > 0 ? s_answers.Dequeue() : "";
        }

        internal static void Reset() { s_answers.Clear(); lastPanelDirectory = ""; }
    }
}
