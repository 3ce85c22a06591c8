using System;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// Holds the logged-in user's profile and decides the rights that come with the role.
    /// </summary>
    public class MainManager : MonoBehaviour
    {
        public static MainManager Instance;

        public UserProfileSettings UserProfileSettings = new UserProfileSettings();
        public bool isFirstTimeUser;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Placing prefabs from the asset library: admins only.
        /// </summary>
        public bool HasPrefabRights() => Role is "admin";

        public bool HasVoiceChatRights() => Role is "admin" or "moderator" or "user";

        public bool HasAnnouncementRights() => Role is "admin" or "moderator";

        /// <summary>
        /// Every known role may emote; an unknown role has no rights at all.
        /// </summary>
        public bool HasEmoteRights() => Role is "admin" or "moderator" or "user" or "guest";

        private string Role => UserProfileSettings?.role;
    }

    [Serializable]
    public class UserProfileSettings
    {
        public string username;
        public string role;
        public string inputDeviceName;
    }
}
