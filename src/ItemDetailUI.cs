/*
 * Fills an item detail panel from either a live item (with its per-item enchase, random-property
 * and poison lines) or a bare item template, then sizes the panel to its content. Show takes
 * ownership of the args, resets state in InitOnShow, fills the fixed labels and pooled detail
 * lines, then starts UpdateHeight. At end of frame UpdateHeight caps the scroll area height and
 * decides whether the content scrolls, and that decision gates TryScroll and the scroll prompt.
 * Init must run before Show. While the panel is visible, a custom-value change on the shown item
 * rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ItemDetailUI : MonoBehaviour
{

    /// <summary>
    /// Shared pool of single-line text items: every detail line is taken from it and then
    /// reparented under one of the section roots below.
    /// </summary>
    public ItemList TextList;
    /// <summary>
    /// Optional; every use checks it first, so a panel without a tips area still works.
    /// </summary>
    public ItemList TipsList;

    public TextMeshProUGUI QualityText;
    public TextMeshProUGUI BaseInfoText;
    public TextMeshProUGUI MaterialText;
    public TextMeshProUGUI ControlPromptText;
    public ScrollRect ScrollRect;
    public LayoutElement ScrollLayoutElement;
    public RectTransform ContentRectTrans;
    public GameObject PromptGO;
    public GameObject TipGO;

    public TextMeshProUGUI ExtraTypeName;
    /// <summary>
    /// Section roots that hold detail lines. Each is hidden whenever its section has no lines.
    /// </summary>
    public Transform ExtraRoot;
    public Transform OreRoot;
    public Transform RandomRoot;
    public Transform PoisonRoot;

    /// <summary>
    /// Receives the panel's final rect height once layout for the current content has settled.
    /// </summary>
    public UnityAction<float> onHeightUpdate;

    #region Private Variables

    /// <summary>
    /// Looks up children by name, or wraps a list item's transform to reach its text component.
    /// </summary>
    TransformContainer Container;
    /// <summary>
    /// Owned by this panel from Show until the next Show or Hide, which recycle it.
    /// </summary>
    ItemDetailUIArgs m_Args;
    /// <summary>
    /// The pending UpdateHeight run. It is stopped before a new one starts so only one measures at
    /// a time.
    /// </summary>
    Coroutine Coroutine;
    /// <summary>
    /// Set by UpdateScrollPrompt; false until content is measured taller than the scroll area.
    /// </summary>
    bool m_Scrollable;
    /// <summary>
    /// Guards against recycling the args twice and makes item events ignored while hidden.
    /// </summary>
    bool m_IsVisible;

    #endregion

    #region Public API

    /// <summary>
    /// Must run before the first Show, because Container and the lists are created here.
    /// </summary>
    public void Init()
    {
        Container = new TransformContainer(transform);

        TextList.Init();
        if (TipsList)
        {
            TipsList.Init();
        }

        ScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        EventDispatcher.AddListener<int>(Events.EventType.ItemCustomValuesChanged, OnItemCustomValuesChanged);
    }

    public void UnInit()
    {
        EventDispatcher.RemoveListener<int>(Events.EventType.ItemCustomValuesChanged, OnItemCustomValuesChanged);
    }

    public void Show(ItemDetailUIArgs args)
    {
        // The previous args are returned to the pool before being replaced, so showing again
        // without Hide does not leak them.
        if (m_Args != null)
        {
            ItemDetailUIArgs.Recycle(m_Args);
        }
        m_Args = args;
        InitOnShow();
        // A template (Info) takes priority; otherwise the panel is built from the live Item.
        if (args.Info != null)
        {
            ShowInfoDetail();
        }
        else
        {
            ShowDataDetail();
        }
        UpdateTips();
    }

    #endregion


    /// <summary>
    /// Shared reset for a fresh Show and for an event-driven rebuild.
    /// </summary>
    private void InitOnShow()
    {
        m_IsVisible = true;
        m_Scrollable = false;
        // A value of 1 is the top of a vertical ScrollRect, so new content always starts scrolled
        // to the top.
        ScrollRect.verticalNormalizedPosition = 1f;
        // Clearing first keeps detail lines from the previous item from piling up under the
        // section roots.
        TextList.Clear();
        if (Coroutine != null)
        {
            StopCoroutine(Coroutine);
        }

        if (m_Args.EnableAltKey)
        {
            ControlPromptText.text = Singleton<LocalizationManager>.Instance.GetText("1788");
        }
        else
        {
            ControlPromptText.text = Singleton<LocalizationManager>.Instance.GetText("1789");
        }

        // Height is measured later, once the new text has been laid out.
        Coroutine = StartCoroutine(UpdateHeight());
    }

    public void Hide()
    {
        // Hide may be called on an already hidden panel; returning early avoids recycling null or
        // already recycled args.
        if (!m_IsVisible) return;

        m_IsVisible = false;
        ItemDetailUIArgs.Recycle(m_Args);
        m_Args = null;
        if (Coroutine!=null)
        {
            StopCoroutine(Coroutine);
        }
    }

    private void OnItemCustomValuesChanged(int itemID)
    {
        if (!m_IsVisible) return;

        // Only a change to the item being shown triggers a rebuild, and a template-only view has
        // no Item to match.
        if(m_Args.Item!=null && m_Args.Item.ID == itemID)
        {
            InitOnShow();
            ShowDataDetail();
            UpdateTips();
        }
    }

    /// <summary>
    /// Reuses existing tip items, creates more only when needed and trims the surplus. Example: 3
    /// existing items and 5 tips reuse items 0 to 2 and create 2 more; a later call with 2 tips
    /// trims the list back to 2.
    /// </summary>
    private void UpdateTips()
    {
        if (!TipsList)
        {
            return;
        }

        for (int i = 0; i < m_Args.Tips.Count; i++)
        {
            TransformContainer container;
            if (i < TipsList.Count)
            {
                container = Container[TipsList.GetItem(i)];
            }
            else
            {
                container = Container[TipsList.InstantiateItem()];
            }
            container.TextMeshProUGUI.text = m_Args.Tips[i];
        }
        TipGO.SetActive(m_Args.Tips.Count > 0);
        TipsList.TrimItem(m_Args.Tips.Count);
    }

    private void ShowDataDetail()
    {
        // If the item's template cannot be found, every section is blanked and hidden so nothing
        // from a previous item stays on screen.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(m_Args.Item.InfoID, out ItemInfo info))
        {
            Container["ItemName"].TextMeshProUGUI.text = "物品信息丢失";
            QualityText.text = string.Empty;
            BaseInfoText.text = string.Empty;
            Container["Desc"].TextMeshProUGUI.text = string.Empty;
            Container["MaterialInfo"].Active = false;
            ExtraRoot.gameObject.SetActive(false);
            OreRoot.gameObject.SetActive(false);
            RandomRoot.gameObject.SetActive(false);
            PoisonRoot.gameObject.SetActive(false);
            Container["ItemValue"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoSell);
            Container["NoDmaged"].Active = false;
            Container["NotDisposable"].Active = false;
            Container["Useable"].Active = false;
            Container["Readable"].Active = false;
            return;
        }
        //Name
        Container["ItemName"].TextMeshProUGUI.text = m_Args.Item.GetName();
        //Quality
        if (info.Type == (int)ItemType.Equipment)
        {
            // Only equipment shows a grade line; every other type clears it.
            var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(m_Args.Item.GetProperty(ItemProperty.Quality, true));
            QualityText.text = qualityInfo.GetName();
        }
        else
        {
            QualityText.text = string.Empty;
        }

        //BaseInfo
        BaseInfoText.text = m_Args.Item.GetBaseDetail();
        //Decs
        Container["Desc"].TextMeshProUGUI.text = m_Args.Item.GetDesc();
        //MaterialInfo
        MaterialText.text = m_Args.Item.GetMaterialDetail();
        // The material block appears only when the item produced some material text.
        Container["MaterialInfo"].Active = MaterialText.text.Length != 0;

        //Extra
        using (ListPool<string>.Block(out List<string> extraDetailList))
        {
            // The extra detail depends on the viewing character (ChrID). The returned header is
            // applied only when at least one line exists.
            string extraTypeName = m_Args.Item.GetExtraDetail(m_Args.ChrID, extraDetailList);
            if (extraDetailList.Count > 0)
            {
                ExtraTypeName.text = extraTypeName;
                foreach (var extraDetail in extraDetailList)
                {
                    // Each line is a fresh item from TextList moved under its section root, so
                    // InitOnShow's Clear removes it again.
                    TransformContainer extraContainer = Container[TextList.InstantiateItem()];
                    extraContainer.transform.SetParent(ExtraRoot);
                    extraContainer.TextMeshProUGUI.text = extraDetail;
                }
                ExtraRoot.gameObject.SetActive(true);
            }
            else
            {
                ExtraRoot.gameObject.SetActive(false);
            }
        }
        //Enchase
        
        using (ListPool<string>.Block(out List<string> enchaseDetailList))
        {
            m_Args.Item.GetEnchaseDetail(enchaseDetailList);
            if (enchaseDetailList.Count > 0)
            {
                foreach(var enchaseDetail in enchaseDetailList)
                {
                    TransformContainer enchaseContainer = Container[TextList.InstantiateItem()];
                    enchaseContainer.transform.SetParent(OreRoot);
                    enchaseContainer.TextMeshProUGUI.text = enchaseDetail;
                }
                OreRoot.gameObject.SetActive(true);
            }
            else
            {
                OreRoot.gameObject.SetActive(false);
            }
        }

        //RandomProperty
        using (ListPool<string>.Block(out List<string> randomPropertyList))
        {
            m_Args.Item.GetRandomPropertyDetail(randomPropertyList);
            if (randomPropertyList.Count > 0)
            {
                foreach (var randomPropertyDetail in randomPropertyList)
                {
                    TransformContainer randomPropertyContainer = Container[TextList.InstantiateItem()];
                    randomPropertyContainer.transform.SetParent(RandomRoot);
                    randomPropertyContainer.TextMeshProUGUI.text = randomPropertyDetail;
                }
                RandomRoot.gameObject.SetActive(true);
            }
            else
            {
                RandomRoot.gameObject.SetActive(false);
            }
        }

        //Item Value
        if (info.CheckAttributes(ItemInfoAttributes.Salable))
        {
            int value = m_Args.Item.GetProperty(ItemProperty.Value);
            Container["ItemValue"].TextMeshProUGUI.text = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(value);
        }
        else
        {
            Container["ItemValue"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoSell);
        }

        //EmpoisonProperty
        using (ListPool<string>.Block(out List<string> poisonEffectList))
        {
            m_Args.Item.GetEmpoisonDetail(poisonEffectList);
            if (poisonEffectList.Count > 0)
            {
                foreach (var poisonDetail in poisonEffectList)
                {
                    TransformContainer poisonEffectContainer = Container[TextList.InstantiateItem()];
                    poisonEffectContainer.transform.SetParent(PoisonRoot);
                    poisonEffectContainer.TextMeshProUGUI.text = poisonDetail;
                }
                PoisonRoot.gameObject.SetActive(true);
            }
            else
            {
                PoisonRoot.gameObject.SetActive(false);
            }
        }

        //Labels
        Container["NoDmaged"].Active = info.CheckAttributes(ItemInfoAttributes.NoDamaged);
        Container["NotDisposable"].Active = info.CheckAttributes(ItemInfoAttributes.NotDisposable);
        Container["Useable"].Active = info.CheckAttributes(ItemInfoAttributes.Useable);
        // The readable label depends on whether the item itself has readable content, not on a
        // template attribute.
        Container["Readable"].Active = m_Args.Item.TryGetReadableContent(out string _);
    }

    /// <summary>
    /// The template path never has a quality line or any enchase, random-property or poison lines,
    /// so those roots are always hidden here.
    /// </summary>
    private void ShowInfoDetail()
    {
        //Name
        Container["ItemName"].TextMeshProUGUI.text = m_Args.Info.GetText("Name");
        //Quality
        QualityText.text = string.Empty;
        //BaseInfo
        BaseInfoText.text = m_Args.Info.GetBaseDetail();
        //Decs
        Container["Desc"].TextMeshProUGUI.text = m_Args.Info.GetText("Desc");
        //MaterialInfo
        MaterialText.text = m_Args.Info.GetMaterialDetail();
        Container["MaterialInfo"].Active = MaterialText.text.Length != 0;

        //Extra
        using (ListPool<string>.Block(out List<string> extraDetailList))
        {
            string extraTypeName = m_Args.Info.GetExtraDetail(extraDetailList);
            if (extraDetailList.Count > 0)
            {
                ExtraTypeName.text = extraTypeName;
                foreach (var extraDetail in extraDetailList)
                {
                    TransformContainer extraContainer = Container[TextList.InstantiateItem()];
                    extraContainer.transform.SetParent(ExtraRoot);
                    extraContainer.TextMeshProUGUI.text = extraDetail;
                }
                ExtraRoot.gameObject.SetActive(true);
            }
            else
            {
                ExtraRoot.gameObject.SetActive(false);
            }
        }

        //Item Value
        if (m_Args.Info.CheckAttributes(ItemInfoAttributes.Salable))
        {
            int value = m_Args.Info.GetProperty(ItemProperty.Value);
            Container["ItemValue"].TextMeshProUGUI.text = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(value);
        }
        else
        {
            Container["ItemValue"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoSell);
        }

        OreRoot.gameObject.SetActive(false);
        RandomRoot.gameObject.SetActive(false);
        PoisonRoot.gameObject.SetActive(false);

        //Labels
        Container["NoDmaged"].Active = m_Args.Info.CheckAttributes(ItemInfoAttributes.NoDamaged);
        Container["Useable"].Active = m_Args.Info.CheckAttributes(ItemInfoAttributes.Useable);
        Container["NotDisposable"].Active = m_Args.Info.CheckAttributes(ItemInfoAttributes.NotDisposable);
        // A template counts as readable when its ReadableContent text is non-empty.
        Container["Readable"].Active = !string.IsNullOrEmpty(m_Args.Info.GetText("ReadableContent"));
    }

    /// <summary>
    /// Returns false while the content fits, so the caller can handle the scroll event some other
    /// way.
    /// </summary>
    public bool TryScroll(PointerEventData eventData)
    {
        if (!m_Scrollable)
        {
            return false;
        }
        ScrollRect.OnScroll(eventData);
        return true;
    }


    private void OnScrollValueChanged(Vector2 pos)
    {
        UpdateScrollPrompt();
    }

    private void UpdateScrollPrompt()
    {
        //压缩变化前的值会有缓存 这里需要实时的值
        if (ContentRectTrans.rect.height > ScrollLayoutElement.minHeight
            && !Mathf.Approximately(ContentRectTrans.rect.height, ScrollLayoutElement.minHeight))
        {
            m_Scrollable = true;
            // The prompt shows only while at the very top and hides once the user has scrolled
            // down.
            if (Mathf.Approximately(ScrollRect.normalizedPosition.y, 1f))
            {
                if (!PromptGO.activeSelf)
                {
                    PromptGO.SetActive(true);
                }
            }
            else if (ScrollRect.normalizedPosition.y < 1f)
            {
                if (PromptGO.activeSelf)
                {
                    PromptGO.SetActive(false);
                }
            }
        }
        else
        {
            m_Scrollable = false;
            if (PromptGO.activeSelf)
            {
                PromptGO.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Example: content 900 high sets minHeight to 740, and 900 &gt; 740 makes it scrollable.
    /// Content 500 high sets minHeight to 500, which is approximately equal, so it does not scroll.
    /// </summary>
    private IEnumerator UpdateHeight()
    {
        // Waiting for end of frame lets the layout system size the new text before the content
        // height is read.
        yield return GlobalManager.WaitForEndOfFrame;
        ScrollLayoutElement.minHeight = Mathf.Clamp(ContentRectTrans.rect.height,0f,740f);
        // The forced rebuild applies the new minHeight right away, so the height reported below is
        // already correct.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

        UpdateScrollPrompt();

        onHeightUpdate?.Invoke((transform as RectTransform).rect.height);
    }
}
