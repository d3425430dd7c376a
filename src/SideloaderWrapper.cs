using System.Collections.Generic;
using System.Linq;
using LBoL.Core;
using LBoL.Core.Cards;
using LBoLEntitySideloader;

namespace Companion;

/// <summary>
/// Keeps every use of the optional Sideloader in one place; callers check
/// BepinexPlugin.SideloaderAvailable first.
/// </summary>
public static class SideloaderWrapper
{
    /// <summary>
    /// (character id, Us id) of every loadout the Sideloader holds.
    /// </summary>
    public static IEnumerable<(string, string)> EnumerateLoadouts()
    {
        return UniqueTracker.Instance.loadoutInfos
            .SelectMany(kvp => kvp.Value.Select(info => (kvp.Key, info.ultimateSkill)));
    }

    /// <summary>
    /// Makes the Us, exhibit and deck of the Sideloader loadout for this character and Us; false
    /// when none matches.
    /// </summary>
    public static bool TryGetLoadout(string playerName, string usId, out UltimateSkill? us, out Exhibit? exhibit, out IEnumerable<Card>? deck)
    {
        us = null;
        exhibit = null;
        deck = null;

        if (!UniqueTracker.Instance.loadoutInfos.TryGetValue(playerName, out var infos))
            return false;
        var info = infos.FirstOrDefault(i => i.ultimateSkill == usId);
        if (null == info)
            return false;

        us = Library.CreateUs(info.ultimateSkill);
        exhibit = Library.CreateExhibit(info.exhibit);
        deck = info.deck.Select(c => Library.CreateCard(c));
        return true;
    }
}
