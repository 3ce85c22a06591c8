// Stand-in for the Unity engine's player loop: the scene's objects, the messages found by name,
// the frame loop with Time, and coroutines. The program that hosts the scripts drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameSeconds = 1f / 60f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Routine> Routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One frame: Start for new behaviours, Update, coroutines, LateUpdate.</summary>
        public static void Frame()
        {
            Time.deltaTime = FrameSeconds;
            Time.time += FrameSeconds;
            Time.unscaledTime = Time.time;
            foreach (var b in Behaviours().Where(b => b.Running && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.Running && b.started)) Send(b, "Update");
            foreach (var r in Routines.ToArray())
                if (Step(r)) Routines.Remove(r);
            foreach (var b in Behaviours().Where(b => b.Running && b.started)) Send(b, "LateUpdate");
        }

        /// <summary>Runs frames until the given seconds of game time have passed (one frame at least).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Destroys every object and sets the clock and the input back, for a new scene.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToArray()) Object.Destroy(go);
            Routines.Clear();
            Time.time = Time.unscaledTime = Time.deltaTime = 0f;
            Input.Held.Clear();
        }

        private static List<MonoBehaviour> Behaviours() =>
            Objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        internal static void Refresh(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToArray()) b.Sync();
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        /// <summary>Calls a message by name, private ones and those of base classes too; an exception is logged, as Unity does.</summary>
        internal static void Send(Component target, string message, object value = null)
        {
            var type = target.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                Messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { Owner = owner };
            r.Stack.Push(routine);
            if (!Step(r)) Routines.Add(r);
            return new Coroutine();
        }

        /// <summary>Advances a coroutine to its next yield; true once it has ended or its object is gone or inactive.</summary>
        private static bool Step(Routine r)
        {
            if (r.Owner == null || !r.Owner.gameObject.activeInHierarchy) return true;
            if (r.Waiting is WaitForSeconds && Time.time < r.ResumeAt) return false;
            // Nothing else runs meanwhile: a web request is awaited where it is yielded.
            (r.Waiting as AsyncOperation)?.Wait();
            r.Waiting = null;
            while (r.Stack.Count > 0)
            {
                var top = r.Stack.Peek();
                if (!top.MoveNext())
                {
                    r.Stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.Stack.Push(nested);
                    continue;
                }
                r.Waiting = top.Current;
                if (top.Current is WaitForSeconds wait) r.ResumeAt = Time.time + wait.seconds;
                return false;
            }
            return true;
        }

        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Waiting;
            public float ResumeAt;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task == null || task.IsCompleted;
        internal void Wait() => task?.Wait();
    }
}
