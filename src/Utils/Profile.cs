using System.Diagnostics.CodeAnalysis;
using System.Linq;
using LBoL.Core;
using LBoL.Core.SaveData;
using LBoL.Presentation;

namespace Companion.Utils;

public static class Profile
{
    /// <summary>
    /// Sets the profile to unlock level 10 and reveals every card and exhibit of the library.
    /// </summary>
    public static void UnlockAllForProfile(ProfileSaveData profile)
    {
        profile.Exp = ExpHelper.GetExpForLevel(10);
        profile.CardsRevealed = Library.CardIds.ToList();
        profile.ExhibitsRevealed = Library.ExhibitIds.ToList();
    }

    /// <summary>
    /// The newest finished run of the current profile; false when its history is empty.
    /// </summary>
    public static bool TryGetLastRunInHistory([MaybeNullWhen(false)] out GameRecordSaveData save)
    {
        save = GameMaster.Instance.CurrentProfile?.History.LastOrDefault();
        return null != save;
    }
}
