// Stand-in for the park game's own classes: the park (stage, prestige, money, attractions), the
// player with its UI, ragdoll, movement and inventory, doing the game's work on plain state.
// Member names such as dhp() or ere() are the game's own.
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public enum EGameStage
{
    SET1,
    OPEN1,
    /// <summary>The same stage as OPEN1: the park is open for business.</summary>
    OpenForBusiness = OPEN1,
    CLOSED,
}

public enum ENotificationType { Objective, Error, Tip }

public enum MoneyChangeReason { Purchase, Income, AdminChange9 }

public enum EItemType { None, Broom, Mop, Wrench, Plunger, Soda, Balloon }

public class GameManager : NetworkBehaviour
{
    private static GameManager s_instance;
    private EGameStage m_stage = EGameStage.SET1;

    public FinanceSystem FinanceSystem;
    public AttractionManager AttractionManager;
    public AINetManager AINetManager;
    public StaffManager StaffManager;
    public CleaningSystem CleaningSystem;
    public PooledSpawnSystem PooledSpawnSystem;
    /// <summary>The park's star rating, 0 to 5.</summary>
    public NetworkVariable<float> ParkPrestige = new(0f);
    public NetworkVariable<int> TotalAmountOfVisitors = new(0);

    private void Awake()
    {
        s_instance = this;
        FinanceSystem = GetComponent<FinanceSystem>();
        AttractionManager = GetComponent<AttractionManager>();
        AINetManager = GetComponent<AINetManager>();
        StaffManager = GetComponent<StaffManager>();
        CleaningSystem = GetComponent<CleaningSystem>();
        PooledSpawnSystem = GetComponent<PooledSpawnSystem>();
    }

    public static GameManager dhp() => s_instance;

    /// <summary>The park's stage.</summary>
    public EGameStage dhh() => m_stage;

    public void dht(EGameStage stage) => m_stage = stage;

    /// <summary>The park level: one more than the whole stars.</summary>
    public int dhj() => Mathf.FloorToInt(ParkPrestige.Value) + 1;
}

public class FinanceSystem : NetworkBehaviour
{
    public NetworkVariable<float> CurrentMoney = new(5000f);
    public readonly List<(float amount, MoneyChangeReason reason)> Transactions = new();

    public void ere(float amount, MoneyChangeReason reason)
    {
        CurrentMoney.Value += amount;
        Transactions.Add((amount, reason));
    }
}

public class AttractionManager : NetworkBehaviour
{
    public List<AttractionInteraction> ParkAttractions = new();
}

public class AttractionInteraction : NetworkBehaviour
{
    public bool IsOpen = true;
    /// <summary>How much durability the attraction loses each game hour; 0 for one that does not wear.</summary>
    public float DurabilityDropInGameHour;
    /// <summary>0 is broken, 1 is in full repair.</summary>
    public NetworkVariable<float> CurrentDurabilityLevel = new(1f);

    private void Start() => GameManager.dhp()?.AttractionManager?.ParkAttractions.Add(this);

    private void OnDestroy() => GameManager.dhp()?.AttractionManager?.ParkAttractions.Remove(this);

    /// <summary>Changes the durability by the given amount, within 0 and 1.</summary>
    public void cjq(float delta) => CurrentDurabilityLevel.Value = Mathf.Clamp01(CurrentDurabilityLevel.Value + delta);
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance { get; private set; }
    public Transform SpawnPoint;

    private void Awake() => Instance = this;

    /// <summary>The player spawn point's position.</summary>
    public Vector3 dwd() => SpawnPoint.position;

    /// <summary>The player spawn point's rotation.</summary>
    public Quaternion dwe() => SpawnPoint.rotation;
}

public class NotificationUI : MonoBehaviour
{
    private TMP_Text Text;
    public ENotificationType Type;

    internal void Show(string message, ENotificationType type)
    {
        Text = gameObject.AddComponent<TextMeshProUGUI>();
        Text.text = message;
        Type = type;
    }

    public string Message => Text?.text;
}

