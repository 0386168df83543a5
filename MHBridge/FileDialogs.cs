namespace MHBridge
{
    /// <summary>Open and save file dialogs, where the Editor's file panels exist.</summary>
    public static class FileDialogs
    {
#if UNITY_EDITOR
        public static bool IsSupported => true;
        public static string OpenFile(string title, string directory, string extension)
            => UnityEditor.EditorUtility.OpenFilePanel(title, directory, extension);
        public static string SaveFile(string title, string directory, string defaultName, string extension)
            => UnityEditor.EditorUtility.SaveFilePanel(title, directory, defaultName, extension);
#else
        public static bool IsSupported => false;
        public static string OpenFile(string title, string directory, string extension) => "";
        public static string SaveFile(string title, string directory, string defaultName, string extension) => "";
#endif
    }
}
