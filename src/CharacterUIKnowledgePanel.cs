/*
 * Shows one character's knowledge skills in a scrolling item list and lets the player teach a
 * skill to other characters. Init takes a pooled list and dictionary and registers
 * InitKnowledgeItem as the row builder for KnowledgeList, and UnInit returns both to their pools.
 * Show subscribes to character knowledge events and Hide unsubscribes and empties the list, so the
 * handlers react only while the panel is visible. UpdateUI and those events rebuild
 * mKnowledgeIDList from Chr and pass its count to KnowledgeList. Each row's tooltip and teach
 * button are wired once per row transform and look up the row's current knowledge ID in
 * UIKnowledgeIDMap, so they still work when a row is reused for another skill.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CharacterUIKnowledgePanel : CharacterUISubPanel
{
    public ItemList KnowledgeList;

    /// <summary>
    /// Knowledge IDs in display order; InitKnowledgeItem reads it by row index, so it must be
    /// rebuilt before the list count changes.
    /// </summary>
    List<string> mKnowledgeIDList;
    /// <summary>
    /// Maps a row transform's instance ID to the knowledge ID that row last showed, so closures
    /// created once per row can read the row's current skill.
    /// </summary>
    Dictionary<int, string> UIKnowledgeIDMap;

    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);

        // Both collections come from pools here and go back in UnInit, so they must not be used
        // after UnInit.
        UIKnowledgeIDMap = DictionaryPool<int, string>.Get();
        mKnowledgeIDList = ListPool<string>.Get();

        KnowledgeList.Init(InitKnowledgeItem);
    }

    public override void UnInit()
    {
        DictionaryPool<int, string>.Recycle(UIKnowledgeIDMap);
        ListPool<string>.Recycle(mKnowledgeIDList);
    }

    public override void Show(UIAccess UIType)
    {
        base.Show(UIType);

        // Each listener added here is removed in Hide; without that pairing, repeated Show calls
        // would register duplicate handlers.
        EventDispatcher.AddListener<int, string>("Character.OnKnowlegeChanged", UpdateKnowledgeItem);
        EventDispatcher.AddListener<int>("Character.OnKnowlegeExpChanged", UpdateKnowledgeExp);
        EventDispatcher.AddListener<int>("Character.UpdateKnowledgeList", UpdateKnowledgeRoot);
        EventDispatcher.AddListener<int, string>("Character.OnKnowledgeRemoved", OnKnowledgeRemoved);
    }

    public override void Hide()
    {
        base.Hide();

        // Setting the count to zero clears the rows while the panel is hidden.
        KnowledgeList.SetDynamicTotalCount(0, false);

        EventDispatcher.RemoveListener<int, string>("Character.OnKnowlegeChanged", UpdateKnowledgeItem);
        EventDispatcher.RemoveListener<int>("Character.OnKnowlegeExpChanged", UpdateKnowledgeExp);
        EventDispatcher.RemoveListener<int>("Character.UpdateKnowledgeList", UpdateKnowledgeRoot);
        EventDispatcher.RemoveListener<int, string>("Character.OnKnowledgeRemoved", OnKnowledgeRemoved);
    }

    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);

        UpdateKnowledgeRoot();
    }

    /// <summary>
    /// Passes true as the reset flag; the change and exp handlers pass false instead. The flag goes
    /// straight to SetDynamicTotalCount.
    /// </summary>
    void UpdateKnowledgeRoot()
    {
        UpdateKnowledgeList(true);
    }

    /// <summary>
    /// Skips IDs that have no KnowledgeSkillInfo, so InitKnowledgeItem can use the info without a
    /// null check. A null KnowledgeSkills gives an empty list and a count of zero. The order
    /// follows the dictionary's enumeration.
    /// </summary>
    void UpdateKnowledgeList(bool reset)
    {
        mKnowledgeIDList.Clear();

        if (Chr.KnowledgeSkills != null)
        {
            foreach (KeyValuePair<string, KnowledgeSkillData> kv in Chr.KnowledgeSkills)
            {
                KnowledgeSkillInfo info = KnowledgeModel.Instance.GetKnowledgeInfoByID(kv.Key);
                if (info == null)
                    continue;

                mKnowledgeIDList.Add(kv.Key);
            }
        }

        KnowledgeList.SetDynamicTotalCount(mKnowledgeIDList.Count, reset);
    }

    /// <summary>
    /// Fills one row from the knowledge ID at index in mKnowledgeIDList, using the character's
    /// data, the static skill info and the rank data.
    /// </summary>
    void InitKnowledgeItem(Transform trans, int index)
    {
        TransformContainer container = Container[trans];
        KnowledgeSkillData data = Chr.GetKnowledgeData(mKnowledgeIDList[index]);
        KnowledgeSkillInfo info = KnowledgeModel.Instance.GetKnowledgeInfoByID(data.ID);
        KnowledgeSkillRankData rankData = KnowledgeModel.Instance.GetKnowledgeRankData(data.Rank);
        container["Name"].TextMeshProUGUI.text = info.GetName();
        container["Rank"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("- {0}", rankData.GetName());
        container["Level"].TextMeshProUGUI.SetText("{0}/", data.Lvl);
        // Shows progress to the next level with no decimals, e.g. Exp 30 of a required 120 shows
        // 25%.
        container["ExpPercent"].TextMeshProUGUI.SetText("{0:0}%", data.Exp * 100f / data.GetRequireExp());

        int key = container.transform.GetInstanceID();
        // Handlers are attached only the first time a row transform is seen. A reused row keeps
        // its closures, and the map entry written at the end of this method points them at the new
        // skill.
        if (!UIKnowledgeIDMap.ContainsKey(key))
        {
            // The tooltip opens the KnowledgeInfo panel for whatever skill the row currently maps
            // to.
            Func<PanelBase> func = () =>
            {
                string curKnowledgeID;
                if (UIKnowledgeIDMap.TryGetValue(key, out curKnowledgeID))
                {
                    KnowledgeSkillInfo curKnowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(curKnowledgeID);
                    PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.KnowledgeInfo, curKnowledgeInfo);
                    return panel;
                }
                return null;
            };
            container.ToolTip.InitFixedPositionPanel(PanelEnum.KnowledgeInfo, func);
            container["TeachBtn"].SetButtonOnClick(() =>
            {
                // Teaching is only allowed when the panel was opened with UIAccess.Normal.
                if (CurUIAccess != UIAccess.Normal)
                    return;

                string curKnwoledgeID;
                if (!UIKnowledgeIDMap.TryGetValue(key, out curKnwoledgeID))
                    return;

                // Candidates are all dispatchable characters when this character is in school, or
                // the dispatched characters when it is travelling. In any other case the list
                // stays empty and the no-teachable-character text is shown.
                List<int> chrIDList;
                using (ListPool<int>.Block(out chrIDList))
                {
                    if (Chr.IsInSchool())
                    {
                        CharacterModel.Instance.GetDispatchableChrList(-1, chrIDList, false);
                    }
                    else
                    {
                        WorkData chrWork = SchoolModel.Instance.GetWorkData(Chr.ID);
                        if (chrWork.Dispatch == DispatchType.Travel)
                        {
                            chrIDList.AddRange(MapModel.Instance.mUserData.DispatchedChrIDList);
                        }
                    }

                    KnowledgeSkillData curData = Chr.GetKnowledgeData(curKnwoledgeID);
                    KnowledgeSkillInfo curKnowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(curKnwoledgeID);

                    Dictionary<int, int> learnLevelMap = null;
                    int curLevel = curData.Lvl;
                    // Walks backwards so RemoveAt does not skip entries. It drops this character
                    // itself, sleeping characters, characters who cannot upgrade the skill,
                    // characters with Potential below 1, and characters whose level already
                    // reaches the teacher's level or MaxTeachLevel.
                    for (int i = chrIDList.Count - 1; i >= 0; --i)
                    {
                        if (Chr.ID == chrIDList[i])
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        WorkData otherChrWork = SchoolModel.Instance.GetWorkData(chrIDList[i]);
                        if (otherChrWork.Dispatch == DispatchType.Sleeping)
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        Character otherChr = CharacterModel.Instance.GetChrByID(chrIDList[i]);
                        if (!otherChr.IsKnowledgeUpgradable(curKnowledgeInfo.ID, false, false))
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        if (otherChr.Potential < 1)
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        KnowledgeSkillData otherChrData = otherChr.GetKnowledgeData(curKnowledgeInfo.ID);
                        int otherLevel = otherChrData != null ? otherChrData.Lvl : 0;
                        if (otherLevel >= curLevel)
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        if (otherLevel >= curKnowledgeInfo.MaxTeachLevel)
                        {
                            chrIDList.RemoveAt(i);
                            continue;
                        }

                        if (learnLevelMap == null)
                        {
                            learnLevelMap = new Dictionary<int, int>();
                        }

                        // Teaches up to the teacher's level but never past MaxTeachLevel. For
                        // example, curLevel 5, otherLevel 2 and MaxTeachLevel 4 gives Clamp(3, 1,
                        // 2) = 2. The filters above leave both bounds at least 1.
                        int targetLevel = Mathf.Clamp(curLevel - otherLevel, 1, curKnowledgeInfo.MaxTeachLevel - otherLevel);
                        // Each ID that survives the filters gets an entry, so the callback can
                        // index learnLevelMap for any selected character.
                        learnLevelMap[chrIDList[i]] = targetLevel;
                    }

                    if (chrIDList.Count > 0)
                    {
                        // Builds the selection text for a candidate. A favor flag of 1 adds no
                        // suffix, 2 adds the favor text, and any other value adds the hate text.
                        Func<int, string> extraFunc = chrID =>
                        {
                            Character chr = CharacterModel.Instance.GetChrByID(chrID);
                            int knowledgeFavorFlag = chr.GetKnowledgeFavorFlag(curKnowledgeInfo.ID);
                            int knowledgeLvl = chr.GetKnowledgeLevel(curKnowledgeInfo.ID);
                            if (knowledgeFavorFlag == 1)
                            {
                                return LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SelectChrFlag_Skill), curKnowledgeInfo.GetName(), knowledgeLvl.ToString(), string.Empty);
                            }
                            else if (knowledgeFavorFlag == 2)
                            {
                                return LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SelectChrFlag_Skill), curKnowledgeInfo.GetName(), knowledgeLvl.ToString(), LocalizationManager.Instance.GetText(ConstText.FavorText));
                            }
                            else
                            {
                                return LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SelectChrFlag_Skill), curKnowledgeInfo.GetName(), knowledgeLvl.ToString(), LocalizationManager.Instance.GetText(ConstText.HateText));
                            }
                        };

                        // Sorts candidates by higher favor flag first, then by higher current
                        // level of this skill.
                        Comparison<int> comparison = (chrID1, chrID2) =>
                        {
                            Character chr1 = CharacterModel.Instance.GetChrByID(chrID1);
                            Character chr2 = CharacterModel.Instance.GetChrByID(chrID2);
                            int chr1Flag = chr1.GetKnowledgeFavorFlag(curKnowledgeInfo.ID);
                            int chr2Flag = chr2.GetKnowledgeFavorFlag(curKnowledgeInfo.ID);
                            if (chr1Flag == chr2Flag)
                            {
                                return chr2.GetKnowledgeLevel(curKnowledgeInfo.ID).CompareTo(chr1.GetKnowledgeLevel(curKnowledgeInfo.ID));
                            }
                            else
                            {
                                return chr2Flag.CompareTo(chr1Flag);
                            }
                        };

                        // Receives the chosen character IDs, opens the interaction progress panel
                        // with a teaching message, and hands it a callback. For each chosen
                        // character, that callback applies the planned levels through
                        // ConsultKnowledge and logs a system record only when experience was
                        // gained.
                        Action<List<int>> action = list =>
                        {
                            Action callback = () =>
                                {
                                    foreach (int chrID in list)
                                    {
                                        Character otherChr = CharacterModel.Instance.GetChrByID(chrID);
                                        int addExp = otherChr.ConsultKnowledge(curKnowledgeInfo.ID, learnLevelMap[chrID]);
                                        if (addExp > 0)
                                        {
                                            string str = LocalizationManager.Instance.FormatTextID(ConstText.ConsultResultText[2], otherChr.GetName(), addExp.ToString(), curKnowledgeInfo.GetName(), otherChr.GetKnowledgeData(curKnowledgeInfo.ID).Lvl.ToString());
                                            RecordModel.Instance.AddRecord(RecordType.System, str);
                                        }
                                    }
                                };

                            List<string> list2 = ListPool<string>.Get();
                            list2.Add(LocalizationManager.Instance.FormatTextID(ConstText.TeachingKnowledgeText, Chr.GetName(), curKnowledgeInfo.GetName()));
                            PanelInteractionProgress.SetArgs(2.0f, 1, list2, null, callback);
                            UIManager.Instance.OpenUnique(PanelEnum.InteractionProgress);
                            ListPool<string>.Recycle(list2);
                        };

                        // Lets the player cancel and pick at most five of the filtered, sorted
                        // candidates.
                        SelectCharacterArgs args = new SelectCharacterArgs
                        {
                            SortComparison = comparison,
                            ExtraTextFunc = extraFunc,
                            Callback = action,
                            CanCancel = true,
                            ChrIDList = chrIDList,
                            MaxCount = 5,
                        };

                        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
                    }
                    else
                    {
                        RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText(ConstText.NoTeachableChr));
                    }
                }
            });
        }

        // The button is shown only for a character who has joined the school, a skill with a
        // positive MaxTeachLevel and a rank of at least 2. The click handler also refuses to act
        // unless the panel was opened with Normal access.
        if (Chr.IsJoinedSchool()
            && info.MaxTeachLevel > 0
            && data.Rank >= 2)
        {
            container["TeachBtn"].Active = true;
        }
        else
        {
            container["TeachBtn"].Active = false;
        }

        // Written on every call, after the wiring above, so the tooltip and button closures of a
        // reused row read this skill's ID.
        UIKnowledgeIDMap[key] = info.ID;
    }

    /// <summary>
    /// Like the other event handlers below, this ignores events for any character other than Chr.
    /// Knowledge and exp changes rebuild without reset, while list updates and removals rebuild
    /// with reset.
    /// </summary>
    void UpdateKnowledgeItem(int chrID, string knowledgeID)
    {
        if (chrID != Chr.ID)
            return;

        UpdateKnowledgeList(false);
    }

    void UpdateKnowledgeExp(int chrID)
    {
        if (chrID != Chr.ID)
            return;

        UpdateKnowledgeList(false);
    }

    void UpdateKnowledgeRoot(int chrID)
    {
        if (chrID != Chr.ID)
            return;

        UpdateKnowledgeRoot();
    }

    void OnKnowledgeRemoved(int chrID, string knowledgeID)
    {
        if (Chr.ID != chrID)
            return;

        UpdateKnowledgeRoot();
    }
}
