/*
 * Launches park visitors, one random visitor or all of them, by calling EnableTempRagdollServerRpc
 * with a random force vector. Start checks the server role, the player and the AINetManager, then
 * parses the code into three underscore-separated words. Both branches filter AIBrains down to
 * non-null brains whose ragdoll is not already enabled, and each branch fails when none qualify.
 * The random branch uses a larger upward range than the all branch.
 */
using ConnectorLib.JSON;
using Unity.Netcode;
using System;
using System.Linq;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect(
    "launch_random_customer",
    "launch_all_customers"
)]
public class LaunchCustomerEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            return EffectResponse.Failure(request.ID, "Host only effect (must be server).");

        try
        {
            var player = PlayerCharacter.dxm();
            if (!player || player == null)
                return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");

            var gameManager = GameManager.dhp();
            var aiManager = gameManager?.AINetManager;
            if (aiManager == null)
            {
                CrowdControlMod.Instance.Logger.LogWarning("LaunchCustomerEffects: AINetManager missing.");
                return EffectResponse.Failure(request.ID, "AI NetManager not found.");
            }

            // "launch_random_customer" gives ["launch","random","customer"] and
            // "launch_all_customers" gives ["launch","all","customers"]. The singular and plural
            // last words must each match their own branch.
            var parts = request.code.Split('_');
            if (parts.Length < 3) return EffectResponse.Failure(request.ID, "Malformed effect code.");

            var action = parts[0].ToLowerInvariant();
            var command = parts[1].ToLowerInvariant();
            var targetType = parts[2].ToLowerInvariant();

            var launched = 0;

            if (action == "launch" && command == "random" && targetType == "customer")
            {
                // Get all available customers (AI brains) that aren't already ragdolled
                var availableCustomers = aiManager.AIBrains.Where(brain => 
                    brain != null && 
                    !brain.AIRagdollSystem.RagdollEnabled
                ).ToList();
                
                // Visitors already ragdolled are left out, so this count can be zero even while
                // visitors are in the park.
                if (availableCustomers.Count == 0)
                {
                    return EffectResponse.Failure(request.ID, "No customers available to launch.");
                }

                // Pick a random customer
                var randomCustomer = availableCustomers[UnityEngine.Random.Range(0, availableCustomers.Count)];
                
                // Apply ragdoll effect to launch them into the sky
                var launchForce = new UnityEngine.Vector3(
                    UnityEngine.Random.Range(-15f, 15f),
                    UnityEngine.Random.Range(10f, 250f), // High upward force
                    UnityEngine.Random.Range(-15f, 15f)
                );
                
                // The index came from the int overload of Random.Range, whose upper bound is
                // exclusive, so it always lies between 0 and Count-1. The float ranges include
                // both ends, giving a vertical component from 10 to 250 and horizontal components
                // from -15 to 15.
                randomCustomer.EnableTempRagdollServerRpc(launchForce);
                launched = 1;
                
                // Show enhanced notification
                NotificationHelper.ShowCustomerLaunched(request, "random customer", 1);
            }
            else if (action == "launch" && command == "all" && targetType == "customers")
            {
                // Get all available customers (AI brains) that aren't already ragdolled
                var availableCustomers = aiManager.AIBrains.Where(brain => 
                    brain != null && 
                    !brain.AIRagdollSystem.RagdollEnabled
                ).ToList();
                
                if (availableCustomers.Count == 0)
                {
                    return EffectResponse.Failure(request.ID, "No customers available to launch.");
                }

                // Launch all customers
                foreach (var customer in availableCustomers)
                {
                    // Each visitor gets its own random vector, with vertical force from 10 to 150
                    // rather than the 250 cap of the single launch.
                    var launchForce = new UnityEngine.Vector3(
                        UnityEngine.Random.Range(-15f, 15f),
                        UnityEngine.Random.Range(10f, 150f), // High upward force
                        UnityEngine.Random.Range(-15f, 15f)
                    );
                    
                    customer.EnableTempRagdollServerRpc(launchForce);
                    // launched counts the calls made, which ends equal to availableCustomers.Count
                    // unless an exception interrupts the loop.
                    launched++;
                }
                
                // Show enhanced notification
                NotificationHelper.ShowAllCustomersLaunched(request, launched);
            }
            else
            {
                return EffectResponse.Failure(request.ID, "Unknown launch effect.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            // Only the exception message is logged and returned. Visitors launched before the
            // failure stay launched.
            CrowdControlMod.Instance.Logger.LogError("Error in LaunchCustomerEffects: " + e.Message);
            return EffectResponse.Failure(request.ID, "Error: " + e.Message);
        }
    }
}
