using System.Collections.Generic;

namespace Companion;

public static class Automation
{
    /// <summary>
    /// Ids of the exhibits marked in the museum for auto-collect; Add and Remove report whether
    /// the set changed.
    /// </summary>
    public static readonly HashSet<string> ExhibitCollectionList = new();
}
