/*
 * After each CyclopsDecoy starts, attaches a constant noise emitter with volume 0.9 that reaches
 * 300 units. It also gives the decoy health through a LiveMixin. The LiveMixinData is created once
 * and cached in a static field, so every decoy shares the same settings of 600 maximum health and
 * destroy on death.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;
using UnityEngine;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(CyclopsDecoy), "Start")]
    public static class CreatureDecoyNoiseEmitterPatch
    {
        #region[Declarations]

        private static LiveMixinData _cyclopsDecoyLiveMixinData;

        private static LiveMixinData GetLiveMixinData()
        {
            // Created lazily; every later decoy reuses the same ScriptableObject.
            if (_cyclopsDecoyLiveMixinData != null) return _cyclopsDecoyLiveMixinData;
           
            _cyclopsDecoyLiveMixinData = ScriptableObject.CreateInstance<LiveMixinData>();

            _cyclopsDecoyLiveMixinData.destroyOnDeath = true;
            _cyclopsDecoyLiveMixinData.maxHealth = 600;

            return _cyclopsDecoyLiveMixinData;
        }

        #endregion

        #region[Methods]

        public static void Postfix(CyclopsDecoy __instance)
        {
            var emitter = __instance.gameObject.AddComponent<NoiseEmitter>();
            emitter.maxVolume = 0.9f;
            emitter.mode = NoiseEmitter.Mode.StaticEmitter;
            emitter.maxDistance = 300;

            var health = __instance.gameObject.EnsureComponent<LiveMixin>();
            health.data = GetLiveMixinData();
            // Reads the cached field directly, which is safe only because GetLiveMixinData on the
            // line above has set it.
            health.health = _cyclopsDecoyLiveMixinData.maxHealth;
        }

        #endregion
    }
}
