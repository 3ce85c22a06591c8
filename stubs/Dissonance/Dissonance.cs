// Stand-in for the Dissonance voice chat package: no audio is captured or played. A player object's
// MirrorIgnorancePlayer registers with the comms, which then tracks a VoicePlayerState for it (a
// remote one gets a VoicePlayback with an AudioSource); whether a player speaks is set by the host.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dissonance.Audio.Playback;
using Dissonance.Integrations.MirrorIgnorance;
using UnityEngine;

namespace Dissonance
{
    public enum CommTriggerTarget { Room, Proximity }

    public enum ChannelPriority { Default, High }

    public class DissonanceComms : MonoBehaviour
    {
        private readonly List<VoicePlayerState> _players = new List<VoicePlayerState>();

        public bool IsMuted { get; set; }
        public string MicrophoneName { get; set; }
        public ReadOnlyCollection<VoicePlayerState> Players => _players.AsReadOnly();

        public VoicePlayerState FindPlayer(string playerId) => _players.FirstOrDefault(p => p.Name == playerId);

        internal void Track(MirrorIgnorancePlayer player)
        {
            VoicePlayback playback = null;
            if (!player.isLocalPlayer)
            {
                var go = new GameObject(player.PlayerId + "Voice", typeof(AudioSource));
                go.transform.SetParent(player.transform, false);
                playback = go.AddComponent<VoicePlayback>();
                playback.AudioSource = go.GetComponent<AudioSource>();
            }
            _players.Add(new VoicePlayerState(player.PlayerId, player.isLocalPlayer, playback));
        }

        internal void Untrack(MirrorIgnorancePlayer player) => _players.RemoveAll(p => p.Name == player.PlayerId);
    }

    public class VoicePlayerState
    {
        internal VoicePlayerState(string name, bool isLocalPlayer, VoicePlayback playback)
        {
            Name = name;
            IsLocalPlayer = isLocalPlayer;
            Playback = playback;
        }

        public string Name { get; }
        public bool IsLocalPlayer { get; }
        public VoicePlayback Playback { get; }

        /// <summary>Voice activity: set by the host.</summary>
        public bool IsSpeaking { get; set; }
    }

    public class VoiceBroadcastTrigger : MonoBehaviour
    {
        public CommTriggerTarget ChannelType { get; set; }
        public string RoomName { get; set; }
        public ChannelPriority Priority { get; set; }
    }
}

namespace Dissonance.Audio.Playback
{
    public class VoicePlayback : MonoBehaviour
    {
        public AudioSource AudioSource { get; internal set; }
    }
}

namespace Dissonance.Integrations.MirrorIgnorance
{
    /// <summary>Ties a player object to the comms under the object's name.</summary>
    public class MirrorIgnorancePlayer : Mirror.NetworkBehaviour
    {
        private DissonanceComms _comms;

        public bool IsTracking { get; private set; }
        public string PlayerId { get; private set; }

        private void Start()
        {
            _comms = FindObjectOfType<DissonanceComms>();
            if (_comms == null) return;
            PlayerId = name;
            _comms.Track(this);
            IsTracking = true;
        }

        private void OnDestroy()
        {
            if (IsTracking) _comms.Untrack(this);
        }
    }
}
