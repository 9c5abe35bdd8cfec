/*
 * Adds dirt to the park's water for the contaminate_all_water effect. It first requires the game
 * instance, at least one WaterSurface in the scene and a ParkPrestige of at least 2. It then adds
 * a fixed 50 to each surface for which rbo() is false. Each surface is changed through reflection
 * on its non-public fields bctf, bcte and bctd and its method tgx, or through szn when any of
 * those lookups fails. The request fails when no surface was changed, and any exception is logged
 * and returned as a failure response.
 */
using System;
using BepInEx;
using CayplayAI;
using ConnectorLib.JSON;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// The attribute string is the effect code that this class answers to.
    /// </summary>
    [Effect("contaminate_all_water")]
    public class ContaminateAllWaterEffect : Effect
    {
        public ContaminateAllWaterEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // dhp() is called again below to read ParkPrestige, so this null check keeps that
                // later access from throwing.
                if (GameManager.dhp() == null)
                {
                    return EffectResponse.Failure(request.ID, "Game not ready.");
                }

                // FindObjectsOfType returns only active objects, so surfaces on disabled objects
                // are neither counted nor changed.
                var waterSurfaces = UnityEngine.Object.FindObjectsOfType<WaterSurface>();
                if (waterSurfaces == null || waterSurfaces.Length == 0)
                {
                    return EffectResponse.Failure(request.ID, "No water surfaces found.");
                }

                var contaminatedCount = 0;
                var contaminationAmount = 50.0f; // Dirtiness added to each water surface
                
                // Check if park has at least 2 stars before contaminating water
                if (GameManager.dhp().ParkPrestige.Value < 2.0f)
                {
                    return EffectResponse.Failure(request.ID, "Park must have at least 2 stars to pee in the pool.");
                }
                
                foreach (var waterSurface in waterSurfaces)
                {
                    if (waterSurface != null)
                    {
                        // Skip if this water surface is already contaminated
                        if (waterSurface.rbo())
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Skipping water surface {waterSurface.name} - already contaminated");
                            // Skipped surfaces do not add to contaminatedCount, so a park where
                            // every surface is skipped ends in the failure below.
                            continue;
                        }

                        // GetType() gives the runtime type, and private fields declared only on a
                        // base type are not found through it, so such a type drops to the szn
                        // path.
                        var dirtinessField = waterSurface.GetType().GetField("bctf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        var currentDirtinessField = waterSurface.GetType().GetField("bcte", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        var maxDirtinessField = waterSurface.GetType().GetField("bctd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        var updateDirtinessMethod = waterSurface.GetType().GetMethod("tgx", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        
                        if (dirtinessField != null && currentDirtinessField != null && 
                            maxDirtinessField != null && updateDirtinessMethod != null)
                        {
                      
                            // The casts expect bctf and bctd to hold floats; any other type
                            // throws, and the catch then fails the whole request while surfaces
                            // changed earlier stay changed.
                            var currentValue = (float)dirtinessField.GetValue(waterSurface);
                            var maxValue = (float)maxDirtinessField.GetValue(waterSurface);
                            // Example: a value of 30 with a cap of 100 becomes 80, while 70
                            // becomes 100 because the clamp cuts off the extra 20.
                            var newValue = UnityEngine.Mathf.Clamp(currentValue + contaminationAmount, 0f, maxValue);
                            

                            // Both fields get the same clamped value before tgx runs.
                            dirtinessField.SetValue(waterSurface, newValue);
                            currentDirtinessField.SetValue(waterSurface, newValue);
                            

                            // Invoking with null arguments fits only a parameterless method; a
                            // parameter mismatch throws and is caught below.
                            updateDirtinessMethod.Invoke(waterSurface, null);
                            
                            CrowdControlMod.Instance.Logger.LogInfo($"Directly contaminated water surface {waterSurface.name}: {currentValue} -> {newValue} (max: {maxValue})");
                        }
                        else
                        {
                            // On this path the 50 is passed without the clamp above, and the
                            // surface still counts as changed.
                            waterSurface.szn(contaminationAmount);
                            CrowdControlMod.Instance.Logger.LogWarning($"Reflection failed for {waterSurface.name}, used fallback method");
                        }
                        
                        contaminatedCount++;
                    }
                }

                // Every non-null surface that is not skipped increments the count, so zero means
                // each one was skipped or null.
                if (contaminatedCount == 0)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("No pools could be contaminated - all pools are already dirty");
                    return EffectResponse.Failure(request.ID, "All pools are already contaminated.");
                }
                
                CrowdControlMod.Instance.Logger.LogInfo($"Contaminated {contaminatedCount} water surfaces with {contaminationAmount} dirtiness each");

                // The notification gets the count and the fixed 50, not the clamped amounts, so it
                // can show more than a surface near its cap received.
                NotificationHelper.ShowWaterContaminated(request, contaminatedCount, contaminationAmount);

                return EffectResponse.Success(request.ID);

            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.LogError($"Error contaminating water: {e}");
                return EffectResponse.Failure(request.ID, "Failed to contaminate water.");
            }
        }
    }
}
