// Stand-in for Nautilus's mod options: panels registered for the game's options menu, whose
// sliders a host can list and move.
using System.Collections.Generic;
using BepInEx.Configuration;
using Nautilus.Options;

namespace Nautilus.Options
{
    public abstract class OptionItem
    {
        protected OptionItem(string id, string label)
        {
            Id = id;
            Label = label;
        }

        public string Id { get; }
        public string Label { get; }
    }

    public class ModSliderOption : OptionItem
    {
        private readonly ConfigEntry<float> m_entry;

        internal ModSliderOption(ConfigEntry<float> entry, float min, float max, float step, string format)
            : base(entry.Definition.Key, entry.Definition.Key)
        {
            m_entry = entry;
            MinValue = min;
            MaxValue = max;
            Step = step;
            ValueFormat = format;
        }

        public float MinValue { get; }
        public float MaxValue { get; }
        public float Step { get; }
        public string ValueFormat { get; }
        public float Value => m_entry.Value;

        /// <summary>Moves the slider as a player would: the value is kept on the slider's range and written to the setting.</summary>
        public void MoveTo(float value)
        {
            if (value < MinValue) value = MinValue;
            if (value > MaxValue) value = MaxValue;
            m_entry.Value = value;
        }
    }

    public abstract class ModOptions
    {
        private readonly List<OptionItem> m_options = new();

        protected ModOptions(string name) => Name = name;

        public string Name { get; }
        public IReadOnlyList<OptionItem> Options => m_options;

        public void AddItem(OptionItem option) => m_options.Add(option);
    }

    public static class ConfigEntryExtensions
    {
        public static ModSliderOption ToModSliderOption(this ConfigEntry<float> entry, float minValue, float maxValue, float step, string valueFormat) =>
            new(entry, minValue, maxValue, step, valueFormat);
    }
}

namespace Nautilus.Handlers
{
    public static class OptionsPanelHandler
    {
        /// <summary>Every panel registered so far, as the options menu lists them.</summary>
        public static List<ModOptions> Panels { get; } = new();

        public static void RegisterModOptions(ModOptions options) => Panels.Add(options);
    }
}
