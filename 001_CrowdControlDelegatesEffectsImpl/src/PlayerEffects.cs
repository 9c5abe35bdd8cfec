/*
 * Applies ragdoll_player or launch_player, on the host only, to the player returned by
 * PlayerCharacter.dxm(). Ragdolling calls dbo with an upward vector of length 3 and starts a
 * coroutine on the player. Three seconds later that coroutine calls cbv if the ragdoll is still
 * enabled. Launching passes 250 to dyu. A missing subsystem or unknown code returns Failure, and
 * exceptions are logged and reported as a plain Failure.
 */
using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect(new[]
    {
        "ragdoll_player",
        "launch_player"
    }, true)]
    public class PlayerEffects : Effect
    {
        public PlayerEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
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
                    return EffectResponse.Failure(request.ID, "Unable to find local player.");
                }
                string action = request.code.ToLowerInvariant();

                if (action == "ragdoll_player")
                {
                    if (player.RagdollSystem != null)
                    {
                        player.RagdollSystem.dbo(Vector3.up * 3f);
                        // The coroutine runs on the player's own MonoBehaviour, so Unity stops it
                        // if that object is destroyed or deactivated before the delay ends. Start
                        // returns Success at once without waiting for recovery.
                        player.StartCoroutine(RecoverFromRagdollAfterDelay(player, 3f));

                        CrowdControlMod.Instance.Logger.LogInfo("Ragdolled the player for 3 seconds");
                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "Player ragdoll system not available.");
                    }
                }
                else if (action == "launch_player")
                {
                    if (player.PlayerMovementController != null)
                    {
                        player.PlayerMovementController.dyu(250f);
                        CrowdControlMod.Instance.Logger.LogInfo("Launched the player high into the air");
                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "Player movement controller not available.");
                    }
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

        private IEnumerator RecoverFromRagdollAfterDelay(PlayerCharacter player, float delay)
        {
            // WaitForSeconds counts scaled game time, so pausing or slowing time stretches the
            // 3-second ragdoll.
            yield return new WaitForSeconds(delay);
            // The RagdollEnabled check skips cbv when the ragdoll has already ended during the
            // delay. The null check covers a ragdoll system that is gone by then.
            if (player.RagdollSystem != null && player.RagdollSystem.RagdollEnabled)
            {
                player.RagdollSystem.cbv();
                CrowdControlMod.Instance.Logger.LogInfo("Recovered player from ragdoll");
            }
        }
    }
}
