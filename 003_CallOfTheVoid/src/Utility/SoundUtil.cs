/*
 * Plays an FMOD asset from a temporary emitter added to a game object.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using System.Runtime;
using System;
using Nautilus.Handlers;
using Nautilus.Utility;

namespace CallOfTheVoid.Utility;

public static class SoundUtil
{
    /// <summary>
    /// After destroyDelay seconds only the emitter component is destroyed; onObject itself is left
    /// alone.
    /// </summary>
    public static void AddTemporaryFMODEmitter(GameObject onObject, FMODAsset asset, float destroyDelay)
    {
        FMOD_CustomEmitter emitter = onObject.AddComponent<FMOD_CustomEmitter>();
        emitter.SetAsset(asset);
        emitter.followParent = true;
        emitter.Play();
        UnityEngine.Object.Destroy(emitter, destroyDelay);
    }
}
