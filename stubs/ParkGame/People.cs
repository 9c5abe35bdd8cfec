// Stand-in for the park game's visitors and staff: the AI manager that spawns and clears them, their
// brains with data, thoughts, ragdoll, nameplate and looks, the staff manager, and the settings that
// generate staff. Member names such as ens() or evo() are the game's own.
using System.Collections.Generic;
using System.Linq;
using CayplayAI;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public enum ECharacterSex { Male, Female }

[System.Flags]
public enum CharacterTraits { None = 0, Dirty = 1, RotMouthAccent = 2, Hungry = 4 }

public enum EStaffJobType { Cleaner, Maintenance, TicketAgent, Builder, Healer, JackOfAllTrades, Vendor, Restocker, Security, Paramedic }

public enum VisitorThoughtType
{
    Food = 1000,
    NoFood = 1001,
    Satisfied = 1002,
    EnjoyedWater = 1004,
    Emotions_Happy = 1006,
    Emotions_Angry = 2000,
    Emotions_AngryAfterWaiting = 2001,
    IrritatedPottyNeed = 4002,
}

public class AIBrainSO : ScriptableObject
{
    public bool IsStaff;
    public EStaffJobType JobType;
}

public class StaffData
{
    public string Name;
    public EStaffJobType JobType;
    public ECharacterSex Sex;
}

public class HiredStaff
{
    public string Name;
    public StaffData StaffData;
}

public class StaffGenerationSettings
{
    private static readonly string[] Names = { "Alex", "Sam", "Jordan", "Robin", "Casey", "Morgan", "Riley", "Jamie" };
    public List<AIBrainSO> StaffBrains = new();

    /// <summary>The brain that a staff member of the job is made with, or null.</summary>
    public AIBrainSO ejd(EStaffJobType jobType) => StaffBrains.FirstOrDefault(b => b.JobType == jobType);

    /// <summary>Generates a new applicant for the job, with the given name or a random one.</summary>
    public StaffData eje(EStaffJobType jobType, string name, bool randomSex) => new()
    {
        Name = name ?? Names[Random.Range(0, Names.Length)] + " " + Random.Range(100, 1000),
        JobType = jobType,
        Sex = randomSex && Random.value < 0.5f ? ECharacterSex.Female : ECharacterSex.Male,
    };
}

public class GameSettings : ScriptableObject
{
    private static GameSettings s_instance;

    public StaffGenerationSettings StaffGenerationSettings = new();
    public List<AIBrainSO> VisitorBrains = new();

    public static GameSettings efu() => s_instance ??= CreateDefault();

    public static GameSettings egb() => efu();

    /// <summary>A random visitor brain.</summary>
    public AIBrainSO ekh() => VisitorBrains[Random.Range(0, VisitorBrains.Count)];

    private static GameSettings CreateDefault()
    {
        var settings = CreateInstance<GameSettings>();
        var visitor = CreateInstance<AIBrainSO>();
        visitor.name = "VisitorBrain";
        settings.VisitorBrains.Add(visitor);
        foreach (EStaffJobType job in System.Enum.GetValues(typeof(EStaffJobType)))
        {
            var brain = CreateInstance<AIBrainSO>();
            brain.name = job + "Brain";
            brain.IsStaff = true;
            brain.JobType = job;
            settings.StaffGenerationSettings.StaffBrains.Add(brain);
        }
        return settings;
    }
}

public class AINetManager : NetworkBehaviour
{
    private List<Transform> VisitorSpawnPositions = new();
    public Transform StuckVisitorsRespawnPosition;
    /// <summary>The visitors in the park.</summary>
    public List<AIBrain> AIBrains = new();
    private readonly List<AIBrain> m_staff = new();
    private readonly List<HiredStaff> m_hiredStaff = new();

    public void AddVisitorSpawnPosition(Transform point) => VisitorSpawnPositions.Add(point);

    /// <summary>Spawns a visitor with a random brain at the position.</summary>
    public AIBrain ens(Vector3 position) =>
        ent(GameSettings.efu().ekh(), position, Random.value < 0.5f ? ECharacterSex.Female : ECharacterSex.Male, false, false);

    /// <summary>Spawns a visitor with the brain and sex at the position.</summary>
    public AIBrain ent(AIBrainSO brainSO, Vector3 position, ECharacterSex sex, bool withGroup, bool forceSpawn)
    {
        // brainSO, withGroup and forceSpawn have no effect in this stub: each call makes exactly
        // one visitor, and the brain asset is not stored on it.
        var brain = SpawnBrain("Visitor", position);
        brain.Data.Sex = sex;
        AIBrains.Add(brain);
        return brain;
    }

    /// <summary>The staff in the park.</summary>
    public IEnumerable<AIBrain> enm() => m_staff.Where(s => s);

    /// <summary>The hired staff list.</summary>
    public List<HiredStaff> eon() => m_hiredStaff;

    /// <summary>Removes every visitor from the park.</summary>
    private void eoh()
    {
        foreach (var brain in AIBrains) if (brain) Destroy(brain.gameObject);
        AIBrains.Clear();
    }

    internal void AddStaff(StaffData data)
    {
        m_hiredStaff.Add(new HiredStaff { Name = data.Name, StaffData = data });
        var position = VisitorSpawnPositions.Count > 0 ? VisitorSpawnPositions[0].position : Vector3.zero;
        var brain = SpawnBrain("Staff", position);
        brain.StaffInfo.Value = new StaffInfo { Name = data.Name, JobType = data.JobType, Sex = data.Sex };
        m_staff.Add(brain);
    }

