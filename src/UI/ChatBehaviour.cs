/*
 * Carries locally entered chat text through the server to every client. A global
 * ChatMessageEntered event triggers a client-side send that attaches the stored username. The
 * server command then formats the text as "username: message" and broadcasts it by RPC, and each
 * client re-raises it as ChatMessageReceived.
 */
using System;
using Miveno.Scripts.Shared;
using Mirror;
using UnityEngine;

namespace Miveno.Scripts.UI
{
    public class ChatBehaviour : NetworkBehaviour
    {
        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled or destroyed
            // component from receiving the event.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.ChatMessageEntered, OnChatMessageEntered);
        }

        private void OnDisable()
        {
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.ChatMessageEntered, OnChatMessageEntered);
        }

        private void OnChatMessageEntered(object obj)
        {
            // A payload that is not a string is sent as null.
            Send(obj as string);
        }

        [Client]
        void Send(string message)
        {
            Debug.Log("Sending message from client");
            var username = MainManager.Instance.UserProfileSettings.username;
            CmdSendMessage(message, username);
        }

        [Command]
        void CmdSendMessage(string message, string username)
        {
            // Runs on the server, using the username exactly as the sending client passed it.
            RpcHandleMessage($"{username}: {message}");
        }

        [ClientRpc]
        void RpcHandleMessage(string message)
        {
            Debug.Log("Client Rpc Handle Message");
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.ChatMessageReceived, message);
        }

        private static string GetLocalizedTime()
        {
            try
            {
                var berlinTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, berlinTimeZone);

                return localTime.ToString("HH:mm");
            }
            catch (Exception e)
            {
                Debug.LogError("TimeZone Exception: " + e.Message);
                Debug.Log($"TimeZone Exception: Using UTC time instead.");
                return DateTime.UtcNow.ToString("HH:mm");
            }
        }
    }
}
