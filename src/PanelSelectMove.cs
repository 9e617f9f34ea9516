/*
 * A three-step picker: one of eight skill types, then the skills of that type, then a move of that
 * skill. Clicking a move returns the skill ID and move ID to the callback and closes the panel.
 * SkillIDList is taken from ListPool in Show and returned in Hide. SkillItemList is filled by
 * index through InitSkillItem, which reads SkillIDList. Choosing a type rebuilds the skill list,
 * and clicking a skill rebuilds the move list.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSelectMove : PanelBase
{
    public ItemList TypeItemList;
    public ItemList SkillItemList;
    public ItemList MoveItemList;

    /// <summary>
    /// Set from args[0] with an as cast. UpdateMoveList invokes it when a move is clicked.
    /// </summary>
    private System.Action<string, int> Callback; //选择回调
    private int CurrentType;
    private string CurrentSkillID;
    /// <summary>
    /// Valid only between Show and Hide, because Hide returns it to the pool.
    /// </summary>
    private List<string> SkillIDList;

    public override void Init(params object[] args)
    {
        TypeItemList.Init();
        SkillItemList.Init(InitSkillItem);
        MoveItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        SkillIDList = ListPool<string>.Get();
        // Clears any skill chosen in an earlier opening before the move list is rebuilt.
        CurrentSkillID = string.Empty;
        Callback = args[0] as Action<string, int>;
        UpdateTypeList();
        UpdateMoveList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        ListPool<string>.Recycle(SkillIDList);
        // Setting the count to 0 leaves the virtual list with no rows that index into the list
        // just recycled.
        SkillItemList.SetDynamicTotalCount(0);
    }

    public override void UnInit()
    {
    }

    public void UpdateTypeList()
    {
        TypeItemList.Clear();
        // Skill types are the fixed range 0 through 7.
        for (int i = 0; i < 8; i++)
        {
            // A for-loop variable is shared by every closure, so this copy gives each toggle
            // handler its own type. Without it, every handler would see 8.
            int type = i;
            var item = TypeItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            var typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(type);
            container["TypeName"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    CurrentType = type;
                    UpdateSkillList();
                }
            });
        }

        if (TypeItemList.Count > 0)
        {
            // The toggle is set without notification and then the event is invoked by hand. This
            // runs the handler even when the toggle was already on from an earlier opening, since
            // setting the same value fires nothing.
            mContainer[TypeItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[TypeItemList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }
    private void UpdateSkillList()
    {
        SkillIDList.Clear();
        var infoMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetAllMartialSkillInfos();
        foreach (var pair in infoMap)
        {
            // A skill can list several types, so it can appear under more than one type.
            if (pair.Value.TypeList.Contains(CurrentType))
            {
                SkillIDList.Add(pair.Key);
            }
        }

        string basicSkillID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetBasicMartialSkillID(CurrentType);
        // The basic skill of the type sorts first, then higher grades, then ascending ID. For
        // example, with basic skill B, X at grade 3 and Y at grade 1, the order is B, X, Y.
        SkillIDList.Sort((skillID1, skillID2) =>
        {
            if (skillID1.Equals(skillID2))
            {
                return 0;
            }

            if (skillID1.Equals(basicSkillID))
            {
                return -1;
            }

            if (skillID2.Equals(basicSkillID))
            {
                return 1;
            }

            var skillInfo1 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID1);
            var skillInfo2 = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID2);
            if (skillInfo1.Grade != skillInfo2.Grade)
            {
                // Negating the comparison puts higher grades first.
                return -skillInfo1.Grade.CompareTo(skillInfo2.Grade);
            }
            return skillInfo1.ID.CompareTo(skillInfo2.ID);
        });

        SkillItemList.SetDynamicTotalCount(SkillIDList.Count, true);
    }

    private void InitSkillItem(Transform skillTrans, int skillIdx)
    {
        // Rows can be initialised after the panel closes, when SkillIDList has already been
        // recycled. This guard skips them.
        if (!isOpen)
        {
            return;
        }

        TransformContainer container = mContainer[skillTrans];
        string skillID = SkillIDList[skillIdx];
        MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
        container["Name"].TextMeshProUGUI.text = info.GetColorName();
        // The click only replaces the move list. The type and skill lists stay as they are.
        container.SetButtonOnClick(() =>
        {
            CurrentSkillID = skillID;
            UpdateMoveList();
        });

    }

    private void UpdateMoveList()
    {
        // idx counts the rows shown. GetOrCreateItem reuses rows by index, and TrimItem(idx)
        // removes the extras. For example, going from a skill with 5 shown moves to one with 3
        // trims rows 3 and 4.
        int idx = 0;
        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(CurrentSkillID);
        // When no skill is found, idx stays 0 and every row is trimmed.
        if (skillInfo != null)
        {
            foreach (var pair in skillInfo.MovesInfoMap)
            {
                // Passive moves are skipped. Normal moves show only for attack skill types.
                if (pair.Value.MovesType == MartialMoveType.Passive)
                {
                    continue;
                }

                var typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(pair.Value.SkillType);
                if (pair.Value.MovesType == MartialMoveType.Normal && !typeInfo.IsAttackType)
                {
                    continue;
                }
                
                TransformContainer container = mContainer[MoveItemList.GetOrCreateItem(idx++)];
                // The closure captures moveID, so each button reports its own move together with
                // the CurrentSkillID at click time.
                int moveID = pair.Key;
                MartialMoveInfo moveInfo = pair.Value;
                container["Name"].TextMeshProUGUI.text = skillInfo.GetMovesText(moveID, "Name");
                container.SetButtonOnClick(() =>
                {
                    Callback.Invoke(CurrentSkillID, moveID);
                    SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                });
            }
        }

        MoveItemList.TrimItem(idx);
    }
}
