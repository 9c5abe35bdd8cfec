/*
 * Opens or closes the park on the host. If dhh() already reports OPEN1, opening only reopens
 * attractions whose IsOpen is false; otherwise it hands OPEN1 to dht. Closing is refused when the
 * stage is SET1 or CLOSED. Otherwise it invokes the private eoh method on AINetManager by
 * reflection, hands CLOSED to dht, and sets IsOpen false on each open attraction. Exceptions are
 * logged and reported as a plain Failure.
 */
using ConnectorLib.JSON;
using System;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;


namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect(
        "park_open",
        "park_close"
    )]

    public class ParkOpenCloseEffects : Effect
    {
        public ParkOpenCloseEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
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
                string action = request.code.ToLowerInvariant();
                if (action == "park_open")
                {
                    // With the park already at OPEN1, the effect can still do something by
                    // reopening individual attractions. If GameManager.dhp() is null, this
                    // comparison is false, and the call in the else branch throws into the catch.
                    if (GameManager.dhp()?.dhh() == EGameStage.OPEN1)
                    {
                        if (GameManager.dhp()?.AttractionManager != null)
                        {
                            int reopenedCount = 0;
                            foreach (AttractionInteraction attraction in GameManager.dhp().AttractionManager.ParkAttractions)
                            {
                                if (!attraction.IsOpen)
                                {
                                    attraction.IsOpen = true;
                                    reopenedCount++;
                                }
                            }
                            // If no attraction was closed, the request fails so that it is not
                            // counted as a change.
                            if (reopenedCount > 0)
                            {
                                NotificationHelper.ShowParkStatusChanged(request, "opened");
                                CrowdControlMod.Instance.Logger.LogInfo($"Reopened {reopenedCount} attractions");
                            }
                            else
                            {
                                return EffectResponse.Failure(request.ID, "Park and all attractions are already open.");
                            }
                        }
                        else
                        {
                            return EffectResponse.Failure(request.ID, "Attraction manager not available.");
                        }
                    }
                    else
                    {
                        GameManager.dhp().dht(EGameStage.OPEN1);
                        NotificationHelper.ShowParkStatusChanged(request, "opened");
                        CrowdControlMod.Instance.Logger.LogInfo("Opened the park");
                    }
                }
                else
                {
                    // The code is already lower-cased, so only an exact "park_close" reaches the
                    // closing steps.
                    if (action != "park_close")
                    {
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                    }
                    // SET1 and CLOSED both count as already closed here.
                    if (GameManager.dhp()?.dhh() is EGameStage.SET1 or EGameStage.CLOSED)
                    {
                        return EffectResponse.Failure(request.ID, "Park is already closed.");
                    }
                    AINetManager aiNet = GameManager.dhp()?.AINetManager;
                    if (aiNet != null)
                    {
                        // eoh is private, so it is looked up by name with Instance | NonPublic. If
                        // the lookup finds nothing, the null-conditional Invoke skips it and
                        // closing carries on.
                        MethodInfo clearAllMethod = typeof(AINetManager).GetMethod("eoh", BindingFlags.Instance | BindingFlags.NonPublic);
                        clearAllMethod?.Invoke(aiNet, null);
                    }
                    // The stage change and the eoh call both come before the attraction manager
                    // check, so the failure returned below does not undo them.
                    GameManager.dhp().dht(EGameStage.CLOSED);
                    if (GameManager.dhp()?.AttractionManager != null)
                    {
                        int closedCount = 0;
                        foreach (AttractionInteraction attraction in GameManager.dhp().AttractionManager.ParkAttractions)
                        {
                            if (attraction.IsOpen)
                            {
                                attraction.IsOpen = false;
                                closedCount++;
                            }
                        }
                        // Unlike opening, closing succeeds even when closedCount is 0, because the
                        // stage change itself counts as the change.
                        NotificationHelper.ShowParkStatusChanged(request, "closed");
                        CrowdControlMod.Instance.Logger.LogInfo($"Park closed, {closedCount} attractions closed, all visitors cleared manually");
                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "Attraction manager not available.");
                    }
                }
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError(string.Format("Crowd Control Error: {0}", ex));
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
