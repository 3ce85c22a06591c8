using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dissonance;
using Mirror;
using Miveno;
using Miveno.Chatbots.Presentation;
using Miveno.Scripts.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The start: builds the scene, then reads the host's input lines until the input ends and
    /// prints what the scripts log and what changed. Frames run only on `wait`. The verbs are in
    /// the README.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using var scene = new GameScene();
            Report();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(scene, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
            }
        }

        private static void Run(GameScene scene, string[] w)
        {
            var username = MainManager.Instance.UserProfileSettings.username;
            switch (w[0])
            {
                case "mics":
                    Microphone.devices = w.Skip(1).ToArray();
                    break;
                case "login":
                    MainManager.Instance.UserProfileSettings = new UserProfileSettings
                        { username = w[1], role = w[2], inputDeviceName = w.Skip(3).FirstOrDefault(a => a != "first") };
                    MainManager.Instance.isFirstTimeUser = w.Contains("first");
                    break;
                case "spawn":
                    scene.SpawnPlayer(username, true);
                    break;
                case "despawn":
                    scene.DespawnPlayer(username);
                    break;
                case "join":
                    scene.SpawnPlayer(w[1], false);
                    break;
                case "leave":
                    scene.DespawnPlayer(w[1]);
                    break;
                case "click":
                    Click(w[1], w.Length > 3 ? new Vector2(Parse(w[2]), Parse(w[3])) : new Vector2());
                    break;
                case "hold":
                case "release":
                    Input.SetKey(Enum.Parse<KeyCode>(w[1]), w[0] == "hold");
                    break;
                case "wait":
                    EngineHost.Run(Parse(w[1]));
                    break;
                case "event":
                    var globalEvent = Enum.Parse<EGlobalEvent>(w[1]);
                    object payload = w.Length > 2 ? string.Join(" ", w.Skip(2)) : null;
                    if (Enum.TryParse<GameState>(payload as string, out var state)) payload = state;
                    EventHub.Instance.DispatchGlobalEvent(globalEvent, payload);
                    break;
                case "enter":
                case "exit":
                    var player = GameScene.Find(w.Length > 2 ? w[2] : username).GetComponent<Collider>();
                    GameScene.Find(w[1]).SendMessage(w[0] == "enter" ? "OnTriggerEnter" : "OnTriggerExit", player);
                    break;
                case "speak":
                    Object.FindObjectOfType<DissonanceComms>().FindPlayer(w[1]).IsSpeaking = w[2] == "on";
                    break;
                case "call":
                    Call(scene, w[1], w[2], w.Skip(3).ToArray());
                    break;
                case "show":
                    Show(w[1]);
                    break;
                case "api":
                    if (w.Length > 1 && w[1] == "stop") scene.Api.Dispose();
                    else Console.WriteLine("api record: " + scene.Api.Record);
                    break;
                default:
                    Console.WriteLine("Unknown verb: " + w[0]);
                    break;
            }
        }

        /// <summary>Prints the global events, the panels' state changes and the presentation's events.</summary>
        private static void Report()
        {
            foreach (EGlobalEvent globalEvent in Enum.GetValues(typeof(EGlobalEvent)))
                EventHub.Instance.SubscribeGlobalEvent(globalEvent, p => Console.WriteLine($"[event] {globalEvent}: {Format(p)}"));
            foreach (var panel in Object.FindObjectsOfType<UIPanel>())
                panel.ActiveStateChanged += open => Console.WriteLine($"[panel] {panel.name} {(open ? "open" : "closed")}");

            var session = PresentationSession.Instance;
            session.OnBegin += (title, presenter, netId, team) =>
                Console.WriteLine($"[presentation] begin '{title}' by {presenter} (netId {netId}, team {team})");
            session.OnUserPrompt += (speaker, text) => Console.WriteLine($"[presentation] prompt {speaker}: {text}");
            session.OnTurnText += (turn, character, speaker, text, audio, avatar) =>
                Console.WriteLine($"[presentation] turn {turn} {speaker} ({character}): {text} audio={audio} avatar={avatar}");
            session.OnTurnAudioBytesReady += (turn, bytes) => Console.WriteLine($"[presentation] turn {turn} audio ready: {bytes.Length} bytes");
            session.OnTurnAudioFailed += turn => Console.WriteLine($"[presentation] turn {turn} audio failed");
            session.OnEnd += () => Console.WriteLine("[presentation] end");
            session.OnRejected += reason => Console.WriteLine($"[presentation] rejected: {reason}");
        }

        /// <summary>A pointer click on every click handler of an active object.</summary>
        private static void Click(string name, Vector2 position)
        {
            var target = GameScene.Find(name);
            if (target == null || !target.activeInHierarchy)
            {
                Console.WriteLine($"{name} is not shown");
                return;
            }
            foreach (var handler in target.GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(new PointerEventData { position = position });
        }

        /// <summary>A public call on a component of the named object, else a static one on the named type;
        /// an IEnumerator runs as a coroutine.</summary>
        private static void Call(GameScene scene, string target, string name, string[] args)
        {
            MethodInfo Pick(Type type, BindingFlags kind) => type.GetMethods(kind | BindingFlags.Public).FirstOrDefault(m =>
                m.Name == name && m.GetParameters().Length >= args.Length && m.GetParameters().Count(p => !p.IsOptional) <= args.Length);

            var go = GameScene.Find(target);
            var instance = go?.GetComponents<Component>().FirstOrDefault(c => Pick(c.GetType(), BindingFlags.Instance) != null);
            var method = instance != null
                ? Pick(instance.GetType(), BindingFlags.Instance)
                : new[] { typeof(MainManager).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes())
                    .Where(t => t.Name == target).Select(t => Pick(t, BindingFlags.Static)).FirstOrDefault(m => m != null);
            if (method == null) throw new ArgumentException($"{target}.{name} not found");

            var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(scene, args[i], p.ParameterType) : p.DefaultValue).ToArray();
            var result = method.Invoke(instance, values);
            if (result is IEnumerator routine) ((MonoBehaviour)instance).StartCoroutine(routine);
            else if (method.ReturnType != typeof(void)) Console.WriteLine("= " + Format(result));
        }

        private static object Convert(GameScene scene, string arg, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, arg);
            if (type == typeof(byte[])) return Enumerable.Range(0, int.Parse(arg)).Select(i => (byte)i).ToArray();
            if (type == typeof(NetworkConnectionToClient)) return scene.Connections[arg];
            if (typeof(Component).IsAssignableFrom(type))
                return GameScene.Find(arg)?.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Action<>))
                return typeof(Program).GetMethod(nameof(Printer), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null);
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private static Action<T> Printer<T>() => value => Console.WriteLine("callback: " + Format(value));

        /// <summary>The object's components with their public state, then its children.</summary>
        private static void Show(string name)
        {
            var go = GameScene.Find(name);
            if (go == null)
            {
                Console.WriteLine($"{name}: not found");
                return;
            }
            Console.WriteLine($"{name}: {(go.activeInHierarchy ? "active" : "inactive")}, tag {go.tag}");
            foreach (var component in go.GetComponents<Component>())
            {
                var state = component.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => (m is FieldInfo || m is PropertyInfo) && m.DeclaringType != typeof(Object) && m.DeclaringType != typeof(Component)
                                && !m.Name.StartsWith("local") && m.Name != "isActiveAndEnabled")
                    .Select(m => (m.Name, Value: m is FieldInfo f ? f.GetValue(component) : (m as PropertyInfo)?.GetValue(component)))
                    .Where(s => s.Value == null || s.Value is string || s.Value is Object || s.Value.GetType().IsValueType
                                || s.Value.GetType().Assembly == typeof(MainManager).Assembly)
                    .Select(s => $"{s.Name}={Format(s.Value)}");
                Console.WriteLine($"  {component.GetType().Name}: {string.Join(", ", state)}");
            }
            var children = go.GetComponentsInChildren<Transform>(true).Where(t => t.parent == go.transform)
                .Select(t => t.name + (t.gameObject.activeSelf ? "" : " (inactive)"));
            Console.WriteLine("  children: " + string.Join(", ", children));
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case Sprite sprite:
                    return $"{sprite.name ?? "sprite"} {sprite.texture.width}x{sprite.texture.height}";
                case Object obj:
                    return obj.name;
                case string _:
                case IFormattable _:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            var type = value.GetType();
            if (type.IsValueType && type.GetMethod("ToString", Type.EmptyTypes).DeclaringType == typeof(ValueType))
                return "{" + string.Join(", ", type.GetFields().Select(f => $"{f.Name}={Format(f.GetValue(value))}")) + "}";
            return type.IsValueType ? value.ToString() : JsonConvert.SerializeObject(value, new StringEnumConverter());
        }

        private static float Parse(string number) => float.Parse(number, CultureInfo.InvariantCulture);
    }
}
