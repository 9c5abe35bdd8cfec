/*
 * Spawns one male visitor at a random visitor spawn point, adds the Dirty and RotMouthAccent
 * traits, names it after the requesting viewer and registers it with the chat integration. Start
 * refuses unless it runs on the server, the park stage is OpenForBusiness and an AINetManager
 * exists. GetRandomVisitorSpawnPos reads the manager's non-public VisitorSpawnPositions list
 * through reflection and returns Vector3.zero when it can't pick a point, which Start treats as
 * failure.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect("spawn_queso_visitor")]
    public class SpawnQuesoVisitor : Effect
    {
        public SpawnQuesoVisitor(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                if (GameManager.dhp()?.dhh() != EGameStage.OpenForBusiness)
                {
                    return EffectResponse.Failure(request.ID, "Park isn't open");
                }


                var aiNet = GameManager.dhp()?.AINetManager;
                if (aiNet == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("SpawnQuesoVisitor: AINetManager missing.");
                    return EffectResponse.Failure(request.ID, "AI NetManager not available.");
                }

                var name = NotificationHelper.GetViewerName(request, "QuesoFan");
                var pos = GetRandomVisitorSpawnPos(aiNet);
                if (pos == Vector3.zero)
                {
                    return EffectResponse.Failure(request.ID, "No valid spawn positions found.");
                }

                // Spawning uses the position chosen above, with the sex fixed to Male.
                var brain = GameManager.dhp().AINetManager.ent(GameSettings.efu().ekh(), pos, ECharacterSex.Male, true, true);
                if (brain == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to spawn queso visitor.");
                }

                brain.Data.gmw(CharacterTraits.Dirty);
                brain.Data.gmw(CharacterTraits.RotMouthAccent);
                brain.Nameplate.text = name;

                // The nameplate is set even when the name is null or empty; only chat registration
                // is skipped in that case.
                if (!string.IsNullOrEmpty(name))
                {
                    TwitchChatIntegration.Instance.RegisterVisitor(name, brain);
                }

                NotificationHelper.ShowVisitorSpawned(request, "Queso Visitor");
                CrowdControlMod.Instance.Logger.LogInfo($"Spawned queso visitor: {name}");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }
        /// <summary>
        /// Unlike the public method of the same name in SpawnVisitor, this copy logs nothing about
        /// why it returns Vector3.zero.
        /// </summary>
        private static Vector3 GetRandomVisitorSpawnPos(AINetManager aiNet)
        {
            if (aiNet == null)
                return Vector3.zero;

            // The field is looked up by name at runtime; if it isn't found, field is null and the
            // ?. below yields a null list.
            var field = typeof(AINetManager).GetField(
                "VisitorSpawnPositions",
                BindingFlags.NonPublic | BindingFlags.Instance
            );

            var list = field?.GetValue(aiNet) as List<Transform>;
            if (list == null || list.Count == 0)
                return Vector3.zero;

            // A null entry in the list also gives Vector3.zero, so a real spawn point at the world
            // origin can't be told apart from no spawn point.
            var spawnPoint = list[Random.Range(0, list.Count)];
            return spawnPoint != null ? spawnPoint.position : Vector3.zero;
        }
    }
}
