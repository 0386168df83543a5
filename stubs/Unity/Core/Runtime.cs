// Stand-in for the Unity engine (renders nothing): the small static services the project calls
// (Time, Application, Screen, Debug, Resources, Physics, ScreenCapture), written from its callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    // A fixed clock: every frame lasts captureDeltaTime when it is set, else 1/60 s.
    public static class Time
    {
        static readonly Stopwatch s_wall = Stopwatch.StartNew();
        public static float captureDeltaTime { get; set; }
        public static float deltaTime => captureDeltaTime > 0f ? captureDeltaTime : 1f / 60f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_wall.Elapsed.TotalSeconds;

        internal static void Reset() { captureDeltaTime = 0f; time = 0f; frameCount = 0; }
        internal static void BeginFrame() { frameCount++; time += deltaTime; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static bool runInBackground { get; set; }
        // The project's Assets folder; the host chooses it.
        public static string dataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "MHBridgeProject", "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static event Action quitting;
        internal static bool quitRequested;

        /// <summary>
        /// Only a flag is set here; Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() => quitRequested = true;

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void Reset() { quitting = null; quitRequested = false; runInBackground = false; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        internal static readonly List<(LogType type, string message)> log = new List<(LogType, string)>();
        internal static bool echo = true;

        public static void Log(object message, Object context = null) => Write(LogType.Log, message);
        public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, message);
        public static void LogError(object message, Object context = null) => Write(LogType.Error, message);
        public static void LogException(Exception e, Object context = null) => Write(LogType.Exception, e);

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            lock (log) log.Add((type, text));
            if (echo) Console.WriteLine(type == LogType.Log ? text : type.ToString().ToLowerInvariant() + ": " + text);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded in this stub.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Any path yields a new object named after the path's file name, where Unity gives
            // null for a resource it lacks.
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Empty here, as the stub keeps no physics scene to update.
        /// </summary>
        public static void SyncTransforms() { }
    }

    // Missing art is a blank placeholder: a capture is a blank PNG of the screen's size.
    public static class ScreenCapture
    {
        /// <summary>
        /// Unity captures at the end of the frame; this stub writes the file at once.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, BlankPng(Screen.width, Screen.height));
        }

        static byte[] BlankPng(int w, int h)
        {
            var raw = new byte[(w * 3 + 1) * h];   // filter byte 0, then black RGB pixels, per row
            var deflated = new MemoryStream();
            using (var z = new ZLibStream(deflated, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, w); BigEndian(header, 4, h);
            header[8] = 8; header[9] = 2;   // 8 bits, RGB
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", deflated.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
