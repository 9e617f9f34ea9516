/*
 * Edits the bounties held by BountyModel, using a list of all bounties and a form for the selected
 * one. Show rebuilds the list. Turning a row's toggle on stores its ID in mCurBountyID and fills
 * the form, whose handlers write straight into that BountyInfo object. Changing either level bound
 * resizes the per-level coagent-count and reward lists. ID, description and location edits open
 * other panels through UIManager with callbacks that refresh the list or form. Save asks the model
 * to persist, and closing leaves the edited objects in the model unsaved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class PanelEditorBounty : PanelBase 
{
    /// <summary>
    /// Maps each listed bounty ID to its row container, so one row's description can be updated
    /// without rebuilding the list.
    /// </summary>
    private Dictionary<string, TransformContainer> mBountyUIMap = new Dictionary<string, TransformContainer>();
    private ItemList mBountyItemList;
    /// <summary>
    /// ID of the bounty shown in the form. It stays null until a row is toggled on or a bounty is
    /// created or renamed, and most detail methods look the bounty up again by this ID.
    /// </summary>
    private string mCurBountyID;

    private ItemList mRewardItemList;
    private ItemList mCoagentItemList;
    private ItemList mLocationItemList;
    
    /// <summary>
    /// Child object names for mContainer lookups. CoagentItemList resolves to the object named
    /// CoagentCountList.
    /// </summary>
    private static class UIs
    {
        public const string MaxAmountInputField = "MaxAmountInputField";
        public const string BountyItemList = "BountyItemList";
        public const string BountyIDInputField = "BountyIDInputField";
        public const string CoagentItemList = "CoagentCountList";
        public const string AddCoagentBtn = "AddCoagentBtn";
        public const string LocationItemList = "LocationItemList";
        public const string AddLocationBtn = "AddLocationBtn";
        public const string ShowEntityItemList = "ShowEntityItemList";
        public const string SubmitEntityItemList = "SubmitEntityItemList";
        public const string AddShowEntityBtn = "AddShowEntityBtn";
        public const string AddSubmitEntityBtn = "AddSubmitEntityBtn";
        public const string CreateBountyBtn = "CreateBountyBtn";
        public const string SaveBtn = "SaveBtn";
        public const string CloseBtn = "CloseBtn";
    }

    #region 系统函数

    //在此写初始化代码
    public override void Init(params object[] args)
    {
        // Caches the four item lists and wires the buttons. Other fields are found later by
        // literal names rather than through UIs.
        mBountyItemList = mContainer[UIs.BountyItemList].ItemList;
        mCoagentItemList = mContainer[UIs.CoagentItemList].ItemList;
        mLocationItemList = mContainer[UIs.LocationItemList].ItemList;
        mRewardItemList = mContainer["RewardItemList"].ItemList;
        mContainer[UIs.CreateBountyBtn].SetButtonOnClick(OnCreateBountyBtn);
        mContainer[UIs.AddLocationBtn].SetButtonOnClick(OnAddLocationBtn);
        mContainer["SetBountyIDBtn"].SetButtonOnClick(OnSetBountyIDBtn);
        mContainer["BountyDescBtn"].SetButtonOnClick(OnBountyDescBtn);
        mContainer["EntityDescBtn"].SetButtonOnClick(OnEntityDescBtn);
        mContainer["CoagentDescBtn"].SetButtonOnClick(OnCoagentDescBtn);
        mContainer[UIs.SaveBtn].SetButtonOnClick(OnSaveBtn);
        mContainer[UIs.CloseBtn].SetButtonOnClick(OnCloseBtnClick);
    }

    //在此写显示逻辑
    public override void Show(params object[] args)
    {
        // Show ignores its arguments and rebuilds only the list, so the form keeps showing
        // whatever bounty it last showed.
        UpdateBountyList();
    }

    //在此写刷新逻辑
    public override void Refresh(params object[] args) { }

    //在此写隐藏逻辑
    public override void Hide() { }

    //在此写释放数据内存的代码
    public override void UnInit() { }

    #endregion

    /// <summary>
    /// Returns null for an ID with no row in the current list instead of throwing.
    /// </summary>
    private TransformContainer GetBountyUI(string bountyID)
    {
        TransformContainer container;
        mBountyUIMap.TryGetValue(bountyID, out container);
        return container;
    }

    public void UpdateBountyList()
    {
        // Rows and map entries are cleared together, so the map only ever refers to rows of the
        // list being built.
        mBountyItemList.Clear(true);
        mBountyUIMap.Clear();
        var allBountyInfo = BountyModel.Instance.GetAllBountyInfoMap();
        foreach (KeyValuePair<string, BountyInfo> kvp in allBountyInfo)
        {
            var bountyInfo = kvp.Value;

            var tf = mBountyItemList.InstantiateItem(-1, true);
            var container = mContainer[tf];
            mBountyUIMap[bountyInfo.ID] = container;

            container["IDText"].TextMeshProUGUI.text = bountyInfo.ID;
            container["DescText"].TextMeshProUGUI.text = bountyInfo.GetDesc();

            // The toggle is set off before its handler is attached, so the rebuild loads no
            // bounty. Afterwards no row shows as selected, even when mCurBountyID is set.
            container.Toggle.isOn = false;
            container.SetToggleOnValueChanged((isOn) =>
            {
                // Only the turn-on edge loads a bounty. A row being switched off when another one
                // is chosen does nothing.
                if (isOn)
                {
                    mCurBountyID = bountyInfo.ID;
                    UpdateCurBountyInfo();
                }
            });
        }
    }

    private void UpdateCurBountyInfo()
    {
        // If the model returns no bounty, the whole form is left as it was.
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        if (bountyInfo != null)
        {
            mContainer["BountyIDInputField"].TMP_InputField.text = mCurBountyID;
            mContainer["BountyDescInputField"].TMP_InputField.text = bountyInfo.GetDesc();
            mContainer["EntityDescInputField"].TMP_InputField.text = bountyInfo.GetEntityDesc();
            mContainer["CoagentDescInputField"].TMP_InputField.text = bountyInfo.GetCoagentDesc();

            // Each field's handler is removed, the text is filled, and a new handler is attached
            // that captures this bounty. Later edits therefore go to the bounty now shown, not to
            // one captured by an earlier fill.
            mContainer["DurationMinInputField"].SetTMPInputFieldOnEndEdit(null);
            mContainer["DurationMinInputField"].TMP_InputField.text = bountyInfo.DurationMin.ToString();
            mContainer["DurationMinInputField"].SetTMPInputFieldOnEndEdit((text) => 
            {
                int max;
                // Text that is not an integer is ignored: the bounty keeps its old value even
                // though the field still shows the typed text.
                if (int.TryParse(text, out max))
                {
                    bountyInfo.DurationMin = max;
                }
            });
            
            mContainer["DurationMaxInputField"].SetTMPInputFieldOnEndEdit(null);
            mContainer["DurationMaxInputField"].TMP_InputField.text = bountyInfo.DurationMax.ToString();
            mContainer["DurationMaxInputField"].SetTMPInputFieldOnEndEdit((text) => 
            {
                int max;
                if (int.TryParse(text, out max))
                {
                    bountyInfo.DurationMax = max;
                }
            });

            mContainer["MinLevelInputField"].SetTMPInputFieldOnEndEdit(null);
            mContainer["MinLevelInputField"].TMP_InputField.text = bountyInfo.MinLevel.ToString();
            mContainer["MinLevelInputField"].SetTMPInputFieldOnEndEdit((text) => 
            {
                int minLevel;
                if (int.TryParse(text, out minLevel))
                {
                    // Changing a level bound resizes both per-level lists at once, so narrowing
                    // the range drops their trailing entries right away.
                    bountyInfo.MinLevel = minLevel;
                    UpdateCoagentCountList();
                    UpdateRewardList();
                }
            });

            mContainer["MaxLevelInputField"].SetTMPInputFieldOnEndEdit(null);
            mContainer["MaxLevelInputField"].TMP_InputField.text = bountyInfo.MaxLevel.ToString();
            mContainer["MaxLevelInputField"].SetTMPInputFieldOnEndEdit((text) => 
            {
                int maxLevel;
                if (int.TryParse(text, out maxLevel))
                {
                    bountyInfo.MaxLevel = maxLevel;
                    UpdateCoagentCountList();
                    UpdateRewardList();
                }
            });

            UpdateCoagentCountList();

            UpdateRewardList();

            // Builds one row per region in PositionMap, which maps a map ID to its region IDs. A
            // null PositionMap means the bounty has no locations.
            mLocationItemList.Clear(true);
            if(bountyInfo.PositionMap != null)
            {
                foreach(KeyValuePair<string, List<string>> mapRegionKVP in bountyInfo.PositionMap)
                {
                    var mapInfo = MapModel.Instance.GetMapInfo(mapRegionKVP.Key);
                    foreach(string regionID in mapRegionKVP.Value)
                    {
                        var regionInfo = MapModel.Instance.GetRegionInfo(mapRegionKVP.Key, regionID);
                        var tf = mLocationItemList.InstantiateItem(-1, true);
                        var container = mContainer[tf];

                        container["MapText"].TextMeshProUGUI.text = mapInfo.ID + "  " + mapInfo.GetName();
                        container["RegionText"].TextMeshProUGUI.text = regionID + "  " + regionInfo.GetName();
                        container["RemoveBtn"].SetButtonOnClick(() => 
                        {
                            // Removing the last region of a map drops that map key. Removing the
                            // last map sets PositionMap back to null, the same empty form that
                            // OnAddLocationBtn tests for and recreates, and then the form is
                            // rebuilt.
                            bountyInfo.PositionMap[mapRegionKVP.Key].Remove(regionID);
                            if(bountyInfo.PositionMap[mapRegionKVP.Key].Count == 0)
                            {
                                bountyInfo.PositionMap.Remove(mapRegionKVP.Key);
                                if(bountyInfo.PositionMap.Count == 0)
                                {
                                    bountyInfo.PositionMap = null;
                                }
                            }
                            UpdateCurBountyInfo();
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps CoagentCountList at one entry per level from MinLevel to MaxLevel inclusive, trimming
    /// from the end or padding with zeros. For example, MinLevel 3 and MaxLevel 5 give a count of
    /// 3, so a list of 5 loses its last 2 and a list of 1 gains two zeros. When MaxLevel is below
    /// MinLevel the list is emptied. The lookup has no null check, so mCurBountyID must name an
    /// existing bounty.
    /// </summary>
    private void UpdateCoagentCountList()
    {
        mCoagentItemList.Clear(true);
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        int count = bountyInfo.MaxLevel - bountyInfo.MinLevel + 1;
        if(count > 0)
        {
            if(bountyInfo.CoagentCountList.Count > count)
            {
                int removeCount = bountyInfo.CoagentCountList.Count - count;
                for(int i = 0; i < removeCount; i++)
                {
                    bountyInfo.CoagentCountList.RemoveAt(bountyInfo.CoagentCountList.Count - 1);
                }
            }
            else if(bountyInfo.CoagentCountList.Count < count)
            {
                int addCount = count - bountyInfo.CoagentCountList.Count;
                for(int i = 0; i < addCount; i++)
                {
                    bountyInfo.CoagentCountList.Add(0);
                }
            }
        }
        else
        {
            bountyInfo.CoagentCountList.Clear();
        }

        for(int i = 0; i < bountyInfo.CoagentCountList.Count; i++)
        {
            // The loop index is copied per iteration so that each handler writes its own slot
            // rather than the final value of i.
            int index = i;
            var tf = mCoagentItemList.InstantiateItem(-1, true);
            var container = mContainer[tf];

            // int.Parse throws on empty or non-integer text, unlike the TryParse used by the
            // duration and level fields.
            container.SetInputFieldOnEndEdit((value) => 
            {
                bountyInfo.CoagentCountList[index] = int.Parse(value);
            });

            container.InputField.text = bountyInfo.CoagentCountList[i].ToString();
        }
    }

    /// <summary>
    /// Follows the same sizing rule as UpdateCoagentCountList, padding with new BountyReward values
    /// and emptying the list when the range is inverted.
    /// </summary>
    private void UpdateRewardList()
    {
        mRewardItemList.Clear(true);
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        int count = bountyInfo.MaxLevel - bountyInfo.MinLevel + 1;
        if(count > 0)
        {
            if(bountyInfo.Rewards.Count > count)
            {
                int removeCount = bountyInfo.Rewards.Count - count;
                for(int i = 0; i < removeCount; i++)
                {
                    bountyInfo.Rewards.RemoveAt(bountyInfo.Rewards.Count - 1);
                }
            }
            else if(bountyInfo.Rewards.Count < count)
            {
                int addCount = count - bountyInfo.Rewards.Count;
                for(int i = 0; i < addCount; i++)
                {
                    bountyInfo.Rewards.Add(new BountyReward());
                }
            }
        }
        else
        {
            bountyInfo.Rewards.Clear();
        }

        for(int i = 0; i < bountyInfo.Rewards.Count; i++)
        {
            int index = i;
            var tf = mRewardItemList.InstantiateItem(-1, true);
            var container = mContainer[tf];
            
            container["ContributionInputField"].SetInputFieldOnEndEdit((value) => 
            {
                // The element is copied out, changed and stored back into the same slot. That
                // copy-back is what updates the list when the elements are held by value.
                var reward = bountyInfo.Rewards[index];
                reward.Contribution = int.Parse(value);
                bountyInfo.Rewards[index] = reward;
            });
            container["ContributionInputField"].InputField.text = bountyInfo.Rewards[i].Contribution.ToString();

            container["PrestigeInputField"].SetInputFieldOnEndEdit((value) => 
            {
                var reward = bountyInfo.Rewards[index];
                reward.Prestige = int.Parse(value);
                bountyInfo.Rewards[index] = reward;
            });
            container["PrestigeInputField"].InputField.text = bountyInfo.Rewards[i].Prestige.ToString();

            container["PotentialInputField"].SetInputFieldOnEndEdit((value) => 
            {
                var reward = bountyInfo.Rewards[index];
                reward.Potential = int.Parse(value);
                bountyInfo.Rewards[index] = reward;
            });
            container["PotentialInputField"].InputField.text = bountyInfo.Rewards[i].Potential.ToString();

            container["MoneyInputField"].SetInputFieldOnEndEdit((value) => 
            {
                var reward = bountyInfo.Rewards[index];
                reward.Money = int.Parse(value);
                bountyInfo.Rewards[index] = reward;
            });
            container["MoneyInputField"].InputField.text = bountyInfo.Rewards[i].Money.ToString();
        }
    }

    /// <summary>
    /// Opens the string editor with an empty ID. A non-empty result asks the model to create the
    /// bounty, and only a non-null result selects it and rebuilds both list and form.
    /// </summary>
    private void OnCreateBountyBtn()
    {
        Action<string> callback = (bountyID) =>
        {
            if(!String.IsNullOrEmpty(bountyID))
            {
                var bountyInfo = BountyModel.Instance.CreateBountyInfo(bountyID);
                if(bountyInfo != null)
                {
                    mCurBountyID = bountyID;
                    UpdateBountyList();
                    UpdateCurBountyInfo();
                }
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs(
                    "ID", String.Empty, TMP_InputField.LineType.MultiLineSubmit, callback, null));
    }

    private void OnAddLocationBtn()
    {
        // The bounty is captured when the selector opens, so the chosen regions go into it even if
        // another row is selected before the callback runs.
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        Action<List<KeyValuePair<string,string>>> selectCallback = (mapRegionList) =>
        {
            foreach(var mapRegion in mapRegionList)
            {
                if(bountyInfo.PositionMap == null)
                {
                    bountyInfo.PositionMap = new Dictionary<string, List<string>>();
                }
                List<string> regionIDList;
                if(!bountyInfo.PositionMap.TryGetValue(mapRegion.Key, out regionIDList))
                {
                    regionIDList = new List<string>();
                    bountyInfo.PositionMap[mapRegion.Key] = regionIDList;
                }
                // Regions are appended without checking for duplicates, so picking a region
                // already listed adds a second row for it.
                regionIDList.Add(mapRegion.Value);
            }
            UpdateCurBountyInfo();
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectAllRegion, "", int.MaxValue, selectCallback);
    }

    /// <summary>
    /// Renames the current bounty through the model, then follows the new ID so the rebuilt list
    /// and the form stay on the same bounty.
    /// </summary>
    private void OnSetBountyIDBtn()
    {
        Action<string> callback = (bountyID) =>
        {
            // A null, empty or taken ID renames nothing.
            if(!String.IsNullOrEmpty(bountyID) && BountyModel.Instance.SetBountyID(mCurBountyID, bountyID))
            {
                mCurBountyID = bountyID;
                UpdateBountyList();
                UpdateCurBountyInfo();
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs(
                    "ID", mCurBountyID, TMP_InputField.LineType.MultiLineSubmit, callback, null));
    }
    
    /// <summary>
    /// Unlike the entity and coagent handlers, this one also updates the row text, since each row
    /// shows GetDesc. The row is found by mCurBountyID at callback time, so it is updated only if a
    /// row with that ID exists.
    /// </summary>
    private void OnBountyDescBtn()
    {
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        if(bountyInfo != null)
        {
            Action<string> selectCallback = (value) => 
            {
                // The text is stored in the bounty's language data under the key Desc, and then
                // the form is refilled.
                bountyInfo.GetLanguageData().SetText("Desc", value);
                UpdateCurBountyInfo();
                var container = GetBountyUI(mCurBountyID);
                if(container != null)
                {
                    container["DescText"].TextMeshProUGUI.text = bountyInfo.GetDesc();
                }
            };

            UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs(
                    bountyInfo.GetDesc(), selectCallback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Follows the OnBountyDescBtn pattern with the key EntityDesc. The rows do not show this text,
    /// so only the form is refreshed.
    /// </summary>
    private void OnEntityDescBtn()
    {
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        if(bountyInfo != null)
        {
            Action<string> selectCallback = (value) => 
            {
                bountyInfo.GetLanguageData().SetText("EntityDesc", value);
                UpdateCurBountyInfo();
            };

            UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs(
                    bountyInfo.GetEntityDesc(), selectCallback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Follows the same pattern with the key CoagentDesc, refreshing only the form.
    /// </summary>
    private void OnCoagentDescBtn()
    {
        var bountyInfo = BountyModel.Instance.GetBountyInfo(mCurBountyID);
        if(bountyInfo != null)
        {
            Action<string> selectCallback = (value) => 
            {
                bountyInfo.GetLanguageData().SetText("CoagentDesc", value);
                UpdateCurBountyInfo();
            };

            UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs(
                    bountyInfo.GetCoagentDesc(), selectCallback, TMP_InputField.LineType.MultiLineSubmit));
        }
    }

    /// <summary>
    /// Calls both model save methods in this order; what each one writes is decided by BountyModel.
    /// </summary>
    private void OnSaveBtn()
    {
        BountyModel.Instance.SaveInfo();
        BountyModel.Instance.SaveBountyInfos();
    }

    /// <summary>
    /// Closing does not save. Edits made so far stay in the model's BountyInfo objects until a
    /// save.
    /// </summary>
    private void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }
}
