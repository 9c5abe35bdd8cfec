/*
 * When the player starts, creates a child object with a looping FMOD emitter for the
 * SilenceHeartbeat asset. The emitter is configured not to restart on play and to stop at once
 * when disabled, then handed to a SilenceHeartbeatController.
 */
using CallOfTheVoid.Mono.Creatures.Silence;
using HarmonyLib;
using UnityEngine;
using Nautilus.Utility;
using FMODUnity;
using FMOD.Studio;

namespace CallOfTheVoid.Patches
{
    
    [HarmonyPatch(typeof(Player))]
    [HarmonyPatch("Start")]
    public static class PlayerHeartbeatPatch
    {
        #region[Methods]
        public static void Postfix(Player __instance)
        {
            GameObject heartbeatObject = new GameObject("SilenceHeartbeat");
            FMOD_CustomLoopingEmitter emitter = heartbeatObject.AddComponent<FMOD_CustomLoopingEmitter>();
            // Parenting to the player keeps the sound positioned on the player.
            emitter.transform.parent = __instance.transform;

            emitter.SetAsset(AudioUtils.GetFmodAsset("SilenceHeartbeat"));
            emitter.restartOnPlay = false;
            emitter.stopImmediatelyOnDisable = true;

            heartbeatObject.AddComponent<SilenceHeartbeatController>().emitter = emitter;
        }
        #endregion
    }
}
