/*
 * After a PrecursorComputerTerminal story hand target runs, destroys the objects named
 * SubWireframe(Clone) and Beacon 2, but only when the first of them exists.
 */
using HarmonyLib;
using UnityEngine;

namespace CallOfTheVoid.Patches
{
    [HarmonyPatch(typeof(PrecursorComputerTerminal))]
    class PrecursorComputerTerminalPatch
    {
        #region[Methods]

        [HarmonyPatch(nameof(PrecursorComputerTerminal.OnStoryHandTarget))]
        [HarmonyPostfix]
        public static void OnStoryHandTarget_Postfix()
        {
            // GameObject.Find only sees active objects and runs again for each Destroy call.
            if (GameObject.Find("SubWireframe(Clone)") != null)
            {
                GameObject.Destroy(GameObject.Find("SubWireframe(Clone)"));
                GameObject.Destroy(GameObject.Find("Beacon 2"));
            }
        }

        #endregion
    }
}
