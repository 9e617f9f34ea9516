/*
 * Sets up a music performance. The player picks one dispatched character, one instrument from the
 * backpack (and the vault when not traveling) and one collected score. Confirming passes the
 * character ID, the computed level, the instrument and the score to the callback given in Show.
 * Show builds the three lists and defaults each selection to the first entry. UpdateLevel then
 * derives CurrentLevel from the character's music knowledge and the instrument, and score details
 * and tooltips read it. Instrument and score lists are popups opened with a UI blocker; choosing
 * an entry or cancelling hides the popup and removes the blocker. Show indexes element 0 of each
 * list, so each must have at least one entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Custom;

public class PanelPlayMusic : PanelBase
{
    public ItemList ChrList;
    public ItemList InstrumentList;
    public ItemList ScoreList;
    public TextMeshProUGUI InstrumentName;
    public TextMeshProUGUI ScoreName;
    public TextMeshProUGUI InstrumentEffect;
    public TextMeshProUGUI ScoreEffect;
    public GameObject InstrumentListRoot;
    public GameObject ScoreListRoot;

    private List<ItemInfo> InstrumentInfoList;
    private List<MusicScore> ScoreInfos;
    private Character SelectedChr;
    private MusicScore SelectedScore;
    private ItemInfo SelectedInstrument;
    private int CurrentLevel;
    /// <summary>
    /// Called with character ID, CurrentLevel, instrument and score, in that order.
    /// </summary>
    private Action<int, int, ItemInfo, MusicScore> Callback;

    #region PanelBase
    public override void Init(params object[] args)
    {
        // Instrument and score lists are dynamic and are filled by index through these item
        // callbacks; the character list instantiates its items directly.
        InstrumentList.Init(SetInstrumentItemUI);
        ScoreList.Init(SetScoreItemUI);
        ChrList.Init();
        mContainer["InstrumentBtn"].SetButtonOnClick(ShowInstrumentList);
        mContainer["ScoreBtn"].SetButtonOnClick(ShowScoreList);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // The only expected arg is the result callback at index 0.
        Callback = args[0] as Action<int, int, ItemInfo, MusicScore>;
        InstrumentInfoList = ListPool<ItemInfo>.Get();
        ScoreInfos = ListPool<MusicScore>.Get();
        // Order matters: UpdateLevel reads SelectedChr and SelectedInstrument set by the first two
        // calls and calls UpdateScoreInfo, which needs SelectedScore from InitScoreList.
        InitChrList();
        InitInstrumentList();
        InitScoreList();
        UpdateLevel();
        UpdateInstrumentInfo();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        SelectedChr = null;
        SelectedInstrument = null;
        SelectedScore = null;
        ChrList.Clear();
        // Dynamic lists are emptied before their backing pooled lists are returned.
        InstrumentList.SetDynamicTotalCount(0);
        ScoreList.SetDynamicTotalCount(0);
        ListPool<ItemInfo>.Recycle(InstrumentInfoList);
        ListPool<MusicScore>.Recycle(ScoreInfos);
    }

    public override void UnInit()
    {
    }
    #endregion
    #region 逻辑
    /// <summary>
    /// 更新角色音乐等级加成
    /// </summary>
    private void UpdateLevel()
    {
        var chrKnowledge = SelectedChr.GetKnowledgeLevel("music");
        // Integer division: knowledge 250 with an instrument of grade 3 gives 2 + 2 = 4, and grade
        // 0 adds nothing. An instrument effect entry then adds its BonusMusicScoreLevel.
        CurrentLevel = chrKnowledge / 100 + (SelectedInstrument.Grade > 0 ? SelectedInstrument.Grade - 1 : 0);
        if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetInstrumentEffect(SelectedInstrument.ID, out var instrumentEffect))
        {
            CurrentLevel += instrumentEffect.GetValue(InstrumentValue.BonusMusicScoreLevel);
        }
        // Below 100 knowledge the knowledge part of the level is 0, which the warning signals.
        mContainer["Warning"].Active = chrKnowledge < 100;
        // Score details depend on CurrentLevel, so they are refreshed after every level change.
        UpdateScoreInfo();
    }

    private void InitChrList()
    {
        foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            var container = mContainer[ChrList.InstantiateItem()];
            container["Name"].TextMeshProUGUI.text = chr.GetName();
            var chrKnowledge = chr.GetKnowledgeLevel("music");
            // Red when knowledge is below 100; the value shown is the raw knowledge level.
            container["Level"].TextMeshProUGUI.SetText(chrKnowledge < 100 ? "<color=#F03232>{0}</color>" : "{0}",
                chr.GetKnowledgeLevel("music"));
            // Stamina is shown in thousands with integer division, so the red limit of 5 matches
            // the raw 5000 checked in OnConfirm.
            var chrStamina = chr.GetCurrentValue(CharacterPropertyType.Stamina) / 1000;
            container["Stamina"].TextMeshProUGUI.SetText(chrStamina < 5 ? "<color=#F03232>{0}</color>" : "{0}", chrStamina);
            // Only switching on selects a character and recomputes the level; switching off is
            // ignored.
            container.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    SelectedChr = chr;
                    UpdateLevel();
                }
            });
            if (SelectedChr == null)
            {
                SelectedChr = chr;
            }
        }
        // Marks the first item as on without firing its listener, since Show computes the level
        // afterwards.
        mContainer[ChrList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
    }

    private void InitInstrumentList()
    {
        // The set keys on info ID, so several copies of one instrument appear once.
        using (HashSetPool<string>.Block(out var itemInfoIDSet))
        {
            var inventory = new List<int>();
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyAllItemsTo(inventory);
            foreach (var itemDataID in inventory)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
                // A missing item data passes a null InfoID to TryGetItemInfo. Only items whose
                // info has SubType 47 are kept.
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) &&
                    !itemInfoIDSet.Contains(itemInfo.ID) && itemInfo.SubType == 47)
                {
                    itemInfoIDSet.Add(itemInfo.ID);
                    InstrumentInfoList.Add(itemInfo);
                }
            }
            // The vault is searched only when not traveling; its duplicates of backpack
            // instruments are skipped by the same set.
            if (!MapModel.IsTraveling)
            {
                inventory.Clear();
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyAllItemsTo(inventory);
                foreach (var itemDataID in inventory)
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) &&
                        !itemInfoIDSet.Contains(itemInfo.ID) && itemInfo.SubType == 47)
                    {
                        itemInfoIDSet.Add(itemInfo.ID);
                        InstrumentInfoList.Add(itemInfo);
                    }
                }
            }
        }
        // Sorted best grade first, so the default instrument is the highest grade one.
        InstrumentInfoList.Sort(CompareInstrument);
        SelectedInstrument = InstrumentInfoList[0];
    }

    /// <summary>
    /// 对乐器按品质和ID排序
    /// </summary>
    private int CompareInstrument(ItemInfo x, ItemInfo y)
    {
        if (x.Grade != y.Grade)
        {
            // Negating the comparison gives descending grade; equal grades fall back to ascending
            // ID through numericComparer.
            return -x.Grade.CompareTo(y.Grade);
        }
        else
        {
            return Util.numericComparer.Compare(x.ID, y.ID);
        }
    }

    private void InitScoreList()
    {
        SingletonMonoBehaviour<MusicModel>.Instance.GetCollectedScores(ScoreInfos);
        // MusicModel fills ScoreInfos; its first entry becomes the default score.
        SelectedScore = ScoreInfos[0];
    }

    private void ShowInstrumentList()
    {
        InstrumentListRoot.SetActive(true);
        // Clicking the blocker hides the popup; choosing an item or cancelling removes the blocker
        // explicitly instead.
        UIManager.Instance.AddBlocker(PanelID, UILayer, () =>
        {
            InstrumentListRoot.SetActive(false);
        });
        InstrumentList.SetDynamicTotalCount(InstrumentInfoList.Count);
    }

    private void SetInstrumentItemUI(Transform transform, int index)
    {
        var itemInfo = InstrumentInfoList[index];
        var container = mContainer[transform];
        container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
        // The tooltip opens a unique item detail panel for this instrument, with the Alt key
        // enabled.
        Func<PanelBase> toolTip = () =>
        {
            var args = ItemDetailUIArgs.Get();
            args.Info = itemInfo;
            args.EnableAltKey = true;
            var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, toolTip);
        // A new instrument changes its grade and effect bonus, so the level and both info texts
        // are recomputed before the popup closes.
        container.SetButtonOnClick(() =>
        {
            SelectedInstrument = itemInfo;
            UpdateLevel();
            UpdateInstrumentInfo();
            InstrumentListRoot.SetActive(false);
            UIManager.Instance.RemoveBlocker(PanelID);
        });
    }

    private void UpdateInstrumentInfo()
    {
        if (SelectedInstrument == null) return;
        InstrumentName.text = SelectedInstrument.GetText("Name");
        // Without an effect entry the previous effect text stays on screen.
        if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetInstrumentEffect(SelectedInstrument.ID, out var instrumentEffect))
        {
            var desc = TextFormater.FormatText(TextFormater.InputTextType.Normal, instrumentEffect.Desc);
            InstrumentEffect.text = desc;
        }
    }

    private void ShowScoreList()
    {
        ScoreListRoot.SetActive(true);
        UIManager.Instance.AddBlocker(PanelID, UILayer, () =>
        {
            ScoreListRoot.SetActive(false);
        });
        ScoreList.SetDynamicTotalCount(ScoreInfos.Count);
    }

    private void SetScoreItemUI(Transform transform, int index)
    {
        var score = ScoreInfos[index];
        var container = mContainer[transform];
        container["Name"].TextMeshProUGUI.text = score.GetName();
        Func<PanelBase> toolTip = () =>
        {
            // The tooltip reads CurrentLevel when it opens, so it follows the current character
            // and instrument.
            var content = score.GetDetail(CurrentLevel);
            var panel = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, content);
            return panel;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, toolTip);
        container.SetButtonOnClick(() =>
        {
            SelectedScore = score;
            // The score does not affect the level, so only the score text is refreshed.
            UpdateScoreInfo();
            ScoreListRoot.SetActive(false);
            UIManager.Instance.RemoveBlocker(PanelID);
        });
    }

    private void UpdateScoreInfo()
    {
        if (SelectedScore == null) return;
        ScoreName.text = SelectedScore.GetName();
        ScoreEffect.text = SelectedScore.GetDetail(CurrentLevel);
    }
    #endregion
    #region 按键
    public override void OnConfirm()
    {
        // Below 5000 raw stamina a float text naming the character is shown and the panel stays
        // open.
        if (SelectedChr.GetCurrentValue(CharacterPropertyType.Stamina) < 5000)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.FormatTextID("959", SelectedChr.GetName()));
        }
        else
        {
            Callback(SelectedChr.ID, CurrentLevel, SelectedInstrument, SelectedScore);
            UIManager.Instance.Close(this);
        }
    }

    public override void OnCancel()
    {
        // Cancel closes an open popup first, checking the score list before the instrument list,
        // and only closes the panel when neither is open.
        if (ScoreListRoot.activeSelf)
        {
            ScoreListRoot.SetActive(false);
            UIManager.Instance.RemoveBlocker(PanelID);
        }
        else if (InstrumentListRoot.activeSelf)
        {
            InstrumentListRoot.SetActive(false);
            UIManager.Instance.RemoveBlocker(PanelID);
        }
        else
        {
            base.OnCancel();
        }
    }
    #endregion
}
