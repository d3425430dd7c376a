/*
 * Holds the mod's own text for five game locales in one static table, keyed by a locale and a full
 * key made of a prefix and a short name. The constants supply both halves of each key, so the same
 * strings build the table entries and can be used elsewhere to look the text up.
 * LocalisationPatches reads LocTable when the game reloads its common text and copies the entries
 * for the current locale into the game's table.
 */
using System.Collections.Generic;
using LBoL.Core;

namespace Companion.Patches;

/// <summary>
/// Static holder with no instances. Every member is a compile-time constant except LocTable, which
/// its initializer fills once when the class is first used.
/// </summary>
public static class LocalisationKeys
{
    /// <summary>
    /// Prefix for button and header labels. A full key is the prefix plus a short name, so "UI." +
    /// "QuickStartGame" gives "UI.QuickStartGame". The profile-unlock description also takes this
    /// prefix rather than SettingsPrefix.
    /// </summary>
    public const string UIPrefix = "UI.";
    /// <summary>
    /// Prefix for option titles and their descriptions. "Setting." + "AutoOpenMap" becomes
    /// "Setting.AutoOpenMap", which under Locale.En maps to "Auto-open map".
    /// </summary>
    public const string SettingsPrefix = "Setting.";
    /// <summary>
    /// Prefix for confirmation prompts; in LocTable only GameResetWarning and ProfileUnlockWarning
    /// are joined with it.
    /// </summary>
    public const string MessageDialogPrefix = "MessageDialog.";

    /// <summary>
    /// A short name is only half a key, and its string value, not the constant's name, is what ends
    /// up in the key: this one yields "UI.ResetGame". Each table entry builds its key from these
    /// constants, so changing a value moves the key for every locale together.
    /// </summary>
    public const string ResetGameButton = "ResetGame";
    /// <summary>
    /// The value differs from the constant's name, so the full key is "UI.QuickStartGame", not
    /// "UI.QuickStartButton".
    /// </summary>
    public const string QuickStartButton = "QuickStartGame";
    /// <summary>
    /// Joined with UIPrefix, it forms "UI.UnlockProfile".
    /// </summary>
    public const string ProfileUnlockButton = "UnlockProfile";
    /// <summary>
    /// Paired with UIPrefix in the table, giving "UI.UnlockProfileDesc"; combining it with
    /// SettingsPrefix would match no entry.
    /// </summary>
    public const string ProfileUnlockDesc = "UnlockProfileDesc";
    /// <summary>
    /// Label for the mod's settings tab, stored as "UI.CompanionConfig"; under Locale.En it reads
    /// "Companion".
    /// </summary>
    public const string ConfigTabHeader = "CompanionConfig";
    /// <summary>
    /// From here to RememberJadeboxesDesc each option has a title name and a matching "Desc" name.
    /// Both take SettingsPrefix in the table, e.g. "Setting.AutoCollectMoney" and
    /// "Setting.AutoCollectMoneyDesc".
    /// </summary>
    public const string AutoCollectMoney = "AutoCollectMoney";
    public const string AutoCollectMoneyDesc = "AutoCollectMoneyDesc";
    public const string AutoCollectExhibits = "AutoCollectExhibits";
    public const string AutoCollectExhibitsDesc = "AutoCollectExhibitsDesc";
    /// <summary>
    /// Under Locale.En, "Setting.AutoCollectThisExhibit" resolves to "Auto-collect this exhibit",
    /// with its own description key alongside.
    /// </summary>
    public const string AutoCollectThisExhibit = "AutoCollectThisExhibit";
    public const string AutoCollectThisExhibitDesc = "AutoCollectThisExhibitDesc";
    /// <summary>
    /// Gives "Setting.AutoCollectTools" and, with the next constant,
    /// "Setting.AutoCollectToolsDesc".
    /// </summary>
    public const string AutoCollectTools = "AutoCollectTools";
    public const string AutoCollectToolsDesc = "AutoCollectToolsDesc";
    /// <summary>
    /// Gives "Setting.AutoOpenMap"; its description key is "Setting.AutoOpenMapDesc".
    /// </summary>
    public const string AutoOpenMap = "AutoOpenMap";
    public const string AutoOpenMapDesc = "AutoOpenMapDesc";
    public const string AutoOpenShop = "AutoOpenShop";
    public const string AutoOpenShopDesc = "AutoOpenShopDesc";
    /// <summary>
    /// Gives "Setting.AutoAdvance"; the English title stored for it is "Auto-advance path".
    /// </summary>
    public const string AutoAdvance = "AutoAdvance";
    public const string AutoAdvanceDesc = "AutoAdvanceDesc";
    /// <summary>
    /// Each locale's description for this option spans three lines joined by "\n": a heading, then
    /// one line per mode. Several locales mark the mode names with vertical bars, and the table
    /// keeps these exactly as written.
    /// </summary>
    public const string QuickStartType = "QuickStartType";
    public const string QuickStartTypeDesc = "QuickStartTypeDesc";
    /// <summary>
    /// Gives "Setting.RememberJadeboxes" and "Setting.RememberJadeboxesDesc".
    /// </summary>
    public const string RememberJadeboxes = "RememberJadeboxes";
    public const string RememberJadeboxesDesc = "RememberJadeboxesDesc";

