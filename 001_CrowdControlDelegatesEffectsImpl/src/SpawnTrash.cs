/*
 * Spawns one piece of mess (trash, a puddle, dirt, poop or bird poop) on the ground about two
 * units in front of the host's player. The kind comes from the second underscore-separated part of
 * the effect code. The prefab is read by reflection from a non-public field on the first
 * CleaningSystem found in the scene. A position is chosen with dsm and settled onto the floor by a
 * downward raycast. The object is then passed to PooledSpawnSystem.euw, and a missing
 * CleaningSystem or prefab ends in a failure response.
 */
using ConnectorLib.JSON;
using System;
using System.Reflection;
using UnityEngine;
using TMPro;
using Random = UnityEngine.Random;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect("spawntrash_trash", "spawntrash_puddle", "spawntrash_dirt", "spawntrash_poop", "spawntrash_birdpoop", "spawntrash_trash_random", "spawntrash_puddle_random", "spawntrash_dirt_random", "spawntrash_poop_random", "spawntrash_birdpoop_random")]
    public class SpawnTrash : Effect
    {
        public SpawnTrash(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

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

                // For "spawntrash_birdpoop_random" the split gives three parts: parts[1] is
                // "birdpoop" and parts[2] is "random".
                var parts = request.code.Split('_');
                if (parts.Length < 2)
                {
                    return EffectResponse.Failure(request.ID, "Malformed effect code.");
                }

                var trashType = parts[1].ToLowerInvariant();
                // Only the exact third word "random" in any case sets the flag; "spawntrash_dirt"
                // gives false.
                bool isRandom = parts.Length > 2 && parts[2].Equals("random", StringComparison.OrdinalIgnoreCase);
                // Each kind maps to the name of a private prefab field on CleaningSystem.
                var fieldName = trashType switch
                {
                    "trash" => "TrashPrefab",
                    "puddle" => "PuddlePrefab",
                    "dirt" => "DirtPrefab",
                    "poop" => "PoopPrefab",
                    "birdpoop" => "BirdPoopPrefab",
                    _ => null
                };

                // If no CleaningSystem or prefab is found nothing spawns and the effect fails.
                var cleaning = UnityEngine.Object.FindFirstObjectByType<CleaningSystem>();
                if (cleaning != null)
                {
                    var prefabField = typeof(CleaningSystem).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
                    var prefabObj = prefabField?.GetValue(cleaning) as NetworkObject;

                    if (prefabObj != null && NetworkManager.Singleton.IsServer)
                    {
                        // The origin is two units along the player's facing direction from the
                        // player's position.
                        Vector3 origin = player.transform.position + player.transform.forward * 2f;
                        Vector3 pos = default;

                        // When dsm returns false, pos is reset to the raw origin.
                        if (!cleaning.dsm(origin, ref pos))
                            pos = origin;

                        // Raycast down to get floor normal
                        if (Physics.Raycast(pos + Vector3.up * 2f, Vector3.down, out var hit, 6f, ~(1 << 2), QueryTriggerInteraction.Ignore))
                        {
                            // The ray starts two units above pos and runs six units down, ignoring
                            // Unity's layer 2 and triggers, so floors from two above to four below
                            // pos can be hit. The point is then lifted 0.012 along the surface
                            // normal.
                            pos = hit.point + hit.normal * 0.012f;
                            // Align roll axis to surface
                            var alignToSurface = Quaternion.FromToRotation(Vector3.up, hit.normal);
                            // The random yaw is applied after the surface tilt, so it spins the
                            // object about the surface normal instead of world up.
                            var yaw = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                            var rot = alignToSurface * yaw;
                            if (trashType == "puddle" || trashType == "birdpoop" || trashType == "dirt")
                            {
                                // Flat kinds get an extra -90° about their local X axis, applied
                                // after the tilt and the yaw.
                                rot *= Quaternion.Euler(-90f, 0f, 0f);
                            }
                            if (trashType == "trash")
                            {
                                // Trash is lifted a further 0.04, giving 0.052 in total along the
                                // normal.
                                pos += hit.normal * 0.04f;
                            }
                            GameManager.dhp().PooledSpawnSystem.euw(prefabObj.gameObject, pos, rot);
                        }
                        else
                        {
                            // fallback to upright if raycast missed
                            Quaternion rot = trashType == "puddle" || trashType == "birdpoop" || trashType == "dirt"
                                ? Quaternion.Euler(-90f, Random.Range(0f, 360f), 0f)
                                : Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                            // Without a hit there is no tilt: flat kinds still get the -90° X
                            // rotation, and trash is raised 0.05 straight up from pos.
                            if (trashType == "trash")
                            {
                                pos += Vector3.up * 0.05f;
                            }
                            GameManager.dhp().PooledSpawnSystem.euw(prefabObj.gameObject, pos, rot);
                        }


                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "Unable to spawn trash.");
                    }
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Unable to spawn trash.");
                }

                // The notification uses the lower-cased kind word, such as "puddle", and not the
                // full effect code.
                NotificationHelper.ShowTrashSpawned(request, trashType);
                return EffectResponse.Success(request.ID);



            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
