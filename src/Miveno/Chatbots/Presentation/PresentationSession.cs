/*
 * A Mirror NetworkBehaviour that runs one shared presentation session. A client asks the server to
 * begin, and the server records the presenter's details in synced fields and broadcasts the start.
 * After that, prompts, turn texts and MP3 audio pass from any client through server Commands into
 * ClientRpcs, which raise C# events on every client. Audio is sent in chunks and rebuilt per turn
 * id before its event fires. The session ends when the presenter's client or the server calls End,
 * or when the server finds the presenter's object no longer spawned; both paths reset the synced
 * fields.
 */
using Mirror;
using System;
using Miveno.Chatbots.Team.Core;

namespace Miveno.Chatbots.Presentation
{
    public class PresentationSession : NetworkBehaviour
    {
        [SyncVar] private bool _active;
        [SyncVar] private string _presenterName = "";
        [SyncVar] private uint _presenterNetId;
        [SyncVar] private string _title = "";
        [SyncVar] private string _teamId = "";

        /// <summary>
        /// Client-side flag set by RpcBegin and cleared by RpcEnd; SessionLive ORs it with the
        /// synced _active, so the Send guards pass on the server and on any client that has seen
        /// either signal.
        /// </summary>
        private bool _clientActive;

        /// <summary>
        /// Holds partly received audio per turn id on this client until every chunk of that turn
        /// has arrived.
        /// </summary>
        private readonly AudioReassembler _audioReassembler = new AudioReassembler();
        private const int AudioChunkSize = 8192;

        /// <summary>
        /// Awake only fills an empty slot, but OnStartClient and OnStartServer overwrite it, so the
        /// most recently started networked instance wins.
        /// </summary>
        public static PresentationSession Instance { get; private set; }

        private bool SessionLive => _active || _clientActive;

        public bool IsActive => SessionLive;
        public string PresenterName => _presenterName;
        public uint PresenterNetId => _presenterNetId;
        public string Title => _title;
        public string TeamId => _teamId;

        /// <summary>
        /// False when there is no local player, so a headless server never counts as presenter.
        /// </summary>
        public bool IAmPresenter =>
            NetworkClient.localPlayer != null && _presenterNetId == NetworkClient.localPlayer.netId;

        public event Action<string, string, uint, string> OnBegin;
        public event Action<string, string> OnUserPrompt;
        public event Action<int, string, string, string, bool, uint> OnTurnText;
        public event Action<int, byte[]> OnTurnAudioBytesReady;
        public event Action<int> OnTurnAudioFailed;
        public event Action OnEnd;
        public event Action<string> OnRejected;

        private void Awake()
        {
            if (Instance == null) Instance = this;
        }

        public override void OnStartClient() => Instance = this;
        public override void OnStartServer() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void RequestBegin(string presenterName, string title, string teamId)
        {
            // With no local player the presenter id is 0, which also disables the disconnect check
            // in Update, so only End can close such a session.
            var netId = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.netId : 0u;
            CmdBegin(netId, presenterName ?? "", title ?? "", teamId ?? "");
        }

        public void SendUserPrompt(string speaker, string text)
        {
            if (SessionLive) CmdUserPrompt(speaker ?? "", text ?? "");
        }

        public void SendTurnText(int turnId, string characterId, string speakerName, string rawText, bool audioExpected, uint avatarNetId)
        {
            if (SessionLive) CmdTurnText(turnId, characterId ?? "", speakerName ?? "", rawText ?? "", audioExpected, avatarNetId);
        }

        public void SendTurnAudio(int turnId, byte[] mp3)
        {
            if (!SessionLive || mp3 == null || mp3.Length == 0) return;
            // Each chunk goes out with its index and the total count so receivers can tell when a
            // turn's audio is complete.
            var chunks = AudioChunker.Split(mp3, AudioChunkSize);
            for (int i = 0; i < chunks.Count; i++)
                CmdTurnAudio(turnId, i, chunks.Count, chunks[i]);
        }

        public void SendTurnAudioFailed(int turnId)
        {
            if (SessionLive) CmdTurnAudioFailed(turnId);
        }

        public void End()
        {
            if (SessionLive) CmdEnd();
        }

