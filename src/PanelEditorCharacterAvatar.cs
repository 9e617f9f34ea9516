/*
 * Drives an editor panel for the animations of one martial skill: a scrolling list of its
 * animations, a detail area for the selected one (name, clip, timing properties, effect list) and
 * a preview image. Show loads the skill and fills the animation list, and Hide releases the list
 * rows and the preview. Rows are recycled transforms, so every handler is registered once per
 * transform and, when it fires, looks up its data through AnimUIIDMap or EffectUIIDMap, keyed by
 * the transform's instance ID. mCurAnimInfo is shared state: most handlers read or edit it
 * directly, and UpdateAnimList and UpdateAnimInfo redraw from it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System;
using TMPro;
using System.Linq;

public class PanelEditorCharacterAvatar : PanelBase
{
    /// <summary>
    /// Receives the skill preview while the panel is shown; it is registered with
    /// MartialPreviewRoot in Show and released in Hide under the same PanelID.
    /// </summary>
    [SerializeField] RawImage m_PreviewImage;

    ItemList mAnimItemList;
    ItemList mAnimPropertyItemList;
    ItemList mEffectItemList;
    MartialSkillInfo mMartialInfo;
    /// <summary>
    /// Maps a row transform's instance ID to the animation ID that row currently shows, rewritten
    /// each time the row is bound in InitAnimItem.
    /// </summary>
    Dictionary<int, int> AnimUIIDMap;
    /// <summary>
    /// Maps an effect row's instance ID to its index in mCurAnimInfo.EffectList, so after a removal
    /// each row's handlers use whatever index the row was last bound to.
    /// </summary>
    Dictionary<int, int> EffectUIIDMap;

    List<AvatarAnimInfo> mAnimInfoList;
    AvatarAnimInfo mCurAnimInfo;
    //重置了显示动画的时候才需要更新animinfo
    bool NeedUpdateAnimInfo;

    /// <summary>
    /// Optional result callback from Show's first argument; it receives the chosen animation ID in
    /// OnConfirm, and SelectBtn is shown only while it is set.
    /// </summary>
    Action<int> mCallback;

    public override void Init(params object[] args)
    {
        // The list and both maps come from pools here and go back to them in UnInit, so these
        // calls must stay paired.
        mAnimInfoList = ListPool<AvatarAnimInfo>.Get();
        AnimUIIDMap = DictionaryPool<int, int>.Get();
        EffectUIIDMap = DictionaryPool<int, int>.Get();
        mAnimItemList = mContainer["AnimItemList"].ItemList;
        mAnimItemList.Init(InitAnimItem);
        mContainer["AnimNameInputField"].SetInputFieldOnEndEdit(OnAnimNameInputFieldEndEdit);
        // Captured by the picker callback below so the label can be updated after a clip is
        // chosen.
        var ClipNameText = mContainer["root/AvatarInfoRoot/AnimInfoRoot/ClipNameRoot/ClipNameBtn/Label"].TextMeshProUGUI;
        ClipNameText.text = string.Empty;
        mContainer["root/AvatarInfoRoot/AnimInfoRoot/ClipNameRoot/ClipNameBtn"].SetButtonOnClick(() =>
        {
            // Stays null when nothing is selected, and the picker opens with no preselection.
            AnimData curData = null;
            if (mCurAnimInfo != null)
            {
                EditableAssetsManager.GetAnim(mCurAnimInfo.ClipName, out curData);
            }
            Action<IEditableAsset> callback = (o) =>
            {
                var data = o as AnimData;
                // A clip chosen while no animation is selected is ignored.
                if (mCurAnimInfo != null)
                {
                    ClipNameText.text = mCurAnimInfo.ClipName = data.LongName;
                    OnPlayAnimBtnClick();
                }
            };
        
            UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Anim, curData, callback);
        });

        mAnimPropertyItemList = mContainer["AnimPropertyItemList"].ItemList;
        mAnimPropertyItemList.Init(null);
        // One row per AvatarAnimProperty, in enum order; UpdateAnimInfo later fetches these rows
        // by the property's integer value, so the order here matters.
        for(AvatarAnimProperty property = AvatarAnimProperty.PreAtkDuration; property < AvatarAnimProperty.Count; property++)
        {
            // Captured per iteration so each row's handler writes its own property key.
            string propertyKey = property.ToString();
            var tr = mAnimPropertyItemList.InstantiateItem();
            var animUI = mContainer[tr];
            animUI["tooltip"].ToolTip.Init(PanelEnum.ToolTip, property.GetCustomTooltip());
            animUI["Label"].TextMeshProUGUI.text = property.ToChinese();
            animUI["AnimPropertyInputField"].SetInputFieldOnEndEdit((value) =>
            {
                int valueInt;
                // On a parse failure TryParse leaves valueInt at 0, and the clamp turns negatives
                // into 0: "abc" stores 0, "-5" stores 0, "120" stores 120. The field is then
                // rewritten with the stored value.
                int.TryParse(value, out valueInt);
                valueInt = Mathf.Clamp(valueInt, 0, int.MaxValue);
                mCurAnimInfo.SetProperty(propertyKey,valueInt);
                animUI["AnimPropertyInputField"].InputField.text = valueInt.ToString();

            });
        }

        mContainer["PlayAnimBtn"].SetButtonOnClick(OnPlayAnimBtnClick);
        mContainer["SelectBtn"].SetButtonOnClick(OnConfirm);
        mContainer["AnimAddBtn"].SetButtonOnClick(OnAnimAddBtnClick);
        mContainer["AddBasicAnimBtn"].SetButtonOnClick(OnAddBasicBtnClick);

        //init effect
        mEffectItemList = mContainer["EffectItemList"].ItemList;
        // Options are set on the row template before mEffectItemList.Init.
        var effectType = mContainer[mEffectItemList.m_template];
        var effectTypeDropDown = effectType["EffectTypeDropdown"].Dropdown;
        effectTypeDropDown.ClearOptions();
        //这里直接添加类型，不要修改，我没有找到很好的编辑器内添加类型的方式
        //删除项对结果有影响需要注意，目前不要删除，仅可以添加
        for(BattleEditableAssetType editableType = BattleEditableAssetType.NativeFX; editableType < BattleEditableAssetType.Count; editableType++)
        {
            // The selected dropdown index is written straight into BattleEffectConfig.Type, so the
            // options must follow the enum order starting at NativeFX.
            Dropdown.OptionData t = new Dropdown.OptionData(editableType.ToChinese());
            effectTypeDropDown.options.Add(t);
        }
        mEffectItemList.Init(InitEffectItem);
        mContainer["AddEffectBtn"].SetButtonOnClick(OnAddEffectBtnClick);
        mContainer["PasteEffectBtn"].SetButtonOnClick(OnPasteEffectBtnClick);
        mContainer["ReplaceAnimBtn"].SetButtonOnClick(OnReplaceMartialAnimBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["SelectAnimBtn"].SetButtonOnClick(OnSelectAnimBtn);

    }

    public override void UnInit()
    {
        ListPool<AvatarAnimInfo>.Recycle(mAnimInfoList);
        DictionaryPool<int, int>.Recycle(AnimUIIDMap);
        DictionaryPool<int, int>.Recycle(EffectUIIDMap);
    }

    public override void Show(params object[] args)
    {
        // Expected arguments: the callback (may be null), the skill ID string and, optionally, an
        // animation ID to preselect.
        if(args.Length > 0)
        {
            mCallback = (Action<int>)args[0];
        }

        string martialID = (string)args[1];
        mMartialInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
        mContainer["root/AvatarInfoRoot/BasicInfoRoot/IDRoot/Text"].TextMeshProUGUI.text = martialID;
        mContainer["root/AvatarInfoRoot/BasicInfoRoot/NameRoot/Text"].TextMeshProUGUI.text = mMartialInfo.GetName();

        // Without a callback there is nothing to return a choice to, so the confirm button is
        // hidden.
        mContainer["SelectBtn"].Active = mCallback != null;

        if(args.Length > 2)
        {
            int animID = (int)args[2];
            mCurAnimInfo = mMartialInfo.GetAnimInfo(animID);
        }
        BattleManager.Instance.MartialPreviewRoot.AddReference(PanelID, m_PreviewImage);

        // Passes true for the update flag so the selected animation's details are drawn and played
        // when its row is bound.
        UpdateAnimList(true,true);
    }
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Dropping the row counts to zero before the state is cleared keeps the row callbacks from
        // binding against a missing skill.
        mAnimItemList.SetDynamicTotalCount(0);
        mEffectItemList.SetDynamicTotalCount(0);
        mMartialInfo = null;
        mCurAnimInfo = null;
        mCallback = null;
        BattleManager.Instance.MartialPreviewRoot.Dereference(PanelID, m_PreviewImage);
    }

    public void UpdateAnimList(bool resetPos,bool needUpdateAnimInfo)
    {
        // Rebuilds the animation list from the skill. If nothing is selected and the skill has
        // animations, the first is chosen and the detail refresh is forced. With an empty list,
        // the detail and preview areas are hidden.
        NeedUpdateAnimInfo = needUpdateAnimInfo;
        mAnimInfoList.Clear();
        mMartialInfo.GetAnimInfoList(mAnimInfoList);
        if (mCurAnimInfo==null && mAnimInfoList.Count > 0)
        {
            NeedUpdateAnimInfo = true;
            mCurAnimInfo = mAnimInfoList[0];
        }
        // resetPos is passed through to the item list; edits such as adds, removals and renames
        // pass false.
        mAnimItemList.SetDynamicTotalCount(mAnimInfoList.Count, resetPos);
        mContainer["root/AvatarInfoRoot/AnimInfoRoot"].Active = mAnimInfoList.Count > 0;
        mContainer["root/AvatarInfoRoot/PreviewRoot"].Active = mAnimInfoList.Count > 0;
    }

    /// <summary>
    /// Binds row index of mAnimInfoList to a recycled transform: sets the label "Name(ID)", colours
    /// the selected animation red and the others light grey, and registers click and remove
    /// handlers the first time this transform is seen.
    /// </summary>
    void InitAnimItem(Transform itemTransform, int index)
    {
        // Returns early unless the panel is open.
        if (!isOpen)
            return;

        int instanceKey = itemTransform.GetInstanceID();
        var data = mAnimInfoList[index];

        //UI
        var itemContainer = mContainer[itemTransform];
        itemContainer["Text"].TextMeshProUGUI.text =
            LocalizationManager.Instance.Format("{0}({1})", data.Name, data.ID.ToString());
        if (data.ID == mCurAnimInfo.ID)
        {
            itemContainer["Text"].TextMeshProUGUI.color = Color.red;
        }
        else
        {
            itemContainer["Text"].TextMeshProUGUI.color = new Color(0.86f, 0.86f, 0.86f);
        }
            
        // A transform already in the map already has handlers, so registering again would stack
        // duplicate listeners.
        if (!AnimUIIDMap.ContainsKey(instanceKey))
        {
            itemContainer.SetButtonOnClick(() =>
            {
                // The ID is read at click time rather than captured, because the row may have been
                // rebound to another animation since registration.
                if (AnimUIIDMap.TryGetValue(instanceKey, out int ID))
                {
                    mCurAnimInfo = mMartialInfo.GetAnimInfo(ID);
                    UpdateAnimInfo();
                    OnPlayAnimBtnClick();
                    UpdateTextsColor();
                }
            });
            itemContainer["RemoveBtn"].SetButtonOnClick(() =>
            {
                if (AnimUIIDMap.TryGetValue(instanceKey, out int ID))
                {
                    // If the removed animation was the selected one, the selection is cleared and
                    // the list is rebuilt with the update flag, so UpdateAnimList picks the first
                    // remaining animation. Otherwise only the list is redrawn.
                    mMartialInfo.AnimInfoMap?.Remove(ID);
                    if(mCurAnimInfo!=null && mCurAnimInfo.ID == ID)//删除当前选中的动画
                    {
                        mCurAnimInfo = null;
                        UpdateAnimList(false, true);
                    }
                    else
                    {
                        UpdateAnimList(false, false);
                    }
                }
            });

        }

        if(mCurAnimInfo != null)
        {
            if (data.ID == mCurAnimInfo.ID)
            {
                // Detail refresh and preview run only while NeedUpdateAnimInfo is set, so plain
                // list redraws such as a rename leave the edit fields alone.
                if (NeedUpdateAnimInfo)
                {
                    UpdateAnimInfo();
                    OnPlayAnimBtnClick();
                }
            }
        }
        
        // Recorded after the handler check above, so the first bind of a transform registers
        // handlers and later binds only update the ID.
        AnimUIIDMap[instanceKey] = data.ID;

    }

    /// <summary>
    /// Recolours every row after a selection change, using the ID each row was last bound to,
    /// without rebuilding the list.
    /// </summary>
    void UpdateTextsColor()
    {
        for (int i = 0; i < mAnimItemList.Count; i++)
        {
            var itemContainer = mContainer[mAnimItemList.GetItemInList(i)];
            int instanceKey = itemContainer.transform.GetInstanceID();
            if (AnimUIIDMap.TryGetValue(instanceKey, out int ID))
            {
                if (ID == mCurAnimInfo.ID)
                {
                    itemContainer["Text"].TextMeshProUGUI.color = Color.red;
                }
                else
                {
                    itemContainer["Text"].TextMeshProUGUI.color = new Color(0.86f, 0.86f, 0.86f);
                }
            }
        }
    }
    public override void OnConfirm()
    {
        // Both a selection and a callback are required; otherwise the click does nothing and the
        // panel stays open.
        if (mCurAnimInfo == null || mCallback == null)
            return;

        mCallback(mCurAnimInfo.ID);
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Copies the selected animation into the detail fields. A property missing from Properties
    /// shows as 0, because TryGetValue leaves the value at 0. It ends by rebuilding the effect rows
    /// from the top.
    /// </summary>
    public void UpdateAnimInfo()
    {
        mContainer["root/AvatarInfoRoot/AnimInfoRoot/IDRoot/Text"].TextMeshProUGUI.text = mCurAnimInfo.ID.ToString();
        mContainer["root/AvatarInfoRoot/AnimInfoRoot/NameRoot/AnimNameInputField"].InputField.text = mCurAnimInfo.Name;
        mContainer["root/AvatarInfoRoot/AnimInfoRoot/ClipNameRoot/ClipNameBtn/Label"].TextMeshProUGUI.text = mCurAnimInfo.ClipName;
        for(AvatarAnimProperty property = AvatarAnimProperty.PreAtkDuration; property<AvatarAnimProperty.Count; ++property)
        {
            // The row is fetched by casting the property to int, which relies on the rows having
            // been created in the same enum order in Init.
            Transform tr = mAnimPropertyItemList.GetItem((int)property);
            var animUI = mContainer[tr];
            var propertyKey = property.ToString();
            mCurAnimInfo.Properties.TryGetValue(propertyKey, out int value);
            animUI["AnimPropertyInputField"].InputField.text = value.ToString();
        }

        UpdateEffectItemList(true);
    }

    public void OnAnimAddBtnClick()
    {
        mMartialInfo.AddAnim();
        // Refresh without the update flag: the new animation appears in the list and the current
        // selection stays as it is.
        UpdateAnimList(false, false);
    }

    public void OnAddBasicBtnClick()
    {
        MartialSkillModel.Instance.AddBasicAnims(mMartialInfo.ID, false);
        UpdateAnimList(false, false);
    }

    void OnPlayAnimBtnClick()
    {
        BattleManager.Instance.MartialPreviewRoot.PlayAnim(mCurAnimInfo);
    }


    void OnReplaceMartialAnimBtn()
    {
        // The pooled ID list is filled with the skill list and handed to the selection panel.
        using(ListPool<string>.Block(out List<string> srcIDs))
        {
            MartialSkillModel.Instance.GetSkillList(-1, srcIDs);

            Action<List<string>> callback = (list) =>
            {
                // Only the first selected skill is used. If it is missing or has no animation map,
                // this skill is left unchanged.
                MartialSkillInfo otherMartial = MartialSkillModel.Instance.GetSkillInfoByID(list[0]);
                if (otherMartial?.AnimInfoMap == null)
                    return;
                // Replaces rather than merges: both maps are emptied and the selection is dropped
                // before copying.
                mMartialInfo.AnimInfoMap.Clear();
                mMartialInfo.CommonAnimIDsMap.Clear();
                mCurAnimInfo = null;
                foreach(var pair in otherMartial.AnimInfoMap)
                {
                    //考虑到copyanim也会clone效果表导致ID不固定，所以另外写
                    mMartialInfo.AnimInfoMap[pair.Key] = pair.Value.CloneObject(true);
                }

                if(otherMartial.CommonAnimIDsMap != null)
                {
                    foreach(var pair in otherMartial.CommonAnimIDsMap)
                    {
                        // A new list per key, so later edits to this skill's common IDs do not
                        // reach the other skill.
                        List<int> commonAnimIDList = new List<int>();
                        mMartialInfo.CommonAnimIDsMap[pair.Key] = commonAnimIDList;
                        foreach(var id in pair.Value)
                        {
                            commonAnimIDList.Add(id);
                        }
                    }
                }
                // With the selection cleared, this selects the first copied animation and redraws
                // everything.
                UpdateAnimList(true, true);
            };
            PanelSelectMartialSkill.SetArgs(srcIDs, callback, 1, -1);
            UIManager.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
        }
    }
    void UpdateEffectItemList(bool resetPos)
    {
        // A null effect list shows as zero rows.
        if(mCurAnimInfo.EffectList is not null)
        {
            mEffectItemList.SetDynamicTotalCount(mCurAnimInfo.EffectList.Count, resetPos);
        }
        else
        {
            mEffectItemList.SetDynamicTotalCount(0,true);
        }
    }

    /// <summary>
    /// Binds the effect at index to a recycled row. Values are set without notification so the
    /// change handlers do not write them back. The target dropdown and duration field are disabled
    /// for FX effects.
    /// </summary>
    void InitEffectItem(Transform itemTransform, int index)
    {
        if (!isOpen)
            return;

        int instanceKey = itemTransform.GetInstanceID();

        var container = mContainer[itemTransform];

        var data = mCurAnimInfo.EffectList[index];
        container["EffectTypeDropdown"].Dropdown.SetValueWithoutNotify(data.Type);
        container["ColorRoot"].Active = false;
        container["EffectPropertyRoot/TargetRoot/Dropdown"].Dropdown.interactable = (data.Type != (int)BattleEditableAssetType.FX);
        container["EffectPropertyRoot/TargetRoot/Dropdown"].Dropdown.SetValueWithoutNotify((int)data.PositionType);
        container["EffectPropertyRoot/TimeRoot/PlayAtHitToggle"].Toggle.SetIsOnWithoutNotify(data.PlayAtHit);
        container["EffectNameBtn/EffectNameText"].TextMeshProUGUI.text = data.Name;
        container["EffectPropertyRoot/TimeRoot/Delay/DelayInputField"].InputField.text = data.Delay.ToString();
        container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].InputField.interactable = data.Type != (int)BattleEditableAssetType.FX;
        container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].InputField.text = data.Duration.ToString();




        // Handlers are registered once per transform and resolve the current index through
        // EffectUIIDMap when they fire, like the animation rows.
        if (!EffectUIIDMap.ContainsKey(instanceKey))
        {
            container["EffectTypeDropdown"].SetDropdownOnValueChanged((value) =>
            {
                if (EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                {
                    var curConfig = mCurAnimInfo.EffectList[ID];
                    curConfig.Type = value;
                    // Changing the type updates only the duration field's interactable state here;
                    // the target dropdown's state is set only at bind time.
                    container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].InputField.interactable = curConfig.Type != (int)BattleEditableAssetType.FX;
                }
            });
            container["EffectPropertyRoot/TargetRoot/Dropdown"].SetDropdownOnValueChanged((value)=>
            {
                if(EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                {
                    var curConfig = mCurAnimInfo.EffectList[ID];
                    curConfig.PositionType = (BattleEffectPosition)value;
                }
            });
            container["EffectPropertyRoot/TimeRoot/PlayAtHitToggle"].SetToggleOnValueChanged((isOn) =>
            {
                if(EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                {
                    var curConfig = mCurAnimInfo.EffectList[ID];
                    curConfig.PlayAtHit = isOn;
                }
            });

            container["CopyBtn"].SetButtonOnClick(() =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int curID))
                    return;
                var originConfig = mCurAnimInfo.EffectList[curID];
                // Stores a deep clone in a global slot, so later edits to this effect do not
                // change what gets pasted.
                GlobalManager.Instance.CopiedEffectConfig = originConfig.CloneObject(true);
            });
            container["ColorToggle"].SetToggleOnValueChanged((isOn) =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                var curConfig = mCurAnimInfo.EffectList[ID];
                curConfig.UseCustomColor = isOn;
                container["ColorBtn"].Button.interactable = isOn;
            });

            container["ColorBtn"].SetButtonOnClick(() =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                var curConfig = mCurAnimInfo.EffectList[ID];
                Action<Color> callback = (color) =>
                {
                    container["ColorBtn"].Image.color = curConfig.CustomColor = color;
                };
                UIManager.Instance.OpenUnique(PanelEnum.SelectColor, curConfig.CustomColor, callback);
            });
            container["EffectNameBtn"].SetButtonOnClick(() =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                var curConfig = mCurAnimInfo.EffectList[ID];
                //音效
                if(curConfig.Type == (int)BattleEditableAssetType.Audio)
                {
                    AnimAudio curData = EditableAssetsManager.GetAudio(curConfig.Name);
                    Action<IEditableAsset> callback = (o) =>
                    {
                        var data = o as AnimAudio;
                        container["EffectNameBtn/EffectNameText"].TextMeshProUGUI.text = curConfig.Name = data.LongName;
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Audio, curData, callback);
                }
                //其他战斗内自定义特效
                else if(curConfig.Type == (int)BattleEditableAssetType.FX)
                {
                    EditableAssetsManager.GetFX(curConfig.Name, out FXData curData);
                    Action<IEditableAsset> callback = (o) =>
                    {
                        var data = o as FXData;
                        container["EffectNameBtn/EffectNameText"].TextMeshProUGUI.text = curConfig.Name = data.LongName;
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.FX, curData, callback);
                }
                //引擎自有特效
                else if(curConfig.Type == (int)BattleEditableAssetType.NativeFX)
                {
                    EditableAssetsManager.GetNativeFX(curConfig.Name, out NativeFX curData);
                    Action<IEditableAsset> callback = (o) =>
                    {
                        var data = o as NativeFX;
                        // For a native effect with a ParticleSystem on its prefab, the duration is
                        // taken from the particle system in milliseconds, truncated: 1.5 seconds
                        // becomes 1500.
                        var particle = data.Prefab.GetComponent<ParticleSystem>();
                        if(particle != null)
                        {
                            curConfig.Duration = (int)(particle.main.duration*1000);
                            container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].InputField.text = curConfig.Duration.ToString();
                        }

                        container["EffectNameBtn/EffectNameText"].TextMeshProUGUI.text = curConfig.Name = data.LongName;
                    };
                    UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.NativeFX, curData, callback);
                }
            });
            container["EffectPropertyRoot/TimeRoot/Delay/DelayInputField"].SetInputFieldOnEndEdit((value) =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                var curConfig = mCurAnimInfo.EffectList[ID];

                // Same parsing rule as the animation properties: unparseable text or a negative
                // number is stored as 0.
                int.TryParse(value, out int intValue);
                intValue = Mathf.Clamp(intValue, 0, int.MaxValue);
                curConfig.Delay = intValue;
                container["EffectPropertyRoot/TimeRoot/Delay/DelayInputField"].InputField.text = intValue.ToString();
            });
            container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].SetInputFieldOnEndEdit((value) =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                var curConfig = mCurAnimInfo.EffectList[ID];

                int.TryParse(value, out int intValue);
                intValue = Mathf.Clamp(intValue, 0, int.MaxValue);
                curConfig.Duration = intValue;
                container["EffectPropertyRoot/TimeRoot/Duration/DurationInputField"].InputField.text = intValue.ToString();
            });

            container["RemoveEffectBtn"].SetButtonOnClick(() =>
            {
                if (!EffectUIIDMap.TryGetValue(instanceKey, out int ID))
                    return;
                // After removal the rows are recounted without resetting scroll; rebinding gives
                // the remaining rows their new indices.
                mCurAnimInfo.RemoveEffect(ID);
                UpdateEffectItemList(false);
            });
        }
        // Written at every bind, so each row always refers to the index it now shows.
        EffectUIIDMap[instanceKey] = index;
    }

    void OnAddEffectBtnClick()
    {
        // The default effect name is derived from the clip name: clip "Attack" gives
        // "Attack_fx.prefab".
        var animName = mCurAnimInfo.ClipName + "_fx.prefab";
        mCurAnimInfo.AddEffect(animName, 0,0,0);
        UpdateEffectItemList(false);
    }

    void OnPasteEffectBtnClick()
    {
        if (GlobalManager.Instance.CopiedEffectConfig == null)
            return;
        // An animation may have no effect list yet, so one is created before the first paste.
        if(mCurAnimInfo.EffectList is null)
        {
            mCurAnimInfo.EffectList = new List<BattleEffectConfig>();
        }
        // Pasted as a fresh clone, so pasting the same copy twice yields two independent effects.
        mCurAnimInfo.EffectList.Add(GlobalManager.Instance.CopiedEffectConfig.CloneObject(true));
        UpdateEffectItemList(false);
    }

    void OnAnimNameInputFieldEndEdit(string content)
    {
        if(mCurAnimInfo != null)
        {
            mCurAnimInfo.Name = content;
            // Redraws the list to show the new name, without the update flag, so the detail fields
            // being edited are not overwritten.
            UpdateAnimList(false, false);
        }
    }

    void OnSelectAnimBtn()
    {
        Action<AvatarAnimInfo> selectAnimCallBack = (animInfo) =>
         {
             if(animInfo is not null)
             {
                 // The picked animation is copied into this skill via CopyAnim, and the returned
                 // copy becomes the selection; the update flag makes its details load and play.
                 mCurAnimInfo = mMartialInfo.CopyAnim(animInfo);
                 UpdateAnimList(false, true);
             }
         };
        UIManager.Instance.OpenUnique(PanelEnum.SelectMartialAnim, selectAnimCallBack);
    }
}
