// Stand-in for the game's core (LBoL.Core): texts, the library of characters, cards, exhibits and
// jade boxes, and the game run, with only what the plug-in, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LBoL.Core.Cards;
using LBoL.Core.SaveData;
using LBoL.Core.Units;
using LBoL.Presentation;
using UnityEngine;

namespace LBoL.Core
{
    public enum Locale { En, ZhS, ZhT, Ja, Pl }

    public static class Localization
    {
        public static Locale CurrentLocale = Locale.En;
        public static Dictionary<string, string> LocalizationTable = new();

        /// <summary>
        /// Builds a fresh table of the game's own texts for the current locale; the host sets
        /// CurrentLocale first.
        /// </summary>
        public static async Task ReloadCommonAsync()
        {
            // This stub holds the same English texts whatever CurrentLocale is, and only these
            // keys, while the game loads the texts of the chosen locale.
            var table = new Dictionary<string, string>
            {
                ["UI.NewGame"] = "New Game",
                ["UI.RestoreGame"] = "Continue",
                ["UI.ReenterStation"] = "Re-enter station",
                ["UI.Confirm"] = "Confirm",
                ["UI.Cancel"] = "Cancel",
                ["UI.Continue"] = "Continue",
                ["Setting.Main"] = "Main",
                ["Setting.Preference"] = "Preference",
                ["MessageDialog.CorruptedGameRunSaveData"] = "The saved run could not be read.",
            };
            LocalizationTable = table;
            await Task.CompletedTask;
        }
    }

    public class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
    {
        static T? instance;

        /// <summary>Made on first use, on a GameObject of its own.</summary>
        public static T Instance => instance ??= new GameObject(typeof(T).Name).AddComponent<T>();

        public virtual void Awake() => instance = (T)this;
    }

    public enum PlayerType { TypeA, TypeB }
    public enum GameMode { FreeMode, StoryMode }
    public enum GameDifficulty { Easy, Hard }
    public enum GameRunStatus { Running, Failure }

    [Flags]
    public enum PuzzleFlag { None = 0, LowMaxHp = 1 }

    public class Exhibit { public string Id = ""; }
    public class UltimateSkill { public string Id = ""; }
    public class JadeBox { public string Id = ""; }
    public class Stage { }

    public class PlayerUnitConfig
    {
        public int? UnlockLevel;
        public string UltimateSkillA = "", UltimateSkillB = "", ExhibitA = "", ExhibitB = "";
        public string[] DeckA = new string[0], DeckB = new string[0];
    }

    /// <summary>Turns the profile's experience into its unlock level.</summary>
    public static class ExpHelper
    {
        public const int MaxLevel = 10;

        public static int GetExpForLevel(int level) => level * 100;

        public static int GetLevelForTotalExp(int exp) => Math.Min(exp / 100, MaxLevel);
    }

    public static class Library
    {
        static readonly Dictionary<string, PlayerUnitConfig> Players = new()
        {
            ["Hero"] = new() { UnlockLevel = 0, UltimateSkillA = "HeroUsA", UltimateSkillB = "HeroUsB", ExhibitA = "Lantern", ExhibitB = "Compass", DeckA = new[] { "Strike", "Strike", "Guard" }, DeckB = new[] { "Strike", "Guard", "Guard" } },
            ["Witch"] = new() { UnlockLevel = 2, UltimateSkillA = "WitchUsA", UltimateSkillB = "WitchUsB", ExhibitA = "Broom", ExhibitB = "Cauldron", DeckA = new[] { "Bolt", "Guard" }, DeckB = new[] { "Frost", "Guard" } },
            ["Rogue"] = new() { UnlockLevel = null, UltimateSkillA = "RogueUs", UltimateSkillB = "RogueUs", ExhibitA = "Dagger", ExhibitB = "Dagger", DeckA = new[] { "Strike" }, DeckB = new[] { "Strike" } },
        };

        public static readonly string[] CardIds = { "Strike", "Guard", "Bolt", "Frost", "Curse" };
        public static readonly string[] ExhibitIds = { "Lantern", "Compass", "Broom", "Cauldron", "Dagger", "Mirror" };

        public static PlayerUnitConfig ConfigOf(string id) => Players[id];

        public static IEnumerable<PlayerUnit> GetSelectablePlayers() => new PlayerUnit[] { new Hero(), new Witch(), new Rogue() };

        public static PlayerUnit CreatePlayerUnit(Type type) => (PlayerUnit)Activator.CreateInstance(type);
        public static UltimateSkill CreateUs(string id) => new() { Id = id };
        public static Exhibit CreateExhibit(string id) => new() { Id = id };
        public static Card CreateCard(string id) => new() { Id = id };
        public static JadeBox CreateJadeBox(string id) => new() { Id = id };
    }

    public class GameRunStartupParameters
    {
        public GameMode Mode;
        public bool ShowRandomResult;
        public ulong? Seed;
        public GameDifficulty Difficulty;
        public PuzzleFlag Puzzles;
        public PlayerUnit? Player;
        public PlayerType PlayerType;
        public Exhibit? InitExhibit;
        public int? InitMoneyOverride;
        public IEnumerable<Card>? Deck;
        public IEnumerable<Stage>? Stages;
        public Type? DebutAdventureType;
        public ProfileSaveData? UserProfile;
        public int UnlockLevel;
        public IEnumerable<JadeBox>? JadeBoxes;
    }

    public class BattleController
    {
        public EnemyGroup EnemyGroup = new();
    }

