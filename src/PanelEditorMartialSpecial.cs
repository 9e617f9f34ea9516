/*
 * Drives the editor panel for martial special skills: a left list of every entry in
 * MartialSkillModel.Instance.SpecialGameData.DataMap, and a right edit area for the entry whose ID
 * is in CurrentID. Show borrows pooled collections, ShowList fills them from the model and selects
 * the first entry, and ShowInfo copies that entry's fields into the widgets. Every handler looks
 * the current entry up again by CurrentID and writes straight into the model's object, so edits
 * live in the model until the Save button calls SaveSpecialGameData. Hide returns the pooled
 * collections, so Show must run before any list handler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 编辑器特殊武学技能面板
/// </summary>
public class PanelEditorMartialSpecial : PanelBase
{
    public ItemList ItemList;
    public ItemList TypeList;
    public ItemList AttackEffectList;
    public ItemList DefenceEffectList;

    /// <summary>
    /// Snapshot of the DataMap values in enumeration order; ItemList row indices index into it, and
    /// it is rebuilt by every ShowList call.
    /// </summary>
    private List<MartialSpecial> MartialSpecialList;
    /// <summary>
    /// ID of the entry being edited; set to 0 when no entries exist, and read by every handler to
    /// fetch the entry again.
    /// </summary>
    private int CurrentID;
    /// <summary>
    /// Maps an entry ID to the row index InitItem last bound it to, so the name editor can relabel
    /// that entry's row without rebuilding the list.
    /// </summary>
    private Dictionary<int, int> UIMap;

    /// <summary>
    /// 初始化面板
    /// </summary>
    public override void Init(params object[] args)
    {
        TypeList.Init();
        // TypeList needs its own Init before InitTypeList instantiates the eight type toggles into
        // it.
        InitTypeList();

        ItemList.Init(InitItem);

        AttackEffectList.Init();
        DefenceEffectList.Init();

        mContainer["root/EditRoot/Name/Button"].SetButtonOnClick(OnNameBtn);
        mContainer["root/EditRoot/Name/Comment/CommentBtn"].SetButtonOnClick(OnCommentBtn);
        mContainer["root/EditRoot/Desc/Button"].SetButtonOnClick(OnDescBtn);
        mContainer["root/EditRoot/MartialEffectRoot/HitEffectRoot/AddEffectBtn"].SetButtonOnClick(OnAddAttackEffectBtn);
        mContainer["root/EditRoot/MartialEffectRoot/DefenceEffectRoot/AddEffectBtn"].SetButtonOnClick(OnAddDefenceEffectBtn);
        mContainer["root/EditRoot/NoCriticalHit/Toggle"].SetToggleOnValueChanged(OnForbidCriticalHitToggle);

        mContainer["root/BottomRoot/AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["root/BottomRoot/DeleteBtn"].SetButtonOnClick(OnDeleteBtn);
        mContainer["root/BottomRoot/SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["root/BottomRoot/CloseBtn"].SetButtonOnClick(OnCancel);
    }

    /// <summary>
    /// 显示面板
    /// </summary>
    public override void Show(params object[] args)
    {
        MartialSpecialList = ListPool<MartialSpecial>.Get();
        UIMap = DictionaryPool<int, int>.Get();

        ShowList(true);
    }

    /// <summary>
    /// 刷新面板
    /// </summary>
    public override void Refresh(params object[] args)
    {
        
    }

    /// <summary> 
    /// 隐藏面板
    /// </summary>
    public override void Hide()
    {
        // Empties the list view before the pooled collections are returned, because InitItem reads
        // MartialSpecialList and writes UIMap.
        ItemList.SetDynamicTotalCount(0, false);

        ListPool<MartialSpecial>.Recycle(MartialSpecialList);
        DictionaryPool<int, int>.Recycle(UIMap);
    }

    /// <summary>
    /// 反初始化面板
    /// </summary>
    public override void UnInit()
    {
        
    }

    /// <summary>
    /// Builds one toggle per skill type 0 to 7, labelled from GetSkillTypeInfo; each toggle adds or
    /// removes its type number in the current entry's AvailableTypes.
    /// </summary>
    private void InitTypeList()
    {
        for (int i = 0; i < 8; i++)
        {
            // Copies the loop variable so each closure keeps its own type number instead of the
            // final value of i.
            int type = i;
            TransformContainer preUI = mContainer[TypeList.InstantiateItem()];
            MartialSkillTypeInfo info = MartialSkillModel.Instance.GetSkillTypeInfo(i);
            preUI["Name"].TextMeshProUGUI.text = info.GetName();
            preUI.SetToggleOnValueChanged(isOn =>
            {
                MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);
                if (isOn)
                {
                    // AvailableTypes may be null on entries that never had a type set, so it is
                    // created on the first switch-on.
                    if (martialSpecial.AvailableTypes == null)
                    {
                        martialSpecial.AvailableTypes = new List<int>();
                    }
                    martialSpecial.AvailableTypes.Add(type);
                }
                else
                {
                    // ShowInfo sets these toggles with SetIsOnWithoutNotify, so this branch only
                    // runs on a user click and never while switching entries.
                    martialSpecial.AvailableTypes.Remove(type);
                }
            });
        }
    }

    /// <summary>
    /// 显示列表
    /// </summary>
    private void ShowList(bool resetPos)
    {
        // Both collections are cleared first because ShowList is called again after every add and
        // delete.
        UIMap.Clear();
        MartialSpecialList.Clear();

        foreach (var item in MartialSkillModel.Instance.SpecialGameData.DataMap)
        {
            MartialSpecialList.Add(item.Value);
        }

        // resetPos is true only from Show; add and delete pass false.
        ItemList.SetDynamicTotalCount(MartialSpecialList.Count, resetPos);

        mContainer["EditRoot"].Active = MartialSpecialList.Count > 0;

        if (MartialSpecialList.Count > 0)
        {
            // The selection always falls back to the first entry, so after adding or deleting, the
            // first entry in DataMap order is shown, not the new one.
            CurrentID = MartialSpecialList[0].ID;
            ShowInfo();
        }
        else
        {
            // 0 marks that there is nothing to edit; the edit root is hidden in this case.
            CurrentID = 0;
        }
    }

    /// <summary>
    /// 初始化Item
    /// </summary>
    private void InitItem(Transform itemTrans, int index)
    {
        TransformContainer preUI = mContainer[itemTrans];
        MartialSpecial item = MartialSpecialList[index];

        preUI["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", item.Name, item.ID);
        preUI["checkmark"].SetActive(CurrentID == item.ID);

        preUI.SetButtonOnClick(() =>
        {
            CurrentID = item.ID;
            ShowInfo();

            // Clears the checkmark on every instantiated row before marking this one, since only
            // one entry can be selected at a time.
            for (int i = 0; i < ItemList.Count; i++)
            {
                TransformContainer tempItem = mContainer[ItemList.GetItemInList(i)];
                tempItem["checkmark"].SetActive(false);
            }

            preUI["checkmark"].SetActive(true);
        });

        UIMap[item.ID] = index;
    }

    /// <summary>
    /// 显示信息
    /// </summary>
    private void ShowInfo()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);

        mContainer["root/EditRoot/Name/Button/Text"].TextMeshProUGUI.text = martialSpecial.Name;
        mContainer["root/EditRoot/Desc/Button/Text"].TextMeshProUGUI.text = martialSpecial.Desc;
        mContainer["root/EditRoot/Name/Comment/CommentBtn/Text"].TextMeshProUGUI.text = martialSpecial.Comment;
        // SetIsOnWithoutNotify keeps OnForbidCriticalHitToggle from firing and writing the value
        // back during display.
        mContainer["root/EditRoot/NoCriticalHit/Toggle"].Toggle.SetIsOnWithoutNotify(martialSpecial.ForbidCriticalHit);

        UpdateAttackEffectList();

        UpdateDefenceEffectList();

        for (int i = 0; i < 8; i++)
        {
            TransformContainer preUI = mContainer[TypeList.GetItem(i)];
            // A null AvailableTypes shows every type toggle as off.
            preUI.Toggle.SetIsOnWithoutNotify(martialSpecial.AvailableTypes != null && martialSpecial.AvailableTypes.Contains(i));
        }
    }

    // 是否禁用技能的暴击伤害效果
    private void OnForbidCriticalHitToggle(bool isOn)
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);
        martialSpecial.ForbidCriticalHit = isOn;
    }

    /// <summary>
    /// 修改名字
    /// </summary>
    private void OnNameBtn()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);
        System.Action<string> callback = value =>
        {
            // Empty input is ignored, so an entry keeps its old name; description and comment
            // accept empty text.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            martialSpecial.Name = value;
            mContainer["root/EditRoot/Name/Button/Text"].TextMeshProUGUI.text = martialSpecial.Name;

            // UIMap only holds entries whose rows InitItem has bound; when there is none, the
            // label is rebuilt the next time the row is bound.
            if (UIMap.TryGetValue(martialSpecial.ID, out int index))
            {
                TransformContainer preUI = mContainer[ItemList.GetItem(index)];
                // Skips the relabel when no row object is returned for that index.
                if (preUI != null)
                {
                    preUI["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", martialSpecial.Name, martialSpecial.ID);
                }
            }
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(martialSpecial.Name, callback, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// 修改描述
    /// </summary>
    private void OnDescBtn()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);
        System.Action<string> callback = value =>
        {
            martialSpecial.Desc = value;
            mContainer["root/EditRoot/Desc/Button/Text"].TextMeshProUGUI.text = martialSpecial.Desc;
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(martialSpecial.Desc, callback, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }

    /// <summary>
    /// 刷新AttackEffect列表
    /// </summary>
    private void UpdateAttackEffectList()
    {
        AttackEffectList.Clear(true);

        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);

        for (int i = 0; i < martialSpecial.AttackEffects.Count; i++)
        {
            int idx = i;
            AttackEffect attackEffect = martialSpecial.AttackEffects[i];
            Transform tran = AttackEffectList.InstantiateItem();
            TransformContainer preUI = mContainer[tran];
            preUI["Name"].TextMeshProUGUI.text = attackEffect.Name;

            preUI["Button"].SetButtonOnClick(() =>
            {
                System.Action<AttackEffect> callback = newAttackEffect =>
                {
                    // The editor panel's result replaces the effect at the same position, and the
                    // list is redrawn so the name label updates.
                    martialSpecial.AttackEffects[idx] = newAttackEffect;
                    UpdateAttackEffectList();
                };

                UIManager.Instance.Open(PanelEnum.EditorAttackEffect, panelEnum, martialSpecial.AttackEffects[idx], callback);
            });

            preUI["RemoveBtn"].SetButtonOnClick(() =>
            {
                martialSpecial.AttackEffects.RemoveAt(idx);
                UpdateAttackEffectList();
            });

            // The input field shows the row's position and doubles as a move control.
            preUI["InputField"].InputField.text = idx.ToString();
            preUI["InputField"].SetInputFieldOnEndEdit(value =>
            {
                // Unparsable text leaves index at 0, moving the effect to the top.
                int.TryParse(value, out int index);
                // Clamped before removal to the last valid position. Example: with 3 effects,
                // typing 7 at row 0 gives 2; the effect is removed, then inserted at 2, so it
                // becomes last.
                index = Mathf.Clamp(index, 0, martialSpecial.AttackEffects.Count - 1);
                preUI["InputField"].InputField.text = index.ToString();

                // Moving to its own position only rewrites the field text, without rebuilding the
                // list.
                if (index == idx)
                {
                    return;
                }

                AttackEffect item = martialSpecial.AttackEffects[idx];
                martialSpecial.AttackEffects.RemoveAt(idx);
                martialSpecial.AttackEffects.Insert(index, item);
                UpdateAttackEffectList();
            });
        }
    }

    /// <summary>
    /// 刷新DefenceEffectList列表
    /// </summary>
    private void UpdateDefenceEffectList()
    {
        DefenceEffectList.Clear(true);

        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);

        for (int i = 0; i < martialSpecial.DefenceEffects.Count; i++)
        {
            int idx = i;
            DefenceEffect defenceEffect = martialSpecial.DefenceEffects[i];
            Transform tran = DefenceEffectList.InstantiateItem();
            TransformContainer preUI = mContainer[tran];
            preUI["Name"].TextMeshProUGUI.text = defenceEffect.Name;

            preUI["Button"].SetButtonOnClick(() =>
            {
                System.Action<DefenceEffect> callback = newDefenceEffect =>
                {
                    martialSpecial.DefenceEffects[idx] = newDefenceEffect;
                    UpdateDefenceEffectList();
                };

                UIManager.Instance.Open(PanelEnum.EditorDefenceEffect, panelEnum, martialSpecial.DefenceEffects[idx], callback);
            });

            preUI["RemoveBtn"].SetButtonOnClick(() =>
            {
                martialSpecial.DefenceEffects.RemoveAt(idx);
                UpdateDefenceEffectList();
            });

            preUI["InputField"].InputField.text = idx.ToString();
            preUI["InputField"].SetInputFieldOnEndEdit(value =>
            {
                int.TryParse(value, out int index);
                // Same clamp as for attack effects: 0 to Count − 1, taken before the effect is
                // removed.
                index = Mathf.Clamp(index, 0, martialSpecial.DefenceEffects.Count - 1);
                preUI["InputField"].InputField.text = index.ToString();

                if (index == idx)
                {
                    return;
                }

                DefenceEffect item = martialSpecial.DefenceEffects[idx];
                martialSpecial.DefenceEffects.RemoveAt(idx);
                martialSpecial.DefenceEffects.Insert(index, item);
                UpdateDefenceEffectList();
            });
        }
    }

    /// <summary>
    /// 添加攻击效果
    /// </summary>
    private void OnAddAttackEffectBtn()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);

        AttackEffect attackEffect = AttackEffect.Get();
        if (martialSpecial.AttackEffects.Count == 0)
        {
            attackEffect.ID = 0;
        }
        else
        {
            // The new ID is one more than the ID of the last effect in list order, not the largest
            // ID. Example: effects with IDs 0, 5, 2 give the new effect ID 3.
            attackEffect.ID = martialSpecial.AttackEffects[martialSpecial.AttackEffects.Count - 1].ID + 1;
        }

        martialSpecial.AttackEffects.Add(attackEffect);

        UpdateAttackEffectList();
    }

    /// <summary>
    /// 添加防御效果
    /// </summary>
    private void OnAddDefenceEffectBtn()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);

        DefenceEffect defenceEffect = DefenceEffect.Get();
        if (martialSpecial.DefenceEffects.Count == 0)
        {
            defenceEffect.ID = 0;
        }
        else
        {
            // Same rule as for attack effects: the last defence effect's ID plus one.
            defenceEffect.ID = martialSpecial.DefenceEffects[martialSpecial.DefenceEffects.Count - 1].ID + 1;
        }

        martialSpecial.DefenceEffects.Add(defenceEffect);

        UpdateDefenceEffectList();
    }
    
    /// <summary>
    /// 新增
    /// </summary>
    private void OnAddBtn()
    {
        MartialSpecial item = new MartialSpecial();
        // The post-increment uses the current NextID as this entry's ID and advances the counter
        // for the next add.
        item.ID = MartialSkillModel.Instance.SpecialGameData.NextID++;
        item.Name = "未命名";
        item.Desc = string.Empty;
        MartialSkillModel.Instance.SpecialGameData.DataMap[item.ID] = item;
        ShowList(false);
    }

    /// <summary>
    /// 删除
    /// </summary>
    private void OnDeleteBtn()
    {
        // Removes the entry by CurrentID; ShowList then selects the first remaining entry.
        MartialSkillModel.Instance.SpecialGameData.DataMap.Remove(CurrentID);
        ShowList(false);
    }

    /// <summary>
    /// 保存
    /// </summary>
    private void OnSaveBtn()
    {
        MartialSkillModel.Instance.SaveSpecialGameData();
    }

    /// <summary>
    /// 修改备注
    /// </summary>
    private void OnCommentBtn()
    {
        MartialSkillModel.Instance.TryGetMartialSpecial(CurrentID, out MartialSpecial martialSpecial);
        System.Action<string> callback = value =>
        {
            martialSpecial.Comment = value;
            mContainer["root/EditRoot/Name/Comment/CommentBtn/Text"].TextMeshProUGUI.text = martialSpecial.Comment;
        };

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(martialSpecial.Comment, callback, lineType: TMP_InputField.LineType.MultiLineSubmit));
    }
}
