/*
 * Moves the host's player by assigning transform.position. The target is either a random visitor
 * spawn point, read by reflection from AINetManager, or a point offset from its
 * StuckVisitorsRespawnPosition. Both helpers return Vector3.zero when they cannot find a position,
 * and Start turns that value into a Failure. Unknown codes and exceptions also return Failure.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;


namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect(
        "teleport_random_park",
        "teleport_outside_park"
    )]

    public class PlayerTeleportEffects : Effect
    {
        public PlayerTeleportEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }
            try
            {
                PlayerCharacter player = PlayerCharacter.dxm();
                if (player == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
                }
                string action = request.code.ToLowerInvariant();
                Vector3 targetPosition;

                if (action == "teleport_random_park")
                {
                    targetPosition = GetRandomParkPosition();
                    // Because zero marks "not found", a spawn point lying exactly at the world
                    // origin is also rejected.
                    if (targetPosition == Vector3.zero)
                    {
                        return EffectResponse.Failure(request.ID, "No valid park positions found.");
                    }
                    // Only the transform's position is written here; no other player state is
                    // changed by this effect.
                    player.transform.position = targetPosition;
                    NotificationHelper.ShowPlayerTeleported(request, "Random Park Location");
                    CrowdControlMod.Instance.Logger.LogInfo($"Teleported player to random park position: {targetPosition}");
                }
                else if (action == "teleport_outside_park")
                {
                    targetPosition = GetOutsideParkPosition();
                    if (targetPosition == Vector3.zero)
                    {
                        return EffectResponse.Failure(request.ID, "No valid outside positions found.");
                    }
                    player.transform.position = targetPosition;
                    NotificationHelper.ShowPlayerTeleported(request, "Outside Park");
                    CrowdControlMod.Instance.Logger.LogInfo($"Teleported player outside park: {targetPosition}");
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError(string.Format("Crowd Control Error: {0}", ex));
                return EffectResponse.Failure(request.ID);
            }
        }

        private Vector3 GetRandomParkPosition()
        {
            if (GameManager.dhp()?.AINetManager == null)
            {
                return Vector3.zero;
            }
            List<Transform> spawnPositions = GetVisitorSpawnPositions(GameManager.dhp().AINetManager);
            if (spawnPositions == null || spawnPositions.Count == 0)
            {
                return Vector3.zero;
            }
            // The int overload of Random.Range excludes the upper bound, so with 4 spawn points
            // the index runs from 0 to 3.
            int randomIndex = UnityEngine.Random.Range(0, spawnPositions.Count);
            Transform selectedPosition = spawnPositions[randomIndex];
            // A null entry in the list is reported as zero, which Start treats as failure rather
            // than picking another point.
            if (selectedPosition != null)
            {
                return selectedPosition.position;
            }
            return Vector3.zero;
        }

        private Vector3 GetOutsideParkPosition()
        {
            if (GameManager.dhp()?.AINetManager == null)
            {
                return Vector3.zero;
            }
            Transform stuckVisitorsRespawnPosition = GameManager.dhp().AINetManager.StuckVisitorsRespawnPosition;
            if (stuckVisitorsRespawnPosition == null)
            {
                return Vector3.zero;
            }
            // The offsets use world axes: 2 units up and 10 along world +Z, not along the respawn
            // point's own facing. For example, a respawn point at (5,0,5) gives a target of
            // (5,2,15).
            return stuckVisitorsRespawnPosition.position + Vector3.up * 2f + Vector3.forward * 10f;
        }

        private static List<Transform> GetVisitorSpawnPositions(AINetManager aiNet)
        {
            if (aiNet == null)
            {
                return null;
            }
            // VisitorSpawnPositions is a non-public field, so it is read by reflection. If the
            // field is missing or holds something other than a List<Transform>, the as-cast yields
            // null and the caller reports failure.
            return typeof(AINetManager).GetField("VisitorSpawnPositions", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(aiNet) as List<Transform>;
        }
    }
}