    /// <summary>
    /// Joined with MessageDialogPrefix. The value reverses the word order of the constant's name,
    /// so the full key is "MessageDialog.ResetGameWarning".
    /// </summary>
    public const string GameResetWarning = "ResetGameWarning";
    /// <summary>
    /// Joined with MessageDialogPrefix, it forms "MessageDialog.ProfileUnlockWarning".
    /// </summary>
    public const string ProfileUnlockWarning = "ProfileUnlockWarning";

    /// <summary>
    /// Keyed by a value tuple so one full key can hold one string per locale; a lookup needs both
    /// parts, compared by value. The initializer assigns through the indexer, so a repeated
    /// (locale, key) pair overwrites the earlier value instead of throwing. En, ZhS, ZhT, Ja and Pl
    /// each cover the same full keys. A locale with no entries adds nothing when the table is
    /// copied.
    /// </summary>
    public static readonly Dictionary<(Locale, string), string> LocTable = new()
    {
        [(Locale.En, UIPrefix + ResetGameButton)] = "Reset Run",
        [(Locale.En, UIPrefix + QuickStartButton)] = "Quick Start",
        [(Locale.En, UIPrefix + ProfileUnlockButton)] = "Unlock profile",
        [(Locale.En, UIPrefix + ConfigTabHeader)] = "Companion",
        [(Locale.En, SettingsPrefix + AutoCollectMoney)] = "Auto-collect money",
        [(Locale.En, SettingsPrefix + AutoCollectExhibits)] = "Auto-collect exhibits",
        [(Locale.En, SettingsPrefix + AutoCollectThisExhibit)] = "Auto-collect this exhibit",
        [(Locale.En, SettingsPrefix + AutoCollectTools)] = "Auto-collect tools",
        [(Locale.En, SettingsPrefix + AutoOpenMap)] = "Auto-open map",
        [(Locale.En, SettingsPrefix + AutoOpenShop)] = "Auto-open shop",
        [(Locale.En, SettingsPrefix + AutoAdvance)] = "Auto-advance path",
        [(Locale.En, SettingsPrefix + QuickStartType)] = "Quick Start mode",
        [(Locale.En, SettingsPrefix + RememberJadeboxes)] = "Jadebox memory",
        [(Locale.En, UIPrefix + ProfileUnlockDesc)] = "Sets the current profile to unlock level 10, reveals all cards and |Exhibits|.",
        [(Locale.En, SettingsPrefix + AutoCollectMoneyDesc)] = "Automatically collect reward money.",
        [(Locale.En, SettingsPrefix + AutoCollectExhibitsDesc)] = "Automatically collect |Exhibits|. Configurable in collection.",
        [(Locale.En, SettingsPrefix + AutoCollectThisExhibitDesc)] = "Automatically collect this exhibit, if enabled in Companion.",
        [(Locale.En, SettingsPrefix + AutoCollectToolsDesc)] = "Automatically collect |Tool| cards (from Ringo or Toolbox).",
        [(Locale.En, SettingsPrefix + AutoOpenMapDesc)] = "Automatically open the map when all rewards are collected or an event is finished.",
        [(Locale.En, SettingsPrefix + AutoOpenShopDesc)] = "Automatically open Takane's shop if you can afford any item or service.",
        [(Locale.En, SettingsPrefix + AutoAdvanceDesc)] = "Automatically advance to next node if there is only one available path.",
        [(Locale.En, SettingsPrefix + QuickStartTypeDesc)] = "Determines behaviour of the Quick Start button.\n|LastRun| - Quick Start will choose the last picked character and deck.\n|Random| - Quick Start will randomly choose the character and deck.",
        [(Locale.En, SettingsPrefix + RememberJadeboxesDesc)] = "Remember selected jadeboxes through game restarts.",
        [(Locale.En, MessageDialogPrefix + GameResetWarning)] = "Reset your current run?",
        [(Locale.En, MessageDialogPrefix + ProfileUnlockWarning)] = "Unlock everything on this profile?",

        [(Locale.ZhS, UIPrefix + ResetGameButton)] = "rosl",
        [(Locale.ZhS, UIPrefix + QuickStartButton)] = "快速开局",
        [(Locale.ZhS, UIPrefix + ProfileUnlockButton)] = "破解版帐号",
        [(Locale.ZhS, UIPrefix + ConfigTabHeader)] = "助手",
        [(Locale.ZhS, SettingsPrefix + AutoCollectMoney)] = "自动抓钱",
        [(Locale.ZhS, SettingsPrefix + AutoCollectExhibits)] = "自动抓展品",
        [(Locale.ZhS, SettingsPrefix + AutoCollectThisExhibit)] = "自动抓此展品",
        [(Locale.ZhS, SettingsPrefix + AutoCollectTools)] = "自动抓道具",
        [(Locale.ZhS, SettingsPrefix + AutoOpenMap)] = "自动开启地图",
        [(Locale.ZhS, SettingsPrefix + AutoOpenShop)] = "自动开启商店",
        [(Locale.ZhS, SettingsPrefix + AutoAdvance)] = "自动前进",
        [(Locale.ZhS, SettingsPrefix + QuickStartType)] = "快速开局模式",
        [(Locale.ZhS, SettingsPrefix + RememberJadeboxes)] = "玉匣记忆",
        [(Locale.ZhS, UIPrefix + ProfileUnlockDesc)] = "将帐号等级提升到10，显示所有卡牌和展品。",
        [(Locale.ZhS, SettingsPrefix + AutoCollectMoneyDesc)] = "自动拾取金钱",
        [(Locale.ZhS, SettingsPrefix + AutoCollectExhibitsDesc)] = "自动抓|展品|。可以在收集总览设定。",
        [(Locale.ZhS, SettingsPrefix + AutoCollectThisExhibitDesc)] = "如在助手mod开启，则自动抓此展品。",
        [(Locale.ZhS, SettingsPrefix + AutoCollectToolsDesc)] = "自动拾取|道具|牌（铃瑚或工具箱）。",
        [(Locale.ZhS, SettingsPrefix + AutoOpenMapDesc)] = "当所有奖励或事件结束后自动开启地图",
        [(Locale.ZhS, SettingsPrefix + AutoOpenShopDesc)] = "如有足够金钱购买任何商品/享用任何服务，则自动开启商店。",
        [(Locale.ZhS, SettingsPrefix + AutoAdvanceDesc)] = "当只有一条能走的路时自动前进。",
        [(Locale.ZhS, SettingsPrefix + QuickStartTypeDesc)] = "控制快速开局的模式。\n|上一局| - 快速开局会选择上一局的角色机体。\n|随机| - 快速开局会选择随机角色机体。",
        [(Locale.ZhS, SettingsPrefix + RememberJadeboxesDesc)] = "记着上一局启用的玉匣",
        [(Locale.ZhS, MessageDialogPrefix + GameResetWarning)] = "确定rosl？",
        [(Locale.ZhS, MessageDialogPrefix + ProfileUnlockWarning)] = "确定破解帐号？",

        [(Locale.ZhT, UIPrefix + ResetGameButton)] = "rosl",
        [(Locale.ZhT, UIPrefix + QuickStartButton)] = "快速開局",
        [(Locale.ZhT, UIPrefix + ProfileUnlockButton)] = "破解版帳號",
        [(Locale.ZhT, UIPrefix + ConfigTabHeader)] = "助手",
        [(Locale.ZhT, SettingsPrefix + AutoCollectMoney)] = "自動抓錢",
        [(Locale.ZhT, SettingsPrefix + AutoCollectExhibits)] = "自動抓展品",
        [(Locale.ZhT, SettingsPrefix + AutoCollectThisExhibit)] = "自動抓此展品",
        [(Locale.ZhT, SettingsPrefix + AutoCollectTools)] = "自動抓道具",
        [(Locale.ZhT, SettingsPrefix + AutoOpenMap)] = "自動開啟地圖",
        [(Locale.ZhT, SettingsPrefix + AutoOpenShop)] = "自動開啟商店",
        [(Locale.ZhT, SettingsPrefix + AutoAdvance)] = "自動前進",
        [(Locale.ZhT, SettingsPrefix + QuickStartType)] = "快速開局模式",
        [(Locale.ZhT, SettingsPrefix + RememberJadeboxes)] = "玉匣記憶",
        [(Locale.ZhT, UIPrefix + ProfileUnlockDesc)] = "將帳號等級提升到10，顯示所有卡牌和展品。",
        [(Locale.ZhT, SettingsPrefix + AutoCollectMoneyDesc)] = "自動拾取金錢",
        [(Locale.ZhT, SettingsPrefix + AutoCollectExhibitsDesc)] = "自動抓|展品|。可以在收集總覽設定。",
        [(Locale.ZhT, SettingsPrefix + AutoCollectThisExhibitDesc)] = "如在助手mod開啟，則自動抓此展品。",
        [(Locale.ZhT, SettingsPrefix + AutoCollectToolsDesc)] = "自動拾取|道具|牌（鈴瑚或工具箱）。",
        [(Locale.ZhT, SettingsPrefix + AutoOpenMapDesc)] = "當所有獎勵或事件結束後自動開啟地圖",
        [(Locale.ZhT, SettingsPrefix + AutoOpenShopDesc)] = "如有足夠金錢購買任何商品/享用任何服務，則自動開啟商店。",
        [(Locale.ZhT, SettingsPrefix + AutoAdvanceDesc)] = "當只有一條能走的路時自動前進。",
        [(Locale.ZhT, SettingsPrefix + QuickStartTypeDesc)] = "控制快速開局的模式。\n|上一局| - 快速開局會選擇上一局的角色機體。\n|隨機| - 快速開局會選擇隨機角色機    體。",
        [(Locale.ZhT, SettingsPrefix + RememberJadeboxesDesc)] = "記著上一局啟用的玉匣",
        [(Locale.ZhT, MessageDialogPrefix + GameResetWarning)] = "確定rosl？",
        [(Locale.ZhT, MessageDialogPrefix + ProfileUnlockWarning)] = "確定破解帳號？",

        [(Locale.Ja, UIPrefix + ResetGameButton)] = "攻略リセット",
        [(Locale.Ja, UIPrefix + QuickStartButton)] = "クイックスタート",
        [(Locale.Ja, UIPrefix + ProfileUnlockButton)] = "セーブデータのアンロック",
        [(Locale.Ja, UIPrefix + ConfigTabHeader)] = "コンパニオン",
        [(Locale.Ja, SettingsPrefix + AutoCollectMoney)] = "資金力の自動取得",
        [(Locale.Ja, SettingsPrefix + AutoCollectExhibits)] = "展示品の自動取得",
        [(Locale.Ja, SettingsPrefix + AutoCollectThisExhibit)] = "この展示品を自動取得",
        [(Locale.Ja, SettingsPrefix + AutoCollectTools)] = "道具の自動取得",
        [(Locale.Ja, SettingsPrefix + AutoOpenMap)] = "マップの自動表示",
        [(Locale.Ja, SettingsPrefix + AutoOpenShop)] = "ショップの自動入店",
        [(Locale.Ja, SettingsPrefix + AutoAdvance)] = "自動で進む",
        [(Locale.Ja, SettingsPrefix + QuickStartType)] = "クイックスタートモード",
        [(Locale.Ja, SettingsPrefix + RememberJadeboxes)] = "Jadebox選択の保存",
        [(Locale.Ja, UIPrefix + ProfileUnlockDesc)] = "現在のセーブデータのアンロックレベルを10にし、すべてのカードを|展示品|を収拾済みにします。",
        [(Locale.Ja, SettingsPrefix + AutoCollectMoneyDesc)] = "報酬の資金力を自動で取得します。",
        [(Locale.Ja, SettingsPrefix + AutoCollectExhibitsDesc)] = "|展示品|を自動で取得します。コレクション画面で設定できます。",
        [(Locale.Ja, SettingsPrefix + AutoCollectThisExhibitDesc)] = "コンパニオンで有効化している場合、この展示品を自動で取得します。",
        [(Locale.Ja, SettingsPrefix + AutoCollectToolsDesc)] = "|道具|カードを自動で取得します（鈴瑚または工具箱から）。",
        [(Locale.Ja, SettingsPrefix + AutoOpenMapDesc)] = "すべての報酬を取得したりイベントが終了したりした時、自動でマップを表示します。",
        [(Locale.Ja, SettingsPrefix + AutoOpenShopDesc)] = "資金が足りている時、たかねの店を自動で開きます。",
        [(Locale.Ja, SettingsPrefix + AutoAdvanceDesc)] = "一本道の時、自動で次へ進みます。",
        [(Locale.Ja, SettingsPrefix + QuickStartTypeDesc)] = "クイックスタートボタンの挙動を決めます。\n|LastRun|――直前の攻略で選択した主人公とデッキでクイックスタート。\n|Random|――ランダムな主人公とデッキでクイックスタート。",
        [(Locale.Ja, SettingsPrefix + RememberJadeboxesDesc)] = "選択したJadeboxをゲーム再起動後も保持します。",
        [(Locale.Ja, MessageDialogPrefix + GameResetWarning)] = "現在の攻略をリセットしますか？",
        [(Locale.Ja, MessageDialogPrefix + ProfileUnlockWarning)] = "現在のセーブデータのすべてをアンロックしますか？",

        [(Locale.Pl, UIPrefix + ResetGameButton)] = "Resetuj Przejście",
        [(Locale.Pl, UIPrefix + QuickStartButton)] = "Szybka Gra",
        [(Locale.Pl, UIPrefix + ProfileUnlockButton)] = "Odblokuj profil",
        [(Locale.Pl, UIPrefix + ConfigTabHeader)] = "Towarzysz",
        [(Locale.Pl, SettingsPrefix + AutoCollectMoney)] = "Zbieraj pieniądze",
        [(Locale.Pl, SettingsPrefix + AutoCollectExhibits)] = "Zbieraj eksponaty",
        [(Locale.Pl, SettingsPrefix + AutoCollectThisExhibit)] = "Zbierz ten eksponat",
        [(Locale.Pl, SettingsPrefix + AutoCollectTools)] = "Zbieraj narzędzia",
        [(Locale.Pl, SettingsPrefix + AutoOpenMap)] = "Auto-otwieranie mapy",
        [(Locale.Pl, SettingsPrefix + AutoOpenShop)] = "Auto-otwieranie sklepu",
        [(Locale.Pl, SettingsPrefix + AutoAdvance)] = "Auto-podróż",
        [(Locale.Pl, SettingsPrefix + QuickStartType)] = "Tryb Szybkiej Gry",
        [(Locale.Pl, SettingsPrefix + RememberJadeboxes)] = "Pamiętaj Szkatułki",
        [(Locale.Pl, UIPrefix + ProfileUnlockDesc)] = "Ustawia obecny profil na poziom odblokowania 10, ujawnia wszystkie karty oraz eksponaty.",
        [(Locale.Pl, SettingsPrefix + AutoCollectMoneyDesc)] = "Automatycznie zbieraj pieniądze za walki.",
        [(Locale.Pl, SettingsPrefix + AutoCollectExhibitsDesc)] = "Automatycznie zbieraj |Eksponaty|. Konfiguracja możliwa w kolekcji.",
        [(Locale.Pl, SettingsPrefix + AutoCollectThisExhibitDesc)] = "Automatycznie zbierz ten eksponat, jeśli została włączona opcja w Towarzyszu.",
        [(Locale.Pl, SettingsPrefix + AutoCollectToolsDesc)] = "Automatycznie zbieraj karty |Narzędzi| (Ringo, Skrzynka na Narzędzia).",
        [(Locale.Pl, SettingsPrefix + AutoOpenMapDesc)] = "Automatycznie otwieraj mapę kiedy wszystkie nagrody zostaną zebrane lub po zakończeniu wydarzeń.",
        [(Locale.Pl, SettingsPrefix + AutoOpenShopDesc)] = "Automatycznie otwieraj sklep Takane kiedy jesteś w stanie zakupić jakikolwiek przedmiot lub usługę.",
        [(Locale.Pl, SettingsPrefix + AutoAdvanceDesc)] = "Automatycznie przechodź do następnego węzła mapy kiedy istnieje tylko jedna ścieżka.",
        [(Locale.Pl, SettingsPrefix + QuickStartTypeDesc)] = "Zmienia zachowanie przycisku Szybkiej Gry.\n|LastRun| - Szybka Gra wybierze postać i talię z ostatniej gry.\n|Random| - Szybka Gra wybierze losową postać i jej talię.",
        [(Locale.Pl, SettingsPrefix + RememberJadeboxesDesc)] = "Zapamiętaj wybrane Cudowne Szkatułki między restartami gry.",
        [(Locale.Pl, MessageDialogPrefix + GameResetWarning)] = "Czy na pewno chcesz zresetować to przejście?",
        [(Locale.Pl, MessageDialogPrefix + ProfileUnlockWarning)] = "Czy na pewno odblokować wszystko na tym profilu?",
    };
}
