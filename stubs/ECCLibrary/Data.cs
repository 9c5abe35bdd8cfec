// Stand-in for ECCLibrary's creature data: the settings a creature template carries to the game's
// creature components.
using UnityEngine;

namespace ECCLibrary.Data
{
    public record BehaviourLODData(float VeryClose, float Close, float Far);

    public record SwimRandomData(float EvaluatePriority, float SwimVelocity, Vector3 SwimRadius, float SwimInterval = 1f, float SwimForward = 0.5f, bool OnSphere = false);

    public record RespawnData(bool Respawns, bool RespawnOnlyIfKilled, float RespawnDelay);

    public record AvoidTerrainData(float EvaluatePriority, float SwimVelocity, float LookAheadDistance, float AvoidanceDistance, float AvoidanceDuration, float ScanInterval);

    public record LocomotionData(float MaxAcceleration, float ForwardRotationSpeed, float UpRotationSpeed, float DriftFactor);

    public record StayAtLeashData(float EvaluatePriority, float SwimVelocity, float LeashDistance, float MinSwimInterval, float MaxSwimInterval);

    public record PickupableFishData(TechType TechType, string WorldModelName, string ViewModelName);

    public record EdibleData(float FoodAmount, float WaterAmount, bool Decomposes = true, float DecayRate = 1f);
}
