/*
 * Runs the hire, fire and staff-capacity effects on the host. Start checks the host role and the
 * StaffManager, then switches on the lower-cased request code. Hire codes go through
 * CreateNewStaff. Fire codes pick a staff AIBrain at random and pass it to FireStaffMember.
 * increase_staff_capacity calls evf and reports the capacity before and after the call. After a
 * hire, the viewer name taken from the request is written to the new staff member's nameplate.
 * CreateNewStaff records in m_staffHired whether the game accepted the hire, and Start reads that
 * field right after the call to tell a failed hire from one whose staff object was not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using CayplayAI;
using ConnectorLib.JSON;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class handles every staff effect code; a code listed here but not matched in the switch
    /// in Start falls through to the "Invalid action" failure.
    /// </summary>
    [Effect("hire_cleaner", "hire_maintenance", "hire_ticket_agent", "hire_builder", "hire_healer", "hire_jack_of_all_trades", "hire_vendor", "hire_restocker", "hire_paramedic", "hire_random", "fire_worker", "fire_cleaner", "fire_maintenance", "fire_ticket_agent", "fire_builder", "fire_healer", "fire_jack_of_all_trades", "fire_vendor", "fire_restocker", "fire_paramedic", "increase_staff_capacity")]
    public class StaffHiringEffects : Effect
    {
        public StaffHiringEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>Whether the last CreateNewStaff call hired someone, found or not.</summary>
        private bool m_staffHired;

        /// <summary>
        /// Each fire or capacity case either returns a failure early or breaks to a plain success,
        /// while each hire case breaks and has its outcome decided after the switch from
        /// newStaffMember and m_staffHired.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // The check uses Unity's object-to-bool conversion, so a missing or destroyed manager
            // fails here too, before any game state is read.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");

            try
            {
                // Get viewer/user name from request
                string viewerName = NotificationHelper.GetViewerName(request);
                
                // Make sure the StaffManager is available
                if (GameManager.dhp()?.StaffManager == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: StaffManager missing.");
                    return EffectResponse.Failure(request.ID, "Staff manager not available.");
                }

                // ToLowerInvariant lets codes match in any case; a null code throws here and ends
                // in the catch's generic failure.
                string action = request.code.ToLowerInvariant();
                
                // Track the new staff member for nameplate update (for hire actions)
                AIBrain newStaffMember = null;
                
                // Hire cases only log and notify when a brain was found, and fire cases return
                // early when nothing could be picked or fired.
                switch (action)
                {
                    // ------------------ HIRING ------------------
                    case "hire_cleaner":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Cleaner);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new cleaner: {newStaffMember.StaffInfo.Value.Name}");
                            // The notification shows only when the brain is found, so a hire whose
                            // brain appears later returns success below without showing it.
                            NotificationHelper.ShowStaffHired(request, "Cleaner");
                        }
                        break;
                    }
                    case "hire_maintenance":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Maintenance);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new maintenance worker: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Maintenance Worker");
                        }
                        break;
                    }

                    case "hire_ticket_agent":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.TicketAgent);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new ticket agent: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Ticket Agent");
                        }
                        break;
                    }

                    case "hire_healer":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Healer);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new healer: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Healer");
                        }
                        break;
                    }

                    case "hire_builder":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Builder);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new builder: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Builder");
                        }
                        break;
                    }

                    case "hire_jack_of_all_trades":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.JackOfAllTrades);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new jack of all trades: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Jack Of All Trades");
                        }
                        break;
                    }

                    case "hire_vendor":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Vendor);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new vendor: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Vendor");
                        }
                        break;
                    }

                    case "hire_restocker":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Restocker);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new restocker: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Restocker");
                        }
                        break;
                    }

                    case "hire_paramedic":
                    {
                        newStaffMember = CreateNewStaff(EStaffJobType.Paramedic);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired new paramedic: {newStaffMember.StaffInfo.Value.Name}");
                            NotificationHelper.ShowStaffHired(request, "Paramedic");
                        }
                        break;
                    }

                    case "hire_random":
                    {
                        // Security is in this list but has no hire code of its own, and Builder
                        // and JackOfAllTrades are not in the list.
                        var availableJobTypes = new[] {
                            EStaffJobType.Cleaner, EStaffJobType.Maintenance, EStaffJobType.TicketAgent,
                            EStaffJobType.Healer, EStaffJobType.Vendor, EStaffJobType.Restocker, EStaffJobType.Security,
                            EStaffJobType.Paramedic
                        };
                        
                        // Random.Range with int arguments excludes the upper bound, so with 8
                        // entries the index runs from 0 to 7 and each job has a one-in-eight
                        // chance.
                        var randomJobType = availableJobTypes[UnityEngine.Random.Range(0, availableJobTypes.Length)];
                        newStaffMember = CreateNewStaff(randomJobType);
                        if (newStaffMember != null)
                        {
                            CrowdControlMod.Instance.Logger.LogInfo($"Hired random {randomJobType} worker: {newStaffMember.StaffInfo.Value.Name}");
                            // The label uses the enum name, for example Random Healer Worker.
                            NotificationHelper.ShowStaffHired(request, $"Random {randomJobType} Worker");
                        }
                        break;
                    }
                
                // ------------------ FIRING ------------------
                case "fire_worker":
                {
                    // The pick comes from every brain enm() returns, whatever its job.
                    var staffToFire = GetRandomStaffMember();
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No staff members to fire.");
                    }

                    // A false from FireStaffMember means nobody was fired; a fire that leaves the
                    // staff count unchanged still succeeds.
                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_cleaner":
                {
                    // The job-specific fire cases differ only in job type and message; the brain
                    // picked here may not be the one fired, because FireStaffMember can fall back
                    // to another record of the same job.
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Cleaner);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No cleaning staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_maintenance":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Maintenance);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No maintenance staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_ticket_agent":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.TicketAgent);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No ticket agent staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_healer":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Healer);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No healer staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_builder":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Builder);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No builder staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_jack_of_all_trades":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.JackOfAllTrades);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No jack of all trades staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_vendor":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Vendor);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No vendor staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_restocker":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Restocker);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No restocker staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }

                case "fire_paramedic":
                {
                    var staffToFire = GetRandomStaffMemberOfJob(EStaffJobType.Paramedic);
                    if (staffToFire == null)
                    {
                        return EffectResponse.Failure(request.ID, "No paramedic staff members to fire.");
                    }

                    if (!FireStaffMember(staffToFire)) return EffectResponse.Failure(request.ID, "Unable to fire staff member.");
                    break;
                }
                
                // ------------------ CAPACITY ------------------
                case "increase_staff_capacity":
                {
                    // The capacity is read before and after evf() to give the numbers for the log
                    // and the notification, for example 10 and 12 if evf raised it by 2; equal
                    // numbers still count as success.
                    var staffManager = GameManager.dhp()?.StaffManager;
                    if (staffManager == null)
                    {
                        return EffectResponse.Failure(request.ID, "Staff manager not available.");
                    }

                    var oldCapacity = staffManager.CurrentMaxStaffCapacity;
                    staffManager.evf();
                    var newCapacity = staffManager.CurrentMaxStaffCapacity;

                    CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Increased staff capacity from {oldCapacity} to {newCapacity}");
                    NotificationHelper.ShowStaffCapacityIncreased(request, oldCapacity, newCapacity);
                    break;
                }
                

                default:
                    // This is reached by any code not matched above.
                    return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }
                
                // Update nameplate for hire actions
                if (action.StartsWith("hire_"))
                {
                    // Only update if we found a staff member
                    if (newStaffMember != null)
                    {
                        // Update nameplate immediately
                        newStaffMember.Nameplate.text = viewerName;
                        CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Set nameplate to '{viewerName}' for found staff");
                        // This branch is the only place the viewer name is written; no other code
                        // in this class sets a nameplate.
                        return EffectResponse.Success(request.ID);
                    }
                    else
                    {
                        // Staff member not found - check if at capacity
                        // Defaults of 1 for max and 0 for count keep a missing StaffManager out of
                        // the capacity failure.
                        int maxCapacity = GameManager.dhp().StaffManager?.CurrentMaxStaffCapacity ?? 1;
                        int currentStaffCount = GameManager.dhp().StaffManager?.CurrentStaffCount ?? 0;
                        
                        // CreateNewStaff also returns null when generation or the hire call fails,
                        // so only a hire that went through counts as one whose object has not
                        // appeared yet.
                        if (!m_staffHired && currentStaffCount >= maxCapacity)
                        {
                            // Example: with 8 of 8 staff and no accepted hire, this capacity
                            // failure is returned; with 5 of 8, the generic failure below is
                            // returned instead.
                            return EffectResponse.Failure(request.ID, $"Cannot hire - at max capacity (StaffManager: {currentStaffCount}/{maxCapacity})");
                        }
                        else if (!m_staffHired)
                        {
                            // The game rejected the hire or it never got that far, for example
                            // because of a missing AIBrainSO, missing generation settings or an
                            // exception before evo.
                            return EffectResponse.Failure(request.ID, "Unable to hire staff.");
                        }
                        else
                        {
                            // Staff might be created by network system later
                            CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Staff will be created by network system, name will be set when staff appears");
                            // The hire went through, but no brain was new among those enm()
                            // returned right after it, or an exception came after evo.
                            return EffectResponse.Success(request.ID);
                        }
                    }
                }
                else
                {
                    return EffectResponse.Success(request.ID);
                }

            }
            catch (Exception e)
            {
                // The helpers catch their own exceptions, so this catch sees those raised in Start
                // itself, such as a null code or a null Nameplate.
                CrowdControlMod.Instance.Logger.LogError(string.Format("Crowd Control Error: {0}", e));
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Returns the new AIBrain when it can be told apart from the staff present before the
        /// hire, and null otherwise; m_staffHired tells which null results came after an accepted
        /// hire.
        /// </summary>
        private AIBrain CreateNewStaff(EStaffJobType jobType)
        {
            // Resetting first means a return before the hire call leaves false rather than the
            // value from the previous request.
            m_staffHired = false;
            try
            {
                // Check if we can hire more staff using StaffManager's capacity check
                var staffManager = GameManager.dhp()?.StaffManager;
                if (staffManager == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: StaffManager missing.");
                    return null;
                }

                // Check capacity using StaffManager (more reliable than AINetManager.AIBrains.Count)
                var netMgr = GameManager.dhp().AINetManager;
                // currentCount only feeds the log line; the capacity decision uses StaffManager's
                // own counts.
                int currentCount = netMgr?.AIBrains?.Count() ?? 0;
                int maxCapacity = staffManager.CurrentMaxStaffCapacity;
                int currentStaffCount = staffManager.CurrentStaffCount;
                
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Capacity check - AINetManager staff: {currentCount}, StaffManager count: {currentStaffCount}, Max capacity: {maxCapacity}");
                
                // Example: 8 staff with a cap of 8 stops here before any data is generated, while
                // 7 of 8 goes on.
                if (currentStaffCount >= maxCapacity)
                {
                    CrowdControlMod.Instance.Logger.LogWarning($"StaffHiringEffects: Cannot hire - at max capacity (StaffManager: {currentStaffCount}, max: {maxCapacity})");
                    return null;
                }

                // AINetManager is checked after the capacity test, so with a full roster its
                // absence is never reported.
                if (GameManager.dhp()?.AINetManager == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: AINetManager missing.");
                    return null;
                }
                
                // Generate staff data first
                var settings = GameSettings.egb();
                if (settings?.StaffGenerationSettings == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: StaffGenerationSettings missing.");
                    return null;
                }

                // Check if AIBrainSO exists for this job type before trying to generate
                if (settings.StaffGenerationSettings.ejd(jobType) == null)
                {
                    CrowdControlMod.Instance.Logger.LogError($"StaffHiringEffects: No AIBrainSO found for job type {jobType}");
                    return null;
                }

                // Staff already in the park before the hire, so none of them is taken for the new one
                var staffBeforeHire = GameManager.dhp().AINetManager.enm()?.ToList() ?? new List<AIBrain>();

                // Generate staff using the game's algorithm - no preset stats
                var generatedStaffData = settings.StaffGenerationSettings.eje(jobType, null, true);
                
                // generatedStaffData is not null-checked, so a null result throws here and is
                // caught below with m_staffHired still false.
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Generated staff data for {jobType} - Name: {generatedStaffData.Name}");
                
                // Use the game's own hiring method
                var success = staffManager.evo(generatedStaffData, true);
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Called bbsj() to hire staff - Success: {success}");
                
                // A false from evo leaves m_staffHired false, so Start reports a failure rather
                // than a pending hire.
                if (!success)
                {
                    CrowdControlMod.Instance.Logger.LogError("StaffHiringEffects: Failed to hire staff via bbsj()");
                    return null;
                }
                // This is set only after evo accepts the hire, so every later return, including
                // the catch below, counts as a hire that went through.
                m_staffHired = true;
                
                // Prefer to find the staff member by job type - this is most reliable
                AIBrain newStaffBrain = null;
                
                // Try to find newly created staff by job type (most reliable)
                var allBrainsAfterHire = GameManager.dhp().AINetManager.enm()?.Except(staffBeforeHire).ToList();
                // Except uses the default equality comparer, so only brains missing from the
                // pre-hire snapshot remain; if the new brain has not spawned yet, the list is
                // empty and null is returned.
                if (allBrainsAfterHire != null && allBrainsAfterHire.Count > 0)
                {
                    // Find staff members of the same job type - newly created staff should be here
                    // Sort by NetworkObjectId to get the highest (most recent)
                    var staffOfSameType = allBrainsAfterHire
                        .Where(s => s.StaffInfo.Value.JobType == jobType)
                        .OrderByDescending(s => s.NetworkObjectId)
                        .FirstOrDefault();
                    
                    // Example: the snapshot holds brains 10 to 14, and brains 15 (Cleaner) and 16
                    // (Vendor) are new. Hiring a Cleaner picks 15. Hiring a Healer finds no match,
                    // and the fallback picks 16 as the highest NetworkObjectId.
                    if (staffOfSameType != null)
                    {
                        newStaffBrain = staffOfSameType;
                        CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Found newly created {jobType} staff member by job type matching");
                    }
                    else
                    {
                        // Fallback: get the most recently added staff member overall
                        var mostRecentStaff = allBrainsAfterHire
                            .OrderByDescending(s => s.NetworkObjectId)
                            .FirstOrDefault();
                        
                        if (mostRecentStaff != null)
                        {
                            newStaffBrain = mostRecentStaff;
                            CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Found newly created staff member (most recent overall) - JobType: {mostRecentStaff.StaffInfo.Value.JobType}");
                        }
                    }
                }
                
                if (newStaffBrain != null)
                {
                    CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Successfully hired {jobType} staff member and found them");
                }
                else
                {
                    CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Successfully hired {jobType} staff member (will appear after network sync)");
                }
                
                return newStaffBrain; // Return the found staff brain, or null if none was found
            }
            catch (Exception e)
            {
                // An exception after evo leaves m_staffHired true, so Start treats this null as a
                // hire still to appear and returns success.
                CrowdControlMod.Instance.Logger.LogError(string.Format("StaffHiringEffects: Error creating staff member: {0}", e));
                return null;
            }
        }

        /// <summary>
        /// Picks uniformly from the brains enm() returns, whatever their job, and returns null when
        /// there are none or on an exception.
        /// </summary>
        private AIBrain GetRandomStaffMember()
        {
            try
            {
                // enm() is called here and again below, so the null check and the list come from
                // two separate calls.
                if (GameManager.dhp()?.AINetManager?.enm() == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: AINetManager.baql is null");
                    return null;
                }

                var allStaff = GameManager.dhp().AINetManager.enm().ToList();
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Found {allStaff.Count} total staff members");
                
                if (allStaff.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: No staff members found in AIBrains collection");
                    return null;
                }

                // The upper bound is excluded: with 5 brains the index runs from 0 to 4.
                var selectedStaff = allStaff[UnityEngine.Random.Range(0, allStaff.Count)];
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Selected random staff member: '{selectedStaff.StaffInfo.Value.Name}' ({selectedStaff.StaffInfo.Value.JobType})");
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: AIBrain details - Name: '{selectedStaff.StaffInfo.Value.Name}', JobType: {selectedStaff.StaffInfo.Value.JobType}, Sex: {selectedStaff.StaffInfo.Value.Sex}");
                return selectedStaff;
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.LogError(string.Format("StaffHiringEffects: Error getting random staff member: {0}", e));
                return null;
            }
        }

        private AIBrain GetRandomStaffMemberOfJob(EStaffJobType jobType)
        {
            try
            {
                if (GameManager.dhp()?.AINetManager?.enm() == null)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: AINetManager.baql is null");
                    return null;
                }

                var allStaff = GameManager.dhp().AINetManager.enm().ToList();
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Found {allStaff.Count} total staff members");
                
                if (allStaff.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.LogWarning("StaffHiringEffects: No staff members found in baql collection");
                    return null;
                }

                // Filters on StaffInfo job type, and the pick is uniform among the matches, for
                // example a one-in-three chance each with 3 cleaners.
                var staffOfType = allStaff.Where(s => s.StaffInfo.Value.JobType == jobType).ToList();
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Found {staffOfType.Count} staff members of job type {jobType}");
                
                if (staffOfType.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.LogWarning($"StaffHiringEffects: No staff members found of job type {jobType}");
                    return null;
                }

                var selectedStaff = staffOfType[UnityEngine.Random.Range(0, staffOfType.Count)];
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Selected random {jobType} staff member: {selectedStaff.StaffInfo.Value.Name}");
                return selectedStaff;
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.LogError(string.Format("StaffHiringEffects: Error getting random {0} staff member: {1}", jobType, e));
                return null;
            }
        }

        /// <summary>
        /// The game fires by hired-staff record, not by AIBrain, so the chosen brain is matched to
        /// a record in the hired list before FireStaff is called. Returns false when nobody was fired.
        /// </summary>
        private bool FireStaffMember(AIBrain staffToFire)
        {
            try
            {
                // The name and job read here drive all the record matching below.
                var staffInfo = staffToFire.StaffInfo.Value;
                
                var netMgr = GameManager.dhp()?.AINetManager;
                if (netMgr == null)
                {
                    CrowdControlMod.Instance.Logger.LogError("StaffHiringEffects: AINetManager is null");
                    return false;
                }

                // Use HiredStaff from AINetManager
                var hiredStaffList = netMgr.eon();
                if (hiredStaffList == null)
                {
                    CrowdControlMod.Instance.Logger.LogError("StaffHiringEffects: HiredStaff list is null");
                    return false;
                }

                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: HiredStaff list contains {hiredStaffList.Count} entries:");
                foreach (var hired in hiredStaffList)
                {
                    CrowdControlMod.Instance.Logger.LogInfo($"  - {hired.Name} ({hired.StaffData.JobType})");
                }

                // Find matching staff by name first, then by job type
                // Note: staffInfo.Name might be empty for Cleaner/Maintenance in some cases
                var staffData = hiredStaffList.FirstOrDefault(h => h.Name == staffInfo.Name);
                
                // If name didn't match and name is empty, try to find by job type (fallback)
                if (staffData == null && string.IsNullOrEmpty(staffInfo.Name))
                {
                    CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Name is empty, trying to match by job type: {staffInfo.JobType}");
                    // Example: a brain with an empty name and job Vendor matches the first Vendor
                    // record in list order.
                    staffData = hiredStaffList.FirstOrDefault(h => h.StaffData.JobType == staffInfo.JobType);
                }
                
                // If still not found, try firing the first available staff member of the same job as a
                // last resort. This ensures effects can still work even if HiredStaff name matching fails
                if (staffData == null)
                {
                    // Fallback: fire the first available staff member of that job
                    staffData = hiredStaffList.FirstOrDefault(h => h.StaffData.JobType == staffInfo.JobType);
                    // This block also covers a non-empty name with no matching record, so the
                    // record fired may belong to another staff member of the same job; after an
                    // empty name it repeats the search above and gets the same result.
                    if (staffData != null)
                    {
                        CrowdControlMod.Instance.Logger.LogWarning($"StaffHiringEffects: Could not find exact match for '{staffInfo.Name}' ({staffInfo.JobType}), firing first available staff: '{staffData.Name}' ({staffData.StaffData.JobType})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.LogError($"StaffHiringEffects: Could not find HiredStaff for staff member '{staffInfo.Name}' ({staffInfo.JobType}) and no staff available to fire. Available entries:");
                        foreach (var hired in hiredStaffList)
                        {
                            CrowdControlMod.Instance.Logger.LogError($"  - Name: '{hired.Name}', JobType: {hired.StaffData.JobType}");
                        }
                        // No record of that job exists, so nothing is fired and each fire case
                        // turns this into its unable-to-fire failure.
                        return false;
                    }
                }

                var staffDataToFire = staffData.StaffData;
                var staffMgr = GameManager.dhp()?.StaffManager;
                
                if (staffMgr == null)
                {
                    CrowdControlMod.Instance.Logger.LogError("StaffHiringEffects: StaffManager is null");
                    return false;
                }

                // Check staff count before firing
                int staffCountBefore = staffMgr.CurrentStaffCount;
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Before firing - Staff count: {staffCountBefore}, Staff to fire: {staffInfo.Name} ({staffInfo.JobType})");

                // Fire the staff member
                staffMgr.FireStaff(staffDataToFire);
                
                // Check staff count after firing
                int staffCountAfter = staffMgr.CurrentStaffCount;
                CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: After firing - Staff count: {staffCountBefore} -> {staffCountAfter}");
                
                // Example: 6 before and 5 after logs the fired name, while 6 and 6 logs the
                // warning.
                if (staffCountAfter == staffCountBefore)
                {
                    CrowdControlMod.Instance.Logger.LogWarning($"StaffHiringEffects: Staff count didn't change! FireStaff may have failed silently.");
                }
                else
                {
                    // The log uses the chosen brain's name, which can differ from the record
                    // actually fired by a fallback.
                    CrowdControlMod.Instance.Logger.LogInfo($"StaffHiringEffects: Successfully fired staff member: {staffToFire.StaffInfo.Value.Name} ({staffToFire.StaffInfo.Value.JobType})");
                }
                return true;
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.LogError(string.Format("StaffHiringEffects: Error firing staff member: {0}", e));
                // Exceptions from reading StaffInfo or from FireStaff become false, which the
                // caller turns into a failure response.
                return false;
            }
        }
    }
}
