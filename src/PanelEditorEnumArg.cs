/*
 * Shows a caller-supplied id-to-text dictionary as buttons. Clicking one passes its key to the
 * callback and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class PanelEditorEnumArg : PanelBase
{
    public ItemList ItemList;
    
    private Dictionary<int, string> Texts;

    private Action<int> Callback;

    public override void Init(params object[] args)
    {
        ItemList.Init(null);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // The "as" casts give null for args of the wrong type, and ShowList then throws when it
        // enumerates Texts.
        Texts = args[0] as Dictionary<int, string>;
        Callback = args[1] as Action<int>;
        ShowList();
    }
    
    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        Callback = null;
    }

    public override void UnInit()
    {
    }
    
    private void ShowList()
    {
        ItemList.Clear(true);
        // Buttons appear in the dictionary's enumeration order, not sorted by key.
        foreach (var item in Texts)
        {
            var id = item.Key;
            var name = item.Value;
            var recordContainer = mContainer[ItemList.InstantiateItem(-1, true)];
            recordContainer["Name"].TextMeshProUGUI.text = name;
            // id is a fresh local on each iteration, so every button reports its own key.
            recordContainer.SetButtonOnClick(delegate() {
                Callback(id);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            });
        }
    }
}
