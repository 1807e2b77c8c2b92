// Stand-in for the rest of Unity that the game's scripts call: assets, camera, lights, lines,
// renderers, input, logging, the application and JSON. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextArea : Attribute
    {
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }

        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Light : Behaviour
    {
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Host: sets an axis, or a button when value is 0 or 1.</summary>
        public static void Set(string name, float value) => axes[name] = value;

        internal static void Clear() => axes.Clear();

        /// <summary>
        /// A name never set gives 0 here. Unity instead throws ArgumentException for an axis that
        /// is not set up in the Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static bool GetButton(string buttonName) => GetAxisRaw(buttonName) != 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarningFormat(string format, params object[] args) => Console.WriteLine("Warning: " + string.Format(format, args));
    }

    public static class Application
    {
        /// <summary>The folder named by PERSISTENT_DATA_PATH, else one under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "claw-crane");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Host: set once Quit is called; the host's loop ends on it.</summary>
        public static bool HasQuit { get; internal set; }

        public static void Quit() => HasQuit = true;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Writes public fields and public properties but skips private [SerializeField] fields,
        /// unlike Unity's JsonUtility, which writes such fields and no properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
