/*
 * Edits a flags enum as a checklist. Show converts the incoming integer to the enum and builds one
 * toggle per member, each starting checked if HasFlag reports its bits set. Each toggle change ORs
 * or XORs the member's bits into mValue. OK converts the result back to int for the callback.
 */
using System;
using UnityEngine.Events;

public class PanelEditorEnumFlag : PanelBase
{
    private Action<int> mCallback;
    
    private Type mType;

    private Enum mValue;

    private ItemList mItemList;

    public override void Init(params object[] args)
    {
        mItemList = mContainer["ContentRoot"].ItemList;
        mItemList.Init(null);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
    }
    
    public override void Show(params object[] args)
    {
        mType = (Type)args[0];
        // Enum.ToObject accepts the boxed integer in args[1], so callers can pass a plain int.
        mValue = Enum.ToObject(mType, args[1]) as Enum;
        mCallback = (Action<int>)args[2];
        ShowList();
    }
    
    public override void Refresh(params object[] args)
    {
    }
    
    public override void Hide()
    {
        mCallback = null;
    }
    
    private void ShowList()
    {
        mItemList.Clear(true);
        var values = Enum.GetValues(mType);
        foreach (var value in values)
        {
            var name = ((Enum)value).ToChinese();
            if (name.Equals("Count"))
            {
                continue;
            }
            var container = mContainer[mItemList.InstantiateItem(-1, true)];
            container["Label"].Text.text = name;
            // HasFlag with a zero-valued member is always true, so such a member shows as checked.
            container.Toggle.SetIsOnWithoutNotify(mValue.HasFlag((Enum)value));
            // Members with a custom tooltip get one. The rest have any earlier tooltip removed, so
            // a reused item does not keep a stale one.
            var tip = ((Enum)value).GetCustomTooltip();
            if (tip.Length > 0)
            {
                container.ToolTip.Init(PanelEnum.ToolTip, tip);
            }
            else
            {
                container.ToolTip.UnInit();
            }

            container.SetToggleOnValueChanged(delegate(bool isOn) {
                int v1 = Convert.ToInt32(mValue);
                int v2 = Convert.ToInt32(value);
                if (isOn)
                {
                    // OR sets the member's bits, e.g. 0b0100 | 0b0010 = 0b0110.
                    mValue = Enum.ToObject(mType, v1 | v2) as Enum;
                }
                else
                {
                    // XOR flips the member's bits, so it clears them when all were set, e.g.
                    // 0b0110 ^ 0b0010 = 0b0100.
                    mValue = Enum.ToObject(mType, v1 ^ v2) as Enum;
                }
            });
        }
    }

    private void OnOKBtn()
    {
        // Convert.ToInt32 turns the enum back into its integer value for the callback.
        mCallback(Convert.ToInt32(mValue));
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
}
