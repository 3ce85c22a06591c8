/*
 * Checks the rules the example's jobs rest on: role rights, which of announcer mode, force mute,
 * the mute toggle and push-to-talk decides whether the mic is muted, server-side announcement
 * toggling, chunked audio reassembly, the silent presentation session, version-check failures,
 * panel opening and event unsubscription. Each fact gets a freshly built scene from SceneTest.
 * Facts that need a logged-in local player call Start first. Voice and UI state is read only after
 * EngineHost.Frame or EngineHost.Run has advanced the engine.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Miveno;
using Miveno.Chatbots.Presentation;
using Miveno.Chatbots.Team.Core;
using Miveno.Scripts.UI;
using Miveno.Scripts.VoiceChat;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : SceneTest
    {
        [Fact]
        public void Rights_follow_the_role_and_an_unknown_role_has_none()
        {
            var main = MainManager.Instance;
            // Each tuple pairs a role with the letters it must grant, in the order P, V, A, E.
            // "gast" is not one of the other four roles, so it must grant none. For example,
            // "moderator" yields "" + "V" + "A" + "E" = "VAE".
            foreach (var (role, rights) in new[] { ("admin", "PVAE"), ("moderator", "VAE"), ("user", "VE"), ("guest", "E"), ("gast", "") })
            {
                main.UserProfileSettings.role = role;
                // The string is built in the same letter order as the expected values, so one
                // Equal checks every right and also catches any extra one granted.
                var granted = (main.HasPrefabRights() ? "P" : "") + (main.HasVoiceChatRights() ? "V" : "")
                              + (main.HasAnnouncementRights() ? "A" : "") + (main.HasEmoteRights() ? "E" : "");
                Assert.Equal(rights, granted);
            }
        }

        [Fact]
        public void Mute_precedence_announcing_then_voice_off_then_push_to_talk()
        {
            Start();
            var comms = Voice.Comms;
            Input.SetKey(KeyCode.V, true);
            EngineHost.Frame();
            Assert.True(comms.IsMuted);

            // Announcer mode overrides the push-to-talk state: with V released, the comms open
            // after a frame.
            Voice.SetAnnouncerMode(true);
            Input.SetKey(KeyCode.V, false);
            EngineHost.Frame();
            Assert.False(comms.IsMuted);
            // Leaving announcer mode with no key held puts both the comms and the manager back to
            // muted, without waiting for another frame.
            Voice.SetAnnouncerMode(false);
            Assert.True(comms.IsMuted && Voice.IsMuted);

            // With push-to-talk off, the mute toggle decides the state. One toggle unmutes after a
            // frame, and the hint object stays hidden.
            Voice.UsePushToTalk = false;
            Voice.ToggleMute();
            EngineHost.Frame();
            Assert.False(comms.IsMuted);
            Assert.False(HintShown);
        }

        [Fact]
        public void Force_mute_holds_the_mic_shut_and_its_release_restores_the_user_state()
        {
            Start();
            // The user unmutes and holds V before the force mute is applied. Force mute still wins
            // in the frame, and no hint is shown.
            Voice.ToggleMute();
            Input.SetKey(KeyCode.V, true);
            Voice.SetForceMuted(true);
            EngineHost.Frame();
            Assert.True(Voice.Comms.IsMuted && Voice.IsMuted);
            Assert.False(HintShown);

            // Releasing restores the user's unmuted state on the manager at once. The comms follow
            // only after the next frame, which is also when the hint appears.
            Voice.SetForceMuted(false);
            Assert.False(Voice.IsMuted);
            EngineHost.Frame();
            Assert.False(Voice.Comms.IsMuted);
            Assert.True(HintShown);
        }

        [Fact]
        public void Saved_microphone_is_applied_only_when_the_device_exists()
        {
            // The saved device name goes into the profile through Start. Because that name is not
            // found, the comms microphone stays null and the message lands in the captured
            // console.
            Start(device: "Studio-Mic");
            Assert.Null(Voice.Comms.MicrophoneName);
            Assert.Contains("Saved microphone 'Studio-Mic' not found", Log);
        }

        [Fact]
        public void Announcement_toggle_is_decided_on_the_server()
        {
            Start();
            // bob is spawned as a non-local player, and his connection is looked up in
            // Scene.Connections to send commands as him.
            Scene.SpawnPlayer("bob", false);
            var controller = AnnouncementController.Instance;
            controller.CmdToggleAnnouncement();
            Assert.True(Voice.IsAnnouncementActive);

            // While the announcement is active, bob's toggle changes nothing and leaves the comms
            // open.
            controller.CmdToggleAnnouncement(Scene.Connections["bob"]);
            Assert.True(Voice.IsAnnouncementActive);
            Assert.False(Voice.Comms.IsMuted);

            controller.CmdToggleAnnouncement();
            Assert.False(Voice.IsAnnouncementActive);
            // With the announcement off, bob's toggle does not start one but leaves the manager
            // muted, and the user's own toggle does not lift that mute.
            controller.CmdToggleAnnouncement(Scene.Connections["bob"]);
            Assert.True(Voice.IsMuted);
            Voice.ToggleMute();
            Assert.True(Voice.IsMuted);
        }

        [Fact]
        public void Audio_chunks_reassemble_in_any_order_per_turn()
        {
            // Ten bytes 0..9 split at size 4 give chunks [0..3], [4..7] and [8, 9], so the lengths
            // are 4, 4, 2.
            var data = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();
            var chunks = AudioChunker.Split(data, 4);
            Assert.Equal(new[] { 4, 4, 2 }, chunks.Select(c => c.Length));

            var reassembler = new AudioReassembler();
            // Add takes turn, index, count and bytes, and returns true only when the turn's last
            // missing chunk arrives. Here indices 2 and 0 leave 1 missing, so TryTake yields null.
            Assert.False(reassembler.Add(7, 2, 3, chunks[2]));
            Assert.False(reassembler.Add(7, 0, 3, chunks[0]));
            Assert.Null(reassembler.TryTake(7));
            Assert.True(reassembler.Add(7, 1, 3, chunks[1]));
            // TryTake returns the joined bytes once, then forgets the turn.
            Assert.Equal(data, reassembler.TryTake(7));
            Assert.Null(reassembler.TryTake(7));

            // Forget drops one turn's partial chunks and Clear drops every turn, so the second of
            // two chunks no longer completes either turn.
            reassembler.Add(8, 0, 2, chunks[0]);
            reassembler.Forget(8);
            Assert.False(reassembler.Add(8, 1, 2, chunks[1]));
            reassembler.Add(9, 0, 2, chunks[0]);
            reassembler.Clear();
            Assert.False(reassembler.Add(9, 1, 2, chunks[1]));
        }

        [Fact]
        public void Presentation_sends_nothing_while_no_session_is_live()
        {
            var session = PresentationSession.Instance;
            // Counts any of the three events. With no session started, none of the sends below may
            // raise one.
            int events = 0;
            session.OnUserPrompt += (speaker, text) => events++;
            session.OnTurnAudioBytesReady += (turn, bytes) => events++;
            session.OnEnd += () => events++;
            session.SendUserPrompt("anna", "Hallo");
            session.SendTurnAudio(1, new byte[] { 1, 2 });
            session.End();
            Assert.Equal(0, events);
        }

        [Fact]
        public void Version_check_reports_an_error_when_the_server_fails_or_is_gone()
        {
            var controller = Get<VersionCheckController>("VersionCheck");
            ServerConfig result = null;
            // An unknown path on the test API yields an error result after one frame.
            Config.Instance.NetworkSettings.url = Scene.Api.Url + "/missing";
            controller.StartCoroutine(controller.GetServerVersionNumber(c => result = c));
            EngineHost.Frame();
            Assert.True(result.Error);

            result = null;
            Config.Instance.NetworkSettings.url = Scene.Api.Url;
            // With the API disposed nothing answers, and the result reports an error with a null
            // version.
            Scene.Api.Dispose();
            controller.StartCoroutine(controller.GetServerVersionNumber(c => result = c));
            EngineHost.Frame();
            Assert.True(result.Error);
            Assert.Null(result.version);

            // A server that answers 200 without a config, empty or not JSON, fails the same way.
            using var listener = new HttpListener();
            // The listener takes the prefix the disposed API used, so the configured URL still
            // reaches it.
            listener.Prefixes.Add(Scene.Api.Url + "/");
            listener.Start();
            foreach (var body in new[] { "", "<html>" })
            {
                result = null;
                // Each pass answers exactly one request with the body and the default status 200.
                listener.GetContextAsync().ContinueWith(t => t.Result.Response.Close(Encoding.UTF8.GetBytes(body), false));
                controller.StartCoroutine(controller.GetServerVersionNumber(c => result = c));
                EngineHost.Frame();
                Assert.True(result.Error);
            }
        }

        [Fact]
        public void Panels_open_on_their_id_and_clear_stack_closes_the_opened_ones()
        {
            // Dispatches the global OpenUIPanel event with the panel id and the clear-stack flag.
            void OpenPanel(PanelID id, bool clear) =>
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(id, clear));
            OpenPanel(PanelID.MainMenu, false);
            OpenPanel(PanelID.AvatarPreview, false);
            Assert.True(Open("MainMenu") && Open("AvatarPreview"));
            Assert.False(Open("OptionsMenu"));
            // The clear flag closes the panels opened before it, leaving only OptionsMenu open.
            OpenPanel(PanelID.OptionsMenu, true);
            Assert.True(Open("OptionsMenu"));
            Assert.False(Open("MainMenu") || Open("AvatarPreview"));

            var window = Get<UIPanel>("Browser");
            window.Activate();
            // A 1-second deactivation keeps the panel active at 0.5 s and ends by 1.1 s with the
            // CanvasGroup alpha at 0.
            window.Deactivate(1f);
            EngineHost.Run(0.5f);
            Assert.True(window.Active);
            EngineHost.Run(0.6f);
            Assert.False(window.Active);
            Assert.Equal(0f, window.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void EventHub_unsubscribed_handler_is_no_longer_called()
        {
            int first = 0, second = 0;
            // Held in a variable so the same delegate instance can be passed to
            // UnsubscribeGlobalEvent.
            Action<object> one = _ => first++;
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, one);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, _ => second++);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.MicStateChanged, one);
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, true);
            // Only the handler that is still subscribed runs, once.
            Assert.Equal((0, 1), (first, second));
        }

        /// <summary>
        /// A missing "Hint" object (null from Find) counts as not shown.
        /// </summary>
        private static bool HintShown => Example.GameScene.Find("Hint")?.activeSelf == true;
    }
}