    internal void RemoveStaff(StaffData data)
    {
        m_hiredStaff.RemoveAll(h => h.StaffData == data);
        foreach (var brain in m_staff.Where(s => s && s.StaffInfo.Value.Name == data.Name && s.StaffInfo.Value.JobType == data.JobType).Take(1).ToList())
        {
            m_staff.Remove(brain);
            Destroy(brain.gameObject);
        }
    }

    private static AIBrain SpawnBrain(string kind, Vector3 position)
    {
        // No NetworkObject is added and nothing is spawned through Netcode, so every visitor and
        // staff member here exists only in the local scene.
        var go = new GameObject(kind);
        go.transform.position = position;
        var nameplate = new GameObject("Nameplate").AddComponent<TextMeshPro>();
        nameplate.transform.SetParent(go.transform, false);
        go.AddComponent<AIRagdollSystem>();
        go.AddComponent<ThoughtsSystem>();
        go.AddComponent<CharacterCustomiserUtility>();
        var brain = go.AddComponent<AIBrain>();
        brain.Nameplate = nameplate;
        go.name = $"{kind}_{brain.NetworkObjectId}";
        return brain;
    }
}

public class StaffManager : NetworkBehaviour
{
    public int CurrentMaxStaffCapacity = 3;

    public int CurrentStaffCount => GameManager.dhp().AINetManager.eon().Count;

    /// <summary>Raises the staff cap by one.</summary>
    public void evf() => CurrentMaxStaffCapacity++;

    /// <summary>Hires the applicant; false at the staff cap.</summary>
    public bool evo(StaffData staff, bool payHiringFee)
    {
        // payHiringFee is ignored in this stub: hiring only compares the hired list's count with
        // the cap, and no money is taken.
        if (CurrentStaffCount >= CurrentMaxStaffCapacity) return false;
        GameManager.dhp().AINetManager.AddStaff(staff);
        return true;
    }

    public void FireStaff(StaffData staff) => GameManager.dhp().AINetManager.RemoveStaff(staff);
}

namespace CayplayAI
{
    public struct StaffInfo
    {
        public string Name;
        public EStaffJobType JobType;
        public ECharacterSex Sex;
    }

    public class AIData
    {
        public NetworkVariable<bool> _DoesHaveTicket = new(false);
        public NetworkVariable<bool> _DoesHaveClothes = new(true);
        public bool HasPaidEntry;
        public ECharacterSex Sex;
        public CharacterTraits Traits;
        /// <summary>0 is filthy, 1 is spotless.</summary>
        public float Cleanliness = 1f;

        /// <summary>Marks the visitor as having paid to enter.</summary>
        public void beck(bool paid) => HasPaidEntry = paid;

        /// <summary>Gives the visitor a trait.</summary>
        public void gmw(CharacterTraits trait)
        {
            Traits |= trait;
            if (trait == CharacterTraits.Dirty) Cleanliness = 0f;
        }

        /// <summary>Sets the cleanliness, within 0 and 1.</summary>
        public void gjo(float cleanliness) => Cleanliness = Mathf.Clamp01(cleanliness);
    }

    public class ThoughtsSystem : MonoBehaviour
    {
        public readonly List<VisitorThoughtType> Thoughts = new();

        /// <summary>Adds a thought.</summary>
        public void cqp(VisitorThoughtType thought) => Thoughts.Add(thought);
    }

    public class CharacterCustomiserUtility : MonoBehaviour
    {
        public bool HasWristband;
        public Color WristbandColor;

        /// <summary>Shows or hides the wristband in the colour.</summary>
        public void fny(bool show, Color color)
        {
            HasWristband = show;
            WristbandColor = color;
        }
    }

    public class AIRagdollSystem : MonoBehaviour
    {
        public bool RagdollEnabled;
        public Vector3 Velocity;

        private void Update()
        {
            if (!RagdollEnabled) return;
            transform.position += Velocity * Time.deltaTime;
            Velocity += Vector3.down * (9.81f * Time.deltaTime);
            if (transform.position.y < 0f)
            {
                var p = transform.position;
                transform.position = new Vector3(p.x, 0f, p.z);
                Velocity = Vector3.zero;
            }
        }
    }

    public class AIBrain : NetworkBehaviour
    {
        public AIData Data = new();
        public TMP_Text Nameplate;
        public CharacterCustomiserUtility CharacterCustomiserUtility;
        public AIRagdollSystem AIRagdollSystem;
        public ThoughtsSystem ThoughtsSystem;
        public NetworkVariable<StaffInfo> StaffInfo = new(default);

        private void Awake()
        {
            CharacterCustomiserUtility = GetComponent<CharacterCustomiserUtility>();
            AIRagdollSystem = GetComponent<AIRagdollSystem>();
            ThoughtsSystem = GetComponent<ThoughtsSystem>();
        }

        /// <summary>Ragdolls the character with a push for a few seconds.</summary>
        public void EnableTempRagdollServerRpc(Vector3 force)
        {
            // Despite its name this method has no ServerRpc attribute, so Netcode does not send it
            // to the server; it runs at once on whichever instance calls it.
            AIRagdollSystem.RagdollEnabled = true;
            AIRagdollSystem.Velocity += force;
            CancelInvoke(nameof(EndRagdoll));
            Invoke(nameof(EndRagdoll), 4f);
        }

        private void EndRagdoll() => AIRagdollSystem.RagdollEnabled = false;
    }
}
