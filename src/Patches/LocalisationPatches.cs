/*
 * Adds the mod's strings from LocalisationKeys.LocTable to the game's localization table each time
 * the game reloads its common text. Harmony rewrites the state machine behind ReloadCommonAsync so
 * that its last exit path calls PostReloadCommon, which copies the entries for the current locale.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using LBoL.Core;
using LBoL.Core.Cards;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Widgets;
using UnityEngine;

namespace Companion.Patches;

[HarmonyPatch]
public static class LocalisationPatches
{
    /// <summary>
    /// Harmony calls this to choose the patch target: MoveNext of the one nested type under
    /// Localization whose name contains "&lt;ReloadCommonAsync&gt;". Single() throws if no type
    /// matches or if more than one does.
    /// </summary>
    public static MethodBase TargetMethod()
    {
        var targetType = typeof(Localization).GetNestedTypes(AccessTools.allDeclared)
            .Where(t => t.Name.Contains("<ReloadCommonAsync>"))
            .Single();
        return AccessTools.Method(targetType, "MoveNext");
    }

    /// <summary>
    /// Runs near the end of the reload and adds each entry for Localization.CurrentLocale under its
    /// full key. For example, under En it adds "Setting.AutoOpenMap" → "Auto-open map".
    /// </summary>
    public static void PostReloadCommon()
    {
        foreach (var ((locale, key), value) in LocalisationKeys.LocTable.Where(kvp => kvp.Key.Item1 == Localization.CurrentLocale))
            Localization.LocalizationTable.Add(key, value);
    }

    [HarmonyTranspiler]
    public static IEnumerable<CodeInstruction> AsyncPostfix(IEnumerable<CodeInstruction> instructions, ILGenerator gen)
    {
        // Searches back from the end for the last sequence that stores -1 into a field, loads a
        // local's address, calls a method and leaves. Advance(-1) steps from the leave back to
        // that call, and the new call is inserted just before it. PostReloadCommon takes no
        // arguments and returns nothing, so the loaded address stays on the stack for the original
        // call.
        return new CodeMatcher(instructions, gen)
            .End()
            .MatchEndBackwards(
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldc_I4_M1),
                new CodeMatch(OpCodes.Dup),
                new CodeMatch(OpCodes.Stloc_0),
                new CodeMatch(OpCodes.Stfld),
                new CodeMatch(OpCodes.Ldloca_S),
                new CodeMatch(OpCodes.Call),
                CodeMatch.WithOpcodes(new() { OpCodes.Leave, OpCodes.Leave_S })
            )
            .Advance(-1)
            .Insert(
                new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(LocalisationPatches), nameof(PostReloadCommon)))
            )
            .InstructionEnumeration();
    }
}
