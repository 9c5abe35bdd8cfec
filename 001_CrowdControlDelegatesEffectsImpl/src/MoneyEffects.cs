/*
 * Handles the six money effect codes on the host. Each code is split into an action and a size,
 * the size is mapped to a fixed amount, and that amount goes to ere on the FinanceSystem reached
 * through GameManager.dhp(): positive to give, negated to take. Start returns Failure in several
 * cases: the request is not on the server, FinanceSystem is missing, a code part is unknown, or
 * there is not enough money to take. Any exception is logged and reported as a plain Failure.
 */
using ConnectorLib.JSON;
using System;
using Unity.Netcode;
using UnityEngine;


namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect(
        "givemoney_small",
        "givemoney_medium",
        "givemoney_large",
        "takemoney_small",
        "takemoney_medium",
        "takemoney_large"
    )]

    public class MoneyEffects : Effect
    {
        public MoneyEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // Only a running NetworkManager whose IsServer is true may change money. A client, or
            // a game with no NetworkManager at all, is refused before any game state is read.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }
            try
            {
                if (GameManager.dhp()?.FinanceSystem == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("MoneyEffects: FinanceSystem missing.");
                    return EffectResponse.Failure(request.ID, "Finance system not available.");
                }

                FinanceSystem financeSystem = GameManager.dhp().FinanceSystem;

                // For example "takemoney_medium" splits into "takemoney" and "medium". A code
                // without an underscore gives one part and fails the check below.
                string[] parts = request.code.Split('_');
                if (parts.Length < 2)
                {
                    return EffectResponse.Failure(request.ID, "Malformed effect code.");
                }

                string action = parts[0].ToLowerInvariant();
                float amount = GetMoneyAmount(parts[1].ToLowerInvariant());

                // Any size word other than small, medium or large maps to 0, so an amount of 0
                // also serves as the signal for an unknown size.
                if (amount == 0f)
                {
                    return EffectResponse.Failure(request.ID, "Invalid money amount specified.");
                }

                if (action == "givemoney")
                {
                    financeSystem.ere(amount, MoneyChangeReason.AdminChange9);
                    NotificationHelper.ShowMoneyChanged(request, "given", amount);
                    CrowdControlMod.Instance.Logger.LogInfo($"Gave {amount} money to player");
                }
                else if (action == "takemoney")
                {
                    // A missing CurrentMoney counts as 0, which makes every take fail the check
                    // below. Example: with 300 on hand, takemoney_large asks for 1000 and fails,
                    // while takemoney_small takes 100 and leaves 200.
                    float currentMoney = financeSystem.CurrentMoney?.Value ?? 0f;
                    CrowdControlMod.Instance.Logger.LogInfo($"MoneyEffects: Player has ${currentMoney:F0}, trying to take ${amount:F0}");
                    if (currentMoney < amount)
                    {
                        CrowdControlMod.Instance.Logger.LogWarning($"MoneyEffects: Not enough money - returning failure");
                        return EffectResponse.Failure(request.ID, "Not enough money to take.");
                    }
                    // Taking reuses the same ere call as giving, with the amount negated.
                    financeSystem.ere(-amount, MoneyChangeReason.AdminChange9);
                    NotificationHelper.ShowMoneyChanged(request, "removed", amount);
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

        private static float GetMoneyAmount(string amount)
        {
            // Fixed amounts per size are small 100, medium 500 and large 1000; anything else gives
            // 0.
            return amount switch
            {
                "small" => 100f,
                "medium" => 500f,
                "large" => 1000f,
                _ => 0f,
            };
        }
    }
}
