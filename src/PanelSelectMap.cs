/*
 * A searchable map picker: Show takes the preselected map ID, a callback and a maximum count.
 * ShowMapList builds a flat list of location IDs with a header string for each map type and gives
 * it to a SearchBar, which filters it with CompareItem and fills rows with InitItem. Clicking rows
 * changes SelectedList, and confirming hands that list to the callback and closes the panel.
 * SelectedList and UILocationIDMap come from pools in Show and go back in Hide.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class PanelSelectMap : PanelBase
{
    /// <summary>
    /// 地图列表
    /// </summary>
    public ItemList mMapList;

    /// <summary>
    /// 搜索input
    /// </summary>
    public TMP_InputField SearchInput;

    /// <summary>
    /// 搜索实例
    /// </summary>
    SearchBar<string> mSearchBar;

    /// <summary>
    /// 回调函数
    /// </summary>
    private Action<List<string>> mCallback;

    /// <summary>
    /// 用于保存UI和对应地图id
    /// </summary>
    private Dictionary<int, string> UILocationIDMap;

    /// <summary>
    /// 最大选择数量
    /// </summary>
    private int MaxCount;

    /// <summary>
    /// The IDs the user has picked, in the order they were clicked.
    /// </summary>
    private List<string> SelectedList;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);

        mSearchBar = new SearchBar<string>();
        mSearchBar.Init(mContainer, mMapList, SearchInput);
        mSearchBar.OnInit = InitItem;
        mSearchBar.Check = CompareItem;
    }

    public override void UnInit()
    {
        mSearchBar.UnInit();
    }

    public override void Show(params object[] args)
    {
        SelectedList = ListPool<string>.Get();
        UILocationIDMap = DictionaryPool<int, string>.Get();
        //选中的id
        string selectID = args[0] as string;
        mCallback = (Action<List<string>>)args[1];
        // args[2] must be a boxed int, or the cast throws.
        MaxCount = (int)args[2];
        //加载地图出生点列表
        ShowMapList(selectID);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mCallback = null;
        mSearchBar.Reset();
        ListPool<string>.Recycle(SelectedList);
        DictionaryPool<int, string>.Recycle(UILocationIDMap);
    }

    public void ShowMapList(string mapID)
    {
        using (ListPool<MapInfo>.Block(out var list))
        {
            using (ListPool<string>.Block(out var locationIDList))
            {
                // Starting at -1 makes sure the first location always gets a header, because no
                // real type equals it.
                MapInfoType curMapType = (MapInfoType)(-1);
                MapModel.Instance.GetSortedLocationList(list, 0ul);
                foreach (var item in list)
                {
                    // A header is added whenever the type changes, so the sorted order keeps each
                    // type's locations together. For example, A and B of type 1 followed by C of
                    // type 2 become [header1, A, B, header2, C].
                    if (item.MapType != curMapType)
                    {
                        curMapType = item.MapType;
                        locationIDList.Add(curMapType.ToChinese());
                    }
                    locationIDList.Add(item.ID);
                }
                mSearchBar.SetDataList(locationIDList, true);

                int index = locationIDList.IndexOf(mapID);
                if (index == -1)
                {
                    // When the preselected ID is not found, index 1 is used, which is the first
                    // location after the first header.
                    index = 1;
                }
                StartCoroutine(ScrollTo(index));
            }
        }
    }

    private IEnumerator ScrollTo(int index)
    {
        // The scroll waits until the end of the frame, so it runs after the rows set up this
        // frame.
        yield return new WaitForEndOfFrame();
        this.mMapList.LookatByIdx(index);
    }

    /// <summary>
    /// 搜索比较条件
    /// </summary>
    /// <param name="id"></param>
    /// <param name="keywords"></param>
    /// <returns></returns>
    private bool CompareItem(string id, string[] keywords)
    {
        var info = MapModel.Instance.GetMapInfo(id);
        if (info == null)
        {
            // Header strings have no map info, so a search never matches them.
            return false;
        }
        return info.GetName().ContainsAnyFilter(keywords);
    }

    private void InitItem(int index, TransformContainer container, string id)
    {
        var location = MapModel.Instance.GetMapInfo(id);
        // An ID with no map info is a header row, and its text is the header string itself.
        if (location == null)
        {
            container["TitleRoot"].Active = true;
            container["ItemRoot"].Active = false;
            container["TitleRoot/Title"].TextMeshProUGUI.text = id;
        }
        else
        {
            container["TitleRoot"].Active = false;
            container["ItemRoot"].Active = true;
            container["ItemRoot/Checkmark"].Image.enabled = SelectedList.Contains(id);
            container["ItemRoot/Mod"].Active = location.ModID != 0;
            container["ItemRoot/Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}（{1}）", location.GetName(), location.ID);
            int instId = container.transform.GetInstanceID();
            // The click handler is added only the first time a row transform is seen. Later inits
            // only update the ID stored for that row.
            if (!UILocationIDMap.ContainsKey(instId))
            {
                container["ItemRoot"].SetButtonOnClick(() =>
                {
                    if (UILocationIDMap.TryGetValue(instId, out var tempID))
                    {
                        // With MaxCount 1, a click picks the location and confirms right away.
                        if (MaxCount == 1)
                        {
                            SelectedList.Add(tempID);
                            OnConfirm();
                        }
                        else
                        {
                            if (!SelectedList.Contains(tempID))
                            {
                                // The limit only applies when MaxCount is above 1. Zero or a
                                // negative value means there is no limit.
                                if (MaxCount > 1 && SelectedList.Count >= MaxCount) return;
                                SelectedList.Add(tempID);
                                UpdateLocationListCheckmark();
                            }
                            else
                            {
                                SelectedList.Remove(tempID);
                                UpdateLocationListCheckmark();
                            }
                        }
                    }
                });
            }
            UILocationIDMap[instId] = location.ID;
        }
    }

    /// <summary>
    /// 更新地区对错对应UI打勾状态
    /// </summary>
    private void UpdateLocationListCheckmark()
    {
        // Only instantiated rows are visited. Rows with an entry in UILocationIDMap get their
        // checkmark set from SelectedList.
        for (int i = 0; i < mMapList.Count; i++)
        {
            var item = mContainer[mMapList.GetItemInList(i)];
            int instID = item.transform.GetInstanceID();
            if (UILocationIDMap.TryGetValue(instID, out var tempID))
            {
                item["ItemRoot/Checkmark"].Image.enabled = SelectedList.Contains(tempID);
            }
        }
    }

    public override void OnConfirm()
    {
        if (SelectedList.Count > 0)
        {
            // The callback is skipped when nothing is picked, but the panel still closes.
            mCallback?.Invoke(SelectedList);
        }
        UIManager.Instance.Close(this);
    }
}
