// The start: does the host's part that BepInEx and the game would do, then takes the player's
// actions from standard input, one a line, and prints what is on screen after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Companion;
using LBoL.Core;
using LBoL.Presentation;
using LBoL.Presentation.I10N;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Panels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The first argument names the data folder, made absolute, and defaults to "gamehost-data" under
// the working directory. Paths.ConfigPath must be set before the plug-in is made, because
// BaseUnityPlugin's constructor builds its config file path from it.
var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "gamehost-data");
Paths.ConfigPath = Path.Combine(folder, "config");
GameMaster.SavesFolder = Path.Combine(folder, "saves");
// Reading Instance makes the game master here, after its saves folder is set and before the
// plug-in or any panel asks for it.
_ = GameMaster.Instance;
new GameObject("BepInEx_Manager").AddComponent<BepinexPlugin>();
// The second argument must be an exact Locale name such as "Ja". Enum.Parse throws on anything
// else, whereas the "locale" action uses TryParse and only reports failure.
Reload(args.Length > 1 ? Enum.Parse<Locale>(args[1]) : Locale.En);
var menu = UiManager.GetPanel<MainMenuPanel>();
menu.Show();
// This shows the Continue button only when a saved run exists, as the game does at start, and then
// prints the first screen.
menu.RefreshProfile();
Print();

// The loop runs until input ends or a line starts with "quit". A blank line is skipped without
// being echoed.
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        break;
    Console.WriteLine("> " + line);
    if (!Act(words))
    {
        Console.WriteLine($"cannot {line}: no such action, panel or control");
        continue;
    }
    // Work started by the action gets up to 100 frames to finish. The loop stops as soon as
    // RunFrame returns false, so an action that keeps scheduling work still ends after 100 frames.
    for (var frame = 0; frame < 100 && MonoBehaviour.RunFrame(); frame++) { }
    Print();
}

// Each pattern needs its exact word count, so "click A/B extra" falls through to default. A
// failing guard also falls through, which makes an unknown panel or path report "cannot" rather
// than throw.
static bool Act(string[] words)
{
    switch (words)
    {
        // TryParse also accepts numbers, so "locale 9" passes even though no locale has that
        // value.
        case ["locale", var name] when Enum.TryParse<Locale>(name, out var locale):
            Reload(locale);
            return true;
        case ["open", var name] when FindPanel(name) is { } panel:
            panel.Show();
            return true;
        case ["click", var path] when Find(path) is { } target:
            return Click(target);
        case ["pick", var path, var text] when Find(path)?.GetComponent<TMP_Dropdown>() is { } dropdown && int.TryParse(text, out var index):
            dropdown.value = index;
            return true;
        default:
            return false;
    }
}

static void Reload(Locale locale)
{
    Localization.CurrentLocale = locale;
    Localization.ReloadCommonAsync().Wait();
}

// This looks in the assembly that declares UiPanel for a UiPanel type whose simple name matches
// exactly, case included. It then calls GetPanel<T> by reflection, so the panel is made and laid
// out on its first use.
static UiPanel? FindPanel(string name)
{
    var type = typeof(UiPanel).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(UiPanel).IsAssignableFrom(t));
    return type == null ? null : (UiPanel?)typeof(UiManager).GetMethod(nameof(UiManager.GetPanel))!.MakeGenericMethod(type).Invoke(null, null);
}

/// A path starts with the panel's name: "MainMenuPanel/ButtonGroup/QuickStartGame".
static GameObject? Find(string path)
{
    // The split stops at the first slash so the rest stays one Transform.Find path. For example,
    // "SettingPanel" alone yields the panel's own object.
    var split = path.Split('/', 2);
    var panel = FindPanel(split[0]);
    return split.Length == 1 ? panel?.gameObject : panel?.transform.Find(split[1])?.gameObject;
}

// A Button is tried first, then a Toggle, then a SwitchWidget. A disabled Button or Toggle is not
// clicked, and if nothing else matches, false is returned and the action is reported as
// impossible. A SwitchWidget has no enabled check.
static bool Click(GameObject target)
{
    if (target.GetComponent<Button>() is { interactable: true } button)
        button.onClick.Invoke();
    else if (target.GetComponent<Toggle>() is { interactable: true } toggle)
        toggle.isOn = !toggle.isOn;
    else if (target.GetComponent<SwitchWidget>() is { } switchWidget)
        switchWidget.OnClick();
    else
        return false;
    return true;
}

static void Print()
{
    // Only visible panels are printed, each as a tree of its active children.
    foreach (var panel in UiManager.Panels.Values.Where(p => p.IsVisible))
        PrintTree(panel.transform, 0);
    var gm = GameMaster.Instance;
    var run = gm.CurrentGameRun;
    // This ends the screen with a status line, such as "[level 0, saved run: no, history: 0, no
    // run]".
    Console.WriteLine($"[level {gm.CurrentProfileLevel}, saved run: {(gm.GameRunSaveData == null ? "no" : "yes")}, history: {gm.CurrentProfile.History.Count}"
        + (run == null ? ", no run]" : $", run: {run.Player.Id} {run.Player.Us?.Id} seed {run.RootSeed} jade boxes [{string.Join(", ", run.JadeBoxes.Select(j => j.Id))}]]"));
}

static void PrintTree(Transform t, int depth)
{
    var g = t.gameObject;
    var text = g.GetComponent<LocalizedText>();
    // The text is refreshed before it is read, so it always matches the current locale even after
    // a "locale" action.
    text?.OnLocaleChanged();
    // When an object has both a Toggle and a SwitchWidget, the Toggle's state is printed.
    var state = g.GetComponent<Toggle>()?.isOn ?? g.GetComponent<SwitchWidget>()?.IsOn;
    var dropdown = g.GetComponent<TMP_Dropdown>();
    // The tooltip's description shows its localized text, or the raw key when the table lacks it,
    // with line breaks flattened to spaces.
    var tooltip = g.GetComponent<SimpleTooltipSource>();
    Console.WriteLine(new string(' ', depth * 2) + g.name
        + (text == null ? "" : $" \"{text.text}\"")
        + (state == null ? "" : state.Value ? " [on]" : " [off]")
        + (dropdown == null ? "" : $" <{string.Join("|", dropdown.options)}> = {dropdown.value}")
        + (g.GetComponent<Selectable>() is { interactable: false } ? " (disabled)" : "")
        + (tooltip == null ? "" : $" (tooltip: {Localization.LocalizationTable.GetValueOrDefault(tooltip.descriptionKey, tooltip.descriptionKey).Replace("\n", " ")})"));
    // A child whose own active flag is off is skipped along with its whole subtree. Indentation
    // grows by two spaces per level.
    for (var i = 0; i < t.childCount; i++)
    {
        if (t.GetChild(i).gameObject.activeSelf)
            PrintTree(t.GetChild(i), depth + 1);
    }
}
