/*
 * Filterable list view: it keeps a full data list, rebuilds a filtered subset whenever the filter
 * text changes, and tells the ItemList how many rows to show. Rows are filled lazily by InitItem
 * from the filtered subset. One selected item and the row container showing it are tracked, and
 * callers are notified through OnInit and ChangeUIOnSelectChanged. Init must run before other
 * members, and SetDataList supplies the data.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class FilterSearchList<TData>
{
    public TransformContainer Container;
    public ItemList List;
    public InputField FilterInput;

    List<TData> SearchResult;
    List<TData> DataList;

    public Action<TData, TransformContainer, bool> OnInit;
    public Action<TData, TransformContainer, bool> ChangeUIOnSelectChanged;

    TData CurSelect;
    TransformContainer CurSelectContainer;

    public CheckSearch Check;
    /// <summary>
    /// Returns true when the item should appear for the given keyword.
    /// </summary>
    public delegate bool CheckSearch(TData data, string keyWord);

    public void Init(TransformContainer Container)
    {
        this.Container = Container;
        List = Container[Consts.ListView].GetComponent<ItemList>();
        List.Init(InitItem);
        FilterInput = Container[Consts.FilterInput].GetComponent<InputField>();
        // Clearing listeners first keeps a repeated Init from registering OnFilterChanged twice.
        FilterInput.onValueChanged.RemoveAllListeners();
        FilterInput.onValueChanged.AddListener(OnFilterChanged);
        SearchResult = new List<TData>();
    }

    public void Reset()
    {
        FilterInput.text = "";
        OnSearch();
    }

    public void Refresh()
    {
        List.SetDynamicTotalCount(SearchResult.Count, false);
    }

    public void Clear()
    {
        FilterInput.text = "";
        SearchResult = new List<TData>();
        DataList = new List<TData>();
        List.SetDynamicTotalCount(0, false);
    }

    public void SetDataList(List<TData> DataList)
    {
        this.DataList = DataList;
        OnSearch();
    }

    /// <summary>
    /// ItemList row callback; index points into SearchResult, not DataList.
    /// </summary>
    void InitItem(UnityEngine.Transform trans, int index)
    {
        var con = Container[trans];
        var data = SearchResult[index];
        // Remembers which row shows the selected item, so SelectItem can later un-highlight it.
        if (data.Equals(CurSelect))
            CurSelectContainer = con;
        OnInit?.Invoke(data, con, data.Equals(CurSelect));
    }

    public void SetCurSelect(TData select)
    {
        CurSelect = select;
        // The row container is found again by InitItem while the list redraws.
        CurSelectContainer = null;
        List.SetDynamicTotalCount(SearchResult.Count, false);
    }

    public void SelectItem(TData data, TransformContainer container)
    {
        // The previous row is told it is deselected before the new one is marked.
        if (CurSelect != null)
        {
            ChangeUIOnSelectChanged?.Invoke(CurSelect, CurSelectContainer, false);
        }
        CurSelect = data;
        CurSelectContainer = container;
        ChangeUIOnSelectChanged?.Invoke(CurSelect, CurSelectContainer, true);
    }

    private void OnFilterChanged(string s)
    {
        OnSearch();
    }

    void OnSearch()
    {
        var word = FilterInput.text;
        // With no Check assigned nothing passes and the list is empty; an empty keyword is still
        // handed to Check, which decides whether it matches.
        SearchResult = (from d in DataList
                        where Check != null && Check(d, word)
                        select d).ToList();
        List.SetDynamicTotalCount(SearchResult.Count, false);
    }

    static class Consts
    {
        public const string FilterInput = "FilterInput";
        public const string ListView = "ListView";
        public const string Item = "Item";
    }
}
