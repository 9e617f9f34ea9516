/*
 * Filters a data list by the text of an input field and shows the matches in an ItemList. Init
 * wires the list and the input and takes two pooled lists. SetDataList copies the data and runs a
 * search, and every edit of the input runs it again. For each visible row, the ItemList calls
 * back; the row index is mapped into the results and passed to OnInit. UnInit returns the pooled
 * lists, so Init must run again before reuse.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SearchBar<TData>
{
    /// <summary>
    /// The delegate receives all keywords at once, so it decides whether any or all must match. It
    /// must be set before a non-empty filter is searched.
    /// </summary>
    public delegate bool CheckSearch(TData data, string[] keyWords);

    public UnityEvent OnListChanged = new UnityEvent();
    public System.Action<int, TransformContainer, TData> OnInit;
    public CheckSearch Check;

    private TransformContainer Container;
    private ItemList List;
    private TMP_InputField FilterInput;

    private List<TData> SearchResult;
    private List<TData> DataList;

    public void Init(TransformContainer container, ItemList itemList, TMP_InputField inputField)
    {
        Container = container;

        List = itemList;
        List.Init((trans, index) => InitItem(trans, index));

        FilterInput = inputField;
        FilterInput.onValueChanged.RemoveAllListeners();
        FilterInput.onValueChanged.AddListener(OnFilterChanged);
        FilterInput.onEndEdit.AddListener(value =>
        {
            // A cancelled edit empties the text, which raises onValueChanged and shows the whole
            // list again.
            if (FilterInput.wasCanceled)
            {
                GameTempValue.CanCancel = false;
                FilterInput.text = string.Empty;
            }
        });
        SearchResult = ListPool<TData>.Get();
        DataList = ListPool<TData>.Get();
    }

    public void UnInit()
    {
        FilterInput.text = string.Empty;
        ListPool<TData>.Recycle(SearchResult);
        ListPool<TData>.Recycle(DataList);
        List.SetDynamicTotalCount(0, false);
    }

    public void SetDataList(List<TData> dataList, bool resetPos = true)
    {
        DataList.Clear();
        DataList.AddRange(dataList);

        OnSearch(resetPos);
    }

    public void UpdateList(bool resetPos)
    {
        List.SetDynamicTotalCount(SearchResult.Count, resetPos);
    }

    public void Reset()
    {
        FilterInput.text = string.Empty;
        List.SetDynamicTotalCount(0, false);
    }

    private void InitItem(Transform trans, int index)
    {
        var uiBinding = Container[trans];
        var data = SearchResult[index];

        OnInit?.Invoke(index, uiBinding, data);
    }

    private void OnFilterChanged(string s)
    {
        OnSearch(true);
    }

    private void OnSearch(bool resetPos)
    {
        SearchResult.Clear();
        if (string.IsNullOrEmpty(FilterInput.text))
        {
            SearchResult.AddRange(DataList);
        }
        else
        {
            // A filter of "a|b" gives the keywords "a" and "b"; a trailing bar, as in "a|", adds
            // an empty keyword.
            string[] keyWords = FilterInput.text.Split('|');

            foreach (var data in DataList)
            {
                if (Check(data, keyWords))
                {
                    SearchResult.Add(data);
                }
            }
        }

        List.SetDynamicTotalCount(SearchResult.Count, resetPos);

        OnListChanged.Invoke();
    }

    public List<TData> GetResults()
    {
        // The list is live and is cleared on the next search.
        return SearchResult;
    }
}
