// Stand-in for Subnautica's story goals, PDA log and encyclopedia, scanner entries and the game's
// language strings.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Story
{
    public enum GoalType { PDA, Radio, Encyclopedia, Story }

    public class StoryGoal
    {
        public string key;
        public GoalType goalType;
        public float delay;

        public StoryGoal() { }

        public StoryGoal(string key, GoalType goalType, float delay)
        {
            this.key = key;
            this.goalType = goalType;
            this.delay = delay;
        }

        /// <summary>Completes the goal: a PDA goal plays its log line, an encyclopedia goal unlocks its entry.</summary>
        public void Trigger() => StoryGoalManager.main.OnGoalComplete(key, goalType);
    }

    public class StoryGoalManager : MonoBehaviour
    {
        public static StoryGoalManager main;
        public readonly HashSet<string> completedGoals = new();

        private void Awake() => main = this;

        public bool IsGoalComplete(string key) => completedGoals.Contains(key);

        public bool OnGoalComplete(string key, GoalType type = GoalType.Story)
        {
            if (!completedGoals.Add(key)) return false;
            if (type == GoalType.PDA) PDALog.Add(key);
            if (type == GoalType.Encyclopedia) PDAEncyclopedia.Add(key);
            return true;
        }
    }
}

public static class PDALog
{
    public class EntryData
    {
        public string key;
        public string languageKey;
        public FMODAsset sound;
    }

    public static readonly Dictionary<string, EntryData> mapping = new();
    /// <summary>The lines the PDA has played, in order.</summary>
    public static readonly List<string> played = new();

    public static void Add(string key)
    {
        if (!mapping.TryGetValue(key, out var entry)) return;
        played.Add(Language.main.Get(entry.languageKey));
    }
}

public static class PDAEncyclopedia
{
    public class EntryData
    {
        public string key;
        public string path;
        public Texture2D image;
        public Sprite popup;
        public bool unlocked;
    }

    public static readonly Dictionary<string, EntryData> mapping = new();

    public static void Add(string key)
    {
        if (mapping.TryGetValue(key, out var entry)) entry.unlocked = true;
    }
}

public static class PDAScanner
{
    public class EntryData
    {
        public TechType key;
        public string encyclopedia;
        public float scanTime;
        public bool isFragment;
    }

    public static readonly Dictionary<TechType, EntryData> mapping = new();
}

public class Language
{
    public static Language main = new();
    private readonly Dictionary<string, string> m_strings = new();

    public string Get(string key) => key != null && m_strings.TryGetValue(key, out var s) ? s : key;

    public void SetCurrentLanguageString(string key, string value) => m_strings[key] = value;
}

public class StoryHandTarget : MonoBehaviour
{
    public Story.StoryGoal goal = new();
    public string primaryTooltip;

    /// <summary>The player uses the target: its goal completes and the terminal hears of it.</summary>
    public void OnHandClick()
    {
        goal.Trigger();
        gameObject.SendMessage("OnStoryHandTarget");
    }
}

public class PrecursorComputerTerminal : MonoBehaviour
{
    public bool used;

    /// <summary>
    /// Only marks the terminal as used, where the game's terminal also starts its cinematic when
    /// the story target is used.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStoryHandTarget() => used = true;
}
