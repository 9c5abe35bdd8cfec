/*
 * Raises or lowers the staff capacity on the server for "increase_employee_cap" and
 * "decrease_employee_cap". After the server, player and StaffManager checks, only the first
 * underscore-separated word chooses the action. Raising calls evf() on the StaffManager, while
 * lowering writes CurrentMaxStaffCapacity through reflection. Both report the new value in a
 * notification.
 */
using ConnectorLib.JSON;
using Unity.Netcode;
using System;
using System.Reflection;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect(
    "increase_employee_cap",
    "decrease_employee_cap"
)]
public class EmployeeCapEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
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
            var staffManager = gameManager?.StaffManager;
            if (staffManager == null)
            {
                CrowdControlMod.Instance.Logger.LogWarning("EmployeeCapEffects: StaffManager missing.");
                return EffectResponse.Failure(request.ID, "Staff manager not found.");
            }

            var parts = request.code.Split('_');
            // Both codes split into three parts, so a shorter code is rejected even though only
            // parts[0] is read.
            if (parts.Length < 3) return EffectResponse.Failure(request.ID, "Malformed effect code.");

            var action = parts[0].ToLowerInvariant();

            var currentCap = staffManager.CurrentMaxStaffCapacity;
            var newCap = currentCap;

            switch (action)
            {
                case "increase":
                    // newCap is computed here only for the notification; the capacity change
                    // itself is left to evf().
                    newCap = currentCap + 1;
                    staffManager.evf();
                    NotificationHelper.ShowEmployeeCapChanged(request, "increased", newCap);
                    break;

                case "decrease":
                    // Don't allow decreasing below 1
                    if (currentCap <= 1)
                    {
                        return EffectResponse.Failure(request.ID, "Cannot decrease employee cap below 1.");
                    }
                    // Worked example: a cap of 4 becomes 3. A cap of 1 or less was rejected above,
                    // so the value written is at least 1.
                    newCap = currentCap - 1;
                    // Use reflection to set the field
                    var capacityField = typeof(StaffManager).GetField("CurrentMaxStaffCapacity", 
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    // GetField returns null when no public instance field has that name. In that
                    // case nothing is written, yet the notification below still reports newCap.
                    if (capacityField != null)
                    {
                        capacityField.SetValue(staffManager, newCap);
                    }
                    NotificationHelper.ShowEmployeeCapChanged(request, "decreased", newCap);
                    break;

                default:
                    return EffectResponse.Failure(request.ID, "Unknown action for employee cap effect.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            // Only e.Message is logged and returned in the failure text.
            CrowdControlMod.Instance.Logger.LogError("Error in EmployeeCapEffects: " + e.Message);
            return EffectResponse.Failure(request.ID, "Error: " + e.Message);
        }
    }
}
