/*
 * Builds a story data terminal by cloning an existing prefab by class ID and rewriting its
 * StoryHandTarget goal. The constructor registers the encyclopedia entry under classID in
 * DownloadedData/Precursor/Terminal right away. Register then builds the prefab and spawns it at
 * spawnPos.
 */
using Nautilus.Assets;
using System.Linq;
using UnityEngine;

using Nautilus.Handlers;
using Nautilus.Assets.PrefabTemplates;
using Story;

namespace CallOfTheVoid.Prefabs.Precursors;
public class DataTerminal
{
    public CustomPrefab prefab;
    public PrefabInfo prefabInfo;

    public Vector3 spawnPos { get; private set; }

    /// <summary>
    /// When false, ModifyPrefab hides one child in the clone's hierarchy.
    /// </summary>
    public bool useOrigSymbol;

    public GoalType storyGoalType;
    public string storyGoalKey;

    public DataTerminal(string classID, Vector3 spawnPos, bool useOrigSymbol, GoalType storyGoalType, string storyGoalKey, string pdaEntryTitle, string pdaEntryDesc, Texture2D pdaImage = null, Sprite pdaPopupImage = null)
    {
        prefabInfo = PrefabInfo.WithTechType(classID);

        this.spawnPos = spawnPos;

        this.useOrigSymbol = useOrigSymbol;

        this.storyGoalType = storyGoalType;
        this.storyGoalKey = storyGoalKey;

        PDAHandler.AddEncyclopediaEntry(classID, "DownloadedData/Precursor/Terminal", pdaEntryTitle, pdaEntryDesc, pdaImage, pdaPopupImage);
    }

    public void Register()
    {
        prefab = new CustomPrefab(prefabInfo);
        // The cloned source must keep its layout: ModifyPrefab expects a StoryHandTarget on the
        // root and a third child that has at least six children, since GetChild(2).GetChild(5)
        // picks the sixth one.
        prefab.SetGameObject(new CloneTemplate(prefabInfo, "d200d747-b802-43f4-80b1-5c3d2155fbcd")
        {
            ModifyPrefab = delegate (GameObject terminalPrefab)
            {
                var handTarget = terminalPrefab.GetComponent<StoryHandTarget>();
                // Replacing the source's goal type and key makes using this terminal trigger
                // storyGoalKey.
                handTarget.goal.goalType = storyGoalType;
                handTarget.goal.key = storyGoalKey;

                if (!useOrigSymbol)
                {
                    // Disable the second holographic symbol from the original prefab.
                    terminalPrefab.transform.GetChild(2).GetChild(5).gameObject.SetActive(false);
                }
            }
        });

        var spawnLoc = new SpawnLocation(spawnPos);
        prefab.SetSpawns(spawnLoc);
        prefab.Register();
    }
}
