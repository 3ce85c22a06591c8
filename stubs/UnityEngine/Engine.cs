// Stand-in for the rest of the Unity engine that the scripts call: Debug, Input, Microphone,
// Application, Camera, components without output of their own (audio, collider, particles,
// sprites, canvas), textures and sprites kept as data, the inspector attributes and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        /// <summary>The host's keyboard: presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Held.Add(key);
            else Held.Remove(key);
        }
    }

    /// <summary>
    /// devices is a plain field that tests can assign; Unity's Microphone.devices is a read-only
    /// property filled from the machine.
    /// </summary>
    public static class Microphone
    {
        /// <summary>The host's recording devices.</summary>
        public static string[] devices = new string[0];
    }

    public static class Application
    {
        /// <summary>
        /// Settable here; Unity's Application.version is read-only and comes from the build
        /// settings.
        /// </summary>
        public static string version = "1.0";

        // No browser here: the URL is printed.
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 1920, pixelHeight = 1080;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Perspective projection to pixels; z is the depth along the view, negative behind the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = pixelHeight * 0.5f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3(pixelWidth * 0.5f + local.x / local.z * focal,
                pixelHeight * 0.5f + local.y / local.z * focal, local.z);
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1f, maxDistance = 500f;
    }

    public class Collider : Component { }

    /// <summary>Plays from its creation for <see cref="duration"/> seconds of game time.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        private readonly float _startTime = Time.time;

        /// <summary>
        /// Only game time since creation counts here and withChildren is ignored; Unity's IsAlive
        /// also stays true while particles remain and checks child systems.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Time.time - _startTime < duration;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class Texture2D : Object
    {
        public readonly int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        /// <summary>
        /// Does nothing here, and the constructor ignores format and mipChain; Unity's Apply
        /// uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, new Vector4());

        /// <summary>
        /// Only texture, rect and border are kept; Unity also uses pivot, pixelsPerUnit, extrude
        /// and meshType.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, border = border };
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    /// <summary>AddComponent adds the required component first when the object lacks it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        /// <summary>
        /// Only the one-type form exists here; Unity's attribute also takes two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    public static class JsonUtility
    {
        /// <summary>Public and [SerializeField] fields only, never properties.</summary>
        public static string ToJson(object obj) =>
            JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ContractResolver = new FieldResolver() });

        private sealed class FieldResolver : DefaultContractResolver
        {
            /// <summary>
            /// Readonly fields are written here too, whereas Unity's serializer skips them.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                return property;
            }
        }
    }
}
