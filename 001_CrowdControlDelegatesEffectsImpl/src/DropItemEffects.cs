/*
 * Drops items from the local player's inventory on the server: "drop_item" drops the currently
 * selected slot and "drop_all_items" drops every occupied slot. Start checks the server role, the
 * player and its InventorySystem, then splits the code on underscores to pick a branch. Each drop
 * goes through dwx(true), and a notification reports what was dropped.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect("drop_item", "drop_all_items")]
public class DropItemEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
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

            var inv = player.InventorySystem;
            if (inv == null)
            {
                CrowdControlMod.Instance.Logger.LogWarning("DropItemEffects: InventorySystem missing.");
                return EffectResponse.Failure(request.ID, "Inventory system not found.");
            }

            // "drop_item" splits into ["drop","item"] and "drop_all_items" into
            // ["drop","all","items"]; param stays empty for the two-part code.
            var parts = request.code.Split('_');
            if (parts.Length < 2) return EffectResponse.Failure(request.ID, "Malformed effect code.");

            var action = parts[0].ToLowerInvariant();
            var targetType = parts[1].ToLowerInvariant();
            var param = parts.Length > 2 ? parts[2].ToLowerInvariant() : string.Empty;

            var dropped = 0;

            if (action == "drop" && targetType == "item")
            {
                var currentIndex = inv.CurrentIndex;
                // The slot holds an item only when CurrentIndex is in range and its ItemSO is
                // non-null with a Type other than EItemType.None. Otherwise the effect fails
                // without calling dwx.
                if (inv.PlayerInventory != null &&
                    currentIndex >= 0 &&
                    currentIndex < inv.PlayerInventory.Count &&
                    inv.PlayerInventory[currentIndex].ItemSO != null &&
                    inv.PlayerInventory[currentIndex].ItemSO.Type != EItemType.None)
                {
                    // The name is read before dwx(true) runs, so the notification names the item
                    // that was in the slot.
                    var itemName = inv.PlayerInventory[currentIndex].ItemSO.Type.ToString();
                    inv.dwx(true);
                    dropped = 1;
                    
                    // Show enhanced notification
                    NotificationHelper.ShowItemDropped(request, itemName, 1);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "No item to drop.");
                }
            }
            else if (action == "drop" && targetType == "all" && param == "items")
            {
                // This first pass only checks whether anything is droppable; the collected names
                // are used for their Count alone.
                var droppedItems = new List<string>();
                for (var i = 0; i < inv.PlayerInventory.Count; i++)
                {
                    var slot = inv.PlayerInventory[i];
                    if (slot.ItemSO != null && slot.ItemSO.Type != EItemType.None)
                    {
                        droppedItems.Add(slot.ItemSO.Type.ToString());
                    }
                }

                if (droppedItems.Count == 0)
                {
                    return EffectResponse.Failure(request.ID, "No items to drop.");
                }

                // The second pass walks from the last slot to the first and selects each occupied
                // slot with SelectItem before dwx(true). This mirrors the single-item branch,
                // where dwx(true) follows the current selection.
                for (var i = inv.PlayerInventory.Count - 1; i >= 0; i--)
                {
                    var slot = inv.PlayerInventory[i];
                    if (slot.ItemSO != null && slot.ItemSO.Type != EItemType.None)
                    {
                        inv.SelectItem(i);
                        inv.dwx(true);
                        dropped++;
                    }
                }
                
                // Show enhanced notification
                NotificationHelper.ShowAllItemsDropped(request, dropped);
            }
            else
            {
                return EffectResponse.Failure(request.ID, "Unknown drop effect.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            // Only e.Message is logged and returned in the failure text. Items dropped before the
            // exception stay dropped.
            CrowdControlMod.Instance.Logger.LogError("Error in DropItemEffects: " + e.Message);
            return EffectResponse.Failure(request.ID, "Error: " + e.Message);
        }
    }
}
