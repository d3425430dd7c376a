using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Companion;
using Companion.Config;
using LBoL.Core;
using LBoL.Core.SaveData;
using LBoL.Core.Units;
using LBoL.Presentation;
using LBoL.Presentation.I10N;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Dialogs;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Panels;
using LBoLEntitySideloader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Companion.Tests;

/// <summary>
/// Starts the plug-in once, as the loader would: its patches are process-wide. The config file
/// already holds an auto-collect list, and the Sideloader is among the loaded plug-ins.
/// </summary>
public class PluginFixture
{
    /// <summary>
    /// A fresh folder per run keeps config and saves from earlier runs out of what the fixture
    /// reads.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "companion-tests-" + Guid.NewGuid());
    /// <summary>
    /// Captured right after start and before any test edits the list, so the first test can check
    /// what was read from the config file.
    /// </summary>
    public readonly string[] ListAtStart;

    public PluginFixture()
    {
        Paths.ConfigPath = Path.Combine(Folder, "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // Written before the plug-in starts so its Awake reads this list; the first test expects
        // it split into Lantern, then Broom.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, BepinexPlugin.GUID + ".cfg"), "[Automation]\nAutoCollectExhibitList = Lantern, Broom\n");
        // Registering the Sideloader's GUID before start is what the first test relies on when it
        // expects SideloaderAvailable to be true.
        Chainloader.PluginInfos[BepinexPlugin.SideloaderGUID] = new PluginInfo();
        GameMaster.SavesFolder = Path.Combine(Folder, "start");
        // AddComponent runs Awake at once in the stub, so the plug-in is fully started when the
        // constructor returns.
        new GameObject("BepInEx_Manager").AddComponent<BepinexPlugin>();
        ListAtStart = Automation.ExhibitCollectionList.ToArray();
    }
}

/// <summary>Each test starts the stand-in game afresh, with empty saves.</summary>
public class CompanionTests : IClassFixture<PluginFixture>
{
    readonly PluginFixture fixture;
    readonly GameMaster gm;

    public CompanionTests(PluginFixture fixture)
    {
        this.fixture = fixture;
        // Coroutines share one static list across all behaviours, so the ones left by the previous
        // test are stopped before a new GameMaster is made.
        GameMaster.Instance.StopAllCoroutines();
        // Clearing the cached panels keeps one test from reusing panels built during another.
        UiManager.Panels.Clear();
        // A new saves folder per test means profile and run files start out empty.
        GameMaster.SavesFolder = Path.Combine(fixture.Folder, Guid.NewGuid().ToString());
        gm = new GameObject("GameMaster").AddComponent<GameMaster>();
        Localization.CurrentLocale = Locale.En;
        // Blocks until the English texts are loaded, because a constructor cannot await.
        Localization.ReloadCommonAsync().Wait();
    }

    /// <summary>
    /// A wrong path gives null here, and the test then fails at its next member access.
    /// </summary>
    static Transform Find<T>(string path) where T : UiPanel, new() => UiManager.GetPanel<T>().transform.Find(path)!;

    static Transform Tab(string path) => Find<SettingPanel>("Root/CompanionConfig/" + path);

    /// <summary>Clicks as the player would, then runs the frame loop until the coroutines settle.</summary>
    static void Click(Transform target)
    {
        var g = target.gameObject;
        // A Button fires onClick. A Toggle is flipped, and the stub notifies because the value
        // always changes. Anything else must carry a SwitchWidget.
        if (g.GetComponent<Button>() is { } button)
            button.onClick.Invoke();
        else if (g.GetComponent<Toggle>() is { } toggle)
            toggle.isOn = !toggle.isOn;
        else
            g.GetComponent<SwitchWidget>()!.OnClick();
        // RunFrame returns false once no coroutine is left; the cap of 100 frames keeps a
        // coroutine that never ends from hanging the test.
        for (var i = 0; i < 100 && MonoBehaviour.RunFrame(); i++) { }
    }

