/*
 * Edits one or more ShopItem entries at once and writes the changes straight into the objects it
 * was given. Show copies the caller's list into a pooled Items list; because ShopItem is a
 * reference type, edits still reach the caller's entries. Fields where the chosen items differ are
 * shown as "-" or with no option chosen. Each input and dropdown records its field name in
 * DirtyMap, and the end-edit handlers check and clamp the typed text. OnConfirm writes only the
 * dirty fields to every item, calls Callback and closes the panel; Hide then returns both pooled
 * collections.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorShopItem : PanelBase
{
    public InputField ProbabilityInput;
    public InputField MinInput;
    public InputField MaxInput;
    public TMP_Dropdown SeasonDropdown;
    public TMP_Dropdown QualityDropdown;
    /// <summary>
    /// Invoked by OnConfirm after the items are updated, so the caller can redraw its summary.
    /// </summary>
    Action Callback;
    List<ShopItem> Items;
    string InfoID;
    /// <summary>
    /// Stored as the dropdown index minus one, so index 0 stores -1.
    /// </summary>
    int CurrentSeason;
    /// <summary>
    /// Dropdown index 0 is the random-quality option and stores -1; indices 1 to 5 store qualities
    /// 0 to 4.
    /// </summary>
    int CurrentQuality;
    int Min;
    int Max;
    float Probability;
    /// <summary>
    /// Names of the fields the user touched; only these are written back, so fields left untouched
    /// keep each item's own value.
    /// </summary>
    HashSet<string> DirtyMap;

    public override void Init(params object[] args)
    {
        InitSeasonList();
        InitQualityList();
        ProbabilityInput.onValueChanged.AddListener(OnProbabilityValueChanged);
        ProbabilityInput.onEndEdit.AddListener(OnEndEditProbability);
        MinInput.onValueChanged.AddListener(OnMinAmountChanged);
        MinInput.onEndEdit.AddListener(OnEndEditMinAmount);
        MaxInput.onValueChanged.AddListener(OnMaxAmountChanged);
        MaxInput.onEndEdit.AddListener(OnEndEditMaxAmount);
        mContainer["ItemBtn"].SetButtonOnClick(OnItemBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        DirtyMap = HashSetPool<string>.Get();
        Items = ListPool<ShopItem>.Get();
        List<ShopItem> items = args[0] as List<ShopItem>;
        // args[0] must be a List<ShopItem>; if the cast yields null, AddRange throws
        // ArgumentNullException.
        Items.AddRange(items);
        Callback = args[1] as Action;
        ShowContent();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // The pooled collections are returned here, after OnConfirm has already applied the edits
        // and invoked the callback.
        HashSetPool<string>.Recycle(DirtyMap);
        ListPool<ShopItem>.Recycle(Items);
    }

    void InitSeasonList()
    {
        SeasonDropdown.ClearOptions();
        // Options are added in enum order starting at Season.All, so each dropdown index maps to a
        // stored value one lower.
        for (Season season = Season.All; season <= Season.Winter; season += 1)
        {
            SeasonDropdown.options.Add(new TMP_Dropdown.OptionData() { text = season.ToChinese() });
        }
        SeasonDropdown.onValueChanged.AddListener(value =>
        {
            DirtyMap.Add("Season");
            CurrentSeason = value - 1;
        });
    }

    void InitQualityList()
    {
        QualityDropdown.ClearOptions();
        // This adds six options: the random option for -1, then quality entries 0 to 4.
        for (int i = -1; i < 5; i++)
        {
            if (i == -1)
            {
                QualityDropdown.options.Add(new TMP_Dropdown.OptionData() { text = "随机品质" });
            }
            else
            {
                var qualityInfo = ItemModel.Instance.GetQualityInfo(i);
                QualityDropdown.options.Add(new TMP_Dropdown.OptionData() { text = qualityInfo.GetName() });
            }
        }
        QualityDropdown.onValueChanged.AddListener(value =>
        {
            DirtyMap.Add("Quality");
            CurrentQuality = value - 1;
        });
    }

    /// <summary>
    /// Requires at least one item, because both branches read Items[0]; the inputs are filled
    /// without notification so displaying them does not mark anything dirty.
    /// </summary>
    void ShowContent()
    {
        if (Items.Count == 1)
        {
            InfoID = Items[0].InfoID;
            Probability = Items[0].Probability;
            Min = Items[0].MinAmount;
            Max = Items[0].MaxAmount;
            CurrentSeason = Items[0].Season;
            CurrentQuality = Items[0].Quality;
            ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
            mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
            ProbabilityInput.SetTextWithoutNotify(Probability.ToString());
            MinInput.SetTextWithoutNotify(Min.ToString());
            MaxInput.SetTextWithoutNotify(Max.ToString());
            SeasonDropdown.SetValueWithoutNotify(CurrentSeason + 1);
            QualityDropdown.SetValueWithoutNotify(CurrentQuality + 1);
        }
        else
        {
            // For each field, the first item's value is compared with the rest; for example,
            // minimums 2, 2 and 5 show "-", while the Min variable still holds 2.
            bool same = true;
            // 名字
            InfoID = Items[0].InfoID;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].InfoID != InfoID)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
                mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
            }
            else
            {
                mContainer["ItemName"].TextMeshProUGUI.text = "-";
            }

            // 概率
            same = true;
            Probability = Items[0].Probability;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Probability != Probability)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                ProbabilityInput.SetTextWithoutNotify(Probability.ToString());
            }
            else
            {
                ProbabilityInput.SetTextWithoutNotify("-");
            }

            // 最小数量
            same = true;
            Min = Items[0].MinAmount;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].MinAmount != Min)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                MinInput.SetTextWithoutNotify(Min.ToString());
            }
            else
            {
                MinInput.SetTextWithoutNotify("-");
            }

            // 最大数量
            same = true;
            Max = Items[0].MaxAmount;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].MaxAmount != Max)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                MaxInput.SetTextWithoutNotify(Max.ToString());
            }
            else
            {
                MaxInput.SetTextWithoutNotify("-");
            }

            // 季节
            same = true;
            CurrentSeason = Items[0].Season;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Season != CurrentSeason)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                SeasonDropdown.SetValueWithoutNotify(CurrentSeason + 1);
            }
            else
            {
                // -1 is passed instead of an option index to mark mixed seasons; the dropdown is
                // not marked dirty, so each item keeps its own season.
                SeasonDropdown.SetValueWithoutNotify(-1);
            }

            // 品质
            same = true;
            CurrentQuality = Items[0].Quality;
            for (int i = 1; i < Items.Count; i++)
            {
                if (Items[i].Quality != CurrentQuality)
                {
                    same = false;
                    break;
                }
            }
            if (same)
            {
                QualityDropdown.SetValueWithoutNotify(CurrentQuality + 1);
            }
            else
            {
                QualityDropdown.SetValueWithoutNotify(-1);
            }
        }
    }

    /// <summary>
    /// Any keystroke marks the field dirty; the end-edit handler then checks the text.
    /// </summary>
    void OnProbabilityValueChanged(string value)
    {
        DirtyMap.Add("Probability");
    }

    void OnEndEditProbability(string value)
    {
        if (ProbabilityInput.wasCanceled)
        {
            if (value != Probability.ToString())
            {
                DirtyMap.Remove("Probability");
            }
            // A cancelled edit keeps the old value and is not counted as a change, unless the
            // restored text still shows an earlier committed value; CanCancel is
            // cleared, presumably so the same Escape does not also close the panel.
            GameTempValue.CanCancel = false;
            return;
        }
        // Leaving the field without typing changes nothing.
        if (!DirtyMap.Contains("Probability"))
            return;
        // Text that does not parse, or a value outside 0 to 1, resets the value to 1; for example,
        // "1.5" becomes 1.
        if (!float.TryParse(value, out Probability) || Probability < 0 || Probability > 1)
        {
            Probability = 1;
            ProbabilityInput.text = "1";
        }
    }

    void OnMaxAmountChanged(string value)
    {
        DirtyMap.Add("MaxAmount");
    }

    /// <summary>
    /// Same cancel handling as the probability field; a committed value must be a whole number of
    /// at least 1.
    /// </summary>
    void OnEndEditMaxAmount(string value)
    {
        if (MaxInput.wasCanceled)
        {
            if (value != Max.ToString())
            {
                DirtyMap.Remove("MaxAmount");
            }
            GameTempValue.CanCancel = false;
            return;
        }
        if (!DirtyMap.Contains("MaxAmount"))
            return;
        // A value below 1 or text that does not parse becomes 1, and the method returns before
        // comparing with Min.
        if (!int.TryParse(value, out Max) || Max < 1)
        {
            Max = 1;
            MaxInput.text = "1";
            return;
        }
        // For example, with Min at 5, typing 3 here lowers Min to 3; when Min shows "-", nothing
        // is adjusted and OnConfirm's per-item check applies instead.
        if (Max < Min && MinInput.text != "-")
        {
            // This changes the Min variable and marks MinAmount as changed, so the lowered Min is
            // written back.
            Min = Max;
            DirtyMap.Add("MinAmount");
            MinInput.SetTextWithoutNotify(Min.ToString());
        }
    }

    void OnMinAmountChanged(string value)
    {
        DirtyMap.Add("MinAmount");
    }

    void OnEndEditMinAmount(string value)
    {
        if (MinInput.wasCanceled)
        {
            if (value != Min.ToString())
            {
                DirtyMap.Remove("MinAmount");
            }
            GameTempValue.CanCancel = false;
            return;
        }
        if (!DirtyMap.Contains("MinAmount"))
            return;
        if (!int.TryParse(value, out Min) || Min < 1)
        {
            Min = 1;
            MinInput.text = "1";
            return;
        }
        // Max is raised only in the field and on screen; for example, Max 3 with Min typed as 7
        // shows 7, and OnConfirm's final check lifts each item's MaxAmount to its MinAmount.
        if (Min > Max && MaxInput.text != "-")
        {
            Max = Min;
            MaxInput.SetTextWithoutNotify(Max.ToString());
        }
    }

    /// <summary>
    /// Offers every item, fetched with type -1, and uses only the first chosen ID.
    /// </summary>
    void OnItemBtn()
    {
        Action<List<string>> action = (List<string> itemInfoList) =>
        {
            DirtyMap.Add("InfoID");
            InfoID = itemInfoList[0];
            ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo);
            mContainer["ItemName"].TextMeshProUGUI.text = itemInfo?.GetText("Name");
        };
        using (ListPool<ItemInfo>.Block(out var itemInfoList))
        {
            ItemModel.Instance.GetItemInfoListByType(-1, itemInfoList);
            UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfoList, 1, action);
        }
    }

    /// <summary>
    /// Applies each dirty field to every item. For example, items with min 2 and max 4 and min 6
    /// and max 8, given a new min of 5 while Max shows "-", become 5 to 5 and 5 to 8.
    /// </summary>
    public override void OnConfirm()
    {
        foreach (var item in Items)
        {
            if (DirtyMap.Contains("InfoID"))
            {
                item.InfoID = InfoID;
            }
            if (DirtyMap.Contains("Probability"))
            {
                item.Probability = Probability;
            }
            if (DirtyMap.Contains("MinAmount"))
            {
                item.MinAmount = Min;
            }
            if (DirtyMap.Contains("MaxAmount"))
            {
                item.MaxAmount = Max;
            }
            if (DirtyMap.Contains("Season"))
            {
                item.Season = CurrentSeason;
            }
            if (DirtyMap.Contains("Quality"))
            {
                item.Quality = CurrentQuality;
            }
            // This per-item check holds MaxAmount at or above MinAmount even when the fields
            // showed mixed values.
            if (item.MaxAmount < item.MinAmount)
            {
                item.MaxAmount = item.MinAmount;
            }
        }
        // The callback runs before Close, while Items and DirtyMap are still rented.
        Callback();
        UIManager.Instance.Close(this);
    }
}
