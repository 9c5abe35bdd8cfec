// Stand-in for Unity Netcode and TextMeshPro as the park game uses them: one process that runs as
// host (server and client) or as a plain client, networked values kept locally, and text labels.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;

        private void Awake() => Singleton = this;

        public bool StartHost()
        {
            IsServer = IsClient = true;
            return true;
        }

        public bool StartClient()
        {
            IsServer = false;
            IsClient = true;
            return true;
        }

        public void Shutdown() => IsServer = IsClient = false;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private static ulong s_nextId;

        /// <summary>Ids are handed out in spawn order, so a later object has a larger id.</summary>
        public ulong NetworkObjectId { get; } = ++s_nextId;
    }

    public class NetworkObject : NetworkBehaviour
    {
    }

    public class NetworkVariable<T>
    {
        public NetworkVariable(T value = default) => Value = value;

        public T Value { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
