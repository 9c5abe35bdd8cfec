using Nautilus.Handlers;
using Story;
using UnityEngine;

namespace CallOfTheVoid.CreatureUtil;

/// <summary>
/// The Silence's places and what the rest of the mod looks up by name: its sounds and the story
/// goal of entering its waters.
/// </summary>
public static class SilenceUtil
{
    /// <summary>The middle of the silent waters: the precursor structure the floaters stand around.</summary>
    public static readonly Vector3 SilentWatersCenter = new(-80f, -680f, 3230f);

    /// <summary>Where the Silence spawns and returns to, above the structure.</summary>
    public static readonly Vector3 SilenceSpawnPoint = new(-80f, -640f, 3230f);

    /// <summary>As far as the Silence strays from its spawn point; the ghost leviathans keep out of the same 200 m.</summary>
    public const float SilenceLeashRadius = 200f;

    public static StoryGoal EnteringSilenceTerritoryStoryGoal { get; private set; }

    /// <summary>Registers the Silence's sounds and the story goal, whose PDA line is in the Localization folder.</summary>
    public static void InitAll()
    {
        CustomSoundHandler.RegisterCustomSound("SilenceHeartbeat", Plugin.AssetBundle.LoadAsset<AudioClip>("SilenceHeartbeat"), "bus:/master/SFX_for_pause/nofilter");
        CustomSoundHandler.RegisterCustomSound("SilenceCyclopsAttack", Plugin.AssetBundle.LoadAsset<AudioClip>("SilenceCyclopsAttack"), "bus:/master/SFX_for_pause/nofilter");

        EnteringSilenceTerritoryStoryGoal = new StoryGoal("EnteringSilenceTerritory", GoalType.PDA, 0f);
        PDAHandler.AddLogEntry(EnteringSilenceTerritoryStoryGoal.key, "EnteringSilenceTerritory");
    }
}
