/*
 * Turns Crowd Control effect requests into short on-screen messages in the game's UI.
 * Effect-specific Show methods get the viewer name from the request with GetViewerName, build a
 * sentence, and pick Objective, Error or Tip as the notification type. They then pass it to
 * ShowQuickEffectNotification, which hands the message to the player character's UISystem. That
 * method also starts a coroutine on the same character that, once the duration has passed, finds
 * the matching NotificationUI by its text and destroys it. The JSON readers and both notification
 * entry points catch exceptions and log them, and GetHumanReadableName separately turns internal
 * object names into display labels.
 */
using BepInEx;
using ConnectorLib.JSON;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using TMPro;
using Unity;
using UnityEngine;

namespace CrowdControl
{
    public static class NotificationHelper
    {

        /// <summary>
        /// Serializes the request with Json.NET and parses it back so the "viewers" array can be
        /// read as plain JSON, and returns the "name" of its first entry. Falls back to defaultName
        /// when the array is missing, is empty or is not an array, when its first entry is not an
        /// object or has no "name", and after any exception, which is logged as a warning. Viewers
        /// after the first are ignored.
        /// </summary>
        public static string GetViewerName(EffectRequest request, string defaultName = "Crowd Control")
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(request);
                var jsonObject = JObject.Parse(jsonString);
                // "as JArray" yields null instead of throwing when "viewers" is absent or holds a
                // non-array value, which sends the method to the fallback.
                var viewers = jsonObject["viewers"] as JArray;
                
