using Miveno.Scripts.UI;
using UnityEngine;
using Dissonance;
using Mirror;

namespace Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// Owns the local mic state: user toggle, push-to-talk, announcement takeover and lockout, and
    /// the saved input device.
    /// </summary>
    public class DissonanceVoiceManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the last instance to wake replaces any earlier one.
        /// </summary>
        public static DissonanceVoiceManager Instance;

        [Header("References")]
        public DissonanceComms Comms;
        public AnnouncementController NetworkController;

        [Header("Dissonance Settings")]
        public string GlobalRoomName = "Global";
        public bool DebugLogs = true;

        [Header("Legacy Event Compatibility")]
        public bool DispatchEvents = true;

        public bool IsMuted { get; private set; }

        // Cached to avoid repeated lookups through Dissonance + Mirror.
        private VoiceBroadcastTrigger _localBroadcastTrigger;

        // Announcement lockout. When true, the local user's mic cannot be
        // turned on (the mic button is ignored). Toggled by
        // SetForceMuted() in response to announcement start/end.
        private bool _forceMuted;
        // User's voice flag. When PTT is enabled, this controls whether holding
        // the PTT key will transmit.
        private bool _voiceEnabled;

        [Header("Push-To-Talk")]
        [Tooltip("When true, the mic only transmits while the user is holding the PTT key. Recommended on/by default to prevent speaker echo.")]
        public bool UsePushToTalk = true;

        [Tooltip("Key the user must hold to transmit when push-to-talk is on.")]
        public KeyCode PushToTalkKey = KeyCode.V;

        // Last mute state written to Dissonance. We mirror it locally and only
        // write Comms.IsMuted again when the desired state changes.
        private bool _lastIsMutedApplied = true;

        // True while the announcement owns the mic. Mic toggles are ignored and
        // the mic stays open.
        private bool _announcing;
        // Snapshot of the mute state the user had before the announcement took it away.
        // Restored when the announcement releases.
        private bool _preMuteState;
        private float _rangeSweepTimer;

        /// <summary>
        /// Awake runs before any Start, so other components can read Instance from their own Start.
        /// </summary>
        private void Awake() => Instance = this;

        private void Start()
        {
            if (Comms == null)
            {
                Comms = FindObjectOfType<DissonanceComms>();
            }

            if (NetworkController == null)
            {
                NetworkController = FindObjectOfType<AnnouncementController>();
            }

            if (Comms == null)
            {
                Debug.LogError("[DissonanceVoiceManager] DissonanceComms not found! Voice chat will not work. Please assign in Inspector.");
            }
            else
            {
                // Load the user's saved microphone preference before anything else
                // writes to Comms.MicrophoneName.
                ApplySavedMicrophoneDevice();
                // Everyone joins muted regardless of the saved preference; _voiceEnabled is also
                // false here.
                Comms.IsMuted = true;
                IsMuted = true;

                if (DispatchEvents)
                {
                    EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, IsMuted);
                }
            }

            // Subscribes even when Comms is missing; the handler checks for null itself.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicDeviceChanged, OnMicDeviceChanged);
        }

        private void OnDestroy()
        {
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.MicDeviceChanged, OnMicDeviceChanged);
        }

        public void ToggleMute()
        {
            if (Comms == null)
            {
                return;
            }

            // The announcement (when active) owns the mic. Ignore user toggles
            // until it releases — otherwise the broadcast would be cut mid-way.
            if (_announcing)
            {
                if (DebugLogs)
                {
                    Debug.Log("[DissonanceVoiceManager] Mic button ignored while announcing.");
                }
                return;
            }

            // Force-muted by the announcement — cannot be unmuted while the lockout is in place.
            if (_forceMuted)
            {
                Debug.Log("[DissonanceVoiceManager] Cannot unmute: announcement is active and you are force-muted.");
                return;
            }

            // The flag flips first and the applied state follows, so with PTT on, enabling voice
            // does not open the mic until the key is held.
            _voiceEnabled = !_voiceEnabled;
            ApplyMuteState();
            IsMuted = !_voiceEnabled;

            if (DispatchEvents)
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, IsMuted);
            }

            UpdatePushToTalkHint();

            if (DebugLogs)
            {
                Debug.Log($"[DissonanceVoiceManager] ToggleMute. voiceEnabled={_voiceEnabled} ptt={UsePushToTalk} -> UI IsMuted={IsMuted} Comms.IsMuted={Comms.IsMuted}");
            }
        }

        // Poll instead of subscribing to capture-started events. Dissonance exposes
        // IsMuted through a property setter, and writing it before capture exists can
        // leave the mic path half-disabled. Applying here keeps the desired user state
        // on Dissonance's own property and lets capture apply it once initialized.
        private void Update()
        {
            if (Comms == null)
            {
                return;
            }

            // Re-applies the falloff once a second so playback sources created after joining also
            // get the shared range.
            _rangeSweepTimer -= Time.deltaTime;
            if (_rangeSweepTimer <= 0f)
            {
                _rangeSweepTimer = 1f;
                ApplyProximityRange();
            }

            // Force-muted by the announcement: don't allow _voiceEnabled to re-open the mic.
            if (_forceMuted)
            {
                return;
            }

            ApplyMuteState();
        }

        private void ApplyProximityRange()
        {
            foreach (VoicePlayerState state in Comms.Players)
            {
                var playback = state.Playback as Dissonance.Audio.Playback.VoicePlayback;
                if (playback != null)
                {
                    RoomAudioRange.Apply(playback.AudioSource);
                }
            }
        }

        /// <summary>
        /// Precedence: announcing opens the mic, then voice off mutes, then PTT follows the held
        /// key, otherwise open. Only changes reach Comms.
        /// </summary>
        private void ApplyMuteState()
        {
            if (Comms == null)
            {
                return;
            }

            bool shouldBeMuted;

            if (_announcing)
            {
                shouldBeMuted = false;
            }
            else if (!_voiceEnabled)
            {
                shouldBeMuted = true;
            }
            else if (UsePushToTalk)
            {
                shouldBeMuted = !Input.GetKey(PushToTalkKey);
            }
            else
            {
                shouldBeMuted = false;
            }

            // Writes only on change, so Comms.IsMuted is not set every frame.
            if (shouldBeMuted != _lastIsMutedApplied)
            {
                Comms.IsMuted = shouldBeMuted;
                _lastIsMutedApplied = shouldBeMuted;
            }
        }

        public void ToggleAnnouncement()
        {
            if (Comms == null)
            {
                return;
            }

            AnnouncementController controller = NetworkController != null
                ? NetworkController
                : AnnouncementController.Instance;

            if (controller == null)
            {
                Debug.LogError("[DissonanceVoiceManager] AnnouncementController not found in scene!");
                return;
            }

            // Only sends the request; the local state changes later, when SetAnnouncerMode is
            // called.
            controller.CmdToggleAnnouncement();
        }


        /// <summary>
        /// Sets IsAnnouncementActive even when no trigger is found and the rest is skipped.
        /// </summary>
        public void SetAnnouncerMode(bool active)
        {
            IsAnnouncementActive = active;

            if (_localBroadcastTrigger == null)
            {
                FindLocalBroadcastTrigger();
            }

            if (_localBroadcastTrigger == null)
            {
                Debug.LogWarning("[DissonanceVoiceManager] VoiceBroadcastTrigger not found. Cannot set announcer mode.");
                return;
            }

            if (active)
            {
                // Announcement started — hijack the mic.
                // We force-unmute, switch the broadcast channel to the shared Global room,
                // and bump the priority so we can't be drowned out by other talkers in that room.
                _announcing = true;
                _voiceEnabled = true;

                _localBroadcastTrigger.ChannelType = CommTriggerTarget.Room;
                _localBroadcastTrigger.RoomName = GlobalRoomName;
                _localBroadcastTrigger.Priority = ChannelPriority.High;

                Comms.IsMuted = false;
                // Kept in sync with the direct write so ApplyMuteState does not re-write the same
                // value next frame.
                _lastIsMutedApplied = false;
                IsMuted = false;

                if (DispatchEvents)
                {
                    EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, IsMuted);
                }

                if (DebugLogs)
                {
                    Debug.Log("[DissonanceVoiceManager] Announcer mode ON — Broadcasting to Global.");
                }
            }
            else
            {
                // Announcement ended — hand the mic back to normal proximity chat.
                _announcing = false;
                // After an announcement voice is always off, whatever the user had before it.
                _voiceEnabled = false;

                _localBroadcastTrigger.ChannelType = CommTriggerTarget.Proximity;
                _localBroadcastTrigger.RoomName = null;
                _localBroadcastTrigger.Priority = ChannelPriority.Default;

                // Everyone starts muted; the user has to explicitly unmute again.
                Comms.IsMuted = true;
                _lastIsMutedApplied = true;
                IsMuted = true;

                if (DispatchEvents)
                {
                    EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, IsMuted);
                }

                if (DebugLogs)
                {
                    Debug.Log("[DissonanceVoiceManager] Announcer mode OFF — Returning to Proximity.");
                }
            }

            // Fired after MicStateChanged, so listeners see the mic state before the announcement
            // state.
            if (DispatchEvents)
            {
                EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.AnnouncementStateChanged, active);
            }

            UpdatePushToTalkHint();
        }

        // Called by AnnouncementController so the lockout on/off-toggles the mic at
        // exactly the right moments. Takes priority over the local _voiceEnabled flag.
        public void SetForceMuted(bool forceMuted)
        {
            _forceMuted = forceMuted;
            if (Comms == null)
            {
                return;
            }

            if (forceMuted)
            {
                // Snapshot the user's pre-mute intent so we can restore it on release.
                _preMuteState = !_voiceEnabled;

                Comms.IsMuted = true;
                _lastIsMutedApplied = true;
                IsMuted = true;

                if (DispatchEvents)
                {
                    EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, true);
                }

                if (DebugLogs)
                {
                    Debug.Log($"[DissonanceVoiceManager] Force-muted by announcement. Pre-mute IsMuted saved: {_preMuteState}");
                }
            }
            else
            {
                // Restore the user's pre-mute intent and resume the broadcast channel.
                IsMuted = _preMuteState;
                if (DispatchEvents)
                {
                    EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.MicStateChanged, _preMuteState);
                }

                ApplyMuteState();

                // Restore the proximity broadcast channel in case the announcement
                // somehow didn't go through the proper SetAnnouncerMode() path.
                if (_localBroadcastTrigger == null)
                {
                    FindLocalBroadcastTrigger();
                }

                if (_localBroadcastTrigger != null)
                {
                    _localBroadcastTrigger.ChannelType = CommTriggerTarget.Proximity;
                    _localBroadcastTrigger.RoomName = null;
                    _localBroadcastTrigger.Priority = ChannelPriority.Default;
                }

                if (DebugLogs)
                {
                    Debug.Log($"[DissonanceVoiceManager] Force-mute released. Restored mute state: {_preMuteState}");
                }
            }

            UpdatePushToTalkHint();
        }

        public void ForceProximityMode()
        {
            // Toggling only sends the request, so the announcement may still be active when the
            // channel is set below.
            if (IsAnnouncementActive)
            {
                ToggleAnnouncement();
            }

            // Uses only the cached trigger and never looks it up, so nothing happens before one
            // has been found.
            if (_localBroadcastTrigger != null)
            {
                _localBroadcastTrigger.ChannelType = CommTriggerTarget.Proximity;
            }
        }

        public bool IsAnnouncementActive { get; private set; }

        private void UpdatePushToTalkHint()
        {
            // The hint shows only when holding the key would actually transmit.
            if (_voiceEnabled && UsePushToTalk && !_forceMuted && !_announcing)
            {
                PushToTalkHintBadge.Show(PushToTalkKey);
            }
            else
            {
                PushToTalkHintBadge.Hide();
            }
        }

        // ------ device switching -------------------------------------------------------
        private void OnMicDeviceChanged(object obj)
        {
            if (Comms == null)
            {
                return;
            }

            // Cast assumes the event payload is a string; any other type throws here.
            string newDevice = (string)obj;
            // Dissonance re-reads this property on the next capture frame.
            // Its own setter dispatches a restart internally, so we don't have to.
            Comms.MicrophoneName = newDevice;

            if (DebugLogs)
            {
                Debug.Log($"[DissonanceVoiceManager] Microphone changed to: {newDevice}");
            }
        }

        private void ApplySavedMicrophoneDevice()
        {
            // Reads MainManager.Instance without a null check, so it must exist before this Start
            // runs.
            var settings = MainManager.Instance.UserProfileSettings;
            if (settings == null)
            {
                return;
            }

            string saved = settings.inputDeviceName;
            if (string.IsNullOrEmpty(saved))
            {
                // User never picked a device — leave Dissonance on the system default.
                return;
            }

            // Only honor saved name if it still exists. Otherwise we'd be stuck on a
            // device that silently fails capture.
            string[] available = Microphone.devices;
            // Exact, case-sensitive name match against the current device list.
            foreach (string device in available)
            {
                if (device == saved)
                {
                    Comms.MicrophoneName = saved;
                    if (DebugLogs)
                    {
                        Debug.Log($"[DissonanceVoiceManager] Applied saved microphone: {saved}");
                    }
                    return;
                }
            }

            if (DebugLogs)
            {
                Debug.LogWarning($"[DissonanceVoiceManager] Saved microphone '{saved}' not found. Using system default.");
            }
        }

        /// <summary>
        /// Tries Mirror's local player first, then scans the scene for a trigger on a local-player
        /// identity.
        /// </summary>
        private void FindLocalBroadcastTrigger()
        {
            if (NetworkClient.localPlayer != null)
            {
                _localBroadcastTrigger = NetworkClient.localPlayer.GetComponent<VoiceBroadcastTrigger>();
                if (_localBroadcastTrigger != null)
                {
                    return;
                }
            }

            VoiceBroadcastTrigger[] triggers = FindObjectsOfType<VoiceBroadcastTrigger>();
            foreach (VoiceBroadcastTrigger candidate in triggers)
            {
                NetworkIdentity identity = candidate.GetComponent<NetworkIdentity>();
                if (identity != null && identity.isLocalPlayer)
                {
                    _localBroadcastTrigger = candidate;
                    return;
                }
            }

            // Warns only while the client is running, so lookups before connecting stay quiet.
            if (NetworkClient.active)
            {
                Debug.LogWarning("[DissonanceVoiceManager] Could not find VoiceBroadcastTrigger on local player.");
            }
        }
    }
}
