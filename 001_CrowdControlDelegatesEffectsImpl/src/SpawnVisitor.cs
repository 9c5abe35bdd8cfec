/*
 * Spawns a visitor named after the requesting viewer, optionally asking the chat integration to
 * join a Twitch channel first. Start checks, in this order, the server role, the player, the code
 * shape, the park stage and the AINetManager. It then picks a spawn point with
 * GetRandomVisitorSpawnPos, which reads the manager's non-public VisitorSpawnPositions list by
 * reflection and logs what it found. The new branch only names and registers the spawned visitor.
 * The paid branch also sets the ticket and clothes flags, calls beck, raises the park's
 * TotalAmountOfVisitors by one and calls fny with blue. Exceptions are logged and returned as a
 * failure with no message.
 */
using ConnectorLib.JSON;
using System;
using System.Collections.Generic;
using System.Reflection;

using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect("spawnvisitor_paid", "spawnvisitor_new", "spawnvisitor_sneak")]
    public class SpawnVisitor : Effect
    {
        public SpawnVisitor(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                var player = PlayerCharacter.dxm();
                if (!player || player == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
                }


                // For "spawnvisitor_paid" the split gives "paid" as the type word.
                var parts = request.code.Split('_');
                if (parts.Length < 2)
                {
                    return EffectResponse.Failure(request.ID, "Malformed effect code.");
                }

                var type = parts[1].ToLowerInvariant();


                // These two values are used only below, to decide whether to ask the chat
                // integration to join a channel.
                var targetService = NotificationHelper.GetTargetService(request, "twitch");
                var targetName = NotificationHelper.GetTargetName(request, "examplechannel");



                var name = NotificationHelper.GetViewerName(request, "CrowdControl");
                if (GameManager.dhp()?.dhh() != EGameStage.OpenForBusiness)
                {
                    return EffectResponse.Failure(request.ID, "Park isn't open!");
                }


                var aiNet = GameManager.dhp()?.AINetManager;
                if (aiNet == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("SpawnVisitor: AINetManager missing.");
                    return EffectResponse.Failure(request.ID, "AI NetManager.");
                }

                // As for the queso visitor, Vector3.zero means "no spawn point" and is refused.
                var pos = GetRandomVisitorSpawnPos(aiNet);
                if (pos == Vector3.zero)
                {
                    return EffectResponse.Failure(request.ID, "No valid spawn positions found.");
                }

                // The join request happens before any spawn, so it has already been made even if
                // the spawn below then fails.
                if (targetService == "twitch" && targetName != "")
                {
                    TwitchChatIntegration.Instance.ConnectToChannel(targetName);
                }

                switch (type)
                {
                    case "new":
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Spawning new visitor at position: {pos}");
                            // Unlike the queso effect, ens takes only the position, with no sex or
                            // other arguments.
                            var brain = aiNet.ens(pos);
                            if (brain == null)
                            {
                                CrowdControlMod.Instance.Logger.LogError("Failed to spawn new visitor - brain is null");
                                return EffectResponse.Failure(request.ID, "Unable to spawn visitor.");
                            }
                            CrowdControlMod.Instance.Logger.LogInfo($"Successfully spawned new visitor: {brain.name}");
                            brain.Nameplate.text = name;
                            if (!string.IsNullOrEmpty(name))
                            {
                                TwitchChatIntegration.Instance.RegisterVisitor(name, brain);
                                CrowdControlMod.Instance.Logger.LogInfo($"Registered new visitor for Twitch chat: {name}");
                            }
                            NotificationHelper.ShowVisitorSpawned(request, "New Visitor");
                            break;
                        }

                    case "sneak":
                        break;

                    // Any type word other than "new" or "sneak" spawns a paid visitor through this
                    // branch.
                    case "paid":
                    default:
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Spawning paid visitor at position: {pos}");
                            var brain = aiNet.ens(pos);
                            if (brain == null)
                            {
                                CrowdControlMod.Instance.Logger.LogError("Failed to spawn paid visitor - brain is null");
                                return EffectResponse.Failure(request.ID, "Unable to spawn visitor.");
                            }

                            // Normal spawn_visitor behavior for paid: set ticket data first.
                            brain.Data._DoesHaveTicket.Value = true;
                            // The ticket and clothes flags are set straight after spawning, before
                            // the counter, the nameplate and the wristband.
                            brain.Data._DoesHaveClothes.Value = false;
                            brain.Data.beck(true);
                            // Only the paid branch bumps the park's visitor total, so a total of
                            // 10 becomes 11, while new visitors leave it unchanged.
                            var visitorsData = GameManager.dhp().TotalAmountOfVisitors;
                            visitorsData.Value = visitorsData.Value + 1;
                            CrowdControlMod.Instance.Logger.LogInfo($"Successfully spawned paid visitor: {brain.name} at {pos}");
                            brain.Nameplate.text = name;
                            // A null customiser utility only skips the fny call and logs a
                            // warning; the spawn still succeeds.
                            if (brain.CharacterCustomiserUtility != null)
                            {
                                brain.CharacterCustomiserUtility.fny(true, Color.blue);
                                CrowdControlMod.Instance.Logger.LogInfo($"Gave wristband to paid visitor: {name}");
                            }
                            else
                            {
                                CrowdControlMod.Instance.Logger.LogWarning($"CharacterCustomiserUtility is null for paid visitor: {name}");
                            }
                            if (!string.IsNullOrEmpty(name))
                            {
                                TwitchChatIntegration.Instance.RegisterVisitor(name, brain);
                                CrowdControlMod.Instance.Logger.LogInfo($"Registered paid visitor for Twitch chat: {name}");
                            }
                            NotificationHelper.ShowVisitorSpawned(request, "Paid Visitor");
                            break;
                        }
                }

                // An unknown type word has already run the paid branch above, so it ends up with
                // both the "Paid Visitor" and the "Visitor" notifications.
                if (type != "new" && type != "sneak" && type != "paid")
                {
                    NotificationHelper.ShowVisitorSpawned(request, "Visitor");
                }

                return EffectResponse.Success(request.ID);



            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Returns Vector3.zero when the manager, the list or the chosen entry is missing, and logs
        /// each outcome, including how many positions were available.
        /// </summary>
        public static Vector3 GetRandomVisitorSpawnPos(AINetManager aiNet)
        {
            if (aiNet == null)
            {
                CrowdControlMod.Instance.Logger.LogWarning("GetRandomVisitorSpawnPos: AINetManager is null");
                return Vector3.zero;
            }

            var field = typeof(AINetManager).GetField(
                "VisitorSpawnPositions",
                BindingFlags.NonPublic | BindingFlags.Instance
            );

            // If the reflected field is missing or holds something other than a List<Transform>,
            // list ends up null and the warning reports "null".
            var list = field?.GetValue(aiNet) as List<Transform>;
            if (list == null || list.Count == 0)
            {
                CrowdControlMod.Instance.Logger.LogWarning($"GetRandomVisitorSpawnPos: No spawn positions found (list is {(list == null ? "null" : "empty")})");
                return Vector3.zero;
            }

            var spawnPoint = list[Random.Range(0, list.Count)];
            var pos = spawnPoint != null ? spawnPoint.position : Vector3.zero;
            CrowdControlMod.Instance.Logger.LogInfo($"GetRandomVisitorSpawnPos: Selected position {pos} from {list.Count} available positions");
            return pos;
        }


        /// <summary>
        /// Sets the named field only when it exists under the given flags and is declared as bool;
        /// otherwise it does nothing. A null target throws when GetType is called.
        /// </summary>
        private static void SetBoolField(object target, string fieldName, bool value, BindingFlags flags)
        {
            var f = target.GetType().GetField(fieldName, flags);
            if (f != null && f.FieldType == typeof(bool)) f.SetValue(target, value);
        }
    }
}