    public class GameRunController
    {
        public PlayerUnit Player = null!;
        public PlayerType PlayerType;
        public Exhibit? InitExhibit;
        public List<Card> BaseDeck = new();
        public List<JadeBox> JadeBoxes = new();
        public GameMode Mode;
        public bool ShowRandomResult;
        public GameDifficulty Difficulty;
        public PuzzleFlag Puzzles;
        public ulong RootSeed;
        public bool IsAutoSeed;
        public GameRunStatus Status;
        public BattleController? Battle;

        /// <summary>Keeps what it is given; without a seed one is drawn.</summary>
        public static GameRunController Create(GameRunStartupParameters p) => new()
        {
            Player = p.Player!,
            PlayerType = p.PlayerType,
            InitExhibit = p.InitExhibit,
            BaseDeck = p.Deck?.ToList() ?? new(),
            JadeBoxes = p.JadeBoxes?.ToList() ?? new(),
            Mode = p.Mode,
            ShowRandomResult = p.ShowRandomResult,
            Difficulty = p.Difficulty,
            Puzzles = p.Puzzles,
            IsAutoSeed = p.Seed == null,
            RootSeed = p.Seed ?? (ulong)new System.Random().Next(),
        };

        /// <summary>A run as its save data holds it.</summary>
        public static GameRunController Restore(GameRunSaveData save)
        {
            var player = Library.CreatePlayerUnit(Library.GetSelectablePlayers().First(p => p.Id == save.Player.Name).GetType());
            player.SetUs(Library.CreateUs(save.Player.Us));
            var run = Create(new GameRunStartupParameters
            {
                Player = player,
                Mode = save.Mode,
                ShowRandomResult = save.ShowRandomResult,
                Difficulty = save.Difficulty,
                Puzzles = save.Puzzles,
                Seed = save.RootSeed,
                JadeBoxes = save.JadeBoxes.Select(j => Library.CreateJadeBox(j.Name)),
            });
            run.IsAutoSeed = save.IsAutoSeed;
            return run;
        }

        public GameRunSaveData Save() => new()
        {
            Player = new PlayerSaveData { Name = Player.Id, Us = Player.Us?.Id ?? "" },
            JadeBoxes = JadeBoxes.Select(j => new JadeBoxSaveData { Name = j.Id }).ToArray(),
            IsAutoSeed = IsAutoSeed,
            RootSeed = RootSeed,
            Mode = Mode,
            ShowRandomResult = ShowRandomResult,
            Difficulty = Difficulty,
            Puzzles = Puzzles,
        };

        /// <summary>A dead player's battle ends the run, so its records are made here.</summary>
        public void LeaveBattle(EnemyGroup enemyGroup)
        {
            Battle = null;
            if (Player.Status == UnitStatus.Dead)
                GenerateRecords(true, enemyGroup, null, true);
        }

        /// <summary>The run's record joins the profile's history.</summary>
        public void GenerateRecords(bool saveProfile, EnemyGroup? killedBy, string? adventure, bool clearSave)
        {
            var gm = GameMaster.Instance;
            gm.CurrentProfile.History.Add(new GameRecordSaveData
            {
                Player = Player.Id,
                Us = Player.Us?.Id ?? "",
                JadeBoxes = JadeBoxes.Select(j => j.Id).ToArray(),
                IsAutoSeed = IsAutoSeed,
                Seed = RootSeed,
                Difficulty = Difficulty,
                Puzzles = Puzzles,
                Status = Status,
            });
            if (clearSave)
                gm.GameRunSaveData = null;
            if (saveProfile)
                gm.SaveProfile();
        }

        /// <summary>The run ends as a failure and its records are made.</summary>
        public void AbandonGameRun()
        {
            Player.Status = UnitStatus.Dead;
            Status = GameRunStatus.Failure;
            GenerateRecords(true, null, null, true);
        }
    }
}

namespace LBoL.Core.Cards
{
    public class Card { public string Id = ""; }
}

namespace LBoL.Core.Units
{
    public enum UnitStatus { Alive, Dead }

    public class EnemyGroup { }

    public abstract class PlayerUnit
    {
        public string Id => GetType().Name;
        public PlayerUnitConfig Config => Library.ConfigOf(Id);
        public UltimateSkill? Us;
        public int Hp = 80;
        public UnitStatus Status;

        public void SetUs(UltimateSkill? us) => Us = us;
    }

    public class Hero : PlayerUnit { }
    public class Witch : PlayerUnit { }
    public class Rogue : PlayerUnit { }
}

namespace LBoL.Core.SaveData
{
    public class PlayerSaveData
    {
        public string Name = "", Us = "";
    }

    public class JadeBoxSaveData
    {
        public string Name = "";
    }

    /// <summary>The run in progress, as the saves folder keeps it.</summary>
    public class GameRunSaveData
    {
        public PlayerSaveData Player = new();
        public JadeBoxSaveData[] JadeBoxes = new JadeBoxSaveData[0];
        public bool IsAutoSeed;
        public ulong RootSeed;
        public GameMode Mode;
        public bool ShowRandomResult;
        public GameDifficulty Difficulty;
        public PuzzleFlag Puzzles;
    }

    /// <summary>A finished run in the profile's history.</summary>
    public class GameRecordSaveData
    {
        public string Player = "", Us = "";
        public string[] JadeBoxes = new string[0];
        public bool IsAutoSeed;
        public ulong Seed;
        public GameDifficulty Difficulty;
        public PuzzleFlag Puzzles;
        public GameRunStatus Status;
    }

    public class ProfileSaveData
    {
        public int Exp;
        public List<string> CardsRevealed = new(), ExhibitsRevealed = new();
        /// <summary>Finished runs, oldest first.</summary>
        public List<GameRecordSaveData> History = new();
    }
}
