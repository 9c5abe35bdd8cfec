// Stand-in for Subnautica's own vehicle, health and moonpool classes, doing the game's work on
// plain state. Methods that plug-ins patch with Harmony are kept from inlining.
using System.Runtime.CompilerServices;
using UnityEngine;

public enum DamageType { Normal, Acid, Cold, Heat, Electrical, Collide, Explosive, Pressure }

public class LiveMixinData : ScriptableObject
{
    public float maxHealth = 100f;
    public bool destroyOnDeath;
}

public class LiveMixin : MonoBehaviour
{
    public float health = 100f;
    public float maxHealth = 100f;
    public LiveMixinData data;
    /// <summary>How many times a creature's attack was reported to nearby creatures.</summary>
    public int creatureAttackNotices;

    public bool IsAlive() => health > 0f;

    public bool IsFullHealth() => health >= maxHealth;

    /// <summary>Heals up to max health and returns the amount added.</summary>
    public float AddHealth(float healthBack)
    {
        float before = health;
        health = Mathf.Min(maxHealth, health + healthBack);
        return health - before;
    }

    /// <summary>Takes damage; at no health an object whose data says so is destroyed. True when this killed it.</summary>
    public bool TakeDamage(float originalDamage, Vector3 position = default, DamageType damageType = DamageType.Normal, GameObject dealer = null)
    {
        if (health <= 0f) return false;
        health = Mathf.Max(0f, health - originalDamage);
        if (health > 0f) return false;
        if (data != null && data.destroyOnDeath) Destroy(gameObject);
        return true;
    }

    public void NotifyCreatureDeathsOfCreatureAttack() => creatureAttackNotices++;
}

public class SubRoot : MonoBehaviour
{
    /// <summary>Set when the sub has the vehicle repair module; the docking bay heals only then.</summary>
    public bool vehicleRepairUpgrade;
    public bool isBase;
    public bool isCyclops;
}

public class BaseRoot : SubRoot
{
    public BaseRoot() => isBase = true;
}

public class Vehicle : MonoBehaviour
{
    public LiveMixin liveMixin;
    public float energy;
    public float energyCapacity = 200f;
    /// <summary>The game's scale for energy put in or drawn out.</summary>
    public float energyScale = 1f;

    public void Awake()
    {
        liveMixin = liveMixin ? liveMixin : gameObject.GetComponent<LiveMixin>() ?? gameObject.AddComponent<LiveMixin>();
    }

    public bool IsPowered() => energy > 0f;

    /// <summary>Stores energy within the capacity and returns the amount stored.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float AddEnergy(float amount)
    {
        float add = NonNegative(amount * energyScale);
        float before = energy;
        energy = Mathf.Min(energyCapacity, energy + add);
        return energy - before;
    }

    /// <summary>Draws engine energy; false when there was not enough for the whole cost.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeEngineEnergy(float energyCost)
    {
        float cost = NonNegative(energyCost * energyScale);
        bool enough = energy >= cost;
        energy = Mathf.Max(0f, energy - cost);
        return enough;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static float NonNegative(float value) => Mathf.Max(value, 0f);
}

public class SeaMoth : Vehicle
{
}

public class VehicleDockingBay : MonoBehaviour
{
    public SubRoot subRoot;
    private Vehicle dockedVehicle;

    public Vehicle GetDockedVehicle() => dockedVehicle;

    public void DockVehicle(Vehicle vehicle) => dockedVehicle = vehicle;

    public void OnUndockingComplete() => dockedVehicle = null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        subRoot = gameObject.GetComponentInParent<SubRoot>();
        InvokeRepeating("RepairVehicle", 10f, 10f);
    }

    /// <summary>Heals the docked vehicle a little each tick when the sub has the repair upgrade.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RepairVehicle()
    {
        if (dockedVehicle != null && subRoot != null && subRoot.vehicleRepairUpgrade && !dockedVehicle.liveMixin.IsFullHealth())
            dockedVehicle.liveMixin.AddHealth(1f);
    }
}
