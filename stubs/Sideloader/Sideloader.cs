// Stand-in for the Entity Sideloader plug-in: the extra character loadouts that other plug-ins register.
using System.Collections.Generic;

namespace LBoLEntitySideloader;

public class UniqueTracker
{
    public class CharLoadoutInfo
    {
        public string ultimateSkill = "";
        public string exhibit = "";
        public List<string> deck = new();
    }

    public static UniqueTracker Instance { get; } = new();

    /// <summary>Extra loadouts by character id.</summary>
    public Dictionary<string, List<CharLoadoutInfo>> loadoutInfos = new();
}
