// Stand-in for R2API's network compatibility attribute, which tells the game's lobby whether every
// player needs this mod; the values are those the plugin names.
using System;

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync }
    public enum VersionStrictness { DifferentModVersionsAreOk }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}
