/*
 * Switches the local player's Dissonance broadcast trigger to proximity chat on entering this
 * trigger collider, and can limit transmission to inside the zone. Only the collider tagged Player
 * whose NetworkIdentity is the local player is affected.
 */
using Miveno.Scripts.UI;
using UnityEngine;
using Mirror;
using Dissonance;

namespace Miveno.Scripts.VoiceChat
{
    /// <summary>
    /// Unity fires OnTriggerEnter/Exit only when this collider is a trigger and one of the two
    /// objects has a Rigidbody.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class ProximityChatZone : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private string enterMessage = "Entered Proximity Chat Zone";
        [SerializeField] private string exitMessage = "Left Proximity Chat Zone";
        [SerializeField] private bool disableChatOutsideZone = false;
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                if (other.GetComponent<NetworkIdentity>().isLocalPlayer)
                {
                    Debug.Log($"[ProximityChatZone] Local Player Entered: {gameObject.name}");
                    
                    var broadcastTrigger = other.GetComponent<VoiceBroadcastTrigger>();
                    // With no DissonanceVoiceManager instance, the channel is also left unchanged.
                    if (broadcastTrigger != null)
                    {
                        // Ignore zone-based channel switching while an announcement
                        // is active — the announcement owns the channel until it
                        // finishes. Otherwise stepping into a zone would yank the
                        // announcer back to proximity mid-broadcast.
                        if (DissonanceVoiceManager.Instance != null
                            && !DissonanceVoiceManager.Instance.IsAnnouncementActive)
                        {
                            broadcastTrigger.ChannelType = CommTriggerTarget.Proximity;
                        }
                        
                        // Re-enables transmission that OnTriggerExit turned off; with the option
                        // off, enabled is never touched.
                        if (disableChatOutsideZone)
                        {
                            broadcastTrigger.enabled = true;
                        }
                    }
                }
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                if (other.GetComponent<NetworkIdentity>().isLocalPlayer)
                {
                    Debug.Log($"[ProximityChatZone] Local Player Left: {gameObject.name}");
                    
                    var broadcastTrigger = other.GetComponent<VoiceBroadcastTrigger>();
                    // Leaving restores no earlier channel type; it only silences the player until
                    // they re-enter a zone.
                    if (broadcastTrigger != null && disableChatOutsideZone)
                    {
                        broadcastTrigger.enabled = false;
                    }
                }
            }
        }
    }
}