                if (viewers != null && viewers.Count > 0)
                {
                    // Object based viewer (e.g., {"name": "TwitchUser"})
                    var viewerObj = viewers[0] as JObject;
                    if (viewerObj != null)
                    {
                        var nameProp = viewerObj["name"];
                        if (nameProp != null)
                        {
                            return nameProp.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogWarning($"Failed to parse viewer name from JSON: {ex.Message}");
            }
            
            return defaultName;
        }

        /// <summary>
        /// Works like GetViewerName but reads "name" from the first element of "targets". Any
        /// missing piece, or a logged exception, returns defaultName ("Streamer").
        /// </summary>
        public static string GetTargetName(EffectRequest request, string defaultName = "Streamer")
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(request);
                var jsonObject = JObject.Parse(jsonString);
                var targets = jsonObject["targets"] as JArray;
                
                if (targets != null && targets.Count > 0)
                {
                    // Object based target (e.g., {"name": "EmployeeType"})
                    var targetObj = targets[0] as JObject;
                    if (targetObj != null)
                    {
                        var nameProp = targetObj["name"];
                        if (nameProp != null)
                        {
                            return nameProp.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogWarning($"Failed to parse target name from JSON: {ex.Message}");
            }
            
            return defaultName;
        }

        /// <summary>
        /// Reads the "service" value of the first target in the same serialize-and-parse way. It
        /// returns defaultService whenever the array, the object or the property is missing, or
        /// when parsing throws.
        /// </summary>
        public static string GetTargetService(EffectRequest request, string defaultService = "twitch")
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(request);
                var jsonObject = JObject.Parse(jsonString);
                var targets = jsonObject["targets"] as JArray;
                
                if (targets != null && targets.Count > 0)
                {
                    var targetObj = targets[0] as JObject;
                    if (targetObj != null)
                    {
                        var serviceProp = targetObj["service"];
                        if (serviceProp != null)
                        {
                            return serviceProp.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogWarning($"Failed to parse target service from JSON: {ex.Message}");
            }
            
            return defaultService;
        }

        /// <summary>
        /// Uppercases only the first character and leaves the rest as it is, so "vomit" becomes
        /// "Vomit". Null or empty input is returned unchanged, which keeps Substring(1) from
        /// running on an empty string.
        /// </summary>
        private static string CapitalizeFirst(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Worked trace for "Prop_trash01 (123)": after the first underscore it is "trash01 (123)",
        /// cutting at the parenthesis gives "trash01 ", trimming gives "trash01", and removing
        /// trailing digits gives "trash". There are no capitals to split, so the result is "Trash".
        /// Returns "Unknown" only for null or empty input; a name that is nothing but digits after
        /// the underscore ends up as an empty string.
        /// </summary>
        public static string GetHumanReadableName(string technicalName)
        {
            if (string.IsNullOrEmpty(technicalName))
                return "Unknown";

            // Keep only the part after the first underscore
            string baseName = technicalName;
            int underscoreIndex = baseName.IndexOf('_');
            if (underscoreIndex >= 0)
            {
                // Only the first underscore counts, so "a_b_c" keeps "b_c" with its second
                // underscore.
                baseName = baseName.Substring(underscoreIndex + 1);
            }

            // Strip out the entity ID part in parentheses
            int parenIndex = baseName.IndexOf('(');
            if (parenIndex >= 0)
            {
                baseName = baseName.Substring(0, parenIndex);
            }

            // Trim any whitespace
            baseName = baseName.Trim();

            // Remove trailing numbers (like "trash01", "trash02" -> "trash")
            while (baseName.Length > 0 && (char.IsDigit(baseName[baseName.Length - 1]) || char.IsWhiteSpace(baseName[baseName.Length - 1])))
            {
                // Each pass drops one trailing character and trims again, so "trash 02" loses "2"
                // and then "0", and the Trim removes the space left behind.
                baseName = baseName.Substring(0, baseName.Length - 1).Trim();
            }

            // Convert camelCase to human readable format 
            // e.g., "ghostAccordion" -> "Ghost Accordion", "trashLarge" -> "Trash Large"
            string result = "";
            for (int i = 0; i < baseName.Length; i++)
            {
                // A space goes before every uppercase letter except the first character, so runs
                // of capitals split letter by letter: "ABC" becomes "A B C".
                if (i > 0 && char.IsUpper(baseName[i]))
                {
                    result += " ";
                }
                result += baseName[i];
            }

            // Capitalize first letter
            return CapitalizeFirst(result.Trim());
        }

        /// <summary>
        /// Shows the message through the player character's UISystem and passes delay straight to
        /// eyo. Unlike ShowQuickEffectNotification, it schedules no removal. When the scene has no
        /// PlayerCharacter or its UISystem is null, the message is only logged; exceptions are
        /// logged as errors.
        /// </summary>
        public static void ShowEffectNotification(string message, ENotificationType notificationType = ENotificationType.Objective, float delay = 0f)
        {
            try
            {
                // FindObjectOfType searches the scene on each call and returns null when no active
                // PlayerCharacter exists.
                var playerCharacter = UnityEngine.Object.FindObjectOfType<PlayerCharacter>();
                if (playerCharacter?.UISystem != null)
                {
                    playerCharacter.UISystem.eyo(message, notificationType, delay);
                    CrowdControlMod.Instance.Logger.LogInfo($"Crowd Control notification: {message}");
                }
                else
                {
                    // Fallback to simple logging if UI system not available
                    CrowdControlMod.Instance.Logger.LogInfo($"[Crowd Control] {message}");
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError($"Error showing Crowd Control notification: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows the message at once (delay 0) and schedules its removal after duration seconds, so
        /// these notifications last about that long. The coroutine runs on the PlayerCharacter, so
        /// Unity stops it if that object is destroyed or deactivated before the wait ends, and the
        /// notification then stays. Without a UISystem the message is only logged.
        /// </summary>
        public static void ShowQuickEffectNotification(string message, ENotificationType notificationType = ENotificationType.Objective, float duration = 2f)
        {
            try
            {
                var playerCharacter = UnityEngine.Object.FindObjectOfType<PlayerCharacter>();
                if (playerCharacter?.UISystem != null)
                {
                    playerCharacter.UISystem.eyo(message, notificationType, 0f);
                    playerCharacter.StartCoroutine(DestroyNotificationAfterDelay(duration, message));
                    
                    CrowdControlMod.Instance.Logger.LogInfo($"Crowd Control quick notification: {message}");
                }
                else
                {
                    // Fallback to simple logging if UI system not available
                    CrowdControlMod.Instance.Logger.LogInfo($"[Crowd Control] {message}");
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.LogError($"Error showing Crowd Control quick notification: {ex.Message}");
            }
        }

        /// <summary>
        /// After the wait, scans every active NotificationUI, reads its non-public "Text" field
        /// through reflection as a TMP_Text, and destroys the GameObject of the first one whose
        /// text equals targetMessage. If two notifications carry the same text, each call removes
        /// only one of them. If the field is not found or does not hold a TMP_Text, nothing is
        /// removed.
        /// </summary>
        private static System.Collections.IEnumerator DestroyNotificationAfterDelay(float delay, string targetMessage)
        {
            yield return new UnityEngine.WaitForSeconds(delay);
            
            // Find notifications by checking if they match our message
            var notificationUIs = UnityEngine.Object.FindObjectsOfType<NotificationUI>();
            
            foreach (var notification in notificationUIs)
            {
                if (notification != null)
                {
                    // Use reflection to access the private Text field
                    var textField = notification.GetType().GetField("Text", 
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    
                    if (textField != null)
                    {
                        var textComponent = textField.GetValue(notification) as TMPro.TMP_Text;
                        // The comparison is exact and case-sensitive, so the shown text must still
                        // equal the string that was passed to eyo.
                        if (textComponent != null && textComponent.text == targetMessage)
                        {
                            UnityEngine.Object.Destroy(notification.gameObject);
                            // Stopping at the first match means each scheduled removal takes out
                            // at most one notification.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Show helpers from here on share one pattern: look up the viewer, format a sentence,
        /// and show it for 2 seconds unless another duration is given. With no viewer in the
        /// request, effect "Fog" reads "Fog triggered by Crowd Control!".
        /// </summary>
        public static void ShowEffectSuccess(EffectRequest request, string effectName)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{effectName} triggered by {viewerName}!", ENotificationType.Objective, 2f);
        }

        public static void ShowVisitorSpawned(EffectRequest request, string visitorType)
        {
            var viewerName = GetViewerName(request);
            // CapitalizeFirst touches only the first letter, so "tourist" shows as "Tourist
            // spawned by ...".
            ShowQuickEffectNotification($"{CapitalizeFirst(visitorType)} spawned by {viewerName}!", ENotificationType.Objective, 2f);
        }

        public static void ShowParkRatingEffect(EffectRequest request, string effectName)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{effectName} applied by {viewerName}!", ENotificationType.Objective, 2f);
        }

        public static void ShowTrashSpawned(EffectRequest request, string trashType)
        {
            var viewerName = GetViewerName(request);
            // Trash, dropped items, ragdolls, launches, player effects and teleports are always
            // shown with the Error type.
            ShowQuickEffectNotification($"{CapitalizeFirst(trashType)} spawned by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowStaffHired(EffectRequest request, string staffType)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(staffType)} hired by {viewerName}!", ENotificationType.Objective, 2f);
        }

        public static void ShowEmployeeCapChanged(EffectRequest request, string action, int newCap)
        {
            var viewerName = GetViewerName(request);
            // Only the exact lowercase "increased" gives Objective; any other action, including
            // "Increased", shows as Error.
            ENotificationType notificationType = action == "increased" ? ENotificationType.Objective : ENotificationType.Error;
            ShowQuickEffectNotification($"Employee cap {action} to {newCap} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowItemDropped(EffectRequest request, string itemName, int count)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(itemName)} dropped by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowAllItemsDropped(EffectRequest request, int itemCount)
        {
            var viewerName = GetViewerName(request);
            // The count is printed as given, so 0 reads "0 items dropped by ...".
            ShowQuickEffectNotification($"{itemCount} items dropped by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowCustomerRagdolled(EffectRequest request, string customerType, int count)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(customerType)} ragdolled by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowAllCustomersRagdolled(EffectRequest request, int customerCount)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{customerCount} customers ragdolled by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowCustomerLaunched(EffectRequest request, string customerType, int count)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(customerType)} launched by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowAllCustomersLaunched(EffectRequest request, int customerCount)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{customerCount} customers launched by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowPlayerEffect(EffectRequest request, string effectName)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(effectName)} applied to player by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowParkRatingChanged(EffectRequest request, string msg, string type)
        {
            var viewerName = GetViewerName(request);
            // Only the exact string "positive" maps to Objective; everything else, null included,
            // is Error.
            var notificationType = (type == "positive") ? ENotificationType.Objective : ENotificationType.Error;
            ShowQuickEffectNotification($"{msg} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowMoneyChanged(EffectRequest request, string action, float amount)
        {
            var viewerName = GetViewerName(request);
            var notificationType = action == "given" ? ENotificationType.Objective : ENotificationType.Error;
            // The first "$" is a literal and F0 rounds to whole units: an amount of 249.6 with
            // action "given" shows "$250 given by ..." as Objective, and any other action uses
            // Error.
            ShowQuickEffectNotification($"${amount:F0} {action} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowXPChanged(EffectRequest request, string action, float amount)
        {
            var viewerName = GetViewerName(request);
            var notificationType = action == "added" ? ENotificationType.Objective : ENotificationType.Error;
            // Uses the same rounding, so 12.5 XP with "added" shows as "12XP added" or "13XP
            // added" depending on midpoint rounding. Only "added" is treated as positive.
            ShowQuickEffectNotification($"{amount:F0}XP {action} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowItemsCleaned(EffectRequest request, string itemType, int count)
        {
            var viewerName = GetViewerName(request);
            string message = $"{itemType} cleaned by {viewerName}!";
            // The exact value "everything" swaps the whole template for a fixed all-messes
            // sentence; other values are inserted as given, without capitalization.
            if (itemType == "everything")
            {
                message = $"All messes cleaned by {viewerName}!";
            }
            ShowQuickEffectNotification(message, ENotificationType.Objective, 2f);
        }

        public static void ShowCustomerMoodChanged(EffectRequest request, string mood, int count)
        {
            var viewerName = GetViewerName(request);
            // "happy" and "clean" are the only moods shown as Objective; the mood is capitalized
            // and count is printed unchanged.
            var notificationType = (mood == "happy" || mood == "clean") ? ENotificationType.Objective : ENotificationType.Error;
            ShowQuickEffectNotification($"{count} customers made {CapitalizeFirst(mood)} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowParkStatusChanged(EffectRequest request, string action)
        {
            var viewerName = GetViewerName(request);
            // Only "opened" counts as positive, so "closed" or any other action shows as Error.
            var notificationType = (action == "opened") ? ENotificationType.Objective : ENotificationType.Error;
            ShowQuickEffectNotification($"Park {CapitalizeFirst(action)} by {viewerName}!", notificationType, 2f);
        }

        public static void ShowPlayerTeleported(EffectRequest request, string location)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"Player teleported to {CapitalizeFirst(location)} by {viewerName}!", ENotificationType.Error, 2f);
        }

        public static void ShowAttractionsChanged(EffectRequest request, string action, string msg)
        {
            var viewerName = GetViewerName(request);
            // Only "repaired" gives Objective; msg comes before the action, as in "3 rides
            // repaired by ...".
            var notificationType = (action == "repaired") ? ENotificationType.Objective : ENotificationType.Error;
            ShowQuickEffectNotification($"{msg} {action} by {viewerName}!", notificationType, 2f);
        }

        /// <summary>
        /// Here delay is the display time passed on as ShowQuickEffectNotification's duration, not
        /// a start delay; the message appears at once.
        /// </summary>
        public static void ShowCustomNotification(EffectRequest request, string message, ENotificationType notificationType = ENotificationType.Objective, float delay = 2f)
        {
            var viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{message} by {viewerName}!", notificationType, delay);
        }

        public static void ShowWaterContaminated(EffectRequest request, int waterSurfaceCount, float contaminationAmount)
        {
            var viewerName = GetViewerName(request);
            // Shown as a Tip for 3 seconds; the sentence contains only the viewer name.
            ShowQuickEffectNotification($"{viewerName} peed in the pool!", ENotificationType.Tip, 3f);
        }

        public static void ShowWaterCleaned(EffectRequest request, int waterSurfaceCount, float cleaningAmount)
        {
            var viewerName = GetViewerName(request);
            // Shown as Objective for 3 seconds, with waterSurfaceCount printed as the number of
            // pools.
            ShowQuickEffectNotification($"Cleaned {waterSurfaceCount} pools. Thanks {viewerName}!", ENotificationType.Objective, 3f);
        }

        public static void ShowWaterExtremelyContaminated(EffectRequest request, int waterSurfaceCount, float contaminationAmount)
        {
            var viewerName = GetViewerName(request);
            // Shown as a Tip, and kept up longer than the other water messages (4 seconds).
            ShowQuickEffectNotification($"{viewerName} did more than just pee in the pool!", ENotificationType.Tip, 4f);
        }

        public static void ShowStaffCapacityIncreased(EffectRequest request, int oldCapacity, int newCapacity)
        {
            var viewerName = GetViewerName(request);
            // Shown as Objective for 3 seconds, with both capacities printed as given.
            ShowQuickEffectNotification($"{viewerName} increased staff capacity from {oldCapacity} to {newCapacity}!", ENotificationType.Objective, 3f);
        }
    }
}