    static void Confirm() => Click(Find<MessageDialog>("Confirm"));

    /// <summary>
    /// Seed 4242 is checked again after restarts to show that the same run was rebuilt.
    /// </summary>
    static GameRunSaveData WitchSave() => new()
    {
        Player = new() { Name = "Witch", Us = "WitchUsB" },
        JadeBoxes = new[] { new JadeBoxSaveData { Name = "Hunger" } },
        RootSeed = 4242,
        Mode = GameMode.FreeMode,
        Difficulty = GameDifficulty.Hard,
        Puzzles = PuzzleFlag.LowMaxHp,
    };

    /// <summary>
    /// The LastRun test expects Seed 4242 to be reused only when IsAutoSeed is false.
    /// </summary>
    static GameRecordSaveData WitchRecord(bool autoSeed) => new()
    {
        Player = "Witch",
        Us = "WitchUsB",
        JadeBoxes = new[] { "Hunger" },
        IsAutoSeed = autoSeed,
        Seed = 4242,
        Difficulty = GameDifficulty.Hard,
        Puzzles = PuzzleFlag.LowMaxHp,
    };

    /// <summary>The Witch's B loadout, with the difficulty, puzzles and jade boxes of WitchSave.</summary>
    static void AssertWitchRun(GameRunController? run)
    {
        Assert.NotNull(run);
        // The run must carry the save's character and ultimate skill, together with the B type,
        // starting exhibit and deck these asserts expect for that loadout.
        Assert.Equal(("Witch", PlayerType.TypeB, "WitchUsB", "Cauldron"), (run!.Player.Id, run.PlayerType, run.Player.Us!.Id, run.InitExhibit!.Id));
        Assert.Equal(new[] { "Frost", "Guard" }, run.BaseDeck.Select(c => c.Id));
        Assert.Equal((GameDifficulty.Hard, PuzzleFlag.LowMaxHp), (run.Difficulty, run.Puzzles));
        Assert.Equal(new[] { "Hunger" }, run.JadeBoxes.Select(j => j.Id));
    }

    void AssertErrorDialog()
    {
        Assert.True(UiManager.GetPanel<MessageDialog>().IsVisible);
        // The dialog is identified by its localization key, not its shown text, so the check holds
        // in any locale.
        Assert.Equal("MessageDialog.CorruptedGameRunSaveData", UiManager.GetPanel<MessageDialog>().text.key);
        Assert.Null(gm.CurrentGameRun);
    }

    [Fact]
    public void StartLoadsSavedListAndSideloaderAndTabSettingsPersist()
    {
        Assert.Equal(new[] { "Lantern", "Broom" }, fixture.ListAtStart);
        Assert.True(BepinexPlugin.SideloaderAvailable);

        var before = BepinexPlugin.AutoAdvance.Value;
        Click(Tab("LeftPanel/AutoAdvance"));

        var reread = new ConfigFile(Path.Combine(Paths.ConfigPath, BepinexPlugin.GUID + ".cfg"));
        // Bind uses its default only when the key is absent, so passing the old value as the
        // default makes this fail unless the click wrote the flipped value to disk.
        Assert.Equal(!before, reread.Bind("Automation", "AutoAdvance", before, "").Value);
    }

    [Fact]
    public async Task ReloadAddsTextsOfCurrentLocale()
    {
        Localization.CurrentLocale = Locale.Ja;
        await Localization.ReloadCommonAsync();
        // The second reload runs with the plug-in's texts already present and must still leave
        // them in the table.
        await Localization.ReloadCommonAsync();

        Assert.Equal("クイックスタート", Localization.LocalizationTable["UI.QuickStartGame"]);
        Assert.Equal("コンパニオン", Find<SettingPanel>("Root/Tabs/CompanionConfig").GetComponentInChildren<LocalizedText>()!.text);
    }

