/*
 * Handles eight codes that change park visitors, either a random 30% sample or every visitor.
 * Start rejects the call unless this peer is the network server, then switches on the lowercased
 * request code. Each case takes a fresh snapshot from GetVisitors and fails when it is empty.
 * Otherwise it applies its change per visitor, shows a notification with the affected count and
 * logs it. Mood cases call ThoughtsSystem.cqp with fixed thought types, smelly cases call Data.gjo
 * with 0.1f and clean cases call it with 1f, and any exception becomes a logged failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CayplayAI;
using ConnectorLib.JSON;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// Every code listed here has a matching case in Start's switch; a code listed here without a case
/// would reach the default branch and fail with "Invalid action specified."
/// </summary>
[Effect(
    "customers_happy_some",
    "customers_mad_some",
    "customers_happy_all",
    "customers_mad_all",
    "customers_smelly_some",
    "customers_smelly_all",
    "clean_customers_random",
    "clean_customers_all"
)]
public class CustomerMoodEffects(CrowdControlMod mod, NetworkClient client)
    : Effect(mod, client)
{
    /// <summary>
    /// Returns Success only when a case reaches its break. The server check, the empty-visitor
    /// checks and the default case return Failure early, before any notification is shown.
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        // Fails when no NetworkManager exists or this peer is not the server, before any visitor
        // is read or changed.
        if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            return EffectResponse.Failure(request.ID, "Host only effect (must be server).");

        try
        {
            // Lowercasing makes the match case-insensitive, so "Customers_Happy_All" reaches the
            // same case as "customers_happy_all".
            var action = request.code.ToLowerInvariant();

            switch (action)
            {
                case "customers_happy_some":
                {
                    // Each case fetches its own list. GetVisitors builds a new List, so the
                    // shuffle and Take below work on this snapshot.
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    const float ratio = 0.3f; // 30%
                    // Worked example: 10 visitors give 3, 7 give 2.1 rounded to 2, 2 give 0.6
                    // rounded to 1, and 1 gives 0.3 rounded to 0, which Max raises to 1. Because
                    // the list is non-empty here, the sample size always lies between 1 and the
                    // visitor count.
                    var count = Mathf.Max(1, Mathf.RoundToInt(visitors.Count * ratio));
                    // OrderBy draws one random key per visitor and sorts by it, giving a shuffled
                    // order. Take then keeps the first count visitors, each at most once, so
                    // repeated runs pick different subsets.
                    var selected = visitors.OrderBy(x => UnityEngine.Random.value).Take(count).ToList();
                    
                    foreach (var visitor in selected)
                    {
                        // Visitors without a ThoughtsSystem are skipped but still counted in
                        // selected.Count for the notification and the log.
                        if (visitor.ThoughtsSystem != null)
                        {
                            // Add happy thoughts (positive)
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Food); // 1000 - Enjoyed food
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Emotions_Happy); // 1006 - Feeling Satisfied
                        }
                    }
                    
                    // The label is passed as written; these cases use lowercase "happy" and
                    // "clean" while the others use "Mad" and "Smelly".
                    NotificationHelper.ShowCustomerMoodChanged(request, "happy", selected.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made {selected.Count} visitors happy");
                    break;
                }

                case "customers_mad_some":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    const float ratio = 0.3f; // 30%
                    var count = Mathf.Max(1, Mathf.RoundToInt(visitors.Count * ratio));
                    // Same 30% sampling as the happy case, drawn independently, so a mad run may
                    // hit visitors a happy run already changed.
                    var selected = visitors.OrderBy(x => UnityEngine.Random.value).Take(count).ToList();
                    
                    foreach (var visitor in selected)
                    {
                        // As in the happy case, a null ThoughtsSystem only skips the visitor; two
                        // negative-named thought types are added per selected visitor.
                        if (visitor.ThoughtsSystem != null)
                        {
                            // Add mad thoughts (negative)
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.NoFood); // 1001 - Starving
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Emotions_Angry); // 2000 - Feeling Angered
                        }
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "Mad", selected.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made {selected.Count} visitors mad");
                    break;
                }

                // Unlike the sampled cases, every visitor in the snapshot is targeted, and the
                // reported count is visitors.Count, including any skipped for a null
                // ThoughtsSystem.
                case "customers_happy_all":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    // Make all visitors happy
                    foreach (var visitor in visitors)
                    {
                        // Four thought types are added here, against two in the sampled happy
                        // case.
                        if (visitor.ThoughtsSystem != null)
                        {
                            // Add happy thoughts (multiple sources)
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Food); // 1000 - Enjoyed food
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Emotions_Happy); // 1006 - Feeling Satisfied
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.EnjoyedWater); // 1004 - Enjoyed Water
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Satisfied); // 1002 - Restrooms Satisfied
                        }
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "happy", visitors.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made all {visitors.Count} visitors happy");
                    break;
                }

                case "customers_mad_all":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    // Make all visitors mad
                    foreach (var visitor in visitors)
                    {
                        // Four negative-named thought types are added per visitor, against two in
                        // the sampled mad case.
                        if (visitor.ThoughtsSystem != null)
                        {
                            // Add mad thoughts (multiple sources)
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.NoFood); // 1001 - Starving
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Emotions_Angry); // 2000 - Feeling Angered
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.Emotions_AngryAfterWaiting); // 2001 - Feeling Angry After Waiting
                            visitor.ThoughtsSystem.cqp(VisitorThoughtType.IrritatedPottyNeed); // 4002 - Irritated by potty need
                        }
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "Mad", visitors.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made all {visitors.Count} visitors mad");
                    break;
                }

                case "customers_smelly_some":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    const float ratio = 0.3f; // 30%
                    var count = Mathf.Max(1, Mathf.RoundToInt(visitors.Count * ratio));
                    var selected = visitors.OrderBy(x => UnityEngine.Random.value).Take(count).ToList();
                    
                    // Make visitors smelly by setting cleanliness to very low
                    foreach (var visitor in selected)
                    {
                        // The smelly cases pass 0.1f to Data.gjo and the clean cases pass 1f;
                        // ThoughtsSystem is not involved in either.
                        visitor.Data.gjo(0.1f); // Set cleanliness to 10% (very smelly)
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "Smelly", selected.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made {selected.Count} visitors smelly");
                    break;
                }

                case "customers_smelly_all":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    // Make all visitors smelly
                    foreach (var visitor in visitors)
                    {
                        visitor.Data.gjo(0.1f); // Set cleanliness to 10% (very smelly)
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "Smelly", visitors.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Made all {visitors.Count} visitors smelly");
                    break;
                }

                case "clean_customers_random":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    const float ratio = 0.3f; // 30%
                    var count = Mathf.Max(1, Mathf.RoundToInt(visitors.Count * ratio));
                    // Same sampling formula as above, so with 7 visitors 2 are cleaned and with 1
                    // visitor that one is cleaned.
                    var selected = visitors.OrderBy(x => UnityEngine.Random.value).Take(count).ToList();
                    
                    // Clean visitors by setting cleanliness to very high
                    foreach (var visitor in selected)
                    {
                        visitor.Data.gjo(1f); // Set cleanliness to 100% (perfectly clean)
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "clean", selected.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Cleaned {selected.Count} visitors");
                    break;
                }

                case "clean_customers_all":
                {
                    var visitors = GetVisitors();
                    if (visitors.Count == 0)
                        return EffectResponse.Failure(request.ID, "No visitors in the park.");
                    
                    // Clean all visitors
                    foreach (var visitor in visitors)
                    {
                        visitor.Data.gjo(1f); // Set cleanliness to 100% (perfectly clean)
                    }
                    
                    NotificationHelper.ShowCustomerMoodChanged(request, "clean", visitors.Count);
                    CrowdControlMod.Instance.Logger.LogInfo($"Cleaned all {visitors.Count} visitors");
                    break;
                }

                // Reached only by a code outside the eight handled above; it returns before the
                // shared Success below.
                default:
                    return EffectResponse.Failure(request.ID, "Invalid action specified.");
            }

            // Reached only through a case's break, after its changes, notification and log.
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            // Logs the whole exception text and returns a Failure with no message. Visitors
            // changed earlier in the loop keep their changes.
            CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }

    /// <summary>
    /// Returns an empty list when GameManager.dhp() yields null, or when its AINetManager or
    /// AIBrains is null. Otherwise it spreads AIBrains into a new List, so callers get a snapshot
    /// they can sort and count.
    /// </summary>
    private List<AIBrain> GetVisitors()
    {
        var aiNetManager = GameManager.dhp()?.AINetManager;
        return aiNetManager?.AIBrains == null ? [] : [.. aiNetManager.AIBrains];
    }
}
