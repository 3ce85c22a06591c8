using Mirror;
using UnityEngine;

namespace Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// One per scene. The server decides who announces: the first caller becomes the announcer,
    /// the announcer's next toggle ends it, anyone else's toggle is ignored while one runs.
    /// </summary>
    public class AnnouncementController : NetworkBehaviour
    {
        public static AnnouncementController Instance;

        // netId of the announcing player; 0 while no announcement runs.
        [SyncVar] private uint _announcerNetId;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// The caller is the command's sender; the host's own player when none is passed.
        /// </summary>
        [Command(requiresAuthority = false)]
        public void CmdToggleAnnouncement(NetworkConnectionToClient sender = null)
        {
            var caller = sender != null ? sender.identity : NetworkClient.localPlayer;
            if (caller == null)
            {
                return;
            }

            if (_announcerNetId == 0)
            {
                _announcerNetId = caller.netId;
                RpcAnnouncementChanged(caller.netId, true);
            }
            else if (_announcerNetId == caller.netId)
            {
                _announcerNetId = 0;
                RpcAnnouncementChanged(caller.netId, false);
            }
            else
            {
                Debug.Log("[AnnouncementController] Announcement already running; toggle ignored.");
            }
        }

        /// <summary>
        /// The announcer's client takes the mic; every other client is force-muted until it ends.
        /// </summary>
        [ClientRpc]
        private void RpcAnnouncementChanged(uint announcerNetId, bool active)
        {
            var voiceManager = DissonanceVoiceManager.Instance;
            if (voiceManager == null)
            {
                return;
            }

            if (NetworkClient.localPlayer != null && NetworkClient.localPlayer.netId == announcerNetId)
            {
                voiceManager.SetAnnouncerMode(active);
            }
            else
            {
                voiceManager.SetForceMuted(active);
            }
        }
    }
}
