// Stand-in for the Unity Editor's file panels: the host chooses what the next panel answers, as a
// person would in the dialog; with no answer chosen, the panel is cancelled ("").
using System.Collections.Generic;

namespace UnityEditor
{
    public static class EditorUtility
    {
        static readonly Queue<string> s_answers = new Queue<string>();

        // Stand-in only: where the last panel opened.
        public static string lastPanelDirectory { get; private set; } = "";

        // Stand-in only: the path the next panel answers with.
        public static void AnswerNextPanel(string path) => s_answers.Enqueue(path ?? "");

        public static string OpenFilePanel(string title, string directory, string extension) => Answer(directory);

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer(directory);

        static string Answer(string directory)
        {
            lastPanelDirectory = directory ?? "";
            return s_answers.Count > 0 ? s_answers.Dequeue() : "";
        }

        internal static void Reset() { s_answers.Clear(); lastPanelDirectory = ""; }
    }
}
