// Stand-in for Mirror networking in host mode, without a weaver: a command call runs its server body
// at once, with no sender connection, and an RPC runs on this one client. Spawning registers the
// identity in NetworkServer.spawned with a new netId and calls OnStartServer and OnStartClient;
// destroying it removes it again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isLocalPlayer { get; internal set; }

        private void OnDestroy()
        {
            if (NetworkServer.spawned.TryGetValue(netId, out var spawned) && ReferenceEquals(spawned, this))
                NetworkServer.spawned.Remove(netId);
            if (ReferenceEquals(NetworkClient.localPlayer, this)) NetworkClient.localPlayer = null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer => GetComponent<NetworkIdentity>().isLocalPlayer;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
    }

    /// <summary>A client's connection on the server; id 0 is the host's own client.</summary>
    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }

        public NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;
    }

    public static class NetworkClient
    {
        public static NetworkIdentity localPlayer { get; internal set; }
        public static bool active { get; private set; }

        public static void ConnectHost() => active = true;
    }

    public static class NetworkServer
    {
        private static uint _nextNetId;

        public static bool active { get; private set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public static void Listen(int maxConnections) => active = true;

        public static void Spawn(GameObject obj)
        {
            var identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = ++_nextNetId;
            spawned[identity.netId] = identity;
            foreach (var behaviour in obj.GetComponents<NetworkBehaviour>()) behaviour.OnStartServer();
            foreach (var behaviour in obj.GetComponents<NetworkBehaviour>()) behaviour.OnStartClient();
        }

        /// <summary>Spawns a player object for a connection; on the host's own connection it is the local player.</summary>
        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            conn.identity = identity;
            if (conn.connectionId == 0)
            {
                identity.isLocalPlayer = true;
                NetworkClient.localPlayer = identity;
            }
            Spawn(player);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientAttribute : Attribute { }
}