        [Command(requiresAuthority = false)]
        private void CmdBegin(uint presenterNetId, string presenterName, string title, string teamId, NetworkConnectionToClient sender = null)
        {
            // Only one session can exist at a time; a second begin is refused, and only the caller
            // is told why.
            if (_active)
            {
                TargetRejected(sender, "Es läuft bereits eine Präsentation");
                return;
            }
            _active = true;
            _presenterNetId = presenterNetId;
            _presenterName = presenterName;
            _title = title;
            _teamId = teamId;
            RpcBegin(title, presenterName, presenterNetId, teamId);
        }

        [Command(requiresAuthority = false)]
        private void CmdUserPrompt(string speaker, string text)
        {
            RpcUserPrompt(speaker, text);
        }

        [Command(requiresAuthority = false)]
        private void CmdTurnText(int turnId, string characterId, string speakerName, string rawText, bool audioExpected, uint avatarNetId)
        {
            RpcTurnText(turnId, characterId, speakerName, rawText, audioExpected, avatarNetId);
        }

        [Command(requiresAuthority = false)]
        private void CmdTurnAudio(int turnId, int index, int count, byte[] chunk)
        {
            RpcTurnAudio(turnId, index, count, chunk);
        }

        [Command(requiresAuthority = false)]
        private void CmdTurnAudioFailed(int turnId)
        {
            RpcTurnAudioFailed(turnId);
        }

        [Command(requiresAuthority = false)]
        private void CmdEnd(NetworkConnectionToClient sender = null)
        {
            // Only the presenter's client may end it; a call made on the server itself has no sender.
            if (!_active || (sender != null && (sender.identity == null || sender.identity.netId != _presenterNetId))) return;
            // The same reset as the disconnect path in Update; the empty strings match the field
            // defaults.
            _active = false;
            _presenterNetId = 0;
            _presenterName = "";
            _title = "";
            _teamId = "";
            RpcEnd();
        }

        [ClientRpc]
        private void RpcBegin(string title, string presenterName, uint presenterNetId, string teamId)
        {
            _clientActive = true;
            OnBegin?.Invoke(title, presenterName, presenterNetId, teamId);
        }

        [ClientRpc]
        private void RpcUserPrompt(string speaker, string text)
        {
            OnUserPrompt?.Invoke(speaker, text);
        }

        [ClientRpc]
        private void RpcTurnText(int turnId, string characterId, string speakerName, string rawText, bool audioExpected, uint avatarNetId)
        {
            OnTurnText?.Invoke(turnId, characterId, speakerName, rawText, audioExpected, avatarNetId);
        }

        [ClientRpc]
        private void RpcTurnAudio(int turnId, int index, int count, byte[] chunk)
        {
            // The turn's buffer is taken only after Add reports completion; a null result from
            // TryTake raises no event.
            if (_audioReassembler.Add(turnId, index, count, chunk))
            {
                var bytes = _audioReassembler.TryTake(turnId);
                if (bytes != null) OnTurnAudioBytesReady?.Invoke(turnId, bytes);
            }
        }

        [ClientRpc]
        private void RpcTurnAudioFailed(int turnId)
        {
            // Drops any chunks already received for this turn so a failed turn leaves nothing
            // pending.
            _audioReassembler.Forget(turnId);
            OnTurnAudioFailed?.Invoke(turnId);
        }

        [ClientRpc]
        private void RpcEnd()
        {
            _clientActive = false;
            // Pending audio for every turn is discarded along with the session.
            _audioReassembler.Clear();
            OnEnd?.Invoke();
        }

        [TargetRpc]
        private void TargetRejected(NetworkConnectionToClient target, string reason)
        {
            // As a TargetRpc this runs only on the client whose begin request was refused.
            OnRejected?.Invoke(reason);
        }

        [ServerCallback]
        private void Update()
        {
            if (!NetworkServer.active) return;
            // Safety: presenter disconnected → end
            if (_active && _presenterNetId != 0 && !NetworkServer.spawned.ContainsKey(_presenterNetId))
            {
                _active = false;
                _presenterNetId = 0;
                _presenterName = "";
                _title = "";
                _teamId = "";
                RpcEnd();
            }
        }
    }
}
