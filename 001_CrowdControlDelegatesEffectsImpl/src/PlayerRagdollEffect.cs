/*
 * Handles player_ragdoll by calling dbo with an upward vector of length 3 on the player's
 * RagdollSystem, then dyk on its PlayerMovementController with two values from
 * PlayerManager.Instance. Start has no NetworkManager server check. A missing subsystem surfaces
 * as an exception, which is logged and returned as a plain Failure.
 */
using System;
using ConnectorLib.JSON;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect("player_ragdoll")]
    public class PlayerRagdollEffect : Effect
    {
        public PlayerRagdollEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {

            try
            {
                PlayerCharacter player = PlayerCharacter.dxm();

                // The comparison and Unity's bool conversion both treat a destroyed player object
                // as absent.
                if (player == null || !player)
                {
                    return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
                }

                player.RagdollSystem.dbo(UnityEngine.Vector3.up * 3f);
                player.PlayerMovementController.dyk(PlayerManager.Instance.dwd(), PlayerManager.Instance.dwe());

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
