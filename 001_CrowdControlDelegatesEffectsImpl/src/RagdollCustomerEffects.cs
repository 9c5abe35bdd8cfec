/*
 * Ragdolls either one random customer or every customer, on the host only. It draws from
 * AINetManager.AIBrains only those brains that are not null and not already ragdolled. Each chosen
 * brain gets EnableTempRagdollServerRpc with a random push vector, and the number affected goes
 * into the notification. The code is split into verb, target and entity, and only the two exact
 * triples are accepted. Failures and exceptions return Failure, with the exception message
 * included.
 */
using ConnectorLib.JSON;
using CayplayAI;
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
	[Effect(
		"ragdoll_random_customer",
		"ragdoll_all_customers"
	)]
	public class RagdollCustomerEffects : Effect
	{
		public RagdollCustomerEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request)
		{
			if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
			{
				return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
			}
			try
			{
				PlayerCharacter player = PlayerCharacter.dxm();
				// A local player is required even though only customers are affected.
				if (player == null) return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");

				AINetManager aiNet = GameManager.dhp()?.AINetManager;
				if (aiNet == null)
				{
					CrowdControlMod.Instance.Logger.LogWarning("RagdollCustomerEffects: AINetManager missing.");
					return EffectResponse.Failure(request.ID, "AI NetManager not found.");
				}

				string[] parts = request.code.Split('_');
				// Both valid codes split into three parts; for example "ragdoll_all_customers"
				// gives ragdoll, all and customers.
				if (parts.Length < 3)
				{
					return EffectResponse.Failure(request.ID, "Malformed effect code.");
				}

				string verb = parts[0].ToLowerInvariant();
				string target = parts[1].ToLowerInvariant();
				string entity = parts[2].ToLowerInvariant();

				int count = 0;

				if (verb == "ragdoll" && target == "random" && entity == "customer")
				{
					// Skipping customers that are already ragdolled keeps the random pick from
					// landing on one that would show no change.
					var availableCustomers = aiNet.AIBrains
						.Where(brain => brain != null && !brain.AIRagdollSystem.RagdollEnabled)
						.ToList();

					if (availableCustomers.Count == 0)
					{
						return EffectResponse.Failure(request.ID, "No customers available to ragdoll.");
					}

					var selectedCustomer = availableCustomers[UnityEngine.Random.Range(0, availableCustomers.Count)];

					// Each push has horizontal parts between -5 and 5 and an upward part between 2
					// and 8, so it always lifts the customer.
					Vector3 ragdollForce = new Vector3(
						UnityEngine.Random.Range(-5f, 5f),
						UnityEngine.Random.Range(2f, 8f),
						UnityEngine.Random.Range(-5f, 5f)
					);

					selectedCustomer.EnableTempRagdollServerRpc(ragdollForce);
					count = 1;

					NotificationHelper.ShowCustomerRagdolled(request, "random customer", 1);
				}
				else if (verb == "ragdoll" && target == "all" && entity == "customers")
				{
					var availableCustomers = aiNet.AIBrains
						.Where(brain => brain != null && !brain.AIRagdollSystem.RagdollEnabled)
						.ToList();

					if (availableCustomers.Count == 0)
					{
						return EffectResponse.Failure(request.ID, "No customers available to ragdoll.");
					}

					foreach (var customer in availableCustomers)
					{
						Vector3 ragdollForce = new Vector3(
							UnityEngine.Random.Range(-5f, 5f),
							UnityEngine.Random.Range(2f, 8f),
							UnityEngine.Random.Range(-5f, 5f)
						);

						customer.EnableTempRagdollServerRpc(ragdollForce);
						count++;
					}

					// count ends equal to the number of filtered customers, since each one in the
					// list gets the RPC.
					NotificationHelper.ShowAllCustomersRagdolled(request, count);
				}
				else
				{
					return EffectResponse.Failure(request.ID, "Unknown ragdoll effect.");
				}

				return EffectResponse.Success(request.ID);
			}
			catch (System.Exception ex)
			{
				// Only the message is logged here, not the full exception text that the other
				// effects log.
				CrowdControlMod.Instance.Logger.LogError($"Error in RagdollCustomerEffects: {ex.Message}");
				return EffectResponse.Failure(request.ID, $"Error: {ex.Message}");
			}
		}
	}
}
