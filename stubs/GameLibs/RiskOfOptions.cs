// Stand-in for RiskOfOptions, the other mod that shows mods' settings in the game's options panel: it
// records each mod's description and options in order, for the host (the panel) to read.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        /// <summary>Per mod GUID: its description and its options in the order they were added.</summary>
        public static readonly Dictionary<string, string> Descriptions = new Dictionary<string, string>();
        public static readonly Dictionary<string, List<BaseOption>> Options = new Dictionary<string, List<BaseOption>>();

        public static void SetModDescription(string description, string modGuid, string modName)
        {
            Descriptions[modGuid] = description;
        }

        public static void AddOption(BaseOption option, string modGuid, string modName)
        {
            if (!Options.TryGetValue(modGuid, out var list)) Options[modGuid] = list = new List<BaseOption>();
            list.Add(option);
        }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public sealed class CheckBoxConfig
    {
        public string name, description;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption { }

    /// <summary>Ticking the box in the panel sets Entry.Value.</summary>
    public sealed class CheckBoxOption : BaseOption
    {
        public readonly ConfigEntry<bool> Entry;
        public readonly OptionConfigs.CheckBoxConfig Config;
        public CheckBoxOption(ConfigEntry<bool> entry, OptionConfigs.CheckBoxConfig config) { Entry = entry; Config = config; }
    }
}
