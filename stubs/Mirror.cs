// Stand-in for Mirror networking in one process: the host's server, its local client and a second client that
// can join (the stand-in for the transport and the other machines). There is no weaver: commands and RPCs run
// in place, as on a host, and SyncVar hooks are called after each frame's Updates for the values that changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    public class SceneAttribute : PropertyAttribute { }

    public interface NetworkMessage { }
    public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }
    public struct ReadyMessage : NetworkMessage { }
    public struct NotReadyMessage : NetworkMessage { }
    public struct AddPlayerMessage : NetworkMessage { }
    public struct SceneMessage : NetworkMessage { public string sceneName; public SceneOperation sceneOperation; public bool customHandling; }
    public struct CommandMessage : NetworkMessage { public uint netId; public int componentIndex, functionHash; public ArraySegment<byte> payload; }
    public struct RpcMessage : NetworkMessage { public uint netId; public int componentIndex, functionHash; public ArraySegment<byte> payload; }
    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public bool isLocalPlayer, isOwner;
        public ulong sceneId;
        public Guid assetId;
        public Vector3 position, scale;
        public Quaternion rotation;
        public ArraySegment<byte> payload;
    }
    public struct ObjectSpawnStartedMessage : NetworkMessage { }
    public struct ObjectSpawnFinishedMessage : NetworkMessage { }
    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }
    public struct ObjectHideMessage : NetworkMessage { public uint netId; }
    public struct UpdateVarsMessage : NetworkMessage { public uint netId; public ArraySegment<byte> payload; }
    public struct NetworkPingMessage : NetworkMessage { public double clientTime; }
    public struct NetworkPongMessage : NetworkMessage { public double clientTime, serverTime; }

    public class NetworkConnection
    {
        public int connectionId { get; }
        public NetworkIdentity identity { get; internal set; }
        internal NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        // Server to this client: a scene message makes the host's client load the scene.
        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            // Only a scene message to the host's own client has an effect, loading the scene at
            // once; any other message is written, read back and dropped.
            if (Transmit(message) is SceneMessage scene && this == NetworkClient.connection)
                SceneManager.LoadScene(scene.sceneName);
        }

        // This client to the server: asking for a player reaches OnServerAddPlayer.
        internal void SendToServer<T>(T message) where T : struct, NetworkMessage
        {
            if (Transmit(message) is AddPlayerMessage)
                NetworkManager.singleton.OnServerAddPlayer(this);
        }

        // What crosses the wire: written by the registered Writer<T>, read back by the registered Reader<T>.
        static T Transmit<T>(T message)
        {
            var writer = new NetworkWriter();
            Writer<T>.write(writer, message);
            return Reader<T>.read(new NetworkReader(writer.ToArraySegment()));
        }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            // Always returns true and spawns nothing; a player without a NetworkIdentity throws
            // here, whereas Mirror logs an error and returns false, as it also does when the
            // connection already has a player.
            var identity = player.GetComponent<NetworkIdentity>();
            conn.identity = identity;
            identity.connectionToClient = conn;
            if (conn == NetworkClient.connection) NetworkClient.localPlayer = identity;
            return true;
        }

        // The host's side: a second client joins from another machine and asks for its player.
        public static NetworkConnection ConnectRemoteClient() => Join(new NetworkConnection(connections.Count));

        internal static NetworkConnection Join(NetworkConnection conn)
        {
            connections[conn.connectionId] = conn;
            conn.SendToServer(new AddPlayerMessage());
            return conn;
        }

        internal static void Reset()
        {
            active = false;
            connections.Clear();
            NetworkIdentity.spawned.Clear();
            NetworkClient.active = false;
            NetworkClient.connection = null;
            NetworkClient.localPlayer = null;
            NetworkManager.singleton = null;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        string loadingSceneName;

        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        public virtual void Awake()
        {
            if (singleton != null && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
            NetworkClient.active = true;
            SceneManager.sceneLoaded += (scene, mode) => AddPlayers(scene);
            NetworkClient.connection = new NetworkConnection(0);
            NetworkServer.Join(NetworkClient.connection);
        }

        public virtual void OnStartServer() { }
        /// <summary>
        /// Empty here, whereas Mirror's base method instantiates playerPrefab and adds it with
        /// AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn) { }
        public virtual void OnServerChangeScene(string newSceneName) { }

        public virtual void ServerChangeScene(string newSceneName)
        {
            // The name is not checked and the server loads nothing itself; Mirror rejects an empty
            // name and loads the scene asynchronously.
            OnServerChangeScene(newSceneName);
            loadingSceneName = newSceneName;
            foreach (var conn in NetworkServer.connections.Values.ToList())
                conn.Send(new SceneMessage { sceneName = newSceneName });
        }

        // Players are added again only after a scene change that the server made, not after a plain LoadScene.
        void AddPlayers(Scene scene)
        {
            if (scene.name != loadingSceneName) return;
            loadingSceneName = null;
            foreach (var conn in NetworkServer.connections.Values.ToList())
                conn.SendToServer(new AddPlayerMessage());
        }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        static uint nextNetId = 1;
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public uint netId { get; private set; }
        public NetworkConnection connectionToClient { get; internal set; }

        void Awake()
        {
            // Every identity gets a netId in Awake, spawned or not; Mirror assigns one only when
            // the server spawns the object.
            netId = nextNetId++;
            spawned[netId] = this;
        }

        void OnDestroy() => spawned.Remove(netId);

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            // Always succeeds; Mirror returns false when not on the server or when another
            // connection already owns the object.
            connectionToClient = conn;
            return true;
        }

        public void RemoveClientAuthority() => connectionToClient = null;
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public struct NetworkBehaviourSyncVar
        {
            public uint netId;
            public int componentIndex;
            public NetworkBehaviourSyncVar(uint netId, int componentIndex) { this.netId = netId; this.componentIndex = componentIndex; }
        }

        /// <summary>
        /// True for every behaviour while the server runs, spawned or not; in Mirror these follow
        /// the object's own identity.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public bool isLocalPlayer => NetworkClient.localPlayer != null && NetworkClient.localPlayer == netIdentity;
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public NetworkConnection connectionToClient => netIdentity.connectionToClient;
        public int ComponentIndex => Array.IndexOf(GetComponents<NetworkBehaviour>(), this);

        FieldInfo[] syncVars;
        object[] synced;

        // The values it was spawned with raise no hook.
        internal override void Starting()
        {
            syncVars = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(SyncVarAttribute))).ToArray();
            synced = syncVars.Select(f => f.GetValue(this)).ToArray();
        }

        internal override void Tick()
        {
            for (int i = 0; synced != null && i < syncVars.Length; i++)
            {
                object old = synced[i], now = syncVars[i].GetValue(this);
                if (Equals(old, now)) continue;
                synced[i] = now;
                string hook = syncVars[i].GetCustomAttribute<SyncVarAttribute>().hook;
                if (hook != null) Engine.Call(this, hook, old, now);
            }
        }
    }
}
