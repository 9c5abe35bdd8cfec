// Stand-in for Nautilus's utilities: asset bundles beside a plug-in, FMOD sound assets, the game's
// shaders put on a prefab's materials, and the basic components every world entity has.
using System.IO;
using System.Reflection;
using Nautilus.Utility.MaterialModifiers;
using UnityEngine;

namespace Nautilus.Utility
{
    public static class AssetBundleLoadingUtils
    {
        /// <summary>Loads the bundle of that name from the Assets folder beside the plug-in's DLL.</summary>
        public static AssetBundle LoadFromAssetsFolder(Assembly modAssembly, string assetsFileName) =>
            AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(modAssembly.Location), "Assets", assetsFileName));
    }

    public static class AudioUtils
    {
        /// <summary>A sound asset for an FMOD event path or a sound registered under that ID.</summary>
        public static FMODAsset GetFmodAsset(string path, string id = null)
        {
            var asset = ScriptableObject.CreateInstance<FMODAsset>();
            asset.path = path;
            asset.id = id ?? path;
            asset.name = path;
            return asset;
        }
    }

    public static class PrefabUtils
    {
        public static void AddBasicComponents(GameObject prefab, string classId, TechType techType, LargeWorldEntity.CellLevel cellLevel)
        {
            prefab.EnsureComponent<PrefabIdentifier>().ClassId = classId;
            prefab.EnsureComponent<TechTag>().type = techType;
            prefab.EnsureComponent<LargeWorldEntity>().cellLevel = cellLevel;
        }
    }

    public static class MaterialUtils
    {
        public enum MaterialType { Opaque, Cutout, Transparent }

        /// <summary>Puts the game's shader on every material of the object, then runs the modifiers on each.</summary>
        public static void ApplySNShaders(GameObject prefab, float shininess = 4f, float specularIntensity = 1f, float glowStrength = 1f, params MaterialModifier[] modifiers)
        {
            var shader = Shader.Find("MarmosetUBER");
            foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    var material = renderer.materials[i];
                    material.shader = shader;
                    material.SetFloat("_Shininess", shininess);
                    material.SetFloat("_SpecInt", specularIntensity);
                    material.SetFloat("_GlowStrength", glowStrength);
                    material.EnableKeyword("MARMO_SPECMAP");
                    var type = material.IsKeywordEnabled("WBOIT") ? MaterialType.Transparent : MaterialType.Opaque;
                    foreach (var modifier in modifiers) modifier.EditMaterial(material, renderer, i, type);
                }
            }
        }

        public static void SetMaterialTransparent(this Material material, bool transparent)
        {
            if (transparent)
            {
                material.EnableKeyword("_ZWRITE_ON");
                material.EnableKeyword("WBOIT");
                material.SetInt("_ZWrite", 0);
            }
            else
            {
                material.DisableKeyword("_ZWRITE_ON");
                material.DisableKeyword("WBOIT");
                material.SetInt("_ZWrite", 1);
            }
        }
    }
}

namespace Nautilus.Utility.MaterialModifiers
{
    public abstract class MaterialModifier
    {
        public abstract void EditMaterial(Material material, Renderer renderer, int materialIndex, MaterialUtils.MaterialType materialType);
    }
}
