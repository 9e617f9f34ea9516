/*
 * Shows one character's martial skills as eight rows, one per skill type 0–7, each with a basic
 * slot, a main equipped slot and a second equipped slot. It also offers four loadout presets and
 * copy/paste between them. Init builds the rows and preset toggles once and wires the buttons.
 * Show and Hide add and remove four character events, so the handlers run only while the panel is
 * visible. UpdateUI redraws everything for the character set by the base class. Button clicks go
 * through popup menus or a selection list panel that equip and unequip on Chr, then redraw only
 * the affected slots. The copied preset lives on GlobalManager, so it can be pasted into another
 * character's panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EventType = Events.EventType;

/// <summary>
/// Sub-panel of the character window. It reads and changes equipment on the inherited Chr and uses
/// CurUIAccess to lock editing in read-only views.
/// </summary>
public class CharacterUIMartialPanel : CharacterUISubPanel
{
    /// <summary>
    /// Row i of this list belongs to skill type i: InitMartialList creates the rows in type order,
    /// and every later lookup calls GetItem(skillType).
    /// </summary>
    public ItemList mMartialSkillItemList;
    /// <summary>
    /// Holds the four preset toggles. Toggle index n selects preset n of the character's
    /// MartialPresetGroup.
    /// </summary>
    public ItemList MartialPresetList;
    /// <summary>
    /// Indexed by skill type, so it needs at least eight sprites; otherwise InitMartialList throws
    /// an out-of-range exception.
    /// </summary>
    public List<Sprite> MartialIcons;

    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);
        // Both lists are initialised before the Init* helpers below instantiate items into them.
        mMartialSkillItemList.Init(null);
        MartialPresetList.Init(null);
        InitMartialList();
        InitMartialPresetList();

        Container["AllMartialBtn"].SetButtonOnClick(OnShowAllMartialBtn);
        // When nothing is unlocked, this shows a localized float text instead of opening the
        // special panel. UpdateUI normally hides the button in that case anyway.
        Container["MartialSpecialBtn"].SetButtonOnClick(() =>
        {
            if(CharacterModel.Instance.mUserData.UnlockedMartialSpecialList.Count == 0)
            {
                RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1723"));
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.MartialSpecial);
            }
        });
        Container["CopyBtn"].SetButtonOnClick(OnCopyPresetBtn);
        Container["PasteBtn"].SetButtonOnClick(OnPastePresetBtn);
    }

    public override void Show(UIAccess UIType)
    {
        base.Show(UIType);
        // Each AddListener here has a matching RemoveListener in Hide with the same signature and
        // method group. Dropping either one would leave a handler that refreshes a hidden panel.
        EventDispatcher.AddListener<int, string>("Character.OnMartialChanged", UpdateMartialItem);
        EventDispatcher.AddListener<int, string>("Character.OnMartialAdded", OnBasicMartialAdded);
        EventDispatcher.AddListener<int, string>("Character.OnMartialRemoved", RemoveMartialItem);
        EventDispatcher.AddListener<int>("Character.OnMartialSpecialChanged", UpdateMartialSpecial);
        // Paste is only possible once something has been copied. Because the copy is stored
        // globally, it may come from another character.
        Container["PasteBtn"].Button.interactable = GlobalManager.Instance.CopiedMartialPreset != null;
    }

    public override void Hide()
    {
        base.Hide();
        EventDispatcher.RemoveListener<int, string>("Character.OnMartialAdded", OnBasicMartialAdded);
        EventDispatcher.RemoveListener<int, string>("Character.OnMartialChanged", UpdateMartialItem);
        EventDispatcher.RemoveListener<int, string>("Character.OnMartialRemoved", RemoveMartialItem);
        EventDispatcher.RemoveListener<int>("Character.OnMartialSpecialChanged", UpdateMartialSpecial);
    }

    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);
        UpdateMartials();
        // The special button shows only for the leader character, only in an editable view, and
        // only when at least one special is unlocked.
        Container["MartialSpecialBtn"].Active = CharacterModel.Instance.mUserData.LeaderChrID == character.ID && CurUIAccess != UIAccess.ReadOnly && CharacterModel.Instance.mUserData.UnlockedMartialSpecialList.Count > 0;
    }

    void InitMartialList()
    {
        // Builds the eight rows once and attaches click and tooltip handlers that look up the
        // current equipment when they run, not when they are built.
        for (int i = 0; i < 8; i++)
        {
            // Copy of i for the closures below. A for-loop shares one variable across iterations,
            // so capturing i itself would make every row's handler see 8.
            var skillType = i;
            MartialSkillTypeInfo typeInfo = MartialSkillModel.Instance.GetSkillTypeInfo(i);
            var itemID = mMartialSkillItemList.InstantiateItem(-1, true);
            TransformContainer martialItem = Container[itemID];

            TransformContainer basicMartialUI = martialItem["BasicMartial"];
            TransformContainer mainMartialUI = martialItem["MainMartial"];
            TransformContainer secondMartialUI = martialItem["SecondMartial"];

            basicMartialUI["icon"].Image.sprite = MartialIcons[i];

            // Clicking an empty main slot opens the selection list directly. Clicking a filled
            // slot opens a two-entry popup instead: the first entry re-selects and the second
            // unequips. Both paths need a joined school and an editable view; otherwise the click
            // does nothing.
            mainMartialUI.SetButtonOnClick(() =>
            {
                MartialSkillData martialSkill = Chr.GetEquipedMartialSkillByType(skillType);
                if (martialSkill == null)
                {
                    if (Chr.IsJoinedSchool() && CurUIAccess != UIAccess.ReadOnly)
                    {
                        OnMainMartialBtn(skillType, mainMartialUI, secondMartialUI);
                    }
                }
                else
                {
                    if (Chr.IsJoinedSchool() && CurUIAccess != UIAccess.ReadOnly)
                    {
                        // GetWorldCorners fills the four corners in Unity's order: bottom-left,
                        // top-left, top-right, bottom-right. Index 2 is the slot's top-right
                        // corner, converted to screen space with a null camera.
                        mainMartialUI.rectTransform.GetWorldCorners(GlobalManager.Corners);
                        Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
                        PanelPopupMenu.SetArgs(2, PanelBase.UIDirection.TopLeft, pos, 115);
                        UIManager.Instance.OpenUnique(PanelEnum.PopupMenu);
                        UnityAction func_0 = () =>
                        {
                            OnMainMartialBtn(skillType, mainMartialUI, secondMartialUI);
                        };
                        // The entries are set after the popup opens, through broadcast events that
                        // the popup listens for.
                        EventDispatcher.Broadcast(EventType.PopupMenu_SetItem, 0, "更换", func_0);
                        UnityAction func_1 = () =>
                        {
                            // Unequipping redraws only this row's main slot. The second slot is
                            // unaffected.
                            Chr.UnEquipMartialSkill(skillType);
                            UpdateMainMartialUI(mainMartialUI, skillType);
                        };
                        EventDispatcher.Broadcast(EventType.PopupMenu_SetItem, 1, "卸下", func_1);
                    }
                }
            });

            // Mirrors the main-slot click, but reads and clears the second equipped skill.
            secondMartialUI.SetButtonOnClick(() =>
            {
                MartialSkillData martialSkill = Chr.GetEquipedSecondMartialSkillByType(skillType);
                if (martialSkill == null)
                {
                    if (Chr.IsJoinedSchool() && CurUIAccess != UIAccess.ReadOnly)
                    {
                        OnSecondMartialBtn(skillType, mainMartialUI, secondMartialUI);
                    }
                }
                else
                {
                    secondMartialUI.rectTransform.GetWorldCorners(GlobalManager.Corners);
                    Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
                    if (Chr.IsJoinedSchool() && CurUIAccess != UIAccess.ReadOnly)
                    {
                        PanelPopupMenu.SetArgs(2, PanelBase.UIDirection.TopLeft, pos, 115);
                        UIManager.Instance.OpenUnique(PanelEnum.PopupMenu);
                        UnityAction func_0 = () =>
                        {
                            OnSecondMartialBtn(skillType, mainMartialUI, secondMartialUI);
                        };
                        EventDispatcher.Broadcast(EventType.PopupMenu_SetItem, 0, "更换", func_0);
                        UnityAction func_1 = () =>
                        {
                            Chr.UnEquipSecondMartialSkill(skillType);
                            UpdateSecondMartialUI(secondMartialUI, skillType);
                        };
                        EventDispatcher.Broadcast(EventType.PopupMenu_SetItem, 1, "卸下", func_1);
                    }
                }
            });

            // Tooltip provider for the main slot's special mark. It runs on hover, so it always
            // uses the skill equipped at that moment. It returns null when the slot is empty,
            // meaning no tooltip opens.
            Func<PanelBase> func = () =>
            {
                MartialSkillData martialSkill = Chr.GetEquipedMartialSkillByType(skillType);
                if (martialSkill != null)
                {
                    var panel = UIManager.Instance.OpenUnique(PanelEnum.MartialSpecialTooltip, martialSkill.SpecialID);
                    return panel;
                }
                return null;
            };
            mainMartialUI["SpecialMark"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialSpecialTooltip, func);

            // The same variable is reused for the second slot's provider. The main slot already
            // received its own delegate instance.
            func = () =>
            {
                MartialSkillData martialSkill = Chr.GetEquipedSecondMartialSkillByType(skillType);
                if (martialSkill != null)
                {
                    var panel = UIManager.Instance.OpenUnique(PanelEnum.MartialSpecialTooltip, martialSkill.SpecialID);
                    return panel;
                }
                return null;
            };
            secondMartialUI["SpecialMark"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialSpecialTooltip, func);
        }
    }

    void InitMartialPresetList()
    {
        // Switch-off is allowed while toggles are created and set silently, then disabled at the
        // end so the user cannot turn the selected preset off.
        Container["GroupRoot"].ToggleGroup.allowSwitchOff = true;
        for (int i = 0; i < 4; i++)
        {
            var index = i;
            var itemID = MartialPresetList.InstantiateItem(-1, false);
            TransformContainer item = Container[itemID];
            // Labels are one-based: index 0 shows 1 and index 3 shows 4.
            item["Label"].TextMeshProUGUI.SetText("{0}", i + 1);
            // Set without notify, so building the list does not run the switch handler below.
            item.Toggle.SetIsOnWithoutNotify(i == 0);
            item.SetToggleOnValueChanged((bool isOn) =>
            {
                // Only the toggle being turned on acts. The one being turned off by the group is
                // ignored.
                if (isOn)
                {
                    MartialPresetGroup group = CharacterModel.Instance.GetMartialPresetGroup(Chr.ID);
                    // Reselecting the active preset returns early, so the live loadout is not
                    // overwritten by the stored copy.
                    if (group.CurrentIdx == index)
                    {
                        return;
                    }
                    // Order matters: the live equipment is first saved into the preset being left,
                    // then the index moves, then the new preset is applied. Example: active 0,
                    // click 2 → preset 0 receives Chr's current setup, CurrentIdx becomes 2, and
                    // Chr gets preset 2. Applying first would lose the edits made under preset 0.
                    MartialPreset curPreset = group.GetPreset(group.CurrentIdx);
                    curPreset.Set(Chr);
                    group.CurrentIdx = index;
                    MartialPreset preset = group.GetPreset(index);
                    Chr.ApplyMartialPreset(preset);
                    // Only main and second slots are redrawn; basic slots are not part of a
                    // preset.
                    UpdateSpecialMartials();
                }
            });
            item.Active = true;
        }
        Container["GroupRoot"].ToggleGroup.allowSwitchOff = false;
    }

    void UpdateMartials()
    {
        // Presets are hidden when the character cannot edit equipment, the same condition that
        // gates the slot buttons.
        Container["GroupRoot"].Active = Chr.IsJoinedSchool() && CurUIAccess != UIAccess.ReadOnly;
        for (int i = 0; i < 8; i++)
        {
            var itemID = mMartialSkillItemList.GetItem(i);
            TransformContainer martialItem = Container[itemID];

            TransformContainer basicMartialUI = martialItem["BasicMartial"];
            TransformContainer mainMartialUI = martialItem["MainMartial"];
            TransformContainer secondMartialUI = martialItem["SecondMartial"];

            UpdateBasicMartialUI(basicMartialUI, i);
            UpdateMainMartialUI(mainMartialUI, i);
            UpdateSecondMartialUI(secondMartialUI, i);
        }
        MartialPresetGroup group = CharacterModel.Instance.GetMartialPresetGroup(Chr.ID);
        // Syncs the selected toggle to the stored index without running the switch handler, which
        // would otherwise save and apply presets during a plain redraw.
        Container[MartialPresetList.GetItem(group.CurrentIdx)].Toggle.SetIsOnWithoutNotify(true);
    }

    void OnCopyPresetBtn()
    {
        // Writes the live equipment into the active preset first, so the copy matches what is on
        // screen rather than an older saved state.
        MartialPresetGroup group = CharacterModel.Instance.GetMartialPresetGroup(Chr.ID);
        MartialPreset curPreset = group.GetPreset(group.CurrentIdx);
        curPreset.Set(Chr);
        GlobalManager.Instance.CopiedMartialPreset = curPreset.CloneObject(true);
        Container["PasteBtn"].Button.interactable = true;
    }

    void OnPastePresetBtn()
    {
        MartialPresetGroup group = CharacterModel.Instance.GetMartialPresetGroup(Chr.ID);
        MartialPreset curPreset = group.GetPreset(group.CurrentIdx);
        // Overwrites the active preset with the copied one, then applies it to the character. The
        // global copy stays in place, so it can be pasted again.
        curPreset.Set(GlobalManager.Instance.CopiedMartialPreset);
        Chr.ApplyMartialPreset(curPreset);
        UpdateSpecialMartials();
    }

    /// <summary>
    /// Fills a basic slot: name, "rank(level)" and a detail tooltip when the character owns a basic
    /// skill of this type. Otherwise it shows NoneText and disables the tooltip.
    /// </summary>
    void UpdateBasicMartialUI(TransformContainer basicUI, int skillType)
    {
        MartialSkillData skillData = Chr.GetBasicMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillInfo mSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillData.ID);
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            basicUI["Name"].Active = true;
            basicUI["Level"].Active = true;
            basicUI["NoneText"].Active = false;

            basicUI["Name"].TextMeshProUGUI.text = mSkillInfo.GetColorName();
            // For example, a rank named R at Lvl 3 becomes "R(3)". The same format is used by
            // every level text in this panel.
            basicUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
            basicUI.ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, skillData, Chr, false);
            basicUI.ToolTip.enabled = true;
        }
        else
        {
            basicUI["Name"].Active = false;
            basicUI["Level"].Active = false;
            basicUI.ToolTip.enabled = false;
            basicUI["NoneText"].Active = true;
        }
    }

    /// <summary>
    /// Rewrites only the level text, for level-up events where name and tooltip stay the same. It
    /// does nothing when the slot is empty.
    /// </summary>
    void UpdateBasicMartialLevel(TransformContainer basicUI, int skillType)
    {
        MartialSkillData skillData = Chr.GetBasicMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            basicUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
        }
    }

    /// <summary>
    /// Fills a main slot from the equipped skill of this type. The special mark shows only if the
    /// skill's special exists and lists this type in AvailableTypes. Example: a special available
    /// for types {1, 4}, equipped in row 3, shows no mark.
    /// </summary>
    void UpdateMainMartialUI(TransformContainer mainMartialUI, int skillType)
    {
        MartialSkillData skillData = Chr.GetEquipedMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillInfo mSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillData.ID);
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            mainMartialUI["Name"].Active = true;
            mainMartialUI["Level"].Active = true;
            mainMartialUI["None"].Active = false;
            mainMartialUI["NoneText"].Active = false;
            if (MartialSkillModel.Instance.TryGetMartialSpecial(skillData.SpecialID, out var special) && special.AvailableTypes.Contains(skillType))
            {
                mainMartialUI["SpecialMark"].Active = true;
            }
            else
            {
                mainMartialUI["SpecialMark"].Active = false;
            }
            mainMartialUI["Name"].TextMeshProUGUI.text = mSkillInfo.GetColorName();
            mainMartialUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
            mainMartialUI["Tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, skillData, Chr, false);
        }
        else
        {
            mainMartialUI["Name"].Active = false;
            mainMartialUI["Level"].Active = false;
            // An empty slot drops its detail tooltip instead of keeping the previous skill's.
            mainMartialUI["Tooltip"].ToolTip.UnInit();
            mainMartialUI["SpecialMark"].Active = false;
            // An empty slot that cannot be edited shows NoneText. An editable one shows the None
            // element instead, so the two are never active together.
            if (!Chr.IsJoinedSchool() || CurUIAccess == UIAccess.ReadOnly)
            {
                mainMartialUI["NoneText"].Active = true;
                mainMartialUI["None"].Active = false;
            }
            else
            {
                mainMartialUI["NoneText"].Active = false;
                mainMartialUI["None"].Active = true;
            }
        }
    }

    /// <summary>
    /// Level-only refresh of a main slot; it leaves the slot as it is when nothing is equipped.
    /// </summary>
    void UpdateMainMartialLevel(TransformContainer mainMartialUI, int skillType)
    {
        MartialSkillData skillData = Chr.GetEquipedMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            mainMartialUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
        }
    }

    void UpdateSecondMartialUI(TransformContainer secondMartialUI, int skillType)
    {
        // Skill type 2 has no second slot. Every element is hidden and the button made
        // non-interactable, then the method returns before any equipment lookup.
        if (skillType == 2)
        {
            secondMartialUI["Name"].Active = false;
            secondMartialUI["Level"].Active = false;
            secondMartialUI["NoneText"].Active = false;
            secondMartialUI["None"].Active = false;
            secondMartialUI.Button.interactable = false;
            secondMartialUI["Tooltip"].ToolTip.UnInit();
            secondMartialUI["SpecialMark"].Active = false;
            return;
        }

        // The remaining steps mirror UpdateMainMartialUI, reading the second equipped skill
        // instead.
        MartialSkillData skillData = Chr.GetEquipedSecondMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillInfo mSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(skillData.ID);
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            secondMartialUI["Name"].Active = true;
            secondMartialUI["Level"].Active = true;
            secondMartialUI["None"].Active = false;
            secondMartialUI["NoneText"].Active = false;
            if (MartialSkillModel.Instance.TryGetMartialSpecial(skillData.SpecialID, out var special) && special.AvailableTypes.Contains(skillType))
            {
                secondMartialUI["SpecialMark"].Active = true;
            }
            else
            {
                secondMartialUI["SpecialMark"].Active = false;
            }
            secondMartialUI["Name"].TextMeshProUGUI.text = mSkillInfo.GetColorName();
            secondMartialUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
            secondMartialUI["Tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, skillData, Chr, false);
        }
        else
        {
            secondMartialUI["Name"].Active = false;
            secondMartialUI["Level"].Active = false;
            secondMartialUI["Tooltip"].ToolTip.UnInit();
            secondMartialUI["SpecialMark"].Active = false;
            if (!Chr.IsJoinedSchool() || CurUIAccess == UIAccess.ReadOnly)
            {
                secondMartialUI["NoneText"].Active = true;
                secondMartialUI["None"].Active = false;
            }
            else
            {
                secondMartialUI["NoneText"].Active = false;
                secondMartialUI["None"].Active = true;
            }
        }
    }

    /// <summary>
    /// Level-only refresh of a second slot; empty slots are left as they are.
    /// </summary>
    void UpdateSecondMartialLevel(TransformContainer secondMartialUI, int skillType)
    {
        MartialSkillData skillData = Chr.GetEquipedSecondMartialSkillByType(skillType);
        if (skillData != null)
        {
            MartialSkillRankData mSkillRankData = MartialSkillModel.Instance.GetSkillRankData(skillData.Rank);
            secondMartialUI["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}({1})", mSkillRankData.GetName(), skillData.Lvl.ToString());
        }
    }

    /// <summary>
    /// Redraws the main and second slots of all eight rows after a preset switch or paste, leaving
    /// basic slots untouched.
    /// </summary>
    void UpdateSpecialMartials()
    {
        for (int i = 0; i < 8; i++)
        {
            var itemID = mMartialSkillItemList.GetItem(i);
            TransformContainer martialItem = Container[itemID];

            TransformContainer mainMartialUI = martialItem["MainMartial"];
            TransformContainer secondMartialUI = martialItem["SecondMartial"];

            UpdateMainMartialUI(mainMartialUI, i);
            UpdateSecondMartialUI(secondMartialUI, i);
        }
    }

    /// <summary>
    /// Opens the selection list with every non-basic skill the character owns whose TypeList
    /// contains this type. If nothing qualifies, it returns without opening anything and without a
    /// message.
    /// </summary>
    void OnMainMartialBtn(int skillType, TransformContainer mainMartialUI, TransformContainer secondMartialUI)
    {
        // Equips the pick into the main slot. If the same skill sat in this type's second slot, it
        // is unequipped there, so one skill never fills both slots of a row. Both affected slots
        // are then redrawn.
        void onSelect(string martialID)
        {
            Chr.EquipMartialSkill(skillType, martialID);
            var martial = Chr.GetEquipedSecondMartialSkillByType(skillType);
            if (martial != null)
            {
                if (martial.ID == martialID)
                {
                    Chr.UnEquipSecondMartialSkill(skillType);
                    UpdateSecondMartialUI(secondMartialUI, skillType);
                }
            }
            UpdateMainMartialUI(mainMartialUI, skillType);
        }

        using (ListPool<string>.Block(out var availableMartialIDList))
        {
            // A null skill dictionary counts as no skills and leads to the early return below.
            if (Chr.MartialSkills != null)
            {
                foreach (var ID in Chr.MartialSkills.Keys)
                {
                    if (!MartialSkillModel.Instance.IsBasicSkill(ID))
                    {
                        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(ID);
                        if (skillInfo.TypeList.Contains(skillType))
                        {
                            availableMartialIDList.Add(ID);
                        }
                    }
                }
            }

            if (availableMartialIDList.Count == 0)
            {
                return;
            }

            // onSelect is handed to the list panel as its callback and runs when the user picks an
            // entry.
            PanelCharacterMartialList.SetArgs(Chr.ID, true, skillType, availableMartialIDList, onSelect);
            UIManager.Instance.OpenUnique(PanelEnum.CharacterMartialList);
        }
    }

    void OnSecondMartialBtn(int skillType, TransformContainer mainMartialUI, TransformContainer secondMartialUI)
    {
        // Mirror of the main-slot callback: it equips into the second slot and removes the same
        // skill from this type's main slot.
        void onSelect(string martialID)
        {
            Chr.EquipSecondMartialSkill(skillType, martialID);
            var martial = Chr.GetEquipedMartialSkillByType(skillType);
            if (martial != null)
            {
                if (martial.ID == martialID)
                {
                    Chr.UnEquipMartialSkill(skillType);
                    UpdateMainMartialUI(mainMartialUI, skillType);
                }
            }
            UpdateSecondMartialUI(secondMartialUI, skillType);
        }

        using (ListPool<string>.Block(out var availableMartialIDList))
        {
            if (Chr.MartialSkills != null)
            {
                foreach (var ID in Chr.MartialSkills.Keys)
                {
                    if (!MartialSkillModel.Instance.IsBasicSkill(ID))
                    {
                        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(ID);
                        if (skillInfo.TypeList.Contains(skillType))
                        {
                            availableMartialIDList.Add(ID);
                        }
                    }
                }
            }

            if (availableMartialIDList.Count == 0)
            {
                return;
            }

            PanelCharacterMartialList.SetArgs(Chr.ID, true, skillType, availableMartialIDList, onSelect);
            UIManager.Instance.OpenUnique(PanelEnum.CharacterMartialList);
        }
    }

    void OnShowAllMartialBtn()
    {
        // Lists every owned skill, basic ones included, with no type filter and no selection
        // callback, so the list panel only displays them.
        using (ListPool<string>.Block(out var availableMartialIDList))
        {
            if (Chr.MartialSkills != null)
            {
                foreach (var ID in Chr.MartialSkills.Keys)
                {
                    availableMartialIDList.Add(ID);
                }
            }

            if(availableMartialIDList.Count == 0)
            {
                // An empty list posts a float-text message through the record event instead of
                // opening an empty list.
                EventDispatcher.Broadcast("Record.AddFloatText", "没有可查看的武功。");
                return;
            }

            PanelCharacterMartialList.SetArgs(Chr.ID, false, 0, availableMartialIDList, null);
            UIManager.Instance.OpenUnique(PanelEnum.CharacterMartialList);
        }
    }

    /// <summary>
    /// Handles a removed skill for the shown character only; other characters' events and unknown
    /// IDs are ignored.
    /// </summary>
    void RemoveMartialItem(int chrID, string martialID)
    {
        if (Chr.ID == chrID)
        {
            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
            if (skillInfo != null)
            {
                if (MartialSkillModel.Instance.IsBasicSkill(martialID))
                {
                    // Basic skills are placed by the first entry of their TypeList alone.
                    TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillInfo.TypeList[0])];
                    TransformContainer basicMartialUI = martialItem["BasicMartial"];
                    UpdateBasicMartialUI(basicMartialUI, skillInfo.TypeList[0]);
                }
                else
                {
                    // A non-basic skill may have been equipped in any type it lists, so the main
                    // and second slots of each of those rows are redrawn.
                    foreach (var skillType in skillInfo.TypeList)
                    {
                        TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillType)];
                        UpdateMainMartialUI(martialItem["MainMartial"], skillType);
                        UpdateSecondMartialUI(martialItem["SecondMartial"], skillType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a level change. Basic skills refresh their level text. Non-basic ones refresh only
    /// the slots where that exact ID is currently equipped. Example: a skill with types {0, 5}
    /// equipped as main in row 5 only updates row 5's main level text.
    /// </summary>
    void UpdateMartialItem(int chrID, string martialID)
    {
        if (chrID == Chr.ID)
        {
            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
            if (skillInfo != null)
            {
                if (MartialSkillModel.Instance.IsBasicSkill(martialID))
                {
                    TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillInfo.TypeList[0])];
                    TransformContainer basicMartialUI = martialItem["BasicMartial"];
                    UpdateBasicMartialLevel(basicMartialUI, skillInfo.TypeList[0]);
                }
                else
                {
                    foreach (var skillType in skillInfo.TypeList)
                    {
                        // Null equipment maps are skipped, so a character with nothing equipped
                        // produces no refresh.
                        if (Chr.EquipMartials != null &&
                            Chr.EquipMartials.TryGetValue(skillType, out var martialID2) &&
                            martialID2 == martialID)
                        {
                            TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillType)];
                            TransformContainer mainMartialUI = martialItem["MainMartial"];
                            UpdateMainMartialLevel(mainMartialUI, skillType);
                        }
                        if (Chr.SecondEquipMartials != null &&
                            Chr.SecondEquipMartials.TryGetValue(skillType, out var martialID3) &&
                            martialID3 == martialID)
                        {
                            TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillType)];
                            TransformContainer secondMartialUI = martialItem["SecondMartial"];
                            UpdateSecondMartialLevel(secondMartialUI, skillType);
                        }
                    }
                }
            }
        }
    }

    void UpdateMartialSpecial(int chrID)
    {
        // Specials changed for another character leave this panel alone.
        if (chrID != Chr.ID)
        {
            return;
        }
        // A special change can affect any row's special mark, so the whole panel is redrawn.
        UpdateMartials();
    }

    /// <summary>
    /// Only basic skills are handled here; adding a non-basic skill changes no slot, since it is
    /// not equipped yet.
    /// </summary>
    void OnBasicMartialAdded(int chrID, string martialID)
    {
        if (Chr.ID == chrID)
        {
            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
            if(skillInfo != null)
            {
                if (MartialSkillModel.Instance.IsBasicSkill(martialID))
                {
                    TransformContainer martialItem = Container[mMartialSkillItemList.GetItem(skillInfo.TypeList[0])];
                    TransformContainer basicMartialUI = martialItem["BasicMartial"];
                    UpdateBasicMartialUI(basicMartialUI, skillInfo.TypeList[0]);
                }
            }
        }
    }
}
