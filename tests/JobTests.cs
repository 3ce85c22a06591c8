/*
 * xUnit tests that each act on the example scene the way a player or the server would, then assert
 * on the objects that result. Actions go in by three paths: events dispatched on EventHub, clicks
 * through the test helpers, and direct calls on singletons and components. Game time passes only
 * when a test calls EngineHost.Frame or EngineHost.Run, at 60 frames per second, so an assertion
 * placed right after an action depends on that action taking effect at once. A coroutine that
 * yields a web request finishes within one Frame, because EngineHost waits for the request at the
 * point where it is yielded.
 */
using System.Linq;
using System.Reflection;
using Dissonance;
using Example;
using Miveno;
using Miveno.Chatbots.Presentation;
using Miveno.Scripts.Shared;
using Miveno.Scripts.UI;
using Miveno.Scripts.VoiceChat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of JOBS.md, on the example's scene.</summary>
    public class JobTests : SceneTest
    {
        /// <summary>
        /// Tint expected on a selected HUD button. The first-login test also writes it into the
        /// tutorial button's normal colour before spawning and expects white afterwards, so
        /// spawning has to reset that tint.
        /// </summary>
        private static readonly Color Selected = new Color(0.30f, 0.80f, 0.66f);

        [Fact]
        public void Chat_message_comes_back_with_the_username()
        {
            Start();
            string received = null;
            // The handler only stores the payload. No frame runs between the dispatch and the
            // assert, so the entered text must come back as ChatMessageReceived inside the same
            // DispatchGlobalEvent call, prefixed with the local name and a colon.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.ChatMessageReceived, m => received = (string)m);
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.ChatMessageEntered, "Hallo");
            Assert.Equal("anna: Hallo", received);
        }

        [Fact]
        public void Game_state_follows_the_event_and_the_spawn()
        {
            // Runs without Start, so the manager must react to GameStateChanged before any player
            // is spawned.
            var manager = Get<GameStateManager>("GameStateManager");
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, (GameState)1);
            Assert.Equal((GameState)1, manager.CurrentState);
            // A string payload is expected to set the state to Normal rather than keep the
            // previous (GameState)1.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, "Lobby");
            Assert.Equal(GameState.Normal, manager.CurrentState);
            // Set directly so that the spawn done by Start is the only thing that can bring the
            // state back to Normal.
            manager.CurrentState = (GameState)1;
            Start();
            Assert.Equal(GameState.Normal, manager.CurrentState);
        }

        [Fact]
        public void Hud_on_spawn_follows_the_role_and_shows_the_first_login_once()
        {
            Get<Button>("TutorialButton").colors.normalColor = Selected;
            Start("user", firstTime: true);
            Assert.True(Open("HUD"));
            Assert.False(GameScene.Find("AnnounceButton").activeSelf);
            Assert.False(GameScene.Find("AssetLibraryButton").activeSelf);
            Assert.True(GameScene.Find("MicButton").activeSelf);
            // The button row's width depends on the role: 405 for a user here and 480 for an admin
            // below, 75 more.
            Assert.Equal(405f, Get<RectTransform>("Buttons").sizeDelta.x);
            Assert.Equal(new Color(1f, 1f, 1f), Tint("TutorialButton"));
            Assert.Equal(new Color(0.2f, 0.4f, 1f), Tint("HelpLink"));
            Assert.Equal("MicMuted", Get<Image>("MicButton").sprite.name);
            Assert.Equal("AnnounceOff", Get<Image>("AnnounceButton").sprite.name);
            Assert.True(Open("FirstLogin"));
            // Closing the window here lets the last check tell whether the respawn opens it a
            // second time.
            Get<FirstLoginInformationWindow>("FirstLogin").Deactivate();

            // In this test the role change only shows up through a respawn, so the player is
            // despawned and spawned again.
            MainManager.Instance.UserProfileSettings.role = "admin";
            Scene.DespawnPlayer("anna");
            Player = Scene.SpawnPlayer("anna", true);
            Assert.Equal(480f, Get<RectTransform>("Buttons").sizeDelta.x);
            Assert.True(GameScene.Find("AnnounceButton").activeSelf);
            Assert.False(Open("FirstLogin"));
        }

        [Fact]
        public void Menu_button_opens_the_menu_stack_and_closes_the_rest()
        {
            Start();
            // Four other windows are opened first, two by button and two through their singletons'
            // toggles, so the menu button has something to close.
            Click("AssetLibraryButton");
            Click("EmoteButton");
            UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();
            EO_RoundedWallUIManager.Instance.ToggleMenu();
            Click("MenuButton");
            Assert.True(Open("MainMenu") && Open("AvatarPreview"));
            Assert.False(Open("AssetLibrary") || Open("Emotes") || Open("Coloring") || Open("RoundedWall") || Open("HUD"));

            // A closed asset library is left closed.
            Click("MenuButton");
            Assert.False(Open("AssetLibrary"));
        }

        [Fact]
        public void Hud_toggles_open_and_close_windows_and_tint_their_buttons()
        {
            Start();
            // Each click toggles both the window and its button's tint, between Selected and
            // white.
            Click("ScreenshotButton");
            Assert.True(Open("Screenshot"));
            Assert.Equal(Selected, Tint("ScreenshotButton"));
            Click("ScreenshotButton");
            Assert.False(Open("Screenshot"));
            Assert.Equal(new Color(1f, 1f, 1f), Tint("ScreenshotButton"));
        }

        [Fact]
        public void Mic_button_without_microphone_opens_the_audio_settings()
        {
            // EngineHost.Reset does not touch Microphone.devices, so the list is emptied
            // explicitly before Start instead of depending on what an earlier test left.
            Microphone.devices = new string[0];
            Start();
            Click("MicButton");
            Assert.True(Open("MainMenu") && Open("OptionsMenu"));
            Assert.False(Open("HUD"));
            Assert.True(Voice.IsMuted);
        }

        [Fact]
        public void Hud_on_despawn_drops_its_listeners_and_a_respawn_does_not_double_them()
        {
            Start();
            // After the despawn the HUD is closed and a click on the tutorial button opens
            // nothing, which shows its listeners are gone.
            Scene.DespawnPlayer("anna");
            Assert.False(Open("HUD"));
            Click("TutorialButton");
            Assert.False(Open("Tutorial"));

            Player = Scene.SpawnPlayer("anna", true);
            // One click must open the tutorial. If the respawn had added the listeners a second
            // time, a single click would toggle the window open and shut again.
            Click("TutorialButton");
            Assert.True(Open("Tutorial"));
            Assert.Equal(Selected, Tint("TutorialButton"));

            var hud = UIGameplayHUD.Instance;
            // The CanvasGroup calls set alpha, interactable and blocksRaycasts together: 0, false,
            // false and then 1, true, true.
            hud.ToggleGameplayHudWindow();
            Assert.False(hud.Active);
            hud.DeactivateCanvasGroup();
            var group = hud.GetComponent<CanvasGroup>();
            Assert.True(group.alpha == 0 && !group.interactable && !group.blocksRaycasts);
            hud.ActivateCanvasGroup();
            Assert.True(group.alpha == 1 && group.interactable && group.blocksRaycasts);
        }

        [Fact]
        public void First_login_window_closes_on_its_close_button()
        {
            Start(firstTime: true);
            Click("CloseButton");
            Assert.False(Open("FirstLogin"));
        }

        [Fact]
        public void Tooltip_sets_its_text_and_fades()
        {
            // Runs without Start, so the tooltip must work on the scene alone.
            var tooltip = Get<UITooltip>("Tooltip");
            tooltip.UpdateTooltipValue("Hallo");
            tooltip.ToggleTooltip(true);
            var group = tooltip.GetComponent<CanvasGroup>();
            Assert.Equal("Hallo", tooltip.value.text);
            Assert.True(group.alpha == 1 && group.interactable);
            // No frame runs between the toggle and the assert, so despite the fading the alpha has
            // to change immediately.
            tooltip.ToggleTooltip(false);
            Assert.True(group.alpha == 0 && !group.interactable);
        }

        [Fact]
        public void UiSkin_styles_a_dropdown_and_its_template()
        {
            // One rounded sprite is expected to be shared by the dropdown and its handle, hence
            // Assert.Same against GetRoundedSprite.
            UiSkin.SkinDropdown(Get<TMP_Dropdown>("Dropdown"));
            var sprite = UiSkin.GetRoundedSprite();
            Assert.Same(sprite, Get<Image>("Dropdown").sprite);
            Assert.Equal(UiSkin.FieldBg, Get<Image>("Dropdown").color);
            Assert.Equal(UiSkin.PanelBg, Get<Image>("Template").color);
            Assert.Equal(UiSkin.Accent, Get<Image>("ItemCheckmark").color);
            Assert.Equal(UiSkin.TextMain, Get<TMP_Text>("ItemLabel").color);
            // Color clamps nothing, so an expected channel of 1.25, above 1, is stored unchanged.
            Assert.Equal(1.25f, Get<Toggle>("Item").colors.highlightedColor.r);
            Assert.Same(sprite, Get<Image>("Handle").sprite);
            // A null dropdown must be ignored without throwing. PlainDropdown must still get the
            // field background.
            UiSkin.SkinDropdown(null);
            UiSkin.SkinDropdown(Get<TMP_Dropdown>("PlainDropdown"));
            Assert.Equal(UiSkin.FieldBg, Get<Image>("PlainDropdown").color);

            var pixels = sprite.texture.GetPixels32();
            Assert.Equal(32, sprite.texture.width);
            // In the 32-wide texture, index 0 is the corner pixel, expected transparent. Index 16
            // * 32 + 16 = 528 is row 16, column 16, the centre, expected opaque.
            Assert.Equal(0, pixels[0].a);
            Assert.Equal(255, pixels[16 * 32 + 16].a);
        }

        [Fact]
        public void Version_check_reads_and_patches_the_server_version()
        {
            var controller = Get<VersionCheckController>("VersionCheck");
            ServerConfig result = null;
            // The one Frame that follows waits for the yielded request and resumes the coroutine,
            // so result is set before the assert.
            controller.StartCoroutine(controller.GetServerVersionNumber(c => result = c));
            EngineHost.Frame();
            Assert.False(result.Error);
            Assert.Equal("1.0.0", result.version);

            Application.version = "2.3.4";
            controller.StartCoroutine(controller.UpdateServerVersionNumber());
            EngineHost.Frame();
            // The PATCH merges only version into the record and leaves id 1 as it was. The record,
            // serialized without spaces, must match this string exactly.
            Assert.Equal("{\"id\":1,\"version\":\"2.3.4\"}", Scene.Api.Record);
        }

        [Fact]
        public void Avatar_chat_hint_follows_its_anchor_until_calls_stop()
        {
            var anchor = new GameObject("Kiosk").transform;
            anchor.position = new Vector3(1f, 0f, 5f);
            // After one frame the pill must sit at the screen point of the anchor raised by the
            // given height, here (1, 2, 5).
            AvatarChatHintBadge.Show(anchor, 2f);
            EngineHost.Frame();
            var pill = GameScene.Find("Pill");
            var expected = Camera.main.WorldToScreenPoint(new Vector3(1f, 2f, 5f));
            Assert.True(pill.activeSelf);
            Assert.Equal(expected.x, pill.transform.position.x, 3);
            Assert.Equal(expected.y, pill.transform.position.y, 3);

            // The anchor moves to z = -20. With no frame in between, the test expects the pill to
            // turn transparent at once.
            anchor.position = new Vector3(0f, 0f, -20f);
            AvatarChatHintBadge.Show(anchor, 2f);
            Assert.Equal(0f, pill.GetComponent<CanvasGroup>().alpha);

            // Run(0.3f) is 18 frames with no further Show call, after which the pill must be
            // inactive. The hint lasts only while Show keeps being called.
            EngineHost.Run(0.3f);
            Assert.False(pill.activeSelf);
            AvatarChatHintBadge.Show(anchor, 2f);
            // Hide takes effect immediately, even straight after a Show.
            AvatarChatHintBadge.Hide();
            Assert.False(pill.activeSelf);
        }

        [Fact]
        public void Movement_lock_banner_shows_above_the_chat_box()
        {
            var chatBox = Get<RectTransform>("ChatBox");
            // The banner is expected as a child of the chat box with an anchoredPosition.y of 12.
            MovementLockBanner.Show(chatBox);
            var banner = (RectTransform)GameScene.Find("Banner").transform;
            Assert.Same(chatBox, banner.parent);
            Assert.True(banner.gameObject.activeSelf);
            Assert.Equal(12f, banner.anchoredPosition.y);
            MovementLockBanner.Hide();
            Assert.False(banner.gameObject.activeSelf);
        }

        [Fact]
        public void Name_label_faces_the_camera_around_y_only()
        {
            Start();
            Scene.SpawnPlayer("bob", false);
            EngineHost.Frame();
            var label = GameScene.Find("bobLabel").transform;
            // Rotating forward by the label gives its facing. toCamera drops y so only the
            // horizontal bearing is compared, and a facing.y of 0 means the label turns around y
            // alone.
            var facing = label.rotation * Vector3.forward;
            var toCamera = Camera.main.transform.position - label.position;
            toCamera.y = 0f;
            Assert.Equal(0f, facing.y, 4);
            // The text's front is its -Z side, so its forward points away from the camera.
            Assert.Equal(-1f, (facing.x * toCamera.x + facing.z * toCamera.z) / toCamera.magnitude, 4);
        }

        [Fact]
        public void Link_click_opens_the_link_id_and_a_click_beside_opens_nothing()
        {
            // Two clicks at the same height: at x 105 no link is hit, at x 315 the link is hit and
            // its id is opened.
            Click("ChatInput", 105f, 45f);
            Assert.DoesNotContain("OpenURL", Log);
            Click("ChatInput", 315f, 45f);
            // The stub's Application.OpenURL prints "OpenURL: " and the URL, which is how the log
            // shows that the link was opened.
            Assert.Contains("OpenURL: https://example.org/faq", Log);
        }

        [Fact]
        public void Particle_effect_is_destroyed_once_played_and_kept_without_a_system()
        {
            // 0.5 s is 30 frames and the further 0.6 s is 36 more, 1.1 s in all. RingFX must
            // therefore outlive half a second and be destroyed before 1.1 s.
            EngineHost.Run(0.5f);
            Assert.NotNull(GameScene.Find("RingFX"));
            EngineHost.Run(0.6f);
            Assert.Null(GameScene.Find("RingFX"));
            // NoFX has no ParticleSystem, so it is expected to stay and to log a warning instead.
            Assert.NotNull(GameScene.Find("NoFX"));
            Assert.Contains("Warning: No ParticleSystem found", Log);
        }

        [Fact]
        public void Voice_joins_muted_and_push_to_talk_opens_the_mic_while_held()
        {
            // The device name passed to Start must reach the comms as the microphone, with both
            // the user and the comms muted on joining.
            Start(device: "USB-Mic");
            var comms = Voice.Comms;
            Assert.True(comms.IsMuted && Voice.IsMuted);
            Assert.Equal("USB-Mic", comms.MicrophoneName);

            // The click unmutes the user but not the comms. Speech still waits for push-to-talk,
            // and the hint shows.
            Click("MicButton");
            EngineHost.Frame();
            Assert.False(Voice.IsMuted);
            Assert.True(comms.IsMuted);
            Assert.True(GameScene.Find("Hint").activeSelf);
            // Input.SetKey only changes the held set that GetKey reads, so a Frame has to run
            // after each change for Update to see it.
            Input.SetKey(KeyCode.V, true);
            EngineHost.Frame();
            Assert.False(comms.IsMuted);
            Input.SetKey(KeyCode.V, false);
            EngineHost.Frame();
            Assert.True(comms.IsMuted);

            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicDeviceChanged, "Headset");
            Assert.Equal("Headset", comms.MicrophoneName);
        }

        [Fact]
        public void Announcement_takes_the_global_room_and_mutes_everyone_else()
        {
            Start();
            Click("AnnounceButton");
            // The tuple compares channel type, room name and priority in one assertion.
            Assert.Equal((CommTriggerTarget.Room, "Global", ChannelPriority.High), (Trigger.ChannelType, Trigger.RoomName, Trigger.Priority));
            Assert.False(Voice.Comms.IsMuted);
            Assert.Equal("AnnounceOn", Get<Image>("AnnounceButton").sprite.name);
            Click("AnnounceButton");
            Assert.Equal((CommTriggerTarget.Proximity, null, ChannelPriority.Default), (Trigger.ChannelType, Trigger.RoomName, Trigger.Priority));
            Assert.True(Voice.Comms.IsMuted);

            Scene.SpawnPlayer("bob", false);
            // Called as the server would call it for bob's connection. While bob announces,
            // clicking the mic leaves the local player muted both in the HUD and in the comms.
            AnnouncementController.Instance.CmdToggleAnnouncement(Scene.Connections["bob"]);
            Click("MicButton");
            Assert.True(Voice.IsMuted && Voice.Comms.IsMuted);
            // Toggled again to end bob's announcement before the local one starts.
            AnnouncementController.Instance.CmdToggleAnnouncement(Scene.Connections["bob"]);

            Click("AnnounceButton");
            // ForceProximityMode must end a running announcement and put the trigger back on
            // proximity.
            Voice.ForceProximityMode();
            Assert.False(Voice.IsAnnouncementActive);
            Assert.Equal(CommTriggerTarget.Proximity, Trigger.ChannelType);
        }

        [Fact]
        public void Voice_playback_gets_the_linear_room_range()
        {
            Start();
            Scene.SpawnPlayer("bob", false);
            // The source is checked only after 1.1 s of game time, 66 frames.
            EngineHost.Run(1.1f);
            var source = Get<AudioSource>("bobVoice");
            // Linear rolloff from 15 to 30, replacing the stub AudioSource's default of
            // logarithmic from 1 to 500.
            Assert.Equal((AudioRolloffMode.Linear, 15f, 30f), (source.rolloffMode, source.minDistance, source.maxDistance));
        }

        [Fact]
        public void Proximity_zone_switches_the_local_trigger_and_gates_speaking()
        {
            Start();
            GameScene.Find("Lounge").SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            Assert.Equal(CommTriggerTarget.Proximity, Trigger.ChannelType);

            var stage = GameScene.Find("Stage");
            // Leaving the stage disables the trigger and entering enables it again, so the zone
            // gates speaking.
            stage.SendMessage("OnTriggerExit", Player.GetComponent<Collider>());
            Assert.False(Trigger.enabled);
            stage.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            Assert.True(Trigger.enabled);

            // While an announcement runs, entering the stage must leave the trigger on the Room
            // target.
            Voice.ToggleAnnouncement();
            stage.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            Assert.Equal(CommTriggerTarget.Room, Trigger.ChannelType);
        }

        [Fact]
        public void Speaking_indicator_shows_over_speakers_and_holds_briefly()
        {
            Start();
            var bob = Scene.SpawnPlayer("bob", false);
            EngineHost.Frame();
            var comms = Voice.Comms;
            // Both players speak, but only bob's indicator is expected. The local player gets no
            // sprite at all.
            comms.FindPlayer("bob").IsSpeaking = true;
            comms.FindPlayer("anna").IsSpeaking = true;
            EngineHost.Frame();
            // Single throws unless bob has exactly one SpriteRenderer, active or not.
            var icon = bob.GetComponentsInChildren<SpriteRenderer>(true).Single().gameObject;
            Assert.True(icon.activeSelf);
            Assert.Empty(Player.GetComponentsInChildren<SpriteRenderer>(true));

            comms.FindPlayer("bob").IsSpeaking = false;
            // After speaking stops the icon holds: still shown at 0.2 s (12 frames), gone by 0.3 s
            // (18 frames).
            EngineHost.Run(0.2f);
            Assert.True(icon.activeSelf);
            EngineHost.Run(0.1f);
            Assert.False(icon.activeSelf);
        }

        [Fact]
        public void Presentation_session_runs_from_begin_to_end()
        {
            Start();
            var session = PresentationSession.Instance;
            string rejected = null;
            byte[] audio = null;
            int ends = 0;
            // ends counts OnEnd calls. Three are expected, one for each way of ending below, none
            // for the rejected begin or for bob's CmdEnd.
            session.OnRejected += reason => rejected = reason;
            session.OnTurnAudioBytesReady += (turn, bytes) => audio = bytes;
            session.OnEnd += () => ends++;

            session.RequestBegin("anna", "Vortrag", "team1");
            // A second RequestBegin while a session runs is rejected with this message and keeps
            // the first presenter and title.
            session.RequestBegin("bob", "Nochmal", "team2");
            Assert.Equal("Es läuft bereits eine Präsentation", rejected);
            Assert.True(session.IAmPresenter);
            Assert.Equal("Vortrag", session.Title);

            // Mirror hands a command its sender's connection: only the presenter's may end it.
            Scene.SpawnPlayer("bob", false);
            var cmdEnd = typeof(PresentationSession).GetMethod("CmdEnd", BindingFlags.Instance | BindingFlags.NonPublic);
            cmdEnd.Invoke(session, new object[] { Scene.Connections["bob"] });
            Assert.True(session.IsActive);

            // 20000 bytes where (byte)i wraps every 256 (i = 256 gives 0), so a lost, cut or
            // reordered part would break the equality.
            var mp3 = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
            session.SendTurnAudio(1, mp3);
            Assert.Equal(mp3, audio);
            session.End();
            Assert.False(session.IsActive);

            session.RequestBegin("anna", "Vortrag", "team1");
            // The second end comes from CmdEnd on the presenter's own connection.
            cmdEnd.Invoke(session, new object[] { Scene.Connections["anna"] });
            Assert.False(session.IsActive);

            session.RequestBegin("anna", "Vortrag", "team1");
            // The third end: the presenter despawns, and the session must end within the following
            // frame.
            Scene.DespawnPlayer("anna");
            EngineHost.Frame();
            Assert.Equal(3, ends);
            Assert.False(session.IsActive);
        }
    }
}
