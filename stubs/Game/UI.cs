// Stand-in for the game's UI (LBoL.Presentation.UI): the panels the plug-in opens, patches or hides,
// each with just the children the plug-in finds by name, its widgets, tooltips and message dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using LBoL.Core;
using LBoL.Presentation.I10N;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LBoL.Presentation.UI
{
    public static class UiManager
    {
        /// <summary>The panels made so far, in the order they were made.</summary>
        public static readonly Dictionary<Type, UiPanel> Panels = new();

        /// <summary>Makes each panel, hidden, on first use: its layout first, then its Awake.</summary>
        public static T GetPanel<T>() where T : UiPanel, new()
        {
            if (Panels.TryGetValue(typeof(T), out var made))
                return (T)made;
            var panel = new GameObject(typeof(T).Name).AttachComponent(new T());
            panel.gameObject.SetActive(false);
            Panels[typeof(T)] = panel;
            panel.Layout();
            return GameObject.SendAwake(panel);
        }

        /// <summary>
        /// This stub returns a finished task at once and ignores duration, whereas the game shows
        /// its loading screen.
        /// </summary>
        public static Cysharp.Threading.Tasks.UniTask ShowLoading(float duration) => default;
        public static void LeaveBattle() { }
        public static void LeaveGameRun() { }
    }

    public class UiPanel : MonoBehaviour
    {
        public bool IsVisible => gameObject.activeSelf;
        public virtual void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);

        /// <summary>Builds the children that the plug-in finds by name, before Awake.</summary>
        public virtual void Layout() { }

        public static T Add<T>(Component parent, string name) where T : Component, new()
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent.transform);
            return g.GetComponent<T>() ?? g.AddComponent<T>();
        }

        public static T AddWithText<T>(Component parent, string name, string key, string textName = "Text") where T : Component, new()
        {
            var control = Add<T>(parent, name);
            Add<LocalizedText>(control, textName).key = key;
            return control;
        }
    }

    public enum TooltipDirection { Down }
    public enum TooltipAlignment { Min, Center }

    public class SimpleTooltipSource : MonoBehaviour
    {
        public string titleKey = "", descriptionKey = "";
        public TooltipDirection direction;
        public TooltipAlignment alignment;

        public static SimpleTooltipSource CreateWithGeneralKey(GameObject target, string titleKey, string descriptionKey)
        {
            var source = target.AddComponent<SimpleTooltipSource>();
            source.titleKey = titleKey;
            source.descriptionKey = descriptionKey;
            return source;
        }

        public SimpleTooltipSource WithPosition(TooltipDirection direction, TooltipAlignment alignment)
        {
            this.direction = direction;
            this.alignment = alignment;
            return this;
        }
    }
}

namespace LBoL.Presentation.UI.Widgets
{
    public class CommonButtonWidget : MonoBehaviour
    {
        public Button button = null!;
    }

    public class MuseumExhibitWidget : MonoBehaviour
    {
        public Exhibit Exhibit = null!;
    }

    public class PuzzleToggleWidget : MonoBehaviour
    {
        public Toggle Toggle = null!;

        /// <summary>Marks the toggle as the last of its row, which only changes its look.</summary>
        public void SetEnd() { }
    }
}

namespace LBoL.Presentation.UI.ExtraWidgets
{
    public class SwitchWidget : MonoBehaviour
    {
        public UnityEvent<bool> onToggleChanged = new();
        public bool IsOn;

        public void SetValueWithoutNotifier(bool value, bool instant) => IsOn = value;

        /// <summary>A click flips the switch and notifies.</summary>
        public void OnClick()
        {
            IsOn = !IsOn;
            onToggleChanged.Invoke(IsOn);
        }
    }
}

namespace LBoL.Presentation.UI.Dialogs
{
    public class MessageDialog : UiPanel
    {
        public LocalizedText text = null!;
        public Button confirm = null!, cancel = null!;

        public override void Layout()
        {
            text = Add<LocalizedText>(this, "Text");
            confirm = AddWithText<Button>(this, "Confirm", "UI.Confirm");
            cancel = AddWithText<Button>(this, "Cancel", "UI.Cancel");
            cancel.onClick.AddListener(Hide);
        }

        /// <summary>Shows "MessageDialog.key"; without an action it has one button.</summary>
        public void Show(string key, Action? onConfirm)
        {
            text.key = "MessageDialog." + key;
            confirm.onClick = new();
            confirm.onClick.AddListener(() =>
            {
                Hide();
                onConfirm?.Invoke();
            });
            cancel.gameObject.SetActive(onConfirm != null);
            Show();
        }
    }
}

namespace LBoL.Presentation.UI.Panels
{
    public class SettingPanel : UiPanel
    {
        public List<CanvasGroup> tabs = new();
        public Transform inGameGroup = null!;
        public Button reenterStationButton = null!;

