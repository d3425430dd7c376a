/*
 * Harmony patches that add a companion settings tab to the game's settings panel and an
 * auto-collect toggle to each museum exhibit. When the settings panel wakes, existing widgets from
 * its Main and Preference tabs are borrowed as templates. The Main tab is cloned, emptied, and
 * filled with controls bound to plugin config entries, and the templates are then cleared. The new
 * tab's index and a flag that swallows its first toggle event are static state shared with the
 * tab-toggle prefix. That prefix routes clicks on the new tab to SwitchToTab. The museum postfix
 * edits Automation.ExhibitCollectionList and writes it back to config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LBoL.Base.Extensions;
using LBoL.Core.Cards;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.ExtraWidgets;
using LBoL.Presentation.UI.Panels;
using LBoL.Core;
using LBoL.Presentation.UI.Dialogs;
using LBoL.Presentation.UI.Widgets;
using Companion.Config;
using UnityEngine;
using UnityEngine.Events;
using HarmonyLib;
using UnityEngine.UI;
using Companion.Utils;

namespace Companion.Patches {
    [HarmonyPatch]
    public static class CompanionConfigUI {
        /// <summary>
        /// Optional tab icon; when it is null the cloned tab button keeps the icon copied from the
        /// Main tab button.
        /// </summary>
        public static Sprite Lily = null;
        /// <summary>
        /// Position of the companion tab in SettingPanel.tabs, recorded by InitConfigTab and used
        /// by OnTabToggleChanged; it stays -1 until the tab is built.
        /// </summary>
        static int tabIndex = -1;
        /// <summary>
        /// When true, the next toggle event for the companion tab is ignored once; InitConfigTab
        /// sets it back to true each time it builds the tab.
        /// </summary>
        static bool suppressInitClick = true;
        /// <summary>
        /// The template fields are only non-null inside InitConfigTab, so the Create helpers that
        /// read them must run between their assignment and the reset at its end.
        /// </summary>
        static GameObject dropdownTemplate = null;
        static GameObject smallDropdownTemplate = null;
        static GameObject switchTemplate = null;
        static GameObject sliderTemplate = null;
        static GameObject buttonTemplate = null;

        /// <summary>
        /// Clones a dropdown template, fills it with options, and selects currentValue, which is an
        /// index into options. Name and tooltip keys are built as "Setting.&lt;name&gt;".
        /// </summary>
        static GameObject CreateDropdown(Transform panelParent, string internalName, string tooltipKey, IEnumerable<string> options, int currentValue, UnityAction<int> callback, bool small = false) {
            var g = UnityEngine.Object.Instantiate(small ? smallDropdownTemplate : dropdownTemplate, panelParent);
            g.name = internalName;
            var dropdown = g.GetComponentInChildren<TMPro.TMP_Dropdown>();
            // Instantiate copies the template's event with its listeners, so a fresh event is
            // installed before the callback is added.
            dropdown.onValueChanged = new TMPro.TMP_Dropdown.DropdownEvent();
            dropdown.onValueChanged.AddListener(callback);
            dropdown.ClearOptions();
            dropdown.AddOptions(options.ToList());
            // Setting the initial value without notify keeps the callback from writing config
            // during construction.
            dropdown.SetValueWithoutNotify(currentValue);

            string nameKey = $"Setting.{internalName}";
            string descriptionKey = $"Setting.{tooltipKey}";
            var ttSrc = SimpleTooltipSource.CreateWithGeneralKey(g, nameKey, descriptionKey);
            ttSrc.WithPosition(TooltipDirection.Down, TooltipAlignment.Center);
            g.transform.Find("KeyTmp").GetComponent<LBoL.Presentation.I10N.LocalizedText>().key = nameKey;

            return g;
        }

        /// <summary>
        /// Builds a switch the same way as CreateDropdown, with a fresh event so only the given
        /// callback is attached.
        /// </summary>
        static GameObject CreateSwitch(Transform panelParent, string internalName, string tooltipKey, bool currentValue, UnityAction<bool> callback) {
            var g = UnityEngine.Object.Instantiate(switchTemplate, panelParent);
            g.name = internalName;
            var toggle = g.GetComponentInChildren<SwitchWidget>();
            toggle.onToggleChanged = new UnityEvent<bool>();
            toggle.onToggleChanged.AddListener(callback);

            toggle.SetValueWithoutNotifier(currentValue, true);

            string nameKey = $"Setting.{internalName}";
            string descriptionKey = $"Setting.{tooltipKey}";
            var ttSrc = SimpleTooltipSource.CreateWithGeneralKey(g, nameKey, descriptionKey);
            ttSrc.WithPosition(TooltipDirection.Down, TooltipAlignment.Center);
            g.transform.Find("KeyTmp").GetComponent<LBoL.Presentation.I10N.LocalizedText>().key = nameKey;

            return g;
        }

        /// <summary>
        /// Clones the reset-button template and rewires it. Unlike the other helpers, its
        /// localisation keys use the "UI." prefix.
        /// </summary>
        static GameObject CreateButton(Transform panelParent, string internalName, string tooltipKey, UnityAction callback, bool interactable) {
            var g = UnityEngine.Object.Instantiate(buttonTemplate, panelParent);
            g.name = internalName;

            // The child is renamed right after lookup, so it is found by its template name
            // "ResetHint" before that name is replaced.
            var buttonChild = g.transform.Find("ResetHint");
            buttonChild.name = internalName;
            var widget = buttonChild.GetComponent<CommonButtonWidget>();
            widget.button.onClick = new Button.ButtonClickedEvent();
            widget.button.onClick.AddListener(callback);
            widget.button.interactable = interactable;

            // The label may sit directly under the button or under a "Layout" child, so both paths
            // are tried in that order.
            var textEntry = buttonChild.Find("Text (TMP)") ?? buttonChild.Find("Layout/Text (TMP)");
            string nameKey = $"UI.{internalName}";
            string descriptionKey = $"UI.{tooltipKey}";
            var ttSrc = SimpleTooltipSource.CreateWithGeneralKey(g, nameKey, descriptionKey);
            ttSrc.WithPosition(TooltipDirection.Down, TooltipAlignment.Center);
            textEntry.GetComponent<LBoL.Presentation.I10N.LocalizedText>().key = nameKey;
            return g;

        }

        /// <summary>
        /// Clones the start panel's puzzle toggle without a parent and attaches it afterwards.
        /// </summary>
        static GameObject CreateToggle(Transform parent, bool on, UnityAction<bool> callback) {
            var w = UnityEngine.Object.Instantiate(UiManager.GetPanel<StartGamePanel>().puzzleToggleTemplate);
            w.SetEnd();
            w.Toggle.onValueChanged = new Toggle.ToggleEvent();
            // isOn is set before the listener is added, so the initial state does not invoke the
            // callback.
            w.Toggle.isOn = on;
            w.Toggle.onValueChanged.AddListener(callback);
            w.transform.SetParent(parent);
            return w.gameObject;
        }

        /// <summary>
        /// Logs a warning and returns false when the child is absent, letting the caller abort
        /// setup.
        /// </summary>
        static bool TryGetChild(this Transform t, string childName, out Transform child) {
            child = t.Find(childName);
            if (null == child) {
                BepinexPlugin.log.LogWarning($"Could not find {childName} Transform, the config UI will not be initialised");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the first tab in panel.tabs whose GameObject name matches, and warns and returns
        /// false if there is none.
        /// </summary>
        static bool TryGetOptionTab(this SettingPanel panel, string name, out CanvasGroup tab) {
            tab = panel.tabs.Where(t => t.name == name).FirstOrDefault();
            if (null == tab) {
                BepinexPlugin.log.LogWarning($"Could not find {name} tab, the config UI will not be initialised");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The toggle starts on when the exhibit id is already listed. Config is rewritten only
        /// when Add or Remove reports a change. For example, a list holding ids A and B is saved as
        /// "A, B".
        /// </summary>
        static void SetupMuseumExhibitWidget(MuseumExhibitWidget ex) {
            var hook = CreateToggle(ex.transform, Automation.ExhibitCollectionList.Contains(ex.Exhibit.Id), on => {
                if ((on && Automation.ExhibitCollectionList.Add(ex.Exhibit.Id)) ||
                    (!on && Automation.ExhibitCollectionList.Remove(ex.Exhibit.Id))) {
                    BepinexPlugin.AutoCollectExhibitList.Value = string.Join(", ", Automation.ExhibitCollectionList);
                }
            });
            // Resets scale, makes the rect 10 by 10 through its offsets, and places it at (200,
            // 300) from its anchor.
            var rt = hook.GetComponent<RectTransform>();
            rt.localScale = Vector3.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.one * 10f;
            rt.anchoredPosition3D = new Vector3(200, 300);
            string nameKey = "Setting.AutoCollectThisExhibit";
            string descriptionKey = "Setting.AutoCollectThisExhibitDesc";
            var ttSrc = SimpleTooltipSource.CreateWithGeneralKey(hook, nameKey, descriptionKey);
            ttSrc.WithPosition(TooltipDirection.Down, TooltipAlignment.Min);
        }


        /// <summary>
        /// Any missing Root, Tabs or Main child, or a missing Main or Preference tab, ends the
        /// prefix before anything is created.
        /// </summary>
        [HarmonyPatch(typeof(SettingPanel), nameof(SettingPanel.Awake))]
        [HarmonyPrefix]
        static void InitConfigTab(SettingPanel __instance) {

            if (!__instance.transform.TryGetChild("Root", out var root)) return;
            if (!root.TryGetChild("Tabs", out var tabRoot)) return;
            if (!tabRoot.TryGetChild("Main", out var mainButton)) return;

            if (!__instance.TryGetOptionTab("Main", out var mainTemplate)) return;
            if (!__instance.TryGetOptionTab("Preference", out var prefTemplate)) return;

            var left = mainTemplate.transform.Find("LeftPanel");
            var right = mainTemplate.transform.Find("RightPanel");
            var right2 = prefTemplate.transform.Find("RightPanel");

            // Each template is a live widget in the original tabs and is only cloned, never moved.
            dropdownTemplate = left.Find("Resolution").gameObject;
            smallDropdownTemplate = right2.Find("HintLevel").gameObject;
            switchTemplate = left.Find("FullScreen").gameObject;
            sliderTemplate = right.Find("Master").gameObject;
            buttonTemplate = right2.Find("ResetHint").gameObject;

            // copied from settings page because I don't have a time machine to reposition itself as a sibling
            var tabButton = UnityEngine.Object.Instantiate(mainButton.gameObject, tabRoot);
            // OnTabToggleChanged recognises the new tab's toggle by this exact name.
            tabButton.name = "CompanionConfig";
            var tabTmp = tabButton.GetComponentInChildren<LBoL.Presentation.I10N.LocalizedText>();
            tabTmp.key = "UI.CompanionConfig";
            // Calling this makes the label load text for the newly assigned key.
            tabTmp.OnLocaleChanged();

            if (null != Lily) {
                var image = tabButton.transform.Find("Icon");
                if (null != image) {
                    image.GetComponent<Image>().sprite = Lily;
                }
            }

            // The whole Main tab is cloned under the same parent so it inherits its layout before
            // its contents are removed.
            var companionTab = UnityEngine.Object.Instantiate(mainTemplate, new InstantiateParameters { parent = mainTemplate.transform.parent });
            companionTab.name = "CompanionConfig";

            // The index comes from Root's child count, not the tab parent's; with 5 children under
            // Root it becomes 3.
            companionTab.transform.SetSiblingIndex(root.transform.childCount - 2);

            var cLeft = companionTab.transform.Find("LeftPanel");
            var cRight = companionTab.transform.Find("RightPanel");

            // Both panels are emptied before the controls are added, so only this file's controls
            // remain.
            cLeft.DestroyChildren();
            cRight.DestroyChildren();

            CreateSwitch(cLeft.transform, "AutoCollectMoney", "AutoCollectMoneyDesc", BepinexPlugin.AutoCollectMoney.Value, s => BepinexPlugin.AutoCollectMoney.Value = s);
            CreateSwitch(cLeft.transform, "AutoCollectExhibits", "AutoCollectExhibitsDesc", BepinexPlugin.AutoCollectExhibits.Value, s => BepinexPlugin.AutoCollectExhibits.Value = s);
            CreateSwitch(cLeft.transform, "AutoCollectTools", "AutoCollectToolsDesc", BepinexPlugin.AutoCollectTools.Value, s => BepinexPlugin.AutoCollectTools.Value = s);
            CreateSwitch(cLeft.transform, "AutoOpenMap", "AutoOpenMapDesc", BepinexPlugin.AutoOpenMap.Value, s => BepinexPlugin.AutoOpenMap.Value = s);
            CreateSwitch(cLeft.transform, "AutoOpenShop", "AutoOpenShopDesc", BepinexPlugin.AutoOpenShop.Value, s => BepinexPlugin.AutoOpenShop.Value = s);
            CreateSwitch(cLeft.transform, "AutoAdvance", "AutoAdvanceDesc", BepinexPlugin.AutoAdvance.Value, s => BepinexPlugin.AutoAdvance.Value = s);
            // Options are the enum names in declaration order, and the current index comes from
            // the value's position in Enum.GetValues. The callback casts the index straight back,
            // so option 2 becomes (QuickStartMode)2; this matches only while the enum values run
            // 0, 1, 2 in order.
            CreateDropdown(cRight.transform, "QuickStartType", "QuickStartTypeDesc", Enum.GetNames(typeof(QuickStartMode)), ((QuickStartMode[])Enum.GetValues(typeof(QuickStartMode))).IndexOf(BepinexPlugin.QuickStartBehaviour.Value), idx => BepinexPlugin.QuickStartBehaviour.Value = (QuickStartMode)(idx), true);
            CreateSwitch(cRight.transform, "RememberJadeboxes", "RememberJadeboxesDesc", BepinexPlugin.PreSelectJadeboxes.Value, s => BepinexPlugin.PreSelectJadeboxes.Value = s);
            // After confirmation, every unlock is applied to the current profile, the main menu is
            // refreshed, and the profile is saved. The button is interactable only if no game run
            // exists when the panel is built.
            CreateButton(cRight.transform, "UnlockProfile", "UnlockProfileDesc", delegate {
                UI.ConfirmationPopup("ProfileUnlockWarning", () => {
                    var gameMaster = GameMaster.Instance;
                    Profile.UnlockAllForProfile(gameMaster.CurrentProfile);
                    UiManager.GetPanel<MainMenuPanel>().RefreshProfile();
                    gameMaster.SaveProfile();
                });
            }, GameMaster.Instance.CurrentGameRun == null);

            // The tab is appended, so its index is the last position at this moment.
            __instance.tabs.Add(companionTab);
            tabIndex = __instance.tabs.IndexOf(companionTab);
            // Re-arms the one-time suppression for the toggle event that follows building the tab.
            suppressInitClick = true;

            // Dropping the references keeps later calls from cloning widgets belonging to a panel
            // that may be destroyed.
            dropdownTemplate = null;
            smallDropdownTemplate = null;
            switchTemplate = null;
            sliderTemplate = null;
            buttonTemplate = null;
        }
        [HarmonyPatch(typeof(SettingPanel), nameof(SettingPanel.UI_OnTabToggleChanged), new System.Type[] { typeof(Toggle) })]
        [HarmonyPrefix]
        static bool OnTabToggleChanged(SettingPanel __instance, Toggle item) {
            if ("CompanionConfig" == item.name) {
                if (suppressInitClick) {
                    suppressInitClick = false;
                } else {
                    __instance.SwitchToTab(tabIndex);
                }
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(MuseumPanel), nameof(MuseumPanel.Awake))]
        [HarmonyPostfix]
        static void OnMuseumExhibitAwake(MuseumPanel __instance) {
            // Each dictionary value is a list of widgets, so every exhibit widget across all lists
            // gets a toggle.
            foreach (var exList in __instance._exhibitWidgetDic.Values) {
                foreach (var ex in exList) {
                    SetupMuseumExhibitWidget(ex);
                }
            }
        }
    }
}
