/*
 * Bundles a cooked and a cured TechType into one value-type record.
 */
using HarmonyLib;
using Nautilus.Crafting;
using Nautilus.Handlers;
using UnityEngine;
using BepInEx;
using ECCLibrary.Data;
using ECCLibrary;
using Nautilus.Utility;
using Nautilus.Assets;

namespace CallOfTheVoid.CreatureUtil;

/// <summary>
/// Positional record struct, so both properties are settable and equality compares both fields.
/// </summary>
public record struct EdibleClones(TechType CookedClone, TechType CuredClone);
