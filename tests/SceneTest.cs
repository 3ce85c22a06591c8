/*
 * Gives each test a newly built GameScene and sends Console output into a buffer. Dispose disposes
 * the scene and restores the earlier writer. Helpers find scene objects by name, simulate clicks
 * and read panel and button state. Start must run before Player or Trigger is used.
 */
using System;
using System.IO;
using Dissonance;
using Example;
using Miveno;
using Miveno.Scripts.VoiceChat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test gets the example's scene, built anew, with the console captured.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly GameScene Scene = new GameScene();
        /// <summary>
        /// Saved before the redirect so that Dispose can put it back.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        protected GameObject Player;

        protected SceneTest() => Console.SetOut(_log);

        protected string Log => _log.ToString();
        protected static DissonanceVoiceManager Voice => DissonanceVoiceManager.Instance;
        /// <summary>
        /// Player stays null until Start has spawned it.
        /// </summary>
        protected VoiceBroadcastTrigger Trigger => Player.GetComponent<VoiceBroadcastTrigger>();

        /// <summary>Logs in, runs the first frame (Start) and spawns the local player "anna".</summary>
        protected void Start(string role = "admin", bool firstTime = false, string device = null)
        {
            MainManager.Instance.UserProfileSettings = new UserProfileSettings { username = "anna", role = role, inputDeviceName = device };
            MainManager.Instance.isFirstTimeUser = firstTime;
            // The first frame runs with this profile already set, so start-up code sees this user,
            // role and device.
            EngineHost.Frame();
            Player = Scene.SpawnPlayer("anna", true);
        }

        protected static T Get<T>(string name) => GameScene.Find(name).GetComponent<T>();

        protected static void Click(string name, float x = 0f, float y = 0f)
        {
            // Every click handler on the object receives an event with the given position.
            foreach (var handler in GameScene.Find(name).GetComponents<IPointerClickHandler>())
                handler.OnPointerClick(new PointerEventData { position = new Vector2(x, y) });
        }

        protected static bool Open(string panel) => Get<UIPanel>(panel).Active;
        protected static Color Tint(string button) => Get<Button>(button).colors.normalColor;

        public void Dispose()
        {
            Scene.Dispose();
            Console.SetOut(_console);
        }
    }
}
