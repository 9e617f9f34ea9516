/*
 * Edits integer values keyed by the members of an enum type, one row per member, and clamps each
 * to that member's own range. Show takes (enum Type, existing values or null, callback) and fills
 * each field from the existing map, falling back to 0. Edits are collected in a pooled dictionary
 * that OK passes to the callback, and Hide recycles that dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class PanelEditorPropertyDict : PanelBase
{
    public ItemList ItemList;
    private Action<Dictionary<int, int>> Callback;
    private Dictionary<int, int> EditingValueMap;
    private Dictionary<int, int> OriginValueMap;
    private Type EnumType;

    public override void Init(params object[] args)
    {
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        ItemList.Init();
    }

    public override void Show(params object[] args)
    {
        EditingValueMap = DictionaryPool<int, int>.Get();
        EnumType = args[0] as Type;
        OriginValueMap = args[1] as Dictionary<int, int>;
        Callback = args[2] as Action<Dictionary<int, int>>;
        Show();
    }

    public override void Refresh(params object[] args)
    {
       
    }

    public override void Hide()
    {
        DictionaryPool<int, int>.Recycle(EditingValueMap);
    }

    public override void UnInit()
    {
    }



    //刷新View
    void Show()
    { 
        ItemList.Clear();
        Array all = Enum.GetValues(EnumType);
        foreach (Enum enumValue in all)
        {
            TransformContainer instance = mContainer[ItemList.InstantiateItem()];
            instance["Name"].Text.text = enumValue.ToChinese();
            instance["Name"].ToolTip.Init(PanelEnum.ToolTip, enumValue.GetCustomTooltip());
            (int, int) range = enumValue.GetRangeInt();
            int currentValue = 0;
            // Members are keyed by their integer value; with no origin map or no entry for a
            // member, the field shows 0.
            OriginValueMap?.TryGetValue(Convert.ToInt32(enumValue), out currentValue);
            instance["InputField"].InputField.text = currentValue.ToString();
            instance["InputField"].SetInputFieldOnEndEdit((text) => {
                int value;
                int.TryParse(text, out value);
                // A failed parse gives 0 before clamping; with a range of (1, 10), input 25 stores
                // 10 and the field is rewritten to show 10.
                value = Mathf.Clamp(value, range.Item1, range.Item2);
                EditingValueMap[Convert.ToInt32(enumValue)] = value;
                instance["InputField"].InputField.text = value.ToString();
            });
        }
    }

    void OnOKBtn()
    {
        // Only members whose field fired end-edit are in the passed map; untouched members are
        // absent rather than copied from the origin values.
        Callback(EditingValueMap);
        UIManager.Instance.Close(this);
    }

    void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
}