        public override void Layout()
        {
            var root = Add<RectTransform>(this, "Root");
            var tabButtons = Add<RectTransform>(root, "Tabs");
            foreach (var name in new[] { "Main", "Preference" })
            {
                var button = AddWithText<Toggle>(tabButtons, name, "Setting." + name);
                button.isOn = name == "Main";
                Add<Image>(button, "Icon");
                tabs.Add(Add<CanvasGroup>(root, name));
            }
            var left = Add<RectTransform>(tabs[0], "LeftPanel");
            AddWithText<TMP_Dropdown>(left, "Resolution", "Setting.Resolution", "KeyTmp");
            AddWithText<SwitchWidget>(left, "FullScreen", "Setting.FullScreen", "KeyTmp");
            Add<RectTransform>(Add<RectTransform>(tabs[0], "RightPanel"), "Master");
            var right = Add<RectTransform>(tabs[1], "RightPanel");
            AddWithText<TMP_Dropdown>(right, "HintLevel", "Setting.HintLevel", "KeyTmp");
            var resetHint = AddWithText<CommonButtonWidget>(Add<RectTransform>(right, "ResetHint"), "ResetHint", "Setting.ResetHint", "Text (TMP)");
            resetHint.button = resetHint.gameObject.AddComponent<Button>();
            inGameGroup = Add<RectTransform>(root, "InGameGroup");
            reenterStationButton = AddWithText<Button>(inGameGroup, "ReenterStation", "UI.ReenterStation");
        }

        /// <summary>Wires the tab buttons, then shows the first tab and turns the other buttons off.</summary>
        public void Awake()
        {
            var toggles = transform.Find("Root/Tabs")!.GetComponentsInChildren<Toggle>(true);
            foreach (var toggle in toggles)
                toggle.onValueChanged.AddListener(_ => UI_OnTabToggleChanged(toggle));
            SwitchToTab(0);
            foreach (var toggle in toggles.Skip(1))
                toggle.isOn = false;
        }

        /// <summary>The in-run group shows only during a run.</summary>
        public override void Show()
        {
            inGameGroup.gameObject.SetActive(GameMaster.Instance.CurrentGameRun != null);
            base.Show();
        }

        public void UI_OnTabToggleChanged(Toggle item) => SwitchToTab(item.transform.GetSiblingIndex());

        public void SwitchToTab(int index)
        {
            for (var i = 0; i < tabs.Count; i++)
                tabs[i].gameObject.SetActive(i == index);
        }
    }

    public class MainMenuPanel : UiPanel
    {
        public class GameModeData
        {
            public Func<Stage[]> StagesCreateFunc = () => new Stage[0];
            public Type? DebutAdventure;
        }

        public static GameModeData DefaultMode = new();
        public Transform mainMenuButtonGroup = null!;
        public Button restoreGameButton = null!, newGameButton = null!;

        public override void Layout()
        {
            mainMenuButtonGroup = Add<RectTransform>(this, "ButtonGroup");
            restoreGameButton = MenuButton("RestoreGame", -100);
            newGameButton = MenuButton("NewGame", -220);
        }

        Button MenuButton(string name, float y)
        {
            var button = AddWithText<Button>(mainMenuButtonGroup, name, "UI." + name);
            var rect = (RectTransform)button.transform;
            rect.offsetMin = new Vector2(0, y);
            rect.offsetMax = new Vector2(300, y + 60);
            return button;
        }

        /// <summary>The menu's own buttons are laid out already; the plug-in adds its own after this.</summary>
        public void Awake() { }

        public void RefreshProfile() => restoreGameButton.gameObject.SetActive(GameMaster.Instance.GameRunSaveData != null);
    }

    public class MuseumPanel : UiPanel
    {
        public Dictionary<string, List<MuseumExhibitWidget>> _exhibitWidgetDic = new();

        public void Awake()
        {
            _exhibitWidgetDic["Exhibits"] = Library.ExhibitIds.Select(id =>
            {
                var widget = Add<MuseumExhibitWidget>(this, id);
                widget.Exhibit = Library.CreateExhibit(id);
                return widget;
            }).ToList();
        }
    }

    public class StartGamePanel : UiPanel
    {
        public PuzzleToggleWidget puzzleToggleTemplate = null!;

        public override void Layout()
        {
            puzzleToggleTemplate = Add<PuzzleToggleWidget>(this, "PuzzleToggle");
            puzzleToggleTemplate.Toggle = puzzleToggleTemplate.gameObject.AddComponent<Toggle>();
        }
    }

    /// <summary>Shown at a run's end; continuing leaves the run.</summary>
    public class GameResultPanel : UiPanel
    {
        public override void Layout() => AddWithText<Button>(this, "Continue", "UI.Continue").onClick.AddListener(() =>
        {
            Hide();
            GameMaster.LeaveGameRun();
        });
    }

    public class SystemBoard : UiPanel
    {
        public Button mapButton = null!;
        public override void Layout() => mapButton = Add<Button>(this, "MapButton");
    }

    public class BattleManaPanel : UiPanel { }
    public class BossExhibitPanel : UiPanel { }
    public class CardDetailPanel : UiPanel { }
    public class ExhibitInfoPanel : UiPanel { }
    public class GapOptionsPanel : UiPanel { }
    public class HintPanel : UiPanel { }
    public class MapPanel : UiPanel { }
    public class NazrinDetectPanel : UiPanel { }
    public class PlayBoard : UiPanel { }
    public class PopupHud : UiPanel { }
    public class RewardPanel : UiPanel { }
    public class SelectCardPanel : UiPanel { }
    public class ShopPanel : UiPanel { }
    public class ShowCardsPanel : UiPanel { }
    public class SpellPanel : UiPanel { }
    public class UltimateSkillPanel : UiPanel { }
    public class VnPanel : UiPanel { }
}
