using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations;

/// <summary>
/// This is a timed effect lasting 5 seconds. Stop runs when the time is up and undoes the slowdown.
/// </summary>
[Effect(
    "frozen_player",
    5f,
    true
)]
public class FrozenPlayerEffect(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    /// <summary>
    /// Keyed by request ID so that each run restores the speeds it saved itself.
    /// </summary>
    private readonly Dictionary<string, (float OriginalMoveSpeed, float OriginalSprintSpeed)> m_originalSpeeds = new();

    public override EffectResponse Start(EffectRequest request)
    {
        if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            return EffectResponse.Failure(request.ID, "Host only effect (must be server).");

        try
        {
            var player = PlayerCharacter.dxm();
            if (player == null)
                return EffectResponse.Failure(request.ID, "Unable to find local player.");

            if (player.PlayerMovementController != null)
            {
                // Store original speeds; while another run is active the player is already
                // slowed, so that run's saved speeds are the original ones.
                var originalMove = player.PlayerMovementController.MoveSpeed;
                var originalSprint = player.PlayerMovementController.SprintSpeed;
                if (m_originalSpeeds.Count > 0)
                    (originalMove, originalSprint) = m_originalSpeeds.Values.First();
                m_originalSpeeds[request.ID.ToString()] = (originalMove, originalSprint);

                // Set very slow speeds
                player.PlayerMovementController.MoveSpeed = 0.5f; // Very slow movement
                player.PlayerMovementController.SprintSpeed = 1.0f; // Very slow sprint

                CrowdControlMod.Instance.Logger.LogInfo("Slowed the player (timed effect)");
            }
            else
            {
                return EffectResponse.Failure(request.ID, "Player movement controller not available.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            var player = PlayerCharacter.dxm();
            // Stop reports success when there is nothing to restore, so the timer does not report
            // a failure after the player is gone.
            if (player == null)
                return EffectResponse.Success(request.ID); // Player might not exist anymore, that's okay

            var effectId = request.ID.ToString();
            
            if (player.PlayerMovementController == null)
                return EffectResponse.Success(request.ID); // Controller not available, effect already naturally ended

            if (m_originalSpeeds.TryGetValue(effectId, out var originalSpeeds))
            {
                // Restore original speeds
                player.PlayerMovementController.MoveSpeed = originalSpeeds.OriginalMoveSpeed;
                player.PlayerMovementController.SprintSpeed = originalSpeeds.OriginalSprintSpeed;
                m_originalSpeeds.Remove(effectId);

                CrowdControlMod.Instance.Logger.LogInfo("Restored player movement speed");
                return EffectResponse.Success(request.ID);
            }
            else
            {
                // If we don't have stored speeds, restore to default values
                player.PlayerMovementController.MoveSpeed = 5.0f; // Default MoveSpeed
                player.PlayerMovementController.SprintSpeed = 10.0f; // Default SprintSpeed
                return EffectResponse.Success(request.ID);
            }
        }
        catch (Exception e)
        {
            // If stop fails, the effect might have already been cleaned up naturally
            CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error in Stop: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }
}
