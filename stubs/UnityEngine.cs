// Stand-in for the Unity engine, a host that is not rebuilt: the members the scripts call, the frame
// loop that runs them as Unity does, and a text print in place of the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T FindObjectOfType<T>() =>
            Host.Active().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Awake for the new component waits for the next Host.Frame, unlike Unity, which calls
        /// Awake inside AddComponent when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the routine at once up to its first yield; the frame loop steps it on.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            Host.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one, localEulerAngles;

        public Transform parent
        {
            get => _parent;
            // Keeps localPosition and localScale unchanged, unlike Unity's parent setter, which
            // keeps the world position and adjusts the local values.
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }

        /// <summary>
        /// On a root object _parent is null and this throws, whereas Unity reorders root objects
        /// too.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            _parent.children.Remove(this);
            _parent.children.Insert(index, this);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0, 1, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        byte[] data;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels32(Color32[] colors) => pixels = colors;
        public void LoadRawTextureData(byte[] bytes) => data = bytes;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite takes the texture's name, while in Unity
        /// they set the sprite's area and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Camera : Component
    {
        public float fieldOfView = 60;
    }

    public class Canvas : Component
    {
        public Rect pixelRect;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public static class Screen
    {
        /// <summary>
        /// Plain fields that the scene writes, unlike Unity's read-only properties, which report
        /// the window size.
        /// </summary>
        public static int width, height;
    }

    /// <summary>
    /// Only these seven keys exist, so Enum.Parse of any other key name, such as Space, throws,
    /// though Unity's KeyCode has it.
    /// </summary>
    public enum KeyCode { A, C, D, Q, R, T, W }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + random.Next(0x1000001) / (float)0x1000000 * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json also writes public properties and skips private
        /// fields marked SerializeField, the reverse of Unity's JsonUtility on both points.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class SerializeField : Attribute
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Yielded from a coroutine, it holds that coroutine while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public bool MoveNext() => keepWaiting;
        public object Current => null;
        public void Reset() { }
    }

    public sealed class Coroutine : CustomYieldInstruction
    {
        readonly IEnumerator routine;
        IEnumerator waitFor;
        float resumeAt;
        int lastFrame = -1;
        internal bool done;

        internal Coroutine(IEnumerator routine) => this.routine = routine;
        public override bool keepWaiting => !done;

        internal void Step()
        {
            if (lastFrame == Host.frameCount || Time.time < resumeAt || (waitFor != null && waitFor.MoveNext()))
                return;
            lastFrame = Host.frameCount;
            waitFor = null;
            try { done = !routine.MoveNext(); }
            catch (Exception e) { Debug.Log(e); done = true; }
            if (!done && routine.Current is WaitForSeconds wait)
                resumeAt = Time.time + wait.seconds;
            else if (!done)
                waitFor = routine.Current as IEnumerator;
        }
    }

    /// <summary>An HTTP GET in the background; the texture holds the bytes undecoded, named after the URL.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly Task task;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
            });
        }

        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string text => Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                Texture2D texture = new Texture2D(0, 0) { name = url };
                texture.LoadRawTextureData(bytes);
                return texture;
            }
        }
    }

    /// <summary>The host's side: scenes, the frame loop and the screen print.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        /// <summary>Steps one frame of a tween; false once it has ended.</summary>
        internal static readonly List<Func<bool>> tweens = new List<Func<bool>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();
        internal static int frameCount;
        internal static string sceneToLoad;

        public static void Register(string scene, Action build) => scenes[scene] = build;
        public static void KeyDown(KeyCode key) => Input.down.Add(key);

        public static void Hold(KeyCode key, bool held)
        {
            if (held) Input.held.Add(key);
            else Input.held.Remove(key);
        }

        internal static IEnumerable<GameObject> Active() => objects.Where(g => g.activeInHierarchy);
        static List<MonoBehaviour> Behaviours() => Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void Call(IEnumerable<MonoBehaviour> behaviours, string method)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Every behaviour on an active object gets the call, because behaviours here have
                // no enabled flag, whereas Unity skips Start and Update on disabled behaviours.
                try { behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null); }
                catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
            }
        }

        /// <summary>One frame of <paramref name="step"/> seconds: Awake, Start, Update, coroutines, tweens, then a scene load.</summary>
        public static void Frame(float step)
        {
            frameCount++;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> behaviours = Behaviours();
            Call(behaviours.Where(awoken.Add).ToList(), "Awake");
            Call(behaviours.Where(started.Add).ToList(), "Start");
            Call(behaviours, "Update");
            foreach (Coroutine coroutine in coroutines.ToList())
                coroutine.Step();
            coroutines.RemoveAll(c => c.done);
            tweens.RemoveAll(tween => !tween());
            Input.down.Clear();
            if (sceneToLoad != null)
            {
                // Only OnDisable runs on the objects being dropped; Unity also calls OnDestroy
                // when a scene unloads.
                Call(Behaviours(), "OnDisable");
                objects.Clear();
                coroutines.Clear();
                tweens.Clear();
                awoken.Clear();
                started.Clear();
                string scene = sceneToLoad;
                sceneToLoad = null;
                scenes[scene]();
            }
        }

        /// <summary>
        /// Only OnApplicationQuit is called, while Unity follows it with OnDisable and OnDestroy.
        /// </summary>
        public static void Quit() => Call(Behaviours(), "OnApplicationQuit");

        /// <summary>One line per active object that shows something, in hierarchy order, with the scale it shows at.</summary>
        public static string Print()
        {
            StringBuilder screen = new StringBuilder();
            foreach (GameObject root in objects.Where(g => g.transform.parent == null))
                Print(root.transform, string.Empty, Vector3.one, screen);
            return screen.ToString();
        }

        static void Print(Transform t, string path, Vector3 scale, StringBuilder screen)
        {
            if (!t.gameObject.activeSelf)
                return;
            path += "/" + t.name;
            scale = new Vector3(scale.x * t.localScale.x, scale.y * t.localScale.y, scale.z * t.localScale.z);
            string shown = string.Concat(t.gameObject.components.Select(c => c switch
            {
                Camera camera => " fov " + camera.fieldOfView,
                CanvasGroup group => $" alpha {group.alpha:0.##}",
                Renderer renderer => " texture " + Name(renderer.material.mainTexture),
                Text text => $" alpha {text.color.a:0.##} text \"{text.text}\"",
                Image image => $" alpha {image.color.a:0.##} image {Name(image.sprite?.texture)}",
                RawImage image => $" alpha {image.color.a:0.##} image {Name(image.texture)}",
                _ => string.Empty
            }));
            if (shown.Length > 0)
                screen.AppendLine($"{path} pos {t.localPosition} scale {scale} angles {t.localEulerAngles}{shown}");
            foreach (Transform child in t.children.ToList())
                Print(child, path, scale, screen);
        }

        static string Name(Texture texture) => texture == null ? "none" : texture.name ?? texture.width + "x" + texture.height;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene is destroyed and the one registered under that name built anew.</summary>
        public static void LoadScene(string sceneName) => Host.sceneToLoad = sceneName;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text;

        /// <summary>A plain estimate: 30 characters a wrapped line, 40 pixels a line.</summary>
        public float preferredHeight => (text ?? string.Empty).Split('\n').Sum(line => Math.Max(1, (line.Length + 29) / 30)) * 40f;
    }
}
