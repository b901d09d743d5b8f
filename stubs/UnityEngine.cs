// Stand-in for the Unity engine, and its own part (Engine: scene fields, frames) that the example and tests drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Svelto.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public static T FindObjectOfType<T>() => Engine.scene.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// This stub destroys at once, children first, calling OnDestroy; Unity defers destruction
        /// until after the current frame's update.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            Engine.scene.Where(o => o.transform.parent == gameObject.transform).ToList().ForEach(Destroy);
            gameObject.components.ForEach(c => Engine.Call(c, "OnDestroy"));
            Engine.scene.Remove(gameObject);
        }
    }

    public class GameObject : Object
    {
        public readonly string name;
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        /// <summary>
        /// Matches exact names only here; Unity's Find also accepts a '/'-separated path.
        /// </summary>
        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        /// <summary>
        /// Only sets the flag here; Unity also runs OnEnable or OnDisable, and Awake on first
        /// activation, at once rather than on the next Frame.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// A method that no component has is silently skipped here, while Unity by default logs an
        /// error for a missing receiver.
        /// </summary>
        public void SendMessage(string methodName) => components.ToList().ForEach(c => Engine.Call(c, methodName));
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class SerializeField : Attribute
    {
    }

    namespace Serialization
    {
        public class FormerlySerializedAs : Attribute
        {
            public FormerlySerializedAs(string oldName)
            {
            }
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Log,
        Exception
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Application
    {
        public static bool runInBackground;
        public static int targetFrameRate;
        public static string unityVersion => "stand-in";
        public static string platform => RuntimeInformation.OSDescription;
        public static event Action<string, string, LogType> logMessageReceived;
        public static event Action quitting;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Only logs; Unity loads the named scene.
        /// </summary>
        public static void LoadLevel(string level) => Debug.Log("LoadLevel: " + level);

        /// <summary>
        /// Only logs and raises quitting; the process keeps running.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting?.Invoke();
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            System.Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message.ToString(), "", LogType.Log);
        public static void LogError(object message) => Application.Log(message.ToString(), "", LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    }

    public static class PlayerPrefs
    {
        private static readonly string kPath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        private static readonly Dictionary<string, string> _prefs = File.Exists(kPath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(kPath)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => _prefs.ContainsKey(key);
        public static string GetString(string key) => _prefs.GetValueOrDefault(key, "");
        public static int GetInt(string key, int defaultValue = 0) => HasKey(key) ? int.Parse(_prefs[key]) : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void SetString(string key, string value) => Save(() => _prefs[key] = value);
        public static void DeleteKey(string key) => Save(() => _prefs.Remove(key));
        public static void DeleteAll() => Save(_prefs.Clear);

        private static void Save(Action change)
        {
            change();
            File.WriteAllText(kPath, JsonConvert.SerializeObject(_prefs));
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset { text = File.ReadAllText(file) } : null;
        }
    }

    // No graphics device here, as Unity reports it.
    public static class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int graphicsShaderLevel => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceType => "Null";
        public static int graphicsDeviceID => 0;
    }

    public static class QualitySettings
    {
        public static void SetQualityLevel(int index) => Debug.Log("Quality level: " + index);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Uses Json.NET, so dictionaries and bare values deserialize here, which Unity's
        /// JsonUtility does not support.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Presses are cleared at the end of each Frame, so a key reads as held for one frame only.
        /// </summary>
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
    }

    public static class Engine
    {
        public static readonly List<GameObject> scene = new List<GameObject>();

        // Unset serialized or public Component/GameObject fields get a child named after them, or an ancestor of that type.
        public static void Fill(Component owner)
        {
            foreach (var field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var type = field.FieldType;
                if (field.GetValue(owner) != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    || !(typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)))
                {
                    continue;
                }
                object value = null;
                for (var t = owner.transform; t != null && value == null; t = t.parent)
                {
                    value = t.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
                }
                if (value == null)
                {
                    var child = new GameObject(field.Name);
                    child.transform.parent = owner.transform;
                    value = type == typeof(GameObject) ? child : child.AddComponent(type);
                    if (value is Component component)
                    {
                        Fill(component);
                    }
                }
                field.SetValue(owner, value);
            }
        }

        public static void Frame()
        {
            var behaviours = scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.awoken && b.gameObject.activeInHierarchy))
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (var b in behaviours.Where(b => b.enabled && !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                Call(b, "Start");
            }
            behaviours.Where(b => b.enabled && b.started && b.gameObject.activeInHierarchy).ToList().ForEach(b => Call(b, "Update"));
            Input.pressed.Clear();
            TaskRunner.Instance.Step();
        }

        public static void Press(KeyCode key) => Input.pressed.Add(key);

        public static void Clear()
        {
            scene.Where(o => o.transform.parent == null).ToList().ForEach(Object.Destroy);
            TaskRunner.StopAndCleanupAllDefaultSchedulers();
        }

        internal static void Call(Component target, string method)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
