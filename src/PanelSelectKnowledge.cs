/*
 * A selection panel for knowledge entries: Show reads a SelectKnowledgeArgs, turns its ID list
 * into KnowledgeSkillInfo rows and shows them through an ItemList whose rows are filled by
 * InitSkillItem. Each row opens its detail in KnowledgeDetailUI, and when MaxCount is above zero
 * each row also has a toggle. A select-all toggle and the row toggles share
 * SelectedKnowledgeIDList, which never grows past MaxCount. OK passes that list to the caller's
 * callback and closes the panel. KnowledgeInfoList is taken from the pool in Init and returned in
 * UnInit, so Init must run before Show and UnInit must run after the last Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

public class PanelSelectKnowledge : PanelBase
{
    public KnowledgeDetailUI KnowledgeDetailUI;
    ItemList KnowledgeItemList;
    List<KnowledgeSkillInfo> KnowledgeInfoList;
    List<string> SelectedKnowledgeIDList;
    SelectKnowledgeArgs mArg;
    Character mChr;
    public override void Init(params object[] args)
    {
        KnowledgeInfoList = ListPool<KnowledgeSkillInfo>.Get();
        SelectedKnowledgeIDList = new List<string>();
        // The select-all toggle adds IDs in list order until MaxCount is reached, and earlier
        // picks count toward it: with MaxCount 3, one row already picked and five rows, the first
        // two unpicked rows are added and the loop stops. Turning the toggle off removes every
        // listed ID.
        mContainer["SelectToggle"].Toggle.onValueChanged.AddListener((bool isOn) =>
        {
            foreach (var knowledgeInfo in KnowledgeInfoList)
            {
                if (isOn)
                {
                    if (SelectedKnowledgeIDList.Count < mArg.MaxCount)
                    {
                        if (!SelectedKnowledgeIDList.Contains(knowledgeInfo.ID))
                        {
                            SelectedKnowledgeIDList.Add(knowledgeInfo.ID);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    SelectedKnowledgeIDList.Remove(knowledgeInfo.ID);
                }
            }

            // Resets the item count so the rows are drawn again with the new toggle states.
            KnowledgeItemList.SetDynamicTotalCount(KnowledgeInfoList.Count, false);
        });

        KnowledgeItemList = mContainer["MartialSkillList"].ItemList;
        KnowledgeItemList.Init(InitSkillItem);

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }
    public override void UnInit()
    {
        // The list is returned to the pool here and not in Hide, because Hide only clears it and
        // the panel may be shown again.
        ListPool<KnowledgeSkillInfo>.Recycle(KnowledgeInfoList);
    }


    public override void Show(params object[] args)
    {
        // Clears the previous pick so each Show starts with nothing selected.
        SelectedKnowledgeIDList.Clear();
        mArg = args[0] as SelectKnowledgeArgs;
        // A MaxCount of zero or less makes the panel view-only: OK and the select-all toggle are
        // hidden, and InitSkillItem hides each row's toggle.
        if (mArg.MaxCount>0)
        {
            mContainer["OKBtn"].Active = true;
        }
        else
        {
            mContainer["OKBtn"].Active = false;
        }

        // mChr may be null, and InitSkillItem then hides the Level label.
        mChr = CharacterModel.Instance.GetChrByID(mArg.ChrID);
        mContainer["SelectToggle"].Active = mArg.MaxCount > 0;
        KnowledgeDetailUI.gameObject.SetActive(false);

        var knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(mArg.KnowledgeID);
        if (knowledgeInfo != null)
        {
            ShowInfo(knowledgeInfo);
        }
        UpdateSkillList();
    }

    public override void Refresh(params object[] args)
    {

    }
    public override void Hide()
    {
        KnowledgeItemList.SetDynamicTotalCount(0, false);
        mContainer["SelectToggle"].Toggle.SetIsOnWithoutNotify(false);
        KnowledgeInfoList.Clear();
        // With RecycleList set, the panel takes ownership of the caller's ID list and returns it
        // to the pool, so the caller must not use that list after the panel closes.
        if (mArg.RecycleList)
        {
            ListPool<string>.Recycle(mArg.KnowledgeIDList);
        }
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    private void UpdateSkillList()
    {
        KnowledgeInfoList.Clear();
        // Builds one info per ID in the same order, so a row index in the ItemList is also the
        // position in mArg.KnowledgeIDList.
        foreach (var knowledgeID in mArg.KnowledgeIDList)
        {
            var knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(knowledgeID);
            KnowledgeInfoList.Add(knowledgeInfo);
        }
        KnowledgeItemList.SetDynamicTotalCount(KnowledgeInfoList.Count, false);
    }

    private void InitSkillItem(Transform trans, int index)
    {
        // Skips filling rows while the panel is closed.
        if (!isOpen)
            return;
        TransformContainer container = mContainer[trans];
        var knowledgeInfo = KnowledgeInfoList[index];
        container["Name"].TextMeshProUGUI.text = knowledgeInfo.GetName();
        if (mChr != null)
        {
            var data = mChr.GetKnowledgeData(knowledgeInfo.ID);
            if (data != null)
            {
                var rankInfo = KnowledgeModel.Instance.GetKnowledgeRankData(data.Rank);
                // Shows the rank name with the level, for example a rank name and level 4 give
                // "Name(4)". A knowledge the character does not have uses rank 0 and a level of 0.
                container["Level"].TextMeshProUGUI.SetText(LocalizationManager.Instance.Format("{0}({1})", rankInfo.GetName(), data.Lvl.ToString()));
            }
            else
            {
                var rankInfo = KnowledgeModel.Instance.GetKnowledgeRankData(0);
                container["Level"].TextMeshProUGUI.SetText(LocalizationManager.Instance.Format("{0}(0)", rankInfo.GetName()));
            }

            container["Level"].Active = true;
        }
        else
        {
            container["Level"].Active = false;
        }
        container["Button"].SetButtonOnClick(() =>
        {
            ShowInfo(knowledgeInfo);
        });
        if (mArg.MaxCount > 0)
        {
            var toggle = container["Toggle"].Toggle;
            // Rows are reused, so old listeners are removed before a new one that captures this
            // row's knowledge is added.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.gameObject.SetActive(true);
            toggle.SetIsOnWithoutNotify(SelectedKnowledgeIDList.Contains(knowledgeInfo.ID));
            // A toggle can be used if its entry is already picked or there is still room. With
            // MaxCount 2 and two picks, every unpicked row is locked.
            toggle.interactable = SelectedKnowledgeIDList.Contains(knowledgeInfo.ID) || SelectedKnowledgeIDList.Count < mArg.MaxCount;

            toggle.onValueChanged.AddListener((bool isOn) =>
            {
                bool isRefreashItem = false;
                if (isOn)
                {
                    if (!SelectedKnowledgeIDList.Contains(knowledgeInfo.ID))
                    {
                        SelectedKnowledgeIDList.Add(knowledgeInfo.ID);
                        if (SelectedKnowledgeIDList.Count == mArg.MaxCount)
                        {
                            isRefreashItem = true;
                        }

                    }
                }
                else
                {
                    SelectedKnowledgeIDList.Remove(knowledgeInfo.ID);
                    // The other rows only need updating when the count crosses the limit, either
                    // reaching MaxCount or dropping from it to MaxCount - 1. Any other change
                    // leaves every row's interactable state as it was.
                    if (SelectedKnowledgeIDList.Count == mArg.MaxCount - 1)
                    {
                        isRefreashItem = true;
                    }
                }

                if (isRefreashItem)
                {
                    for (int i = 0; i < KnowledgeInfoList.Count; i++)
                    {
                        Transform tr = KnowledgeItemList.GetItem(i);
                        // GetItem can return null for rows that have no item at the moment, and
                        // those rows are skipped.
                        if (tr != null)
                        {
                            mContainer[tr]["Toggle"].Toggle.interactable = SelectedKnowledgeIDList.Contains(KnowledgeInfoList[i].ID) || SelectedKnowledgeIDList.Count < mArg.MaxCount;
                        }
                    }
                }
            });
        }
        else
        {
            container["Toggle"].Active = false;
        }
    }

    private void ShowInfo(KnowledgeSkillInfo kowledgeInfo)
    {
        KnowledgeDetailUI.gameObject.SetActive(true);
        KnowledgeDetailUI.ShowInfo(kowledgeInfo);
    }

    void OnOKBtn()
    {
        if (SelectedKnowledgeIDList.Count > 0)
        {
            // The callback receives the panel's own list, which the next Show clears, so a caller
            // that keeps it needs its own copy.
            mArg.Callback(SelectedKnowledgeIDList);
            UIManager.Instance.Close(this);
        }
    }

    public override void OnConfirm()
    {
        // Confirming only works when OK is visible, which means only when MaxCount is above zero.
        if (mContainer["OKBtn"].Active)
        {
            OnOKBtn();
        }
    }
}
