/*
 * Adds or removes one star of park rating on the host. It reads ParkPrestige.Value, steps it by 1
 * within 0 to 5, and writes it back. The value from dhj() is read before and after the write only
 * to choose which log message is written; the response does not depend on it. Limits, unknown
 * codes and exceptions all return Failure.
 */
using ConnectorLib.JSON;
using System;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect(
        "add_star",
        "remove_star"
    )]
    public class ParkStarRatingEffects : Effect
    {
        public ParkStarRatingEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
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
                if (GameManager.dhp() == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("ParkStarRatingEffects: GameManager missing.");
                    return EffectResponse.Failure(request.ID, "Game manager not available.");
                }

                string action = request.code.ToLowerInvariant();
                // Both values are captured before any write, so the comparison after the change
                // sees the old level.
                float currentRating = GameManager.dhp().ParkPrestige.Value;
                int currentLevel = GameManager.dhp().dhj();

                if (action == "add_star")
                {
                    // At 5 or above nothing can be added. A rating of 4.5 passes this check, and
                    // the clamp below caps 5.5 at 5.
                    if (currentRating >= 5f)
                    {
                        return EffectResponse.Failure(request.ID, "Park already has maximum 5 stars.");
                    }

                    float newRating = Mathf.Clamp(currentRating + 1f, 0f, 5f);
                    GameManager.dhp().ParkPrestige.Value = newRating;
                    // dhj() is called again after the write so that a changed level can be logged
                    // with its old and new values.
                    int newLevel = GameManager.dhp().dhj();

                    if (newLevel > currentLevel)
                    {
                        CrowdControlMod.Instance.Logger.LogInfo($"Added star to park! Rating: {currentRating:F1} -> {newRating:F1} (Level {currentLevel} -> {newLevel})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.LogInfo($"Added star to park! Rating: {currentRating:F1} -> {newRating:F1}");
                    }

                    NotificationHelper.ShowParkRatingChanged(request, "Star added", "positive");
                }
                else if (action == "remove_star")
                {
                    // At 0 or below nothing can be removed. A rating of 0.4 passes this check, and
                    // 0.4 - 1 is clamped up to 0.
                    if (currentRating <= 0f)
                    {
                        return EffectResponse.Failure(request.ID, "Park already has minimum 0 stars.");
                    }

                    float newRating = Mathf.Clamp(currentRating - 1f, 0f, 5f);
                    GameManager.dhp().ParkPrestige.Value = newRating;
                    int newLevel = GameManager.dhp().dhj();

                    if (newLevel < currentLevel)
                    {
                        CrowdControlMod.Instance.Logger.LogInfo($"Removed star from park! Rating: {currentRating:F1} -> {newRating:F1} (Level {currentLevel} -> {newLevel})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.LogInfo($"Removed star from park! Rating: {currentRating:F1} -> {newRating:F1}");
                    }

                    // The notification goes out for every successful change, whether or not the
                    // level moved.
                    NotificationHelper.ShowParkRatingChanged(request, "Star removed", "negative");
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
    }
}
