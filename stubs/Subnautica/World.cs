// Stand-in for the game's starting world and the player: the scene Subnautica starts a new game
// with, and the player's place in it (open water, a sub, a vehicle, a Seaglide).
using System;
using System.Runtime.CompilerServices;
using Story;
using UnityEngine;

public class Player : MonoBehaviour
{
    public enum MotorMode { Walk, Dive, Seaglide, Vehicle }

    public static Player main;

    public SubRoot currentSub;
    public Vehicle currentMountedVehicle;
    public MotorMode motorMode = MotorMode.Dive;
    /// <summary>Set while a creature's cinematic holds the player.</summary>
    public PlayerCinematicController cinematic;

    private void Awake() => main = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    public SubRoot GetCurrentSub() => currentSub;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCurrentSub(SubRoot sub)
    {
        currentSub = sub;
        motorMode = sub != null ? MotorMode.Walk : MotorMode.Dive;
    }

    public bool IsInsideWalkable() => currentSub != null;

    public bool IsInsidePoweredVehicle() => currentMountedVehicle != null && currentMountedVehicle.IsPowered();

    public void EnterVehicle(Vehicle vehicle)
    {
        currentMountedVehicle = vehicle;
        motorMode = MotorMode.Vehicle;
    }

    /// <summary>Whether the player may leave the vehicle.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEject() => true;

    /// <summary>Leaves the vehicle when the player may; false when held in it.</summary>
    public bool TryEject()
    {
        if (currentMountedVehicle == null || !CanEject()) return false;
        currentMountedVehicle = null;
        motorMode = MotorMode.Dive;
        return true;
    }
}

public class MainCameraControl : MonoBehaviour
{
    public enum ShakeMode { Linear, Sqrt, Quadratic, BuildUp }

    public static MainCameraControl main;
    public float shakeIntensity;
    public float shakeDuration;

    private void Awake() => main = this;

    public void ShakeCamera(float intensity, float duration = -1f, ShakeMode mode = ShakeMode.Linear, float frequency = 1f)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
    }
}

public static class MainCamera
{
    public static Camera camera;
}

public class SNCameraRoot : MonoBehaviour
{
    public static SNCameraRoot main;
    public int sonarPings;

    private void Awake() => main = this;

    /// <summary>The Cyclops sonar's ping.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SonarPing() => sonarPings++;
}

public static class SubnauticaWorld
{
    /// <summary>Raised when the world has loaded around the player.</summary>
    public static event Action Loaded;

    /// <summary>Builds the plain world a new game starts with: the player, the camera, the story and the language.</summary>
    public static void Create()
    {
        PDALog.played.Clear();
        new GameObject("StoryGoalManager").AddComponent<StoryGoalManager>();
        var player = new GameObject("Player");
        player.AddComponent<Player>();
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<LiveMixin>();
        var camera = new GameObject("MainCamera");
        camera.transform.SetParent(player.transform, false);
        MainCamera.camera = camera.AddComponent<Camera>();
        camera.AddComponent<MainCameraControl>();
        new GameObject("SNCameraRoot").AddComponent<SNCameraRoot>().transform.SetParent(camera.transform, false);
    }

    /// <summary>Loads the world around the player, as the game does once the player is in it.</summary>
    public static void Load() => Loaded?.Invoke();
}
