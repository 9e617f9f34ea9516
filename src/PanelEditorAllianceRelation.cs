/*
 * Edits the relation values between one alliance and the others in AllianceModel. ShowRelationList
 * builds one row for each other alliance that shares the ModID and shows the stored RelationValue,
 * or 0 when none is stored. Each row's end-edit handler writes the value into both alliances'
 * RelationMap, so the relation stays symmetric. OK runs the callback and closes, the close button
 * only closes, and Hide clears the stored alliance and callback.
 */
using System;
using Custom;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorAllianceRelation : PanelBase
{
    private Action mCallback;
    private ItemList mRelationList;
    private AllianceInfo mAllianceInfo;

    public override void Init(params object[] args)
    {
        // The list is looked up by container key once, in Init.
        mRelationList = mContainer["RelationList"].ItemList;
        mRelationList.Init();

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void UnInit()
    {
        
    }

    public override void Show(params object[] args)
    {
        mAllianceInfo = args[0] as AllianceInfo;
        mCallback = args[1] as Action;
        
        ShowRelationList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mCallback = null;
        mAllianceInfo = null;
    }


    private void ShowRelationList()
    {
        mRelationList.Clear();
        foreach (var allianceInfo in AllianceModel.Instance.AllianceInfoMap)
        {
            // When the edited alliance has ModID 0, only IsFamily alliances are listed. In all
            // cases the other alliance must share the ModID, and the edited alliance itself is
            // skipped.
            if (mAllianceInfo.ModID == 0 && !allianceInfo.Value.IsFamily)
            {
                continue;
            }

            if (allianceInfo.Value.ModID != mAllianceInfo.ModID)
            {
                continue;
            }

            if (allianceInfo.Key == mAllianceInfo.ID)
            {
                continue;
            }
            var targetInfo = allianceInfo.Value;
            var container = mContainer[mRelationList.InstantiateItem()];
            container["Alliance"].Text.text = targetInfo.GetName();
            if (mAllianceInfo.RelationMap.TryGetValue(allianceInfo.Key, out var data))
            {
                container["RelationInputField"].InputField.text = data.RelationValue.ToString();
            }
            else
            {
                container["RelationInputField"].InputField.text = "0";
            }
            container["RelationInputField"].SetInputFieldOnEndEdit(value =>
            {
                // Unparsable text gives 0. There is no clamping here, and the parsed number is
                // written back into the field.
                int.TryParse(value, out var number);
                container["RelationInputField"].InputField.text = number.ToString();
                // A missing relation entry is created on demand, first on this side and then on
                // the target's side.
                if (!mAllianceInfo.RelationMap.TryGetValue(targetInfo.ID, out var item))
                {
                    item = new AllianceRelation();
                    mAllianceInfo.RelationMap[targetInfo.ID] = item;
                }
                item.RelationValue = number;
                
                // 双向关系,要同时修改
                if (!targetInfo.RelationMap.TryGetValue(mAllianceInfo.ID, out item))
                {
                    item = new AllianceRelation();
                    targetInfo.RelationMap[mAllianceInfo.ID] = item;
                }
                item.RelationValue = number;
            });
        }
    }
    
    private void OnOKBtn()
    {
        // Unlike the close button, OK runs the callback before closing.
        mCallback.Invoke();
        UIManager.Instance.Close(this);
    }
    
    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
    /// <summary>
    /// Only confirm is routed here; the close button is the other way out.
    /// </summary>
    public override void OnConfirm() { OnOKBtn(); }
}
