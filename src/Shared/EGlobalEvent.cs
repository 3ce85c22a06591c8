namespace Miveno
{
    /// <summary>
    /// Events sent through <see cref="EventHub"/>; the comment names the payload.
    /// </summary>
    public enum EGlobalEvent
    {
        ChatMessageEntered,         // string: the text typed into the chat
        ChatMessageReceived,        // string: "username: text"
        GameStateChanged,           // GameState
        LocalPlayerObjectSpawned,   // the player object
        LocalPlayerObjectDestroyed, // the player object
        MicStateChanged,            // bool: muted
        MicDeviceChanged,           // string: device name
        AnnouncementStateChanged,   // bool: announcing
        OpenUIPanel                 // OpenPanelEventArgs
    }
}
