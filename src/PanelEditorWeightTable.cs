/*
 * Shows a dictionary of entries and their integer weights as editable rows, writing edits and
 * removals straight into the dictionary the caller passed in. Init receives that dictionary, a
 * function that turns a key into its row label, an action that adds entries and then calls back to
 * refresh, and a parameterless callback. Because changes land in the shared dictionary as they are
 * made, the closing callback carries no data. The OK button, OnConfirm and OnCancel all run it and
 * close the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PanelEditorWeightTable : PanelBase
{
    public ItemList mItemList;


    /// <summary>
    /// Held as a non-generic IDictionary so any key type can be shown; keys reach ShowFunc as
    /// object.
    /// </summary>
    private IDictionary WeightTable;

    private Func<object, string> ShowFunc;
    private Action<IDictionary, Action> AddItemAction;

    private Action Callback;

    public override void Init(params object[] args)
    {
        WeightTable = args[0] as IDictionary;
        ShowFunc = args[1] as Func<object, string>;
        AddItemAction = args[2] as Action<IDictionary, Action>;
        Callback = args[3] as Action;

        mItemList.Init();

        mContainer["AddBtn"].SetButtonOnClick(this.OnAddBtn);
        mContainer["OKBtn"].SetButtonOnClick(this.OnOKBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        UpdateList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    private void UpdateList()
    {
        mItemList.Clear();

        if (WeightTable != null)
        {
            foreach (var key in WeightTable.Keys)
            {
                var transID = mItemList.InstantiateItem();
                var item = mContainer[transID];
                item["Name"].TextMeshProUGUI.text = ShowFunc(key);
                item["InputField"].InputField.text = WeightTable[key].ToString();
                item["InputField"].SetInputFieldOnEndEdit((value) =>
                {
                    int count;
                    // Non-numeric text parses to 0. A negative entry such as "-5" is clamped to 0,
                    // and the field is rewritten to show the clamped value.
                    int.TryParse(value, out count);
                    if (count < 0)
                    {
                        count = 0;
                        item["InputField"].InputField.text = count.ToString();
                    }
                    WeightTable[key] = count;
                });

                item["RemoveBtn"].SetButtonOnClick(() =>
                {
                    // Removal runs on click, after the foreach that built the rows has finished,
                    // and the rows are then rebuilt from the changed dictionary.
                    WeightTable.Remove(key);
                    UpdateList();
                });
            }
        }
    }

    private void OnOKBtn()
    {
        if (Callback != null)
        {
            Callback();
        }

        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnAddBtn()
    {
        // The add action receives UpdateList so it can redraw the rows after inserting its
        // entries.
        AddItemAction(WeightTable, UpdateList);
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }

    public override void OnCancel()
    {
        OnOKBtn();
    }
}
