/*
 * Adds two kinds of main-menu button and an in-game settings button through Harmony patches: one
 * starts a story run at once, the others restart a run with the same player and ultimate skill.
 * Quick start reads the last run in the profile history. It either reuses that run's player and
 * skill or draws a random pair from EnumerateLoadouts. A reset reads GameMaster's current save
 * data and builds a new run with that run's starting loadout, jade boxes, difficulty, puzzles and,
 * unless auto-seeded, its seed. A mid-run reset stores the save in GameSave and raises
 * HookCoLeave. While that flag is up, AbandonGameRun is skipped, the patched RequestAbandonGameRun
 * jumps past its main-menu refresh, and OnLeaveRun sends LeaveGameRun into CoPostResetGameRun,
 * which tears the run down and starts the new one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Cysharp.Threading.Tasks;
using HarmonyLib;
using Companion.Config;
using Companion.Utils;
using LBoL.Core;
using LBoL.Core.Cards;
using LBoL.Core.SaveData;
using LBoL.Core.Units;
using LBoL.Presentation;
using LBoL.Presentation.Environments;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.Units;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = System.Random;

namespace Companion.Patches;

[HarmonyPatch]
public static class RunQuickstart
{
    /// <summary>
    /// Set by CoMidRunResetGameRun and cleared by OnLeaveRun. The transpiler loads it by its name
    /// string, so renaming the field breaks that patch.
    /// </summary>
    private static bool HookCoLeave = false;
    /// <summary>
    /// Save captured by a mid-run reset; CoPostResetGameRun reads it once and sets it back to null.
    /// </summary>
    private static GameRunSaveData? GameSave = null;

    /// <summary>
    /// Clones orig under parent, sets the clone's offsets when it has a RectTransform, then gives
    /// it its own click handler and label. Example: with orig at sibling index 3, the clone goes to
    /// 3 when positionBeforeOrig is true and to 4 otherwise.
    /// </summary>
    private static GameObject CreateButton(GameObject orig, Transform parent, Vector2 rtfOffMin, Vector2 rtfOffMax, string key, bool positionBeforeOrig, UnityAction call)
    {
        var btnObj = Object.Instantiate(orig, parent);
        btnObj.name = key;
        btnObj.transform.SetSiblingIndex(orig.transform.GetSiblingIndex() + (positionBeforeOrig ? 0 : 1));

        var rtf = btnObj.transform.GetComponent<RectTransform>();
        if (null != rtf)
        {
            rtf.offsetMin = rtfOffMin;
            rtf.offsetMax = rtfOffMax;
        }

        PostCreateButton(btnObj, key, call);
        return btnObj;
    }

    private static void PostCreateButton(GameObject btnObj, string key, UnityAction call)
    {
        var btn = btnObj.GetComponent<Button>();
        // A fresh event replaces whatever listeners the clone holds, so a click runs only call and
        // not the cloned button's action.
        btn.onClick = new Button.ButtonClickedEvent();
        btn.onClick.AddListener(call);

        // The clone must have a LocalizedText child, whose key becomes e.g. "UI.ResetGame".
        var btnText = btnObj.GetComponentInChildren<LBoL.Presentation.I10N.LocalizedText>();
        btnText.key = $"UI.{key}";
    }

    /// <summary>
    /// Builds the set of (player id, ultimate skill id) pairs to draw from. Each selectable player
    /// with a non-null UnlockLevel adds its A and B skills; the inner set folds them into one pair
    /// when A equals B. Being a set, it drops duplicates and has no fixed order.
    /// </summary>
    private static IEnumerable<(string, string)> EnumerateLoadouts()
    {
        HashSet<(string, string)> combos = Library.GetSelectablePlayers()
            .Where(ply => ply.Config.UnlockLevel != null)
            .SelectMany(ply => new HashSet<(string, string)>() {
                (ply.Id, ply.Config.UltimateSkillA),
                (ply.Id, ply.Config.UltimateSkillB)
            })
            .ToHashSet();

        if (BepinexPlugin.SideloaderAvailable)
        {
            combos.UnionWith(SideloaderWrapper.EnumerateLoadouts());
        }

        return combos;
    }

    /// <summary>
    /// Builds a fresh player unit of the selectable player's type with the skill usId set on it. It
    /// also yields the player type, starting exhibit and deck that belong to that skill. Returns
    /// false after logging when the player is unknown or no loadout matches; ply may already be
    /// assigned by then.
    /// </summary>
    private static bool TryCreateLoadout(string playerName, string usId, out PlayerUnit? ply, out PlayerType plyType, out Exhibit? startingExhibit, out IEnumerable<Card>? startingDeck)
    {
        ply = null;
        plyType = PlayerType.TypeA;
        startingExhibit = null;
        startingDeck = null;

        PlayerUnit? refPly = Library.GetSelectablePlayers().Where(p => p.Id == playerName).FirstOrDefault();
        if (null == refPly)
        {
            BepinexPlugin.log.LogError($"(RunQuickstart.TryCreateLoadout) could not create loadout: unknown player {playerName}");
            return false;
        }

        var playerCfg = refPly.Config;

        ply = Library.CreatePlayerUnit(refPly.GetType());
        UltimateSkill? startingUs = null;
        // (false, false) means usId is neither built-in skill, so only the sideloader can supply
        // this loadout.
        var findCombo = (playerCfg.UltimateSkillA == usId, playerCfg.UltimateSkillB == usId);
        if (findCombo == (false, false))
        {
            // On the sideloader path plyType keeps its TypeA default.
            if (!BepinexPlugin.SideloaderAvailable || !SideloaderWrapper.TryGetLoadout(playerName, usId, out startingUs, out startingExhibit, out startingDeck))
            {
                BepinexPlugin.log.LogError($"(RunQuickstart.TryCreateLoadout) loadout for {playerName} with Us {usId} not found");
                return false;
            }
        }
        else
        {
            // When A and B name the same skill, the A side wins for type, exhibit and deck.
            plyType = (usId == playerCfg.UltimateSkillA) ? PlayerType.TypeA : PlayerType.TypeB;
            startingUs = Library.CreateUs(usId == playerCfg.UltimateSkillA ? playerCfg.UltimateSkillA : playerCfg.UltimateSkillB);
            startingExhibit = Library.CreateExhibit(usId == playerCfg.UltimateSkillA ? playerCfg.ExhibitA : playerCfg.ExhibitB);
            // The deck is a deferred Select, so cards are created each time it is enumerated.
            startingDeck = (usId == playerCfg.UltimateSkillA ? playerCfg.DeckA : playerCfg.DeckB).Select(c => Library.CreateCard(c));
        }

        ply.SetUs(startingUs);

        return true;
    }

    /// <summary>
    /// Builds a story-mode run from the profile's last history entry. Returns null after logging
    /// and refreshing the main-menu profile on any failure, thrown exceptions included.
    /// </summary>
    private static GameRunController? NewQuickStartRun()
    {
        if (!Profile.TryGetLastRunInHistory(out var save))
        {
            BepinexPlugin.log.LogError($"(RunQuickstart.NewQuickStartRun) could not start game run - could not get last run from profile");
            UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
            return null;
        }

        try
        {
            string playerName = save.Player;
            string usId = save.Us;

            // LastRun and any unknown mode keep the history entry's player and skill. Example for
            // Random: with 6 loadouts, Next(0, 6) gives an index from 0 to 5. With none, Next(0,
            // 0) gives 0 and the indexer throws, which the catch turns into null.
            switch (BepinexPlugin.QuickStartBehaviour.Value)
            {
                case QuickStartMode.LastRun:
                default:
                    break;
                case QuickStartMode.Random:
                    var loadouts = EnumerateLoadouts().ToList();
                    var drawnLoadout = new Random().Next(0, loadouts.Count);
                    (playerName, usId) = loadouts[drawnLoadout];
                    break;
            }

            if (!TryCreateLoadout(playerName, usId, out var ply, out var plyType, out var exhibit, out var deck))
            {
                BepinexPlugin.log.LogError($"(RunQuickstart.NewQuickStartRun) could not start game run - loadout creation failed");
                UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                return null;
            }

            var gm = Singleton<GameMaster>.Instance;
            var profile = gm.CurrentProfile;
            if (null == profile)
            {
                BepinexPlugin.log.LogError($"(RunQuickstart.NewQuickStartRun) could not start game run - no profile selected");
                UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                return null;
            }

            // Jade boxes are recreated from the history entry's ids, lazily like the deck.
            var jades = save.JadeBoxes.Select(j => Library.CreateJadeBox(j));

            var startData = MainMenuPanel.DefaultMode;

            // Mode is always StoryMode, the seed is reused only when the old run was not
            // auto-seeded, and stages and the debut adventure come from MainMenuPanel.DefaultMode.
            return GameRunController.Create(new GameRunStartupParameters()
            {
                Mode = GameMode.StoryMode,
                ShowRandomResult = GameMaster.DefaultShowRandomResult,

                Seed = save.IsAutoSeed ? null : save.Seed,
                Difficulty = save.Difficulty,
                Puzzles = save.Puzzles,

                Player = ply,
                PlayerType = plyType,
                InitExhibit = exhibit,
                InitMoneyOverride = null,

                Deck = deck,
                Stages = startData.StagesCreateFunc(),
                DebutAdventureType = startData.DebutAdventure,
                UserProfile = profile,
                UnlockLevel = gm.CurrentProfileLevel,
                JadeBoxes = jades
            });
        }
        catch (System.Exception e)
        {
            BepinexPlugin.log.LogError($"(RunQuickstart.NewQuickStartRun) could not start game run:\n{e}");
            UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
            return null;
        }

    }

    /// <summary>
    /// Like NewQuickStartRun, but reads player, skill, jade box names, mode, ShowRandomResult and
    /// RootSeed from a full save. Deck and exhibit are the skill's starting ones, not the saved
    /// run's.
    /// </summary>
    private static GameRunController? NewRunFromSave(GameRunSaveData save)
    {
        var playerName = save.Player.Name;
        var usId = save.Player.Us;
        try
        {
            if (!TryCreateLoadout(playerName, usId, out var ply, out var plyType, out var exhibit, out var deck))
            {
                BepinexPlugin.log.LogError($"(RunQuickstart.NewRunFromSave) could not start game run - loadout creation failed");
                UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                return null;
            }

            var jades = save.JadeBoxes.Select(j => Library.CreateJadeBox(j.Name));

            ulong? seed = null;
            if (!save.IsAutoSeed)
                seed = save.RootSeed;

            var startData = MainMenuPanel.DefaultMode;

            var gm = Singleton<GameMaster>.Instance;
            var profile = gm.CurrentProfile;
            if (null == profile)
            {
                BepinexPlugin.log.LogError($"(RunQuickstart.NewRunFromSave) could not start game run - no profile selected");
                UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                return null;
            }

            return GameRunController.Create(new GameRunStartupParameters()
            {
                Mode = save.Mode,
                ShowRandomResult = save.ShowRandomResult,

                Seed = seed,
                Difficulty = save.Difficulty,
                Puzzles = save.Puzzles,

                Player = ply,
                PlayerType = plyType,
                InitExhibit = exhibit,
                InitMoneyOverride = null,

                Deck = deck,
                Stages = startData.StagesCreateFunc(),
                DebutAdventureType = startData.DebutAdventure,
                UserProfile = profile,
                UnlockLevel = gm.CurrentProfileLevel,
                JadeBoxes = jades
            });
        }
        catch (System.Exception e)
        {
            BepinexPlugin.log.LogError($"(RunQuickstart.NewRunFromSave) could not start game run:\n{e}");
            UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
            return null;
        }
    }

    /// <summary>
    /// Runs coro on GameMaster with the current save data. Without save data it only shows the
    /// CorruptedGameRunSaveData error dialog.
    /// </summary>
    private static void ResetGameRun(System.Func<GameRunSaveData, IEnumerator> coro)
    {
        var gm = Singleton<GameMaster>.Instance;
        var save = gm.GameRunSaveData;
        if (null != save)
        {
            gm.StartCoroutine(coro(save));
        }
        else
        {
            GameMaster.ShowErrorDialogWithKey("CorruptedGameRunSaveData");
        }
    }

    [HarmonyPatch(typeof(GameRunController))]
    private class GameRunController_Patches
    {
        /// <summary>
        /// Returning false skips the original, so the AbandonGameRun call inside a mid-run reset
        /// does nothing.
        /// </summary>
        [HarmonyPatch(nameof(GameRunController.AbandonGameRun))]
        [HarmonyPrefix]
        private static bool SkipAbandonGameRunOnRequest(GameRunController __instance)
        {
            return (!RunQuickstart.HookCoLeave);
        }
    }

    [HarmonyPatch(typeof(GameMaster))]
    private class GameMaster_Patches
    {
        /// <summary>
        /// Tears the old run down in order: battle UI first if a battle is running, then the run
        /// UI, then the current run, environment, director state and run UI assets. Only after that
        /// is the new run built from GameSave and started. Throws when called outside a run.
        /// </summary>
        private static IEnumerator CoPostResetGameRun(GameMaster gm)
        {
            if (null == gm.CurrentGameRun)
                throw new System.InvalidOperationException("Not in game-run");

            yield return UiManager.ShowLoading(0.5f).ToCoroutine();
            if (null != gm.CurrentGameRun.Battle)
            { // force leave ongoing battle to properly free resources
                UiManager.LeaveBattle();
            }
            UiManager.LeaveGameRun();
            gm.CurrentGameRun = null;

            var environment = Environment.Instance;
            if (null != Environment.CurrentEnvironment)
            {
                environment.ClearEnvironment();
            }
            GameDirector.ClearAll();
            GameMaster.UnloadGameRunUi();

            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            // Reading and clearing in one step means one reset's save cannot be reused by a later
            // one; CoMidRunResetGameRun sets it before raising HookCoLeave, the only way here.
            var save = GameSave;
            GameSave = null;
            var quickStart = RunQuickstart.NewRunFromSave(save!);
            // If the new run cannot be built, NewRunFromSave has already logged it and no run is
            // started.
            if (null != quickStart)
            {
                AudioManager.PlayBgm("Stage1", 0f, loop:false);
                AudioManager.PlayBgm("Stage1", 0f, loop:true);
                yield return gm.CoNewGameRun(quickStart);
            }
        }

        /// <summary>
        /// Disables the settings panel's reset button once a run ends, so it cannot restart a
        /// finished run.
        /// </summary>
        [HarmonyPatch(nameof(GameMaster.EndGameProcedure))]
        [HarmonyPrefix]
        private static void OnGameEnd()
        {
            if (null != SettingPanel_Patches.ResetGameBtn)
            {
                SettingPanel_Patches.ResetGameBtn.interactable = false;
            }
        }

        /// <summary>
        /// Every new run, the one a reset starts included, can be reset again after OnGameEnd.
        /// </summary>
        [HarmonyPatch(nameof(GameMaster.CoNewGameRun))]
        [HarmonyPrefix]
        private static void OnNewRun()
        {
            if (null != SettingPanel_Patches.ResetGameBtn)
            {
                SettingPanel_Patches.ResetGameBtn.interactable = true;
            }
        }

        /// <summary>
        /// While HookCoLeave is up, clears it, stops lore chat and every GameMaster coroutine,
        /// starts CoPostResetGameRun and skips the original LeaveGameRun. Clearing the flag first
        /// lets later leaves run normally.
        /// </summary>
        [HarmonyPatch(nameof(GameMaster.LeaveGameRun))]
        [HarmonyPrefix]
        private static bool OnLeaveRun()
        {
            if (RunQuickstart.HookCoLeave)
            {
                RunQuickstart.HookCoLeave = false;
                var gm = Singleton<GameMaster>.Instance;
                GameDirector.StopLoreChat();
                gm.StopAllCoroutines();
                gm.StartCoroutine(CoPostResetGameRun(gm));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds two HookCoLeave checks to RequestAbandonGameRun, each placed just before a
        /// GetPanel&lt;MainMenuPanel&gt;().RefreshProfile() pair so that a reset skips the
        /// main-menu refresh. Every original instruction is first logged at debug level.
        /// </summary>
        [HarmonyPatch(nameof(GameMaster.RequestAbandonGameRun))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> SkipMainMenuPanel(IEnumerable<CodeInstruction> instructions, ILGenerator gen)
        {
            foreach (var inst in instructions)
                BepinexPlugin.log.LogDebug(inst);

            CodeMatch[] matchList = {
                new CodeMatch(OpCodes.Call, AccessTools.Method(typeof(UiManager), "GetPanel", null, new System.Type[] { typeof(MainMenuPanel) })),
                new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(MainMenuPanel), "RefreshProfile")),
            };

            var codeMatcher = new CodeMatcher(instructions, gen);
            var foundLast = false;
            // Steps forward through matches until the instruction right after a matched pair
            // carries a label, which becomes the first branch target.
            while (!foundLast)
            {
                codeMatcher.MatchStartForward(matchList);
                codeMatcher.Advance(matchList.Length);
                foundLast = codeMatcher.Labels.Count > 0;
            }

            var label = codeMatcher.Labels[0];
            var condit = new CodeInstruction(OpCodes.Ldsfld, AccessTools.Field(typeof(RunQuickstart), "HookCoLeave"));
            // Moves back onto the GetPanel call and hands its labels to the new load, so jumps
            // that targeted the refresh now run the check first.
            codeMatcher.Advance(-matchList.Length).Instruction.MoveLabelsTo(condit);
            codeMatcher.InsertAndAdvance(
                condit,
                new CodeInstruction(OpCodes.Brtrue, label)
            );

            // Finds a leave (or leave.s) followed directly by ret and labels that leave as the
            // second branch target.
            codeMatcher.MatchStartForward(new CodeMatch[] { CodeMatch.WithOpcodes(new() { OpCodes.Leave, OpCodes.Leave_S }), new CodeMatch(OpCodes.Ret) });

            codeMatcher.CreateLabel(out var leaveLabel);
            // Searching backwards from that leave finds the nearest earlier refresh pair.
            codeMatcher.MatchStartBackwards(matchList);
            
            // Insert does not advance, so the check lands just before that GetPanel call; the
            // call's labels stay where they are.
            codeMatcher.Insert(
                new CodeInstruction(OpCodes.Ldsfld, AccessTools.Field(typeof(RunQuickstart), "HookCoLeave")),
                new CodeInstruction(OpCodes.Brtrue, leaveLabel)
            );


            return codeMatcher.InstructionEnumeration();
        }
    }

    [HarmonyPatch(typeof(MainMenuPanel))]
    private class MainMenuPanel_Patches
    {
        /// <summary>
        /// Set by PanelAwake and shown or hidden by PanelRefreshProfile; null until Awake has run.
        /// </summary>
        private static GameObject? ResetGameObj = null;
        private static GameObject? QuickStartGameObj = null;

        /// <summary>
        /// Refuses to start while a run is active. On failure, NewQuickStartRun has already logged
        /// the cause and this shows the error dialog.
        /// </summary>
        private static void QuickStartGameRun()
        {
            var gm = Singleton<GameMaster>.Instance;
            if (null != gm.CurrentGameRun)
            {
                BepinexPlugin.log.LogError($"(MainMenuPanel.QuickStartGameRun) Already in game-run");
                return;
            }

            var quickStart = RunQuickstart.NewQuickStartRun();
            if (null != quickStart)
            {
                gm.StartCoroutine(gm.CoNewGameRun(quickStart));
            }
            else
            {
                GameMaster.ShowErrorDialogWithKey("CorruptedGameRunSaveData");
            }

        }

        /// <summary>
        /// Main-menu reset of a saved run. The save passed in is captured before the abandon
        /// request, and with HookCoLeave false here the patched abandon path behaves as the
        /// original.
        /// </summary>
        private static IEnumerator CoMenuResetGameRun(GameRunSaveData save)
        {
            var grPanel = UiManager.GetPanel<GameResultPanel>();

            GameMaster.RequestAbandonGameRun(false);

            yield return new WaitWhile(() => grPanel.IsVisible); // wait for game result panel to go away as request-abandon-game-run is asynchronous.

            var quickstart = RunQuickstart.NewRunFromSave(save);
            if (null != quickstart)
            {
                yield return Singleton<GameMaster>.Instance.CoNewGameRun(quickstart);
            }
        }

        /// <summary>
        /// The Find checks stop a repeated Awake from adding the buttons twice.
        /// </summary>
        [HarmonyPatch(nameof(MainMenuPanel.Awake))]
        [HarmonyPostfix]
        private static void PanelAwake(MainMenuPanel __instance)
        {
            var buttonGroup = __instance.mainMenuButtonGroup.transform;

            // inject Reset Game button
            if (null == buttonGroup.Find("ResetGame"))
            {
                var restoreButton = __instance.restoreGameButton.gameObject;
                // Moves every transform it meets (inactive ones and the group itself included) 120
                // units up, stopping after the restore button. The reset clone then takes the
                // restore button's original offsets. Example: a restore button at offsetMin y -60
                // moves to 60, and the clone sits at -60 right after it.
                foreach (var item in buttonGroup.GetComponentsInChildren<Transform>(true))
                {
                    var rtf = item.GetComponent<RectTransform>();
                    if (null != rtf)
                    {
                        var offMin = rtf.offsetMin;
                        var offMax = rtf.offsetMax;
                        rtf.offsetMin += UnityEngine.Vector2.up * 120;
                        rtf.offsetMax += UnityEngine.Vector2.up * 120;
                        if (item.name == restoreButton.name)
                        {
                            ResetGameObj = CreateButton(restoreButton, buttonGroup, offMin, offMax, "ResetGame", false, () => Utils.UI.ConfirmationPopup("ResetGameWarning", () => RunQuickstart.ResetGameRun(CoMenuResetGameRun)));
                            break;
                        }
                    }
                }
            }

            if (null == buttonGroup.Find("QuickStartGame"))
            {
                var newGameButton = __instance.newGameButton.gameObject;
                var rtf = newGameButton.GetComponent<RectTransform>();
                if (null != rtf)
                {
                    // Quick start is placed just before the new-game button with offsets 120 units
                    // above it; no other buttons are moved for it.
                    QuickStartGameObj = CreateButton(newGameButton, buttonGroup, rtf.offsetMin + UnityEngine.Vector2.up * 120, rtf.offsetMax + UnityEngine.Vector2.up * 120, "QuickStartGame", true, QuickStartGameRun);
                }
            }
        }

        /// <summary>
        /// A saved run shows the reset button and hides quick start; otherwise the reverse.
        /// </summary>
        [HarmonyPatch(nameof(MainMenuPanel.RefreshProfile))]
        [HarmonyPostfix]
        private static void PanelRefreshProfile(MainMenuPanel __instance)
        {
            var gm = Singleton<GameMaster>.Instance;
            var hasSavedRun = (null != gm.GameRunSaveData);
            ResetGameObj?.SetActive(hasSavedRun);
            QuickStartGameObj?.SetActive(!hasSavedRun);
        }
    }

    [HarmonyPatch(typeof(SettingPanel))]
    private class SettingPanel_Patches
    {
        public static Button? ResetGameBtn = null;

        /// <summary>
        /// In-run reset. It marks the player dead and the run failed, leaves any battle (or writes
        /// run records when not in one), hides the run's panels and ends the game procedure. With
        /// HookCoLeave up, the next LeaveGameRun is sent on to CoPostResetGameRun.
        /// </summary>
        private static IEnumerator CoMidRunResetGameRun(GameRunSaveData save)
        {
            var grPanel = UiManager.GetPanel<GameResultPanel>();

            var gm = Singleton<GameMaster>.Instance;
            var director = Singleton<GameDirector>.Instance;

            var gameRun = gm.CurrentGameRun;
            // GameSave must be set before the flag, since OnLeaveRun may fire as soon as
            // HookCoLeave is true.
            RunQuickstart.GameSave = save;
            RunQuickstart.HookCoLeave = true;

            gm.StopAllCoroutines();

            gameRun.Player.Hp = 0;
            gameRun.Player.Status = LBoL.Core.Units.UnitStatus.Dead;
            gameRun.Status = GameRunStatus.Failure;

            var battle = gameRun.Battle;
            if (null != battle)
            {
                // The run, the UI and the director each leave the battle, so none keeps battle
                // state when the run ends.
                gameRun.LeaveBattle(battle.EnemyGroup);
                UiManager.LeaveBattle();

                director.LeaveBattle(battle);
            }
            else
            {
                gameRun.GenerateRecords(true, null, null, true);
            }

            GameDirector.ClearDoremyEnvironment();

            UiManager.GetPanel<BattleManaPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<BossExhibitPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<CardDetailPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<ExhibitInfoPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<GapOptionsPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<HintPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<MapPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<NazrinDetectPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<PlayBoard>().gameObject.SetActive(value: false);
            UiManager.GetPanel<PopupHud>().gameObject.SetActive(value: false);
            UiManager.GetPanel<RewardPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<SelectCardPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<ShopPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<ShowCardsPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<SettingPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<SystemBoard>().mapButton.enabled = false;
            UiManager.GetPanel<SpellPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<UltimateSkillPanel>().gameObject.SetActive(value: false);
            UiManager.GetPanel<VnPanel>().gameObject.SetActive(value: false);

            // Skipped by SkipAbandonGameRunOnRequest while HookCoLeave is up; EndGameProcedure
            // also triggers OnGameEnd, which disables the reset button.
            gameRun.AbandonGameRun();
            GameMaster.EndGameProcedure(gameRun);

            yield return new WaitWhile(() => grPanel.IsVisible); // wait for game result panel to go away
        }

        [HarmonyPatch(nameof(SettingPanel.Awake))]
        [HarmonyPostfix]
        private static void PanelAwake(SettingPanel __instance)
        {
            // The reset button joins the in-game group as a clone of the re-enter-station button.
            Transform buttonGroup = __instance.inGameGroup.gameObject.transform;

            // inject Reset Game button
            if (null == buttonGroup.Find("ResetGame"))
            {
                var reenterStationButton = __instance.reenterStationButton.gameObject;

                var resetGame = GameObject.Instantiate(reenterStationButton, buttonGroup);
                resetGame.name = "ResetGame";
                // Fixed index 2 puts it third in the group, whatever the other buttons' order.
                resetGame.transform.SetSiblingIndex(2);

                RunQuickstart.PostCreateButton(resetGame, "ResetGame", () => Utils.UI.ConfirmationPopup("ResetGameWarning", () => RunQuickstart.ResetGameRun(CoMidRunResetGameRun)));

                // Kept so OnGameEnd can disable it once the run is over and OnNewRun enable it again.
                ResetGameBtn = resetGame.GetComponent<Button>();
            }
        }
    }
}
