using Nautilus.Utility;
using Nautilus.Utility.MaterialModifiers;
using UnityEngine;

namespace CallOfTheVoid.MaterialModifiers;

/// <summary>
/// Keeps the Silence's materials opaque with a faint rim, the look SilenceMaterialManager fades from
/// and back to.
/// </summary>
public class SilenceMaterialModifier : MaterialModifier
{
    public override void EditMaterial(Material material, Renderer renderer, int materialIndex, MaterialUtils.MaterialType materialType)
    {
        material.SetMaterialTransparent(false);
        material.SetFloat("_Fresnel", 0.3f);
        material.SetColor("_SpecColor", new Color(0.6f, 0.5f, 0.8f));
    }
}
