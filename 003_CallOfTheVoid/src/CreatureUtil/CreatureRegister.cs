using CallOfTheVoid.Utility;
using ECCLibrary;
using Nautilus.Handlers;
using UnityEngine;

namespace CallOfTheVoid.CreatureUtil;

public static class CreatureRegister
{
    /// <summary>
    /// Registers the creature with its scanner and encyclopedia entry under the path, named by its
    /// class ID; with withIcon, its icon comes from the bundle (a missing or blank name is logged and
    /// gives none).
    /// </summary>
    public static void RegisterCreature(CreatureAsset creature, string encyclopediaPath, float scanTime, bool withIcon, string iconName, Texture2D encyclopediaImage, Sprite popup = null)
    {
        creature.Register();
        PDAHandler.AddEncyclopediaEntry(creature.ClassID, encyclopediaPath, null, null, encyclopediaImage, popup);
        PDAHandler.AddCustomScannerEntry(creature.TechType, scanTime, false, creature.ClassID);

        if (withIcon)
        {
            var icon = IconUtil.GetIconFromBundle(creature.ClassID, iconName);
            if (icon != null) SpriteHandler.RegisterSprite(creature.TechType, icon);
        }
    }
}
