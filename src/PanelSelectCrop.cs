/*
 * Shows the crops a caller can pick from. Show stores the callback and rebuilds the rows.
 * ShowCropList reads the farm's grow speed once and creates rows for base crops first. It then
 * gathers every mod's crops into a pooled list, sorts them and adds their rows. CreateNewItem
 * fills in each row's name, seasons, grow time in days and vault seed count. Clicking a row passes
 * that row's crop to the callback and then closes the panel.
 */
using System;
using System.Collections.Generic;
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Lists base-game crops first, then mod crops ordered by ModID and then ID; picking one invokes
/// the callback and closes the panel.
/// </summary>
public class PanelSelectCrop : PanelBase
{

    #region UI Variables

    private ItemList mCropList;

    #endregion

    #region Private Variables
    private System.Action<CropInfo> mCallback;
    #endregion

    #region Panel

    public override void Init(params object[] args)
    {
        mCropList = mContainer["CropList"].ItemList;
        mCropList.Init();

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // The explicit cast accepts null, but an argument of any other type throws here.
        mCallback = (Action<CropInfo>)args[0];

        ShowCropList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mCallback = null;
    }

    public void ShowCropList()
    {
        // Rows from an earlier Show are removed first, so reopening the panel does not duplicate
        // entries.
        mCropList.Clear(true);
        // Both values are read once and passed to every row, so all rows are computed against the
        // same farm state.
        float productAmountRatio = FarmModel.Instance.GetProductAmountRatio();
        float growSpeed = FarmModel.Instance.GetGrowSpeed();

        foreach (var item in FarmModel.Instance.mGameData.CropInfoMap)
        {
            CreateNewItem(item.Value, productAmountRatio, growSpeed);
        }

        // The pooled list is handed back when the using block ends, so it must not be kept past
        // the block.
        using (ListPool<CropInfo>.Block(out List<CropInfo> pendingList))
        {
            foreach (var modData in FarmModel.Instance.ModGameDataMap)
            {
                // A mod without crops is skipped, so crops from the other mods are still
                // listed.
                if (modData.Value.CropInfoMap == null)
                {
                    continue;
                }

                foreach (var item in modData.Value.CropInfoMap)
                {
                    pendingList.Add(item.Value);
                }
            }

            // Sorting gives a stable order across mods no matter how the map iterates.
            pendingList.Sort((crop1, crop2) =>
            {
                // Example: crops (ModID 2, ID 5), (1, 9) and (1, 3) come out as (1, 3), (1, 9),
                // (2, 5).
                if (crop1.ModID == crop2.ModID)
                {
                    return crop1.ID.CompareTo(crop2.ID);
                }
                else
                {
                    return crop1.ModID.CompareTo(crop2.ModID);
                }
            });

            foreach (var item in pendingList)
            {
                CreateNewItem(item, productAmountRatio, growSpeed);
            }
        }
    }

    private void CreateNewItem(CropInfo cropInfo, float productAmountRatio, float growSpeed)
    {
        // Only the crop's seed item in the vault is counted, not the crop itself and not other
        // inventories.
        int amount = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(cropInfo.SeedID);
        var data = mContainer[mCropList.InstantiateItem(-1)];
        data["Name"].TextMeshProUGUI.text = cropInfo.GetName();


        using (ListPool<int>.Block(out List<int> seasonIDList))
        {
            // A flag's index is used as the season ID, so SeasonFlags must line up with
            // SeasonInfos order.
            for (int i = 0; i < cropInfo.SeasonFlags.Count; i++)
            {
                if (!cropInfo.SeasonFlags[i])
                {
                    continue;
                }

                seasonIDList.Add(i);
            }

            // Every season flagged shows the single "all seasons" text in place of a list.
            if (seasonIDList.Count == TimeModel.Instance.mGameData.SeasonInfos.Count)
            {
                data["Season"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1834");
            }
            else if (seasonIDList.Count > 0)
            {
                var sb = Util.GetStringBuilder();
                foreach (var seasonID in seasonIDList)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("、");
                    }
                    var seasonInfo = TimeModel.Instance.mGameData.SeasonInfos[seasonID];
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(seasonInfo.NameID));
                }

                data["Season"].TextMeshProUGUI.text = sb.ToString();
                // The builder goes back to its pool only after ToString has copied its text.
                Util.RecycleStringBuiler(sb);
            }
            else
            {
                data["Season"].TextMeshProUGUI.text = string.Empty;
            }
        }

        // 计算成长实际上需要的天数
        float growTimeInDay = cropInfo.GrowTime / 1440f / growSpeed;
        // Very short or speed-boosted crops still show at least 0.1 days rather than 0.0.
        if (growTimeInDay < 0.1f) { growTimeInDay = 0.1f; }
        // Example: GrowTime 2880 with growSpeed 2 gives 2880 / 1440 / 2 = 1.0, shown with one
        // decimal place.
        data["GrowTime"].TextMeshProUGUI.SetText("{0:1}天", growTimeInDay);

        // 库存
        data["Inventory"].TextMeshProUGUI.SetText("{0}", amount);

        data.SetButtonOnClick(() =>
        {
            // cropInfo is captured per row, so each button returns its own crop.
            mCallback(cropInfo);
            UIManager.Instance.Close(this);
        });
    }

    #endregion

}