    [Fact]
    public void TabIsBuiltSwallowsFirstEventAndControlsWriteSettings()
    {
        // These counts fix how many controls each column of the Companion tab holds; adding a
        // setting means changing them.
        Assert.Equal((6, 3), (Tab("LeftPanel").childCount, Tab("RightPanel").childCount));
        Assert.False(Find<SettingPanel>("Root/CompanionConfig").gameObject.activeSelf);
        Assert.True(Find<SettingPanel>("Root/Main").gameObject.activeSelf);

        Click(Find<SettingPanel>("Root/Tabs/CompanionConfig"));
        Assert.True(Find<SettingPanel>("Root/CompanionConfig").gameObject.activeSelf);
        Assert.False(Find<SettingPanel>("Root/Main").gameObject.activeSelf);

        // The stub dropdown notifies on every set, so index 1 reaches the plug-in, which maps it
        // to Random.
        Tab("RightPanel/QuickStartType").GetComponent<TMP_Dropdown>()!.value = 1;
        Assert.Equal(QuickStartMode.Random, BepinexPlugin.QuickStartBehaviour.Value);
        // Set back by hand because config entries outlive the test, and the other quick start
        // tests assume LastRun.
        BepinexPlugin.QuickStartBehaviour.Value = QuickStartMode.LastRun;
    }

    [Fact]
    public void PanelMissingAChildIsLeftAsItWas()
    {
        // AttachComponent leaves Awake unrun, so Layout can build the children and one can be
        // removed before the panel wakes.
        var panel = new GameObject("SettingPanel").AttachComponent(new SettingPanel());
        panel.Layout();
        // Destroy detaches at once in the stub, so Find no longer sees Tabs/Main when Awake runs.
        UnityEngine.Object.Destroy(panel.transform.Find("Root/Tabs/Main")!.gameObject);
        GameObject.SendAwake(panel);

        Assert.Equal(2, panel.tabs.Count);
        // With a child missing, no Companion tab is added.
        Assert.Null(panel.transform.Find("Root/CompanionConfig"));
    }

    [Fact]
    public void UnlockProfileOnConfirmOnly()
    {
        var unlock = Tab("RightPanel/UnlockProfile/UnlockProfile");
        Click(unlock);
        // Cancel must leave the profile untouched.
        Click(Find<MessageDialog>("Cancel"));
        Assert.Equal(0, gm.CurrentProfileLevel);

        Click(unlock);
        Confirm();
        Assert.Equal(10, gm.CurrentProfileLevel);
        Assert.Equal(Library.CardIds, gm.CurrentProfile.CardsRevealed);
        Assert.Equal(Library.ExhibitIds, gm.CurrentProfile.ExhibitsRevealed);
        // Checks that the unlocked profile was written to disk, not only changed in memory.
        Assert.Contains("\"Exp\": 1000", File.ReadAllText(Path.Combine(GameMaster.SavesFolder, "profile.json")));

        // Dropping the cached panel keeps the next lookup from returning the old one; with a run
        // in progress, the unlock button is expected to be disabled.
        UiManager.Panels.Remove(typeof(SettingPanel));
        gm.CurrentGameRun = GameRunController.Restore(WitchSave());
        Assert.False(Tab("RightPanel/UnlockProfile/UnlockProfile").GetComponent<Button>()!.interactable);
    }

    [Fact]
    public void MuseumCheckboxesEditTheList()
    {
        // Replaces the list so its starting state is known whatever earlier tests left.
        Automation.ExhibitCollectionList.Clear();
        Automation.ExhibitCollectionList.Add("Dagger");
        // Each checkbox is a clone, named with Instantiate's "(Clone)" suffix, under its exhibit's
        // entry.
        Transform Checkbox(string id) => Find<MuseumPanel>(id + "/PuzzleToggle(Clone)");

        Assert.True(Checkbox("Dagger").GetComponent<Toggle>()!.isOn);
        Click(Checkbox("Dagger"));
        Click(Checkbox("Broom"));
        Click(Checkbox("Lantern"));
        // Checked ids are appended in click order and joined with a comma and a space: Dagger off,
        // then Broom on, then Lantern on gives "Broom, Lantern".
        Assert.Equal("Broom, Lantern", BepinexPlugin.AutoCollectExhibitList.Value);
        Click(Checkbox("Broom"));
        Assert.Equal("Lantern", BepinexPlugin.AutoCollectExhibitList.Value);
    }

