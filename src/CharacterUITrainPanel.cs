/*
 * Drives the training tab of a character panel: the auto-training martial art slot, a manually
 * practiced martial art slot, the knowledge being learned, and the potential count. Init wires the
 * buttons and both martial pickers once. Show and Hide add and remove the same five event
 * listeners, whose handlers ignore other character IDs and redraw only the affected slot. UpdateUI
 * clears the practice choice and redraws everything, while UpdatePerSec refreshes only the
 * potential text. PracticeMartialID lives only in this panel and is set only by the practice
 * picker's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CharacterUITrainPanel : CharacterUISubPanel
{
    public TextMeshProUGUI PotentialText;

    string PracticeMartialID;


    public override void Init(TransformContainer container,PanelBase parentPanel)
    {
        base.Init(container,parentPanel);

        // The handlers read Chr and CurUIAccess when clicked, not when wired, so they need no
        // rewiring when the shown character changes.
        Container["PracticeRoot/PotentialButtonRoot/LearnMartialBtn"].SetButtonOnClick(OnLearnMartialBtn);
        Container["PracticeRoot/PotentialButtonRoot/PracticeBtn"].SetButtonOnClick(OnPracticeBtn);
        Container["PracticeRoot/PotentialButtonRoot/PracticeAllBtn"].SetButtonOnClick(OnPracticeAllBtn);
        Container["KnowledgeBtn"].SetButtonOnClick(OnKnowledgeBtn);
        Container["RemoveKnowledgeBtn"].SetButtonOnClick(OnRemoveKnowledgeBtn);

        InitTrainRoot();
    }

    public override void Show(UIAccess UIType)
    {
        base.Show(UIType);
        // Each AddListener here has a matching RemoveListener with the same delegate in Hide; keep
        // the two lists in step when adding events.
        EventDispatcher.AddListener<int, string>("Character.OnMartialChanged", OnMartialItemUpdated);
        EventDispatcher.AddListener<int>("Character.UpdateTrainingMartial", UpdateTrainingMartial);
        EventDispatcher.AddListener<int, string>("Character.OnMartialRemoved", OnMartialItemRemoved);
        EventDispatcher.AddListener<int, string>("Character.OnKnowlegeChanged", UpdateKnowledgeItem);
        EventDispatcher.AddListener<int, string>("Character.OnKnowledgeRemoved", OnKnowledgeRemoved);
    }

    public override void Hide()
    {
        base.Hide();
        EventDispatcher.RemoveListener<int, string>("Character.OnMartialChanged", OnMartialItemUpdated);
        EventDispatcher.RemoveListener<int>("Character.UpdateTrainingMartial", UpdateTrainingMartial);
        EventDispatcher.RemoveListener<int, string>("Character.OnMartialRemoved", OnMartialItemRemoved);
        EventDispatcher.RemoveListener<int, string>("Character.OnKnowlegeChanged", UpdateKnowledgeItem);
        EventDispatcher.RemoveListener<int, string>("Character.OnKnowledgeRemoved", OnKnowledgeRemoved);
    }

    public override void UpdateUI(Character character)
    {
        base.UpdateUI(character);
        // The practice choice belongs to the panel, not the character, so it is cleared before
        // redrawing. Otherwise a martial ID picked for the previous character would be looked up
        // on the new one.
        this.PracticeMartialID = null;
        UpdateTrainRoot();
    }

    public override void UpdatePerSec()
    {
        if (Chr.playerData != null)
        {
            // The {0:0} format writes Potential with no decimal places; without playerData a plain
            // 0 is shown.
            PotentialText.SetText("{0:0}", Chr.Potential);
        }
        else
        {
            PotentialText.SetText("0");
        }
    }

    void InitTrainRoot()
    {
        var trainningBtn = Container["AutoTrainningRoot"]["MartialBtn"];

        trainningBtn.SetButtonOnClick(() => {
            // Auto training is blocked only in ReadOnly access, while the practice picker below
            // needs Normal access.
            if (!Chr.IsJoinedSchool() || CurUIAccess == UIAccess.ReadOnly)
                return;

            Action<string> callback = martialID => {
                Chr.SetTrainingMartialID(martialID);
            };
            using (ListPool<string>.Block(out var selectedSkillList))
            {
                if (this.Chr.MartialSkills != null)
                {
                    foreach (var keyValue in this.Chr.MartialSkills)
                    {
                        string petentialIDList;
                        // A martial skill is offered only when GetMartialPotentialUpgrades reports
                        // more than zero upgrades; the out list of IDs is not used.
                        if (this.Chr.GetMartialPotentialUpgrades(keyValue.Value, false, out petentialIDList) > 0)
                        {
                            selectedSkillList.Add(keyValue.Key);
                        }
                    }
                }


                // With no candidates a float text is shown and no picker opens.
                if (selectedSkillList.Count == 0)
                {
                    EventDispatcher.Broadcast("Record.AddFloatText", "没有可演练的武功。");
                    return;
                }

                // The pooled list is passed to the picker inside the using block, and the chosen
                // ID is stored on the character through SetTrainingMartialID.
                PanelCharacterMartialList.SetArgs(Chr.ID, true, 0, selectedSkillList, callback);
                UIManager.Instance.OpenUnique(PanelEnum.CharacterMartialList);
            }
        });

        var trainningBtn2 = Container["PracticeRoot"]["MartialBtn"];

        trainningBtn2.SetButtonOnClick(() =>
        {
            if (!Chr.IsJoinedSchool() || CurUIAccess != UIAccess.Normal)
                return;

            // Unlike auto training, the choice is kept only in PracticeMartialID and the slot is
            // redrawn directly, because no character state is changed.
            Action<string> callback = martialID =>
            {
                PracticeMartialID = martialID;
                UpdatePracticeUI();
            };
            using (ListPool<string>.Block(out var selectedSkillList))
            {
                if (this.Chr.MartialSkills != null)
                {
                    foreach (var keyValue in this.Chr.MartialSkills)
                    {
                        string petentialIDList;
                        if (this.Chr.GetMartialPotentialUpgrades(keyValue.Value, false, out petentialIDList) > 0)
                        {
                            selectedSkillList.Add(keyValue.Key);
                        }
                    }
                }


                if (selectedSkillList.Count == 0)
                {
                    EventDispatcher.Broadcast("Record.AddFloatText", "没有可修习的武功。");
                    return;
                }

                PanelCharacterMartialList.SetArgs(Chr.ID, true, 0, selectedSkillList, callback);
                UIManager.Instance.OpenUnique(PanelEnum.CharacterMartialList);
            }
        });
    }

    void UpdateTrainRoot()
    {
        if (Chr.playerData != null)
        {
            PotentialText.SetText("{0:0}", Chr.Potential);
        }
        else
        {
            PotentialText.SetText("0");
        }
        UpdateTrainingUI();
        UpdatePracticeUI();
        UpdateKnowledgeTrainingUI();


        // The learn and practice buttons show only for a joined character in Normal access, the
        // same check OnPracticeBtn and OnPracticeAllBtn make.
        Container["PracticeRoot/PotentialButtonRoot"].Active = this.Chr.IsJoinedSchool() && CurUIAccess == UIAccess.Normal;
    }

    void UpdateTrainingUI()
    {
        var trainningBtn = Container["AutoTrainningRoot"]["MartialBtn"];


        // When the lookup gives null, the slot switches to its none child and the detail texts are
        // left as they were.
        MartialSkillData trainingMartial = Chr.GetMartialSkillDataByID(Chr.GetTrainingMartialID());

        if (trainingMartial != null)
        {
            trainningBtn["normal"].Active = true;
            trainningBtn["none"].Active = false;

            var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(trainingMartial.ID);
            var martialLvlName = MartialSkillModel.Instance.GetSkillRankName(trainingMartial.Rank);


            trainningBtn["Name"].TextMeshProUGUI.text = martialInfo.GetColorName();
            trainningBtn["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} - {1}级", martialLvlName, trainingMartial.Lvl.ToString());
            trainningBtn["Exp"].TextMeshProUGUI.SetText("{0}/{1}", trainingMartial.Exp, trainingMartial.GetRequireExp());


            trainningBtn["normal"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, trainingMartial, Chr, false);
        }
        else
        {
            trainningBtn["normal"].Active = false;
            trainningBtn["none"].Active = true;
        }
    }

    void UpdatePracticeUI()
    {
        var practiceBtn = Container["PracticeRoot"]["MartialBtn"];

        // A null lookup result, for example after UpdateUI cleared the choice, switches the slot
        // to its none view.
        MartialSkillData practiceMartial = Chr.GetMartialSkillDataByID(PracticeMartialID);

        if (practiceMartial != null)
        {
            practiceBtn["normal"].Active = true;
            practiceBtn["none"].Active = false;

            var martialInfo = MartialSkillModel.Instance.GetSkillInfoByID(practiceMartial.ID);
            var martialLvlName = MartialSkillModel.Instance.GetSkillRankName(practiceMartial.Rank);


            practiceBtn["Name"].TextMeshProUGUI.text = martialInfo.GetColorName();
            practiceBtn["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} - {1}级", martialLvlName, practiceMartial.Lvl.ToString());
            practiceBtn["Exp"].TextMeshProUGUI.SetText("{0}/{1}", practiceMartial.Exp, practiceMartial.GetRequireExp());


            practiceBtn["normal"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, practiceMartial, Chr, false);
        }
        else
        {
            practiceBtn["normal"].Active = false;
            practiceBtn["none"].Active = true;
        }
    }

    /// <summary>
    /// Redraws only the level and exp texts and leaves the name and tooltip alone. It is used after
    /// practice and on change events, where the chosen skill stays the same.
    /// </summary>
    void UpdatePracticeLevel()
    {
        var practiceBtn = Container["PracticeRoot"]["MartialBtn"];

        MartialSkillData practiceMartial = Chr.GetMartialSkillDataByID(PracticeMartialID);

        if (practiceMartial != null)
        {
            var martialLvlName = MartialSkillModel.Instance.GetSkillRankName(practiceMartial.Rank);
            practiceBtn["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} - {1}级", martialLvlName, practiceMartial.Lvl.ToString());
            practiceBtn["Exp"].TextMeshProUGUI.SetText("{0}/{1}", practiceMartial.Exp, practiceMartial.GetRequireExp());
        }
    }

    void OnMartialItemRemoved(int chrID, string martialID)
    {
        // The removed skill may be either the training or the practice one, so both slots are
        // redrawn; PracticeMartialID itself is kept and the lookup decides what shows.
        if (Chr.ID == chrID)
        {
            UpdateTrainingUI();
            UpdatePracticeUI();
        }
    }

    void OnMartialItemUpdated(int chrID, string martialID)
    {
        if (Chr.ID == chrID)
        {
            // An empty martialID is treated as touching the training slot, while the practice slot
            // reacts only to its exact ID.
            if (String.IsNullOrEmpty(martialID) || martialID == Chr.GetTrainingMartialID())
            {
                UpdateTrainingUI();
            }
            if (martialID == PracticeMartialID)
            {
                UpdatePracticeLevel();
            }
        }
    }

    void UpdateTrainingMartial(int chrID)
    {
        if (Chr.ID == chrID)
        {
            UpdateTrainingUI();
        }
    }

    //练功一次10
    void OnPracticeBtn()
    {
        if (!Chr.IsJoinedSchool() || CurUIAccess != UIAccess.Normal)
            return;
        var work = SchoolModel.Instance.GetWorkData(Chr.ID);
        // A sleeping character cannot practice; text 811 is recorded as a system message instead.
        if (work.Dispatch == DispatchType.Sleeping)
        {
            var content = LocalizationManager.Instance.GetText("811");
            RecordModel.Instance.AddRecord(RecordType.System, content);

            return;
        }


        var practiceMartial = Chr.GetMartialSkillDataByID(PracticeMartialID);
        if (practiceMartial != null)
        {
            // Practices with amount 10; OnPracticeAllBtn takes the same path with 500. Only level
            // and exp are redrawn afterwards.
            Chr.Practice(PracticeMartialID, 10);

            UpdatePracticeLevel();
        }
    }

    //练功一次500
    void OnPracticeAllBtn()
    {
        if (!Chr.IsJoinedSchool() || CurUIAccess != UIAccess.Normal)
            return;

        var work = SchoolModel.Instance.GetWorkData(Chr.ID);
        if (work.Dispatch == DispatchType.Sleeping)
        {
            var content = LocalizationManager.Instance.GetText("811");
            RecordModel.Instance.AddRecord(RecordType.System, content);
            return;
        }

        var practiceMartial = Chr.GetMartialSkillDataByID(PracticeMartialID);
        if (practiceMartial != null)
        {
            Chr.Practice(PracticeMartialID, 500);

            UpdatePracticeLevel();
        }
    }

    void OnLearnMartialBtn()
    {
        // This check uses IsInSchool, not the IsJoinedSchool and access checks the other buttons
        // make.
        if (Chr.IsInSchool())
        {
            using (ListPool<string>.Block(out var lockSkillList))
            {
                foreach(var kv in MartialSkillModel.Instance.mUserData.CollectedSkillMap)
                {
                    // Candidates are collected skills the character has not learned yet.
                    if (!Chr.MartialSkills.ContainsKey(kv.Key))
                    {
                        lockSkillList.Add(kv.Key);
                    }
                }    

                if (lockSkillList.Count == 0)
                {
                    RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1410"));

                    return;
                }

                Action<List<string>> callback = (martialIDs) =>
                {
                    foreach (var id in martialIDs)
                    {
                        Chr.LearnMartialSkill(id, true);
                    }
                };
                // int.MaxValue puts no cap on the selection, and the callback learns each chosen
                // ID in turn.
                PanelSelectMartialList.SetArgs(Chr.ID, int.MaxValue, lockSkillList, callback);
                UIManager.Instance.OpenUnique(PanelEnum.SelectMartialList);
            }
        }
        else
        {
            var content = LocalizationManager.Instance.FormatTextID(ConstText.ChrNotInSchoool, Chr.GetName());
            RecordModel.Instance.AddRecord(RecordType.System, content);
        }
    }

    void OnKnowledgeBtn()
    {
        if (!Chr.IsJoinedSchool())
            return;
        if (CurUIAccess != UIAccess.Normal)
            return;

        Action<List<string>> callback = (knowledgeList) =>
        {
            // Only the first entry is used, which matches MaxCount 1 in the args below.
            Chr.SetLearningKnowledgeID(knowledgeList[0]);
        };

        // Unlike the martial pickers, this list is taken with Get and is not scoped to a using
        // block. It is recycled here only on the empty path; otherwise it goes into the args with
        // RecycleList set.
        var allKnowledges = ListPool<string>.Get();
        if (KnowledgeModel.Instance.mUserData.CollectedKnowledgeMap != null)
        {
            foreach (var keyValue in KnowledgeModel.Instance.mUserData.CollectedKnowledgeMap)
            {
                // Only knowledge that IsKnowledgeUpgradable accepts for this character is offered.
                if (Chr.IsKnowledgeUpgradable(keyValue.Key, false, false))
                {
                    allKnowledges.Add(keyValue.Key);
                }
            }
        }

        if (allKnowledges.Count == 0)
        {
            ListPool<string>.Recycle(allKnowledges);
            RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText("1513"));
            return;
        }

        var selectArgs = new SelectKnowledgeArgs
        {
            KnowledgeIDList = allKnowledges,
            MaxCount = 1,
            RecycleList = true,
            Callback = callback,
            ChrID = -1,
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectKnowledge, selectArgs);
    }

    void OnKnowledgeRemoved(int chrID, string knowledgeID)
    {
        if (Chr.ID == chrID)
        {
            UpdateKnowledgeTrainingUI();
        }
    }

    void OnRemoveKnowledgeBtn()
    {
        if (!Chr.IsJoinedSchool())
            return;
        if (CurUIAccess != UIAccess.Normal)
            return;
        // Passing null clears the character's learning target.
        Chr.SetLearningKnowledgeID(null);
    }

    void UpdateKnowledgeItem(int chrID, string knowledgeID)
    {
        if (chrID == Chr.ID)
        {
            // Redraws on an empty ID or when the event names the current learning target. The
            // null-conditional reads give null when Chr or playerData is missing, so a non-empty
            // ID then causes no redraw.
            if (string.IsNullOrEmpty(knowledgeID) || knowledgeID == Chr?.playerData?.KnowledgeID)
            {
                UpdateKnowledgeTrainingUI();
            }
        }
    }

    void UpdateKnowledgeTrainingUI()
    {
        var knowledgeBtn = Container["KnowledgeTrainRoot"]["KnowledgeBtn"];

        KnowledgeSkillInfo knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(Chr?.playerData?.KnowledgeID);
        if (knowledgeInfo != null)
        {
            KnowledgeSkillData knowledge = Chr.GetKnowledgeData(knowledgeInfo.ID);

            knowledgeBtn["normal"].Active = true;
            knowledgeBtn["none"].Active = false;

            knowledgeBtn["Name"].TextMeshProUGUI.text = knowledgeInfo?.GetName();
            // With no data for this knowledge yet, it is shown at rank 0, level 0, with a fixed
            // requirement of 6160.
            if (knowledge != null)
            {
                var lvlName = KnowledgeModel.Instance.GetKnowledgeRankData(knowledge.Rank).GetName();
                knowledgeBtn["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} - {1}级", lvlName, knowledge.Lvl.ToString());
                knowledgeBtn["Exp"].TextMeshProUGUI.SetText("{0}/{1}", knowledge.Exp, knowledge.GetRequireExp());
            }
            else
            {
                var lvlName = KnowledgeModel.Instance.GetKnowledgeRankData(0).GetName();
                knowledgeBtn["Level"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} - 0级", lvlName);
                knowledgeBtn["Exp"].TextMeshProUGUI.SetText("0/{0}", 6160);
            }

            knowledgeBtn["normal"].ToolTip.InitFixedPositionPanel(PanelEnum.KnowledgeInfo, knowledgeInfo);
        }
        else
        {
            knowledgeBtn["normal"].Active = false;
            knowledgeBtn["none"].Active = true;
        }
    }
}
