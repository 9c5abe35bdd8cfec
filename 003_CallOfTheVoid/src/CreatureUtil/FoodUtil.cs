using CallOfTheVoid.Utility;
using Nautilus.Assets;
using Nautilus.Assets.PrefabTemplates;
using Nautilus.Crafting;
using Nautilus.Handlers;
using UnityEngine;

namespace CallOfTheVoid.CreatureUtil;

public static class FoodUtil
{
    /// <summary>
    /// Registers a cooked and a cured item of a creature as clones of the vanilla foods in clones:
    /// the cooked one is made from the raw creature and the cured one from the cooked one. Their names
    /// come from the Localization folder under their class IDs. The cured one keeps without decaying.
    /// </summary>
    public static void RegisterEdibleCreatures(TechType rawTechType, EdibleClones clones, string cookedClassId, string cookedIconName, string curedClassId, string curedIconName,
        float foodValue, float waterValue, float decayRate, bool decomposes, Texture2D mainTexture, Texture2D specTexture, Texture2D illumTexture)
    {
        var cooked = RegisterEdible(cookedClassId, cookedIconName, clones.CookedClone, foodValue, waterValue, decayRate, decomposes,
            mainTexture, specTexture, illumTexture, new RecipeData(new Ingredient(rawTechType, 1)));
        RegisterEdible(curedClassId, curedIconName, clones.CuredClone, foodValue, waterValue, 0f, false,
            mainTexture, specTexture, illumTexture, new RecipeData(new Ingredient(cooked, 1)));
    }

    private static TechType RegisterEdible(string classId, string iconName, TechType cloneOf, float foodValue, float waterValue, float decayRate, bool decomposes,
        Texture2D mainTexture, Texture2D specTexture, Texture2D illumTexture, RecipeData recipe)
    {
        var info = PrefabInfo.WithTechType(classId);
        var prefab = new CustomPrefab(info);
        prefab.SetGameObject(new CloneTemplate(info, cloneOf)
        {
            ModifyPrefab = go =>
            {
                var eatable = go.EnsureComponent<Eatable>();
                eatable.foodValue = foodValue;
                eatable.waterValue = waterValue;
                eatable.decomposes = decomposes;
                eatable.kDecayRate = decayRate;

                foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (var material in renderer.materials)
                    {
                        material.SetTexture("_MainTex", mainTexture);
                        material.SetTexture("_SpecTex", specTexture);
                        material.SetTexture("_Illum", illumTexture);
                    }
                }
            }
        });

        var icon = IconUtil.GetIconFromBundle(classId, iconName);
        if (icon != null) SpriteHandler.RegisterSprite(info.TechType, icon);
        CraftDataHandler.SetRecipeData(info.TechType, recipe);
        prefab.Register();
        return info.TechType;
    }
}