    [Fact]
    public void MenuShowsQuickStartOrResetRun()
    {
        var menu = UiManager.GetPanel<MainMenuPanel>();
        menu.RefreshProfile();
        Assert.True(Find<MainMenuPanel>("ButtonGroup/QuickStartGame").gameObject.activeSelf);
        Assert.False(Find<MainMenuPanel>("ButtonGroup/ResetGame").gameObject.activeSelf);
        // Quick start sits directly before the new game button.
        Assert.Equal(menu.newGameButton.transform.GetSiblingIndex() - 1, Find<MainMenuPanel>("ButtonGroup/QuickStartGame").GetSiblingIndex());

        gm.GameRunSaveData = WitchSave();
        // With a saved run, the menu swaps quick start for reset, placed directly after the
        // restore button.
        menu.RefreshProfile();
        var reset = (RectTransform)Find<MainMenuPanel>("ButtonGroup/ResetGame");
        Assert.True(reset.gameObject.activeSelf);
        Assert.False(Find<MainMenuPanel>("ButtonGroup/QuickStartGame").gameObject.activeSelf);
        Assert.Equal(menu.restoreGameButton.transform.GetSiblingIndex() + 1, reset.GetSiblingIndex());
        Assert.Equal((20f, -100f), (((RectTransform)menu.restoreGameButton.transform).offsetMin.y, reset.offsetMin.y));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LastRunStartsFromNewestRecord(bool autoSeed)
    {
        gm.CurrentProfile.History.Add(new GameRecordSaveData { Player = "Hero", Us = "HeroUsA" });
        // The Witch record is added last and is the one expected, so quick start takes the newest
        // entry.
        gm.CurrentProfile.History.Add(WitchRecord(autoSeed));
        Click(Find<MainMenuPanel>("ButtonGroup/QuickStartGame"));

        AssertWitchRun(gm.CurrentGameRun);
        Assert.Equal(autoSeed, gm.CurrentGameRun!.IsAutoSeed);
        // With IsAutoSeed a new seed is drawn, so only then may RootSeed differ from 4242.
        Assert.Equal(autoSeed, gm.CurrentGameRun.RootSeed != 4242);
        // The started run must also have been saved.
        Assert.NotNull(gm.GameRunSaveData);
    }

    [Fact]
    public void NoHistoryOrUnknownLoadoutShowsError()
    {
        // An empty history gives nothing to repeat.
        Click(Find<MainMenuPanel>("ButtonGroup/QuickStartGame"));
        AssertErrorDialog();

        // A record whose ultimate skill is unknown also ends in the error instead of a run.
        gm.CurrentProfile.History.Add(new GameRecordSaveData { Player = "Witch", Us = "NoSuchUs" });
        Click(Find<MainMenuPanel>("ButtonGroup/QuickStartGame"));
        AssertErrorDialog();
    }

    [Fact]
    public void RandomDrawsSelectableAndSideloaderLoadouts()
    {
        gm.CurrentProfile.History.Add(WitchRecord(false));
        BepinexPlugin.QuickStartBehaviour.Value = QuickStartMode.Random;
        // A Sideloader loadout for Hero is added so the draw can include entries from outside the
        // base game.
        UniqueTracker.Instance.loadoutInfos["Hero"] = new() { new() { ultimateSkill = "HeroUsC", exhibit = "Mirror", deck = new() { "Bolt" } } };
        var drawn = new HashSet<(string, string)>();
        try
        {
            // Draws until HeroUsC appears, at most 200 times; CurrentGameRun is cleared each time
            // so every click starts a new run.
            for (var i = 0; i < 200 && !drawn.Contains(("Hero", "HeroUsC")); i++)
            {
                gm.CurrentGameRun = null;
                Click(Find<MainMenuPanel>("ButtonGroup/QuickStartGame"));
                var run = gm.CurrentGameRun!;
                drawn.Add((run.Player.Id, run.Player.Us!.Id));
                if (run.Player.Us.Id == "HeroUsC")
                    Assert.Equal(("Mirror", "Bolt"), (run.InitExhibit!.Id, run.BaseDeck.Single().Id));
            }
        }
        finally
        {
            // Restored in finally because both are process-wide, and a failed assert would
            // otherwise leak Random mode into later tests.
            BepinexPlugin.QuickStartBehaviour.Value = QuickStartMode.LastRun;
            UniqueTracker.Instance.loadoutInfos.Clear();
        }
        Assert.Contains(("Hero", "HeroUsC"), drawn);
        // Every draw must be one of the five known loadouts: the four base ones and the added one.
        Assert.Subset(new HashSet<(string, string)> { ("Hero", "HeroUsA"), ("Hero", "HeroUsB"), ("Witch", "WitchUsA"), ("Witch", "WitchUsB"), ("Hero", "HeroUsC") }, drawn);
    }

    [Fact]
    public void MenuResetAbandonsSaveThenStartsItAgain()
    {
        // Without a saved run the reset has nothing to abandon and shows the error.
        Click(Find<MainMenuPanel>("ButtonGroup/ResetGame"));
        Confirm();
        AssertErrorDialog();

        gm.GameRunSaveData = WitchSave();
        Click(Find<MainMenuPanel>("ButtonGroup/ResetGame"));
        Confirm();
        Assert.True(UiManager.GetPanel<GameResultPanel>().IsVisible);
        // Abandoning the run records it in the history as a failure.
        Assert.Equal(("Witch", GameRunStatus.Failure), (gm.CurrentProfile.History.Single().Player, gm.CurrentProfile.History.Single().Status));

        Click(Find<GameResultPanel>("Continue"));
        AssertWitchRun(gm.CurrentGameRun);
        // The replacement keeps the save's mode and its fixed, non-automatic seed.
        Assert.Equal((GameMode.FreeMode, false, 4242ul), (gm.CurrentGameRun!.Mode, gm.CurrentGameRun.IsAutoSeed, gm.CurrentGameRun.RootSeed));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MidRunResetEndsRunThenStartsReplacement(bool inBattle)
    {
        var save = WitchSave();
        var run = GameRunController.Restore(save);
        // Starts the run the way the game does, through its coroutine, before the settings panel
        // is opened over it.
        gm.StartCoroutine(gm.CoNewGameRun(run));
        if (inBattle)
            run.Battle = new BattleController();
        UiManager.GetPanel<SettingPanel>().Show();

        Click(Find<SettingPanel>("Root/InGameGroup/ResetGame"));
        Confirm();
        Assert.True(UiManager.GetPanel<GameResultPanel>().IsVisible);
        Assert.False(UiManager.GetPanel<SettingPanel>().IsVisible);
        // The reset button stays disabled while the result panel is up and is enabled again once
        // the new run has started.
        Assert.False(Find<SettingPanel>("Root/InGameGroup/ResetGame").GetComponent<Button>()!.interactable);
        Assert.Equal(GameRunStatus.Failure, gm.CurrentProfile.History.Single().Status);
        // The reset also clears the battle.
        Assert.Null(run.Battle);

        Click(Find<GameResultPanel>("Continue"));
        // A new controller must replace the one that ended.
        Assert.NotSame(run, gm.CurrentGameRun);
        AssertWitchRun(gm.CurrentGameRun);
        Assert.Equal(4242ul, gm.CurrentGameRun!.RootSeed);
        Assert.False(UiManager.GetPanel<MainMenuPanel>().IsVisible);
        Assert.True(Find<SettingPanel>("Root/InGameGroup/ResetGame").GetComponent<Button>()!.interactable);
    }
}
