// Stand-in for the game's presentation layer (LBoL.Presentation): the game master with its saves,
// the director, the environment, audio and localized texts, with only what the plug-in, the
// example host and the tests call.
using System;
using System.Collections;
using System.IO;
using LBoL.Core;
using LBoL.Core.SaveData;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Dialogs;
using LBoL.Presentation.UI.Panels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace LBoL.Presentation
{
    public class GameMaster : Singleton<GameMaster>
    {
        /// <summary>Where the host keeps profile.json and run.json.</summary>
        public static string SavesFolder = "saves";
        public static bool DefaultShowRandomResult = true;

        public ProfileSaveData CurrentProfile = new();
        public GameRunController? CurrentGameRun;
        GameRunSaveData? gameRunSaveData;

        public override void Awake()
        {
            base.Awake();
            CurrentProfile = Read<ProfileSaveData>("profile.json") ?? new();
            gameRunSaveData = Read<GameRunSaveData>("run.json");
        }

        /// <summary>The run in progress as saved; every set rewrites run.json, null deletes it.</summary>
        public GameRunSaveData? GameRunSaveData
        {
            get => gameRunSaveData;
            set
            {
                gameRunSaveData = value;
                Write("run.json", value);
            }
        }

        public int CurrentProfileLevel => ExpHelper.GetLevelForTotalExp(CurrentProfile.Exp);

        public void SaveProfile() => Write("profile.json", CurrentProfile);

        static T? Read<T>(string file) where T : class
        {
            var path = Path.Combine(SavesFolder, file);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        static void Write(string file, object? data)
        {
            var path = Path.Combine(SavesFolder, file);
            Directory.CreateDirectory(SavesFolder);
            if (data == null)
                File.Delete(path);
            else
                File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter()));
        }

        /// <summary>Makes the run current and saves it.</summary>
        public IEnumerator CoNewGameRun(GameRunController run)
        {
            CurrentGameRun = run;
            GameRunSaveData = run.Save();
            UiManager.GetPanel<MainMenuPanel>().Hide();
            yield break;
        }

        public static void EndGameProcedure(GameRunController run) => UiManager.GetPanel<GameResultPanel>().Show();

        /// <summary>Clears the run and its save and goes back to the main menu.</summary>
        public static void LeaveGameRun()
        {
            Instance.CurrentGameRun = null;
            Instance.GameRunSaveData = null;
            var menu = UiManager.GetPanel<MainMenuPanel>();
            menu.Show();
            menu.RefreshProfile();
        }

        /// <summary>
        /// Ends the saved run as a failure and shows its result; with nothing to abandon, or when
        /// that fails, the main menu is only refreshed.
        /// </summary>
        public static void RequestAbandonGameRun(bool fromBattle)
        {
            try
            {
                var save = Instance.GameRunSaveData;
                if (save != null)
                {
                    var run = GameRunController.Restore(save);
                    run.AbandonGameRun();
                    EndGameProcedure(run);
                }
                if (save == null)
                {
                    UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[Error:Game] could not abandon the run: {e}");
                UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
            }
        }

        public static void UnloadGameRunUi() { }

        public static void ShowErrorDialogWithKey(string key) => UiManager.GetPanel<MessageDialog>().Show(key, null);
    }

    public static class AudioManager
    {
        public static void PlayBgm(string name, float delay, bool loop) { }
    }
}

namespace LBoL.Presentation.Units
{
    public class GameDirector : Singleton<GameDirector>
    {
        public static void ClearAll() { }
        public static void StopLoreChat() { }
        public static void ClearDoremyEnvironment() { }
        public void LeaveBattle(BattleController battle) { }
    }
}

namespace LBoL.Presentation.Environments
{
    public class Environment : Singleton<Environment>
    {
        public static GameObject? CurrentEnvironment;
        public void ClearEnvironment() => CurrentEnvironment = null;
    }
}

namespace LBoL.Presentation.I10N
{
    public class LocalizedText : MonoBehaviour
    {
        public string key = "";
        public string text = "";

        /// <summary>Shows the key itself when the table lacks it.</summary>
        public void OnLocaleChanged() => text = Localization.LocalizationTable.TryGetValue(key, out var value) ? value : key;
    }
}

namespace LBoL.Base.Extensions
{
    public static class CollectionsExtensions
    {
        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);

        public static void DestroyChildren(this Transform transform)
        {
            for (var i = transform.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
        }
    }
}
