/*
 * Defines a fish creature based on the game's Boomerang. The template reuses that TechType with
 * prey, pickup and edible data. ModifyPrefab replaces the color, specular and illumination
 * textures on every material with ones from the asset bundle.
 */
using System.Collections;
using ECCLibrary;
using ECCLibrary.Data;
using Nautilus.Assets;
using UnityEngine;

namespace CallOfTheVoid.Prefabs.Creatures
{
    public class Voidboomerang : CreatureAsset
    {
        #region[Declarations]

        public Voidboomerang(PrefabInfo prefabInfo) : base(prefabInfo)
        {
        }

        #endregion

        #region[Methods]

        protected override CreatureTemplate CreateTemplate()
        {
           var template = new CreatureTemplate(TechType.Boomerang, 100);

           CreatureTemplateUtils.SetPreyEssentials(template, 5,  new PickupableFishData(TechType.Boomerang, "model", "model_FP"), new EdibleData(4, 1));

           return template;
        }

        protected override IEnumerator ModifyPrefab(GameObject prefab, CreatureComponents components)
        {
            // Passing true includes renderers on inactive children.
            foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                // Renderer.materials returns instanced copies, so these changes affect this
                // prefab's renderers without touching shared materials.
                foreach (var material in renderer.materials)
                {
                    // The three textures are loaded from the bundle again for each material, keyed
                    // by the shader property names _MainTex, _SpecTex and _Illum.
                    material.SetTexture("_MainTex",
                        Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_Color"));

                    material.SetTexture("_SpecTex",
                        Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_spec"));

                    material.SetTexture("_Illum",
                        Plugin.AssetBundle.LoadAsset<Texture2D>("VoidBoomerang_illum"));
                }
            }

            yield break;
        }

        #endregion
    }
}
