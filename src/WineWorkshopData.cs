/*
 * Serializable state of one wine workshop: the characters dispatched to it and its wine slots.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WineWorkshopData
{
    // 酿酒坊ID
    public int ID;

    // 调度的角色
    public Dictionary<int, int> DispatchedChrMap;

    // 酿酒槽
    public List<WineFieldData> FieldDataList;

    /// <summary>
    /// Each dispatched map key is passed to CharacterModel.Instance.UnScheduleChr before the map is
    /// cleared. The slots stay in the list but lose their wine.
    /// </summary>
    public void StopWork()
    {
        var it = DispatchedChrMap.GetEnumerator();
        while (it.MoveNext())
        {
            CharacterModel.Instance.UnScheduleChr(it.Current.Key);
        }

        DispatchedChrMap.Clear();
        var jt = FieldDataList.GetEnumerator();
        while (jt.MoveNext())
        {
            jt.Current.Wine = null;
        }
    }
}
