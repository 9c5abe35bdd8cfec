/*
 * Fades a creature between opaque and nearly invisible by rewriting its materials. At Awake it
 * records every material on every child renderer, with its default colour, specular settings and
 * whether it lacks the WBOIT keyword. Each frame it moves the current transparency toward the
 * target. It disables all renderers when fully transparent or far from the camera. When the value
 * changed, it rescales alpha and bends the specular settings toward glow values that peak halfway
 * through the fade. Opaque materials are switched into transparent mode once and switched back
 * when transparency reaches zero.
 */
using System.Collections.Generic;
using CallOfTheVoid.CreatureUtil;
using CallOfTheVoid.Utility;
using ECCLibrary;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Nautilus.Utility;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceMaterialManager : MonoBehaviour
    {
        /// <summary>
        /// Targets for specular intensity, fresnel and specular colour, reached at the midpoint of
        /// a fade.
        /// </summary>
        private static float _invisibleSpecInt = 200;
        private static float _invisibleFresnel = 0.8f;
        private static Color _invisibleSpecColor = new Color(1, 4, 2);

        private static readonly int SpecInt = Shader.PropertyToID("_SpecInt");
        private static readonly int Fresnel = Shader.PropertyToID("_Fresnel");
        private static readonly int EmissionLmNight = Shader.PropertyToID("_EmissionLMNight");

        /// <summary>
        /// Transparency change per second: at 1.6 a full fade takes 0.625 seconds.
        /// </summary>
        public float transitionSpeed = 1.6f;

        /// <summary>
        /// Starts different from the current value, so the first Update writes every material.
        /// </summary>
        private float _lastTransparencyPercent = 0;
        /// <summary>
        /// Starts fully transparent, so the body fades in unless SetTransparencyInstantly is used.
        /// </summary>
        private float _currentTransparencyPercent = 1;
        private float _targetTransparencyPercent = 1;

        private Renderer[] _renderers;

        private List<ManagedMaterial> _materialSlots;

        public bool IsHidden { get; private set; }

        public void SetTransparency(float transparency)
        {
            _targetTransparencyPercent = Mathf.Clamp01(transparency);
        }

        public void SetTransparencyInstantly(float transparency)
        {
            // Setting both values skips the fade entirely.
            _currentTransparencyPercent = Mathf.Clamp01(transparency);
            _targetTransparencyPercent = Mathf.Clamp01(transparency);
        }
        
        private void Awake()
        {
            _materialSlots = new List<ManagedMaterial>();
            // Includes inactive children; reading renderer.materials gives each renderer its own
            // material copies, which OnDestroy destroys.
            _renderers = base.gameObject.GetComponentsInChildren<Renderer>(true);
            
            foreach (Renderer renderer in _renderers)
            {
                foreach (Material material in renderer.materials)
                {
                    _materialSlots.Add(new ManagedMaterial(
                        material, 
                        !material.IsKeywordEnabled("WBOIT"),
                        material.color,
                        material.GetColor(ShaderPropertyID._SpecColor),
                        material.GetFloat(SpecInt),
                        material.GetFloat(Fresnel)));
                }
            }
        }

        private void UpdateBodyTransparency()
        {
            // Hidden when fully transparent or when the camera is over 500 units away (500 squared
            // is 250000); this runs every frame, so hiding by distance still updates while
            // transparency is steady.
            IsHidden = Mathf.Approximately(_currentTransparencyPercent, 1.0f) || Vector3.SqrMagnitude(MainCamera.camera.transform.position - transform.position) > 250000;
        
            // Called every frame to evaluate hidden state
            foreach (Renderer renderer in _renderers)
            {
                renderer.enabled = !IsHidden;
            }
        
            // An exact comparison is enough, since MoveTowards stops exactly on the target.
            if (_currentTransparencyPercent == _lastTransparencyPercent)
            {
                return;
            }
        
            foreach (ManagedMaterial materialSlot in _materialSlots)
            {
                SetMaterialTransparencyPercent(materialSlot, _currentTransparencyPercent);
            }
        
            _lastTransparencyPercent = _currentTransparencyPercent;
        }
        
        private static void SetMaterialTransparencyPercent(ManagedMaterial materialSlot, float transparencyPercent)
        {
            // Alpha scales the default alpha: at 0.979 transparency only 2.1% of it remains.
            float alpha = materialSlot.DefaultColor.a * (1 - transparencyPercent);
            Color color = new Color(materialSlot.DefaultColor.r, materialSlot.DefaultColor.g, materialSlot.DefaultColor.b, alpha);
            materialSlot.Material.color = color;
        
            // PingPong of twice the transparency rises to 1 at 0.5 and falls back: 0.25 gives 0.5
            // and 0.979 gives 0.042, so the glow is strongest mid-fade and almost gone when nearly
            // invisible.
            float pingPong = Mathf.PingPong(transparencyPercent * 2, 1);
            materialSlot.Material.SetColor(ShaderPropertyID._SpecColor, Color.Lerp(materialSlot.DefaultSpecColor, _invisibleSpecColor, pingPong));
            materialSlot.Material.SetFloat(SpecInt, Mathf.Lerp(materialSlot.DefaultSpecInt, _invisibleSpecInt, pingPong));
            materialSlot.Material.SetFloat(Fresnel, Mathf.Lerp(materialSlot.DefaultFresnel, _invisibleFresnel, pingPong));
        
            // Materials that were not opaque only need the colour and specular updates above.
            if (!materialSlot.Opaque)
            {
                return;
            }
        
            // Reverting to opaque runs on every write that lands on zero, while the switch to
            // transparent mode runs once, guarded by CurrentState.
            if (Mathf.Approximately(transparencyPercent, 0))
            {
                materialSlot.Material.SetMaterialTransparent(false);
                materialSlot.Material.SetFloat(ShaderPropertyID._EmissionLM, 0);
                materialSlot.Material.SetFloat(EmissionLmNight, 0);
                materialSlot.CurrentState = TransparencyState.Default;
            } else if (materialSlot.CurrentState != TransparencyState.Transparent)
            {
                materialSlot.Material.SetMaterialTransparent(true);
                // ZWrite stays on while transparent, and a small emission of 0.05 is added.
                materialSlot.Material.SetInt(ShaderPropertyID._ZWrite, 1);
                materialSlot.Material.SetFloat(ShaderPropertyID._EmissionLM, 0.05f);
                materialSlot.Material.SetFloat(EmissionLmNight, 0.05f);
                materialSlot.CurrentState = TransparencyState.Transparent;
            }
        }

        private void Update()
        {
            // Easing runs before the body update, so the hidden test and the material writes use
            // this frame's value.
            _currentTransparencyPercent = Mathf.MoveTowards(_currentTransparencyPercent, _targetTransparencyPercent, Time.deltaTime * transitionSpeed);
            UpdateBodyTransparency();
        }

        private void OnDestroy()
        {
            foreach (ManagedMaterial materialSlot in _materialSlots)
            {
                Destroy(materialSlot.Material);
            }
        }
        
        private enum TransparencyState
        {
            Default,
            Transparent,
        }
        
        private class ManagedMaterial
        {
            public Material Material { get; }
            public bool Opaque { get; }
            public Color DefaultColor { get; }
            public Color DefaultSpecColor { get; }
            public float DefaultSpecInt { get; }
            public float DefaultFresnel { get; }
            public TransparencyState CurrentState { get; set; }

            public ManagedMaterial(Material material, bool opaque, Color defaultColor, Color defaultSpecColor, float defaultSpecInt, float defaultFresnel)
            {
                Material = material;
                Opaque = opaque;
                DefaultColor = defaultColor;
                DefaultSpecColor = defaultSpecColor;
                DefaultSpecInt = defaultSpecInt;
                DefaultFresnel = defaultFresnel;
                CurrentState = TransparencyState.Default;
            }
        }
    }
}
