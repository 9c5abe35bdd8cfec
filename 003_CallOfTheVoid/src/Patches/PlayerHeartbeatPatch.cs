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
            // Child of the player so the heartbeat follows them; SilenceHeartbeatController
            // decides when it plays.
            GameObject hbEmitter = new GameObject("SilenceHeartbeat");
            FMOD_CustomLoopingEmitter fCLE = hbEmitter.AddComponent<FMOD_CustomLoopingEmitter>();
            fCLE.transform.parent = __instance.transform;

            fCLE.SetAsset(AudioUtils.GetFmodAsset("SilenceHeartbeat"));
            // No restart on replay keeps the loop continuous, and it cuts off immediately when
            // disabled.
            fCLE.restartOnPlay = false;
            fCLE.stopImmediatelyOnDisable = true;

            hbEmitter.AddComponent<SilenceHeartbeatController>().emitter = fCLE;
        }
        #endregion
    }
}
