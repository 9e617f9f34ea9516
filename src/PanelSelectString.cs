/*
 * Shows a filterable list of strings and returns the one the player clicks. Show copies the given
 * list into a pooled list, which Hide recycles, and stores the callback and an optional function
 * that maps each string to its display text. Filtering runs when editing of the filter input ends
 * and matches against the display text, while the list data and the callback use the original
 * strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PanelSelectString : PanelBase
{
    [SerializeField]
    private DynamicItemList m_ItemList;
    [SerializeField]
    private TMP_InputField m_FilterInput;

    private List<string> m_OriginList;
    private Action<string> m_Callback;
    private Func<string, string> m_TextFunc;

    public override void Init(params object[] args)
    {
        m_ItemList.Init(DynamicItemList.UIDataType.String, OnItemUpdate);
        m_ItemList.onDynamicItemInstantiate += OnItemInstantiate;
        m_FilterInput.onEndEdit.AddListener(OnFilterInputEndEdit);

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        m_OriginList = ListPool<string>.Get();
        // args[0] is read with as, so a value that is not a List<string> becomes null and AddRange
        // throws ArgumentNullException.
        m_OriginList.AddRange(args[0] as List<string>);
        m_Callback = (Action<string>)args[1];
        // The display function is taken only when exactly three arguments are passed, and Hide
        // resets it so one from an earlier showing does not carry over.
        if (args.Length == 3)
        {
            m_TextFunc = (Func<string, string>)args[2];
        }

        UpdateList(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        ListPool<string>.Recycle(m_OriginList);
        m_ItemList.ClearList();
        m_Callback = null;
        m_TextFunc = null;
    }

    private void OnFilterInputEndEdit(string value)
    {
        UpdateList(false);
    }

    private void UpdateList(bool resetPos)
    {
        if (string.IsNullOrEmpty(m_FilterInput.text))
        {
            m_ItemList.SetDataList(m_OriginList);
        }
        else
        {
            using (ListPool<string>.Block(out List<string> list))
            {
                foreach (string str in m_OriginList)
                {
                    // Matching is an ordinal, case-sensitive substring test on the display text.
                    // For example, with a function mapping "a1" to "Apple", the filter "App" keeps
                    // "a1" but "app" does not.
                    string displayedString = m_TextFunc == null ? str : m_TextFunc(str);
                    if (displayedString.Contains(m_FilterInput.text))
                    {
                        list.Add(str);
                    }
                }
                m_ItemList.SetDataList(list);
            }
        }
        // resetPos is true when called from Show and false after filtering.
        m_ItemList.UpdateList(resetPos);
    }

    private void OnItemUpdate(Transform transform, int index)
    {
        TransformContainer transformContainer = mContainer[transform];

        m_ItemList.TryGetData(index, out string str);
        string text = str;
        if (m_TextFunc != null)
        {
            text = m_TextFunc(str);
        }
        transformContainer["Text"].TextMeshProUGUI.text = text;
    }

    private void OnItemInstantiate(Transform transform)
    {
        TransformContainer transformContainer = mContainer[transform];
        transformContainer.SetButtonOnClick(() =>
        {
            // The callback gets the original string rather than the display text, and the panel
            // then closes.
            if (m_ItemList.TryGetData(transform, out string str))
            {
                m_Callback(str);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            }
        });
    }
}
