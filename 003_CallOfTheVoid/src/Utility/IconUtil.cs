/*
 * Loads a sprite by name from Plugin.AssetBundle. When the name is blank or the sprite is missing,
 * it logs an error naming the classID and returns null.
 */
using BepInEx;
using BepInEx.Logging;
using CallOfTheVoid;
using Nautilus.Utility;
using UnityEngine;

namespace CallOfTheVoid.Utility;

internal static class IconUtil
{
    /// <summary>
    /// classID is used only in the log messages, so callers must handle a null result themselves.
    /// </summary>
    public static Sprite GetIconFromBundle(string classID, string iconName)
    {
        if (!BepInEx.Utility.IsNullOrWhiteSpace(iconName))
        {
            Sprite bundleIcon = Plugin.AssetBundle.LoadAsset<Sprite>(iconName);
            if (bundleIcon != null)
            {
                return bundleIcon;
            }
            else
            {
                Plugin.Logger.LogError("Couldn't find icon '" + iconName + "' for the: " + classID + " in asset bundle.");
            }
        }
        else
        {
            Plugin.Logger.LogError("Invalid icon name given for creature: " + classID + ".");
        }
        return null;
    }

}