public class PlayerUISystem : MonoBehaviour
{
    /// <summary>Shows a notification on the player's screen after the delay.</summary>
    public void eyo(string message, ENotificationType type, float delay)
    {
        if (delay > 0f) StartCoroutine(ShowLater(message, type, delay));
        else Show(message, type);
    }

    private IEnumerator ShowLater(string message, ENotificationType type, float delay)
    {
        yield return new WaitForSeconds(delay);
        Show(message, type);
    }

    private static void Show(string message, ENotificationType type) =>
        new GameObject("Notification").AddComponent<NotificationUI>().Show(message, type);
}

public class PlayerMovementController : MonoBehaviour
{
    public float MoveSpeed = 5f;
    public float SprintSpeed = 10f;
    public Vector3 Velocity;
    public float GroundHeight;

    /// <summary>Launches the player upward with the given force.</summary>
    public void dyu(float force) => Velocity += Vector3.up * force;

    /// <summary>Puts the player at a position and rotation and stops it.</summary>
    public void dyk(Vector3 position, Quaternion rotation)
    {
        transform.SetPositionAndRotation(position, rotation);
        Velocity = Vector3.zero;
    }

    private void Update()
    {
        if (Velocity == Vector3.zero && transform.position.y <= GroundHeight) return;
        transform.position += Velocity * Time.deltaTime;
        Velocity += Vector3.down * (9.81f * Time.deltaTime);
        if (transform.position.y <= GroundHeight)
        {
            var p = transform.position;
            transform.position = new Vector3(p.x, GroundHeight, p.z);
            Velocity = Vector3.zero;
        }
    }
}

public class PlayerRagdollSystem : MonoBehaviour
{
    public bool RagdollEnabled;

    /// <summary>Starts the ragdoll with a push.</summary>
    public void dbo(Vector3 force)
    {
        RagdollEnabled = true;
        var movement = GetComponent<PlayerMovementController>();
        if (movement) movement.Velocity += force;
    }

    /// <summary>Ends the ragdoll.</summary>
    public void cbv() => RagdollEnabled = false;
}

public class ItemSO : ScriptableObject
{
    public EItemType Type;
}

public class InventorySlot
{
    public ItemSO ItemSO;
}

public class DroppedItem : MonoBehaviour
{
    public ItemSO Item;
}

public class PlayerInventorySystem : MonoBehaviour
{
    public List<InventorySlot> PlayerInventory = new() { new(), new(), new(), new(), new() };
    public int CurrentIndex;

    public void SelectItem(int index) => CurrentIndex = index;

    /// <summary>Puts an item in the first empty slot; false when the inventory is full.</summary>
    public bool PickUp(ItemSO item)
    {
        var slot = PlayerInventory.Find(s => s.ItemSO == null);
        if (slot == null) return false;
        slot.ItemSO = item;
        return true;
    }

    /// <summary>Drops the selected item in front of the player.</summary>
    public void dwx(bool spawnPickup)
    {
        var slot = PlayerInventory[CurrentIndex];
        if (slot.ItemSO == null) return;
        if (spawnPickup)
        {
            var dropped = new GameObject("Dropped " + slot.ItemSO.Type).AddComponent<DroppedItem>();
            dropped.Item = slot.ItemSO;
            dropped.transform.position = transform.position + transform.forward;
        }
        slot.ItemSO = null;
    }
}

public class PlayerCharacter : NetworkBehaviour
{
    private static PlayerCharacter s_local;

    public PlayerUISystem UISystem;
    public PlayerRagdollSystem RagdollSystem;
    public PlayerMovementController PlayerMovementController;
    public PlayerInventorySystem InventorySystem;

    private void Awake()
    {
        s_local = this;
        UISystem = GetComponent<PlayerUISystem>();
        RagdollSystem = GetComponent<PlayerRagdollSystem>();
        PlayerMovementController = GetComponent<PlayerMovementController>();
        InventorySystem = GetComponent<PlayerInventorySystem>();
    }

    /// <summary>The local player.</summary>
    public static PlayerCharacter dxm() => s_local;
}
