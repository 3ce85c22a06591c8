/*
 * Reads and writes the server's stored client version through the fixed record
 * /api/server_configs/1 under the configured base URL. Both coroutines must be run with
 * StartCoroutine, and each disposes its request when it finishes. GetServerVersionNumber always
 * reports through its callback, setting Error for network, HTTP or parsing failures.
 * UpdateServerVersionNumber sends Application.version as a merge-patch and only logs the result.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Miveno.Scripts.UI
{
    public class VersionCheckController : UIPanel
    {
        public static VersionCheckController Instance;

        void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public IEnumerator GetServerVersionNumber(Action<ServerConfig> versionCallback)
        {
            string apiUrl = Config.Instance.NetworkSettings.url + "/api/server_configs/1";

            using UnityWebRequest request = CreateUnityGetWebRequest(apiUrl);
            yield return request.SendWebRequest();

            if (IsRequestError(request))
            {
                // The callback may be null; in that case the result is discarded.
                versionCallback?.Invoke(new ServerConfig { Error = true });
            }
            else
            {
                // Only the version is copied from the response; other fields are dropped. A body
                // that holds no config (empty, null or not JSON) counts as a failure.
                ServerConfig serverConfig;
                try
                {
                    serverConfig =
                        JsonConvert.DeserializeObject<ServerConfig>(request.downloadHandler.text);
                }
                catch (JsonException)
                {
                    serverConfig = null;
                }
                versionCallback?.Invoke(serverConfig == null
                    ? new ServerConfig { Error = true }
                    : new ServerConfig { Error = false, version = serverConfig.version });
            }
        }

        /// <summary>
        /// Sets up a GET with a buffered download so the response body can be read from
        /// downloadHandler.text after sending.
        /// </summary>
        public static UnityWebRequest CreateUnityGetWebRequest(string apiUrl)
        {
            var webRequest = new UnityWebRequest(apiUrl, "GET")
            {
                downloadHandler = new DownloadHandlerBuffer()
            };
            webRequest.SetRequestHeader("Content-Type", "application/json");
            webRequest.SetRequestHeader("accept", "application/json");
            return webRequest;
        }

        /// <summary>
        /// Serialises with JsonUtility, which writes the serialisable fields of ServerConfig.
        /// Failures are only logged and are not retried.
        /// </summary>
        public IEnumerator UpdateServerVersionNumber()
        {
            ServerConfig serverConfig = new ServerConfig();
            serverConfig.version = Application.version;

            using UnityWebRequest request = CreateUnityPatchWebRequest(JsonUtility.ToJson(serverConfig));
            Debug.Log(JsonUtility.ToJson(serverConfig));

            yield return request.SendWebRequest();

            if (IsRequestError(request))
            {
                Debug.Log("Server version update failed!");
            }
            else
            {
                Debug.Log("Server version updated: " + Application.version);
            }
        }

        public UnityWebRequest CreateUnityPatchWebRequest(string jsonData)
        {
            var webRequest = new UnityWebRequest(
                Config.Instance.NetworkSettings.url + "/api/server_configs/1", "PATCH");

            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            // With merge-patch+json, fields present in the body replace those on the server record
            // and absent fields stay unchanged.
            webRequest.SetRequestHeader("Content-Type", "application/merge-patch+json");
            webRequest.SetRequestHeader("accept", "application/json");

            return webRequest;
        }

        /// <summary>
        /// Counts only connection and HTTP status errors. A DataProcessingError or a request still
        /// in progress returns false.
        /// </summary>
        public static bool IsRequestError(UnityWebRequest request)
        {
            return request.result == UnityWebRequest.Result.ConnectionError ||
                   request.result == UnityWebRequest.Result.ProtocolError;
        }
    }
}
