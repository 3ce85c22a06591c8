using System;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// Scene-wide settings; the web API's base url lives in <see cref="NetworkSettings"/>.
    /// </summary>
    public class Config : MonoBehaviour
    {
        public static Config Instance;

        public NetworkSettings NetworkSettings = new NetworkSettings();

        private void Awake()
        {
            Instance = this;
        }
    }

    [Serializable]
    public class NetworkSettings
    {
        public string url;
    }

    /// <summary>
    /// The server config record; Error is a property, so JsonUtility leaves it out of the request body.
    /// </summary>
    [Serializable]
    public class ServerConfig
    {
        public string version;
        public bool Error { get; set; }
    }
}
