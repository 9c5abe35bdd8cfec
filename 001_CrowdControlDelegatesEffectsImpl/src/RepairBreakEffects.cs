/*
 * Handles four host-only effects that break or repair park attractions, either one picked at
 * random or all that qualify. Start checks that it runs on the server and that the attraction
 * manager exists. It then keeps only attractions whose DurabilityDropInGameHour is nonzero and
 * branches on the lower-cased request code. Each branch selects the attractions it can act on and
 * fails when there are none. It then calls cjq on them with -1 for breaking or 1 for repairing,
 * shows a notification and logs. Any exception is logged and turned into a failure response with
 * no message.
 */
using ConnectorLib.JSON;
using System;
using System.Linq;

using UnityEngine;
using Unity.Netcode;
using Random = UnityEngine.Random;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// These four codes match the case labels of the switch in Start; because the switch
    /// lower-cases the code first, upper-case variants match too.
    /// </summary>
    [Effect("random_broken", "all_broken", "random_repaired", "all_repaired")]
    public class RepairBreakEffects : Effect
    {
        public RepairBreakEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Unity's bool check on the singleton is false for both a missing and a destroyed
            // NetworkManager, so either case, like running as a non-server peer, gets this
            // failure.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                var attractionManager = GameManager.dhp()?.AttractionManager;
                if (attractionManager == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("RepairBreakEffects: AttractionManager missing.");
                    return EffectResponse.Failure(request.ID, "Attraction manager not available.");
                }

                // Attractions whose durability never drops are filtered out here, so no branch
                // below counts, picks or changes them.
                var attractions = attractionManager.ParkAttractions
                    .Where(a => a.DurabilityDropInGameHour != 0)
                    .ToList();

                if (attractions.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("RepairBreakEffects: No attractions with durability found.");
                    return EffectResponse.Failure(request.ID, "No attractions with durability found.");
                }

                switch (request.code.ToLowerInvariant())
                {
                    case "random_broken":
                        {
                            // Anything above zero counts as working; for levels 0, 0.4 and 1 there
                            // are two candidates.
                            var candidates = attractions.Where(a => a.CurrentDurabilityLevel.Value > 0f).ToList();
                            if (candidates.Count == 0)
                            {
                                return EffectResponse.Failure(request.ID, "All attractions are already broken.");
                            }
                            // With int arguments Random.Range excludes the upper bound, so the
                            // index is always between 0 and Count - 1.
                            var a = candidates[Random.Range(0, candidates.Count)];
                            a.cjq(-1f);
                            var name = NotificationHelper.GetHumanReadableName(a.name);
                            NotificationHelper.ShowAttractionsChanged(request, "broke", name);
                            CrowdControlMod.Instance.Logger.LogInfo($"Broke random attraction: {a.name} -> {name}");
                            break;
                        }

                    case "all_broken":
                        {
                            // This count only guards against an all-broken park; the loop below
                            // re-checks each attraction and counts again for the message.
                            var workingCount = attractions.Where(a => a.CurrentDurabilityLevel.Value > 0f).ToList().Count;
                            if (workingCount == 0)
                            {
                                return EffectResponse.Failure(request.ID, "All attractions are already broken.");
                            }
                            int count = 0;
                            foreach (var a in attractions)
                            {

                                if (a.CurrentDurabilityLevel.Value > 0f)
                                {
                                    a.cjq(-1f);
                                    count++;
                                }
                            }
                            NotificationHelper.ShowAttractionsChanged(request, "broke", $"{count} attractions");
                            CrowdControlMod.Instance.Logger.LogInfo($"Broke {count} attractions");
                            break;
                        }

                    case "random_repaired":
                        {
                            // Only a level of exactly 0 counts as broken, so a worn attraction at
                            // 0.4 can't be picked here, though all_repaired would include it.
                            var candidates = attractions.Where(a => a.CurrentDurabilityLevel.Value == 0f).ToList();
                            if (candidates.Count == 0)
                            {
                                return EffectResponse.Failure(request.ID, "No attractions are broken.");
                            }
                            var a = candidates[Random.Range(0, candidates.Count)];
                            a.cjq(1f);
                            var name = NotificationHelper.GetHumanReadableName(a.name);
                            NotificationHelper.ShowAttractionsChanged(request, "repaired", name);
                            CrowdControlMod.Instance.Logger.LogInfo($"Repaired random attraction: {a.name} -> {name}");
                            break;
                        }

                    case "all_repaired":
                        {
                            // Every level below 1 qualifies, including partly worn ones; for
                            // levels 0, 0.4 and 1 the loop calls cjq twice and reports "2
                            // attractions".
                            var nonBrokenCount = attractions.Where(a => a.CurrentDurabilityLevel.Value < 1f).ToList().Count;
                            if (nonBrokenCount == 0)
                            {
                                return EffectResponse.Failure(request.ID, "All attractions are already in good condition.");
                            }
                            int count = 0;
                            foreach (var a in attractions)
                            {
                                if (a.CurrentDurabilityLevel.Value < 1f)
                                {
                                    a.cjq(1f);
                                    count++;
                                }
                            }
                            NotificationHelper.ShowAttractionsChanged(request, "repaired", $"{count} attractions");
                            CrowdControlMod.Instance.Logger.LogInfo($"Repaired {count} attractions");
                            break;
                        }

                    // Codes outside the four handled names reach this failure without changing any
                    // attraction.
                    default:
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }

                // Reached only after one of the four branches finishes and breaks; each early exit
                // above returns a failure instead.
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
