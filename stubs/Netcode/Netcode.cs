// Stand-in of Netcode for GameObjects, in one process. StartHost makes this process the server and
// client 0 and spawns its player object and the scene's NetworkObjects; StartClient only marks it a
// connected client, as there is no other process to reach. An RPC is a plain local call, which is
// what a host does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    public enum SceneEventProgressStatus
    {
        None,
        Started,
        SceneNotLoaded
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        /// <summary>
        /// In this stub an RPC is a plain call, so ownership is never checked. Netcode for
        /// GameObjects refuses a ServerRpc from a non-owner when this is true.
        /// </summary>
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
    }

    [Serializable]
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        private T value;

        public OnValueChangedDelegate OnValueChanged;

        public NetworkVariable(
            T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            // The permissions are dropped in this stub, so any caller may set Value. Netcode for
            // GameObjects allows writes only by the server or the owner, as writePerm says.
            this.value = value;
        }

        /// <summary>
        /// Setting a different value raises OnValueChanged with the old and the new one.
        /// </summary>
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;

                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        private readonly List<NetworkClient> clients = new List<NetworkClient>();
        private ulong nextClientId;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public NetworkSceneManager SceneManager { get; private set; }

        /// <summary>
        /// The clients connected to this server; a plain client sees none.
        /// </summary>
        public IReadOnlyList<NetworkClient> ConnectedClientsList => clients;

        /// <summary>
        /// The first NetworkManager stays for the whole run, across scene loads; a later one, as in a
        /// reloaded menu, removes itself.
        /// </summary>
        private void Awake()
        {
            if (Singleton != null && Singleton != this)
            {
                Destroy(gameObject);
                return;
            }

            Singleton = this;
            SceneManager = new NetworkSceneManager(this);
            DontDestroyOnLoad(gameObject);
            UnityEngine.SceneManagement.SceneManager.afterSceneLoaded += SceneManager.OnSceneLoaded;
        }

        public bool StartHost()
        {
            if (IsListening)
            {
                Debug.LogWarning("Cannot start host while an instance is already running.");
                return false;
            }

            IsServer = true;
            IsHost = true;
            IsClient = true;
            IsListening = true;
            LocalClientId = 0;
            nextClientId = 0;

            SpawnSceneObjects();
            ConnectClient();
            return true;
        }

        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("Cannot start client while an instance is already running.");
                return false;
            }

            // In this stub the client connects nowhere and takes a fixed local id of 1. In Netcode
            // for GameObjects, the server assigns the id on connection.
            IsClient = true;
            IsListening = true;
            LocalClientId = 1;
            return true;
        }

        /// <summary>
        /// Stand-in call: a client of another process connects to this host and gets its player
        /// object. Returns its client id.
        /// </summary>
        public ulong ConnectClient()
        {
            if (!IsServer)
                throw new InvalidOperationException("Only the server accepts clients.");

            NetworkClient client = new NetworkClient { ClientId = nextClientId++ };
            clients.Add(client);

            if (NetworkConfig.PlayerPrefab != null)
            {
                GameObject player = Instantiate(NetworkConfig.PlayerPrefab);
                client.PlayerObject = player.GetComponent<NetworkObject>();
                client.PlayerObject.SpawnInternal(client.ClientId, true, false, false);
            }

            return client.ClientId;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening)
                return;

            foreach (NetworkObject networkObject in NetworkObject.Spawned.ToArray())
            {
                networkObject.Despawn(!networkObject.isSceneObject);
            }

            clients.Clear();
            IsServer = false;
            IsHost = false;
            IsClient = false;
            IsListening = false;
        }

        internal void SpawnSceneObjects()
        {
            foreach (NetworkObject networkObject in FindObjectsOfType<NetworkObject>())
            {
                if (!networkObject.IsSpawned)
                    networkObject.SpawnInternal(0, false, true, true);
            }
        }

        private void OnDestroy()
        {
            if (Singleton == this)
                Singleton = null;
        }

        internal static void ResetStandIn()
        {
            Singleton = null;
            NetworkObject.Spawned.Clear();
        }
    }

    public class NetworkSceneManager
    {
        private readonly NetworkManager manager;
        private bool networkedLoadPending;

        internal NetworkSceneManager(NetworkManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Only the server loads; the loaded scene's NetworkObjects are spawned, and spawned objects
        /// that do not go with the scene, such as player objects, stay.
        /// </summary>
        public SceneEventProgressStatus LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            if (!manager.IsServer)
            {
                Debug.LogWarning("Only the server can start a scene event!");
                // This stub returns None here, whereas Netcode for GameObjects returns
                // ServerOnlyAction for a load from a non-server.
                return SceneEventProgressStatus.None;
            }

            networkedLoadPending = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }

        internal void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene)
        {
            if (!networkedLoadPending)
                return;

            networkedLoadPending = false;

            if (manager != null && manager.IsServer)
                manager.SpawnSceneObjects();
        }
    }

    [DisallowMultipleComponent]
    public sealed class NetworkObject : MonoBehaviour
    {
        internal static readonly List<NetworkObject> Spawned = new List<NetworkObject>();

        [NonSerialized] internal bool isSceneObject;
        [NonSerialized] private bool destroyWithScene;

        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public ulong OwnerClientId { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
                throw new InvalidOperationException("Only server can spawn NetworkObjects");

            SpawnInternal(0, false, destroyWithScene, false);
        }

        internal void SpawnInternal(ulong ownerClientId, bool playerObject, bool withScene, bool sceneObject)
        {
            OwnerClientId = ownerClientId;
            IsPlayerObject = playerObject;
            destroyWithScene = withScene;
            isSceneObject = sceneObject;
            IsSpawned = true;
            Spawned.Add(this);

            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
                Call(behaviour, true);
        }

        /// <summary>
        /// Despawning runs OnNetworkDespawn; with destroy the object is destroyed as well.
        /// </summary>
        public void Despawn(bool destroy = true)
        {
            // Unlike Netcode for GameObjects, which throws when a non-server despawns, this stub
            // lets any caller despawn.
            if (!IsSpawned)
                return;

            MarkDespawned();

            if (destroy)
                Destroy(gameObject);
        }

        private void MarkDespawned()
        {
            IsSpawned = false;
            Spawned.Remove(this);

            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
                Call(behaviour, false);
        }

        private static void Call(NetworkBehaviour behaviour, bool spawn)
        {
            try
            {
                if (spawn)
                    behaviour.OnNetworkSpawn();
                else
                    behaviour.OnNetworkDespawn();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        internal static void OnDestroying(List<Component> components)
        {
            foreach (NetworkObject networkObject in components.OfType<NetworkObject>())
            {
                if (networkObject.IsSpawned)
                    networkObject.MarkDespawned();
            }
        }

        internal static bool KeptOnLoad(GameObject root)
        {
            NetworkObject networkObject = root.GetComponent<NetworkObject>();
            return networkObject != null && networkObject.IsSpawned && !networkObject.destroyWithScene;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();

        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        public bool IsClient => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;

        public bool IsOwner => IsSpawned && NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }
    }
}
