/*
 * Starts the plug-in. When the loader makes it, Awake keeps the logger, binds each setting to its
 * config entry and loads the saved exhibit list into Automation. Awake then records whether
 * Sideloader is present and finally applies every Harmony patch in the assembly. The static fields
 * are the shared state that patches and other classes read, and they stay null until Awake has
 * run.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Companion.Config;
using HarmonyLib;

namespace Companion;

/// <summary>
/// GUID also serves as the Harmony id below. The soft dependency lets the plug-in load without
/// Sideloader.
/// </summary>
[BepInPlugin(GUID, "Companion", "1.0.0")]
[BepInDependency(SideloaderGUID, BepInDependency.DependencyFlags.SoftDependency)]
public class BepinexPlugin : BaseUnityPlugin
{
    public const string GUID = "companion.plugin";
    public const string SideloaderGUID = "neo.lbol.frameworks.entitySideloader";

    public static ManualLogSource log = null!;

    public static ConfigEntry<bool> AutoCollectMoney = null!;
    public static ConfigEntry<bool> AutoCollectExhibits = null!;
    public static ConfigEntry<bool> AutoCollectTools = null!;
    public static ConfigEntry<bool> AutoOpenMap = null!;
    public static ConfigEntry<bool> AutoOpenShop = null!;
    public static ConfigEntry<bool> AutoAdvance = null!;
    public static ConfigEntry<bool> PreSelectJadeboxes = null!;
    public static ConfigEntry<QuickStartMode> QuickStartBehaviour = null!;
    /// <summary>
    /// The exhibits marked for auto-collect, stored as "A, B" as CompanionConfigUI writes it.
    /// </summary>
    public static ConfigEntry<string> AutoCollectExhibitList = null!;

    /// <summary>
    /// Set from the loader's plugin list, so Sideloader loadouts are only asked for when it is loaded.
    /// </summary>
    public static bool SideloaderAvailable = false;

    private void Awake()
    {
        log = Logger;

        AutoCollectMoney = Config.Bind("Automation", "AutoCollectMoney", false, "Automatically collect reward money.");
        AutoCollectExhibits = Config.Bind("Automation", "AutoCollectExhibits", false, "Automatically collect the exhibits on the list.");
        AutoCollectTools = Config.Bind("Automation", "AutoCollectTools", false, "Automatically collect tool cards.");
        AutoOpenMap = Config.Bind("Automation", "AutoOpenMap", false, "Automatically open the map when all rewards are collected.");
        AutoOpenShop = Config.Bind("Automation", "AutoOpenShop", false, "Automatically open the shop when an item is affordable.");
        AutoAdvance = Config.Bind("Automation", "AutoAdvance", false, "Automatically advance when only one path is available.");
        AutoCollectExhibitList = Config.Bind("Automation", "AutoCollectExhibitList", "", "Exhibit ids to collect automatically, separated by commas.");
        PreSelectJadeboxes = Config.Bind("QuickStart", "PreSelectJadeboxes", false, "Remember selected jadeboxes through game restarts.");
        QuickStartBehaviour = Config.Bind("QuickStart", "QuickStartBehaviour", QuickStartMode.LastRun, "What the Quick Start button starts: LastRun or Random.");

        // Ids are trimmed and empty pieces dropped, so "Broom, , Mirror" adds Broom and Mirror,
        // and an empty setting adds nothing. Entries already in the list are kept.
        Automation.ExhibitCollectionList.UnionWith(AutoCollectExhibitList.Value.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0));
        // This is checked once, in Awake, so it reflects only the plug-ins the loader has listed
        // by then.
        SideloaderAvailable = Chainloader.PluginInfos.ContainsKey(SideloaderGUID);

        // Patching comes last so that the log and every setting are already bound when a patched
        // method first runs.
        new Harmony(GUID).PatchAll();
    }
}
