/*
 * Handles host-side effect requests that clear trash, puddles or dirt from the park. The request
 * code picks which of the cleaning system's Trash, Puddles and Dirt collections get walked, and
 * djg() is called on each item that tests true. Each count is read before cleaning and serves two
 * purposes: an empty collection fails the request, and otherwise the count is reported in the
 * on-screen notification. The trash, puddle and dirt codes wrap each item in its own try, while
 * the other codes do not, so a throw in those ends the whole effect through the outer catch.
 */
using ConnectorLib.JSON;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// All six codes share this one class, and Start branches on the lower-cased code to pick the
    /// behaviour.
    /// </summary>
    [Effect("clean_all_trash", "clean_all_puddles", "clean_all_dirt", "clean_all_everything", "clean_all_poop", "clean_all_bird_poop")]
    public class CleanAllTrashEffects : Effect
    {
        public CleanAllTrashEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Only the server may run these effects. If no NetworkManager exists, or this instance
            // is a client, the request fails before any game state is read.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");

            try
            {
                // Lower-casing makes the match case-insensitive, so "CLEAN_ALL_DIRT" selects the
                // same case. A null code throws here and is turned into a plain failure by the
                // outer catch.
                var action = request.code.ToLowerInvariant();
                var dhp = GameManager.dhp();
                var cleaningSystem = dhp?.CleaningSystem;
                // The null-conditional above makes this check catch both a missing dhp() result
                // and a missing CleaningSystem.
                if (!cleaningSystem)
                    return EffectResponse.Failure(request.ID, "Cleaning system not available.");

                switch (action)
                {
                    case "clean_all_trash":
                        var originalTrashCount = cleaningSystem.Trash.Count;
                        CrowdControlMod.Instance.Logger.LogInfo($"Found {originalTrashCount} pieces of trash to clean");
                        // An empty collection is reported as a failure rather than a no-op
                        // success, so viewers are not told something was cleaned when nothing was.
                        if (originalTrashCount == 0)
                            return EffectResponse.Failure(request.ID, "No trash to clean.");

                        // Manually clean each piece of trash
                        var trashArray = cleaningSystem.Trash.ToArray();
                        // Counts only the djg() calls that returned without throwing. The logs
                        // below show this number next to the count read back afterwards.
                        var cleanedCount = 0;
                        // The loop walks an array copy, so the iteration is unaffected if djg()
                        // changes the live Trash collection.
                        foreach (var trash in trashArray)
                        {
                            // Entries that evaluate false are skipped and left out of
                            // cleanedCount.
                            if (!trash) continue;
                            // A throw from one item is logged and the loop moves on. For example,
                            // with 5 items where the third throws, the other four are still
                            // processed and cleanedCount ends at 4.
                            try
                            {
                                trash.djg();
                                cleanedCount++;
                            }
                            catch (System.Exception ex)
                            {
                                CrowdControlMod.Instance.Logger.LogError($"Error cleaning trash item {trash.name}: {ex.Message}");
                            }
                        }

                        var trashCountAfter = cleaningSystem.Trash.Count;
                        CrowdControlMod.Instance.Logger.LogInfo($"After cleaning: {trashCountAfter} pieces of trash remaining, cleaned {cleanedCount} items manually");
                        // The notification shows the count taken before cleaning, not
                        // cleanedCount, so skipped or failed items are still included in the
                        // number viewers see.
                        NotificationHelper.ShowItemsCleaned(request, "Trash", originalTrashCount);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned {cleanedCount} pieces of trash and poop");
                        break;
                    
                    // Follows the same snapshot, skip, per-item-try pattern as the trash case,
                    // applied to Puddles.
                    case "clean_all_puddles":
                        var originalPuddleCount = cleaningSystem.Puddles.Count;
                        if (originalPuddleCount == 0)
                            return EffectResponse.Failure(request.ID, "No puddles to clean.");

                        // Manually clean each puddle
                        var puddleArray = cleaningSystem.Puddles.ToArray();
                        var cleanedPuddleCount = 0;
                        foreach (var puddle in puddleArray)
                        {
                            if (!puddle) continue;
                            try
                            {
                                puddle.djg();
                                cleanedPuddleCount++;
                            }
                            catch (System.Exception ex)
                            {
                                CrowdControlMod.Instance.Logger.LogError($"Error cleaning puddle: {ex.Message}");
                            }
                        }

                        var puddleCountAfter = cleaningSystem.Puddles.Count;
                        CrowdControlMod.Instance.Logger.LogInfo($"After cleaning: {puddleCountAfter} puddles remaining, cleaned {cleanedPuddleCount} items manually");
                        NotificationHelper.ShowItemsCleaned(request, "Puddles", originalPuddleCount);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned {cleanedPuddleCount} puddles");
                        break;
                    
                    // Same pattern again, applied to the Dirt collection.
                    case "clean_all_dirt":
                        var originalDirtCount = cleaningSystem.Dirt.Count;
                        if (originalDirtCount == 0)
                            return EffectResponse.Failure(request.ID, "No dirt to clean.");

                        // Manually clean each dirt patch
                        var dirtArray = cleaningSystem.Dirt.ToArray();
                        var cleanedDirtCount = 0;
                        foreach (var dirt in dirtArray)
                        {
                            if (!dirt) continue;
                            try
                            {
                                dirt.djg();
                                cleanedDirtCount++;
                            }
                            catch (System.Exception ex)
                            {
                                CrowdControlMod.Instance.Logger.LogError($"Error cleaning dirt: {ex.Message}");
                            }
                        }

                        var dirtCountAfter = cleaningSystem.Dirt.Count;
                        CrowdControlMod.Instance.Logger.LogInfo($"After cleaning: {dirtCountAfter} dirt patches remaining, cleaned {cleanedDirtCount} items manually");
                        NotificationHelper.ShowItemsCleaned(request, "Dirt", originalDirtCount);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned {cleanedDirtCount} dirt patches and bird poop");
                        break;
                    
                    case "clean_all_everything":
                        // The checked sum throws OverflowException instead of wrapping, and the
                        // outer catch turns that into a failure. Example: 3 trash, 2 puddles and 4
                        // dirt give a total of 9.
                        var totalItems = checked(cleaningSystem.Trash.Count + cleaningSystem.Puddles.Count + cleaningSystem.Dirt.Count);
                        // Fails only if all three collections are empty. A single item in any of
                        // them lets the effect proceed.
                        if (totalItems == 0)
                            return EffectResponse.Failure(request.ID, "Park is already clean.");
                        
                        // Clean trash, puddles and dirt one after another
                        foreach (var trash in cleaningSystem.Trash.ToArray())
                            if (trash) trash.djg();
                        // These loops have no per-item try. A throw here skips every remaining
                        // item, including the dirt loop, and the request returns as a failure.
                        foreach (var puddle in cleaningSystem.Puddles.ToArray())
                            if (puddle) puddle.djg();
                        foreach (var dirt in cleaningSystem.Dirt.ToArray())
                            if (dirt) dirt.djg();
                        NotificationHelper.ShowItemsCleaned(request, "everything", totalItems);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned everything: {totalItems} items total");
                        break;
                    
                    case "clean_all_poop":
                        // This case reads the same Trash collection as clean_all_trash, so its
                        // count and the items it processes are identical, with no per-item error
                        // handling.
                        var poopCount = cleaningSystem.Trash.Count;
                        if (poopCount == 0)
                            return EffectResponse.Failure(request.ID, "No poop to clean.");
                        
                        // Clean trash which includes poop
                        foreach (var trash in cleaningSystem.Trash.ToArray())
                            if (trash) trash.djg();
                        NotificationHelper.ShowItemsCleaned(request, "Poop", poopCount);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned all {poopCount} pieces of poop/trash");
                        break;
                    
                    case "clean_all_bird_poop":
                        // Reads the Dirt collection, matching clean_all_dirt but without per-item
                        // error handling.
                        var birdPoopCount = cleaningSystem.Dirt.Count;
                        if (birdPoopCount == 0)
                            return EffectResponse.Failure(request.ID, "No bird poop to clean.");
                        
                        // Clean dirt which includes bird poop
                        foreach (var dirt in cleaningSystem.Dirt.ToArray())
                            if (dirt) dirt.djg();
                        NotificationHelper.ShowItemsCleaned(request, "Bird Poop", birdPoopCount);
                        CrowdControlMod.Instance.Logger.LogInfo($"Cleaned all {birdPoopCount} bird poop patches");
                        break;
                    
                    // Any code not listed in the Effect attribute fails here without touching the
                    // park.
                    default:
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }

                // Every case that reaches this point returns success, even if some items were
                // skipped or threw inside the per-item catches.
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception ex)
            {
                // Logs the full exception and returns a failure with no message. Only the early
                // checks above supply a reason text.
                CrowdControlMod.Instance.Logger.LogError($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
