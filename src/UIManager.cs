/*
 * Creates and tracks every UI panel under a root object that survives scene loads, putting each
 * panel on a canvas layer whose sorting order equals its layer index. Layers are made on demand
 * from a pooled template. A unique panel has one instance, found by its enum value in
 * UniquePanelMap. Other panels can open several times and are reused from a list of closed panels
 * in least-recently-closed order. Open popups are kept in PopUpPanelList, topmost first, and that
 * order decides where the shared popup blocker sits, where the record panel goes and which popup
 * gets keys in ProcessKeyDown each frame. Init must run before any layer or panel call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI管理器
/// 使用UI请在Resources/Prefabs/UI/ 里面添加Panel + 自身类名（例如：PanelSell）
/// </summary>
public class UIManager : SingletonMonoBehaviour<UIManager>
{
    /// <summary>
    /// Set in Init; every layer transform is parented under it.
    /// </summary>
    private Transform mUIRootTransform = null;
    /// <summary>
    /// Maps a sorting index to its layer; it is only created in Init, so GetLayer and CreateLayer
    /// need Init to have run.
    /// </summary>
    private Dictionary<int, UILayer> m_LayerMap = null;
    /// <summary>
    /// Largest size of CachePanelList; when adding a newly closed panel makes the count 16, the
    /// oldest entry is dropped.
    /// </summary>
    private const int CacheCount = 15;
    /// <summary>
    /// Every panel that went through InitPanel, keyed by PanelID (its transform's instance ID);
    /// entries are removed only by Destroy(PanelBase).
    /// </summary>
    private Dictionary<int, PanelBase> mPanelDict = new Dictionary<int, PanelBase>();
    /// <summary>
    /// Click blockers that are showing, keyed by the PanelID they close.
    /// </summary>
    private Dictionary<int, GameObject> BlockerMap = new Dictionary<int, GameObject>();
    /// <summary>
    /// Remembers the prefab name for each enum value, so the name string is built once per panel
    /// type.
    /// </summary>
    private Dictionary<int, string> PanelNameMap = new Dictionary<int, string>();

    /// <summary>
    /// The group whose blocksRaycasts SetInteractable drives from the nonBlocksRaycasts counter.
    /// </summary>
    public CanvasGroup cg;
    /// <summary>
    /// Per-enum queues of recycled argument objects, filled by RecycleArgs and drained by GetArgs.
    /// </summary>
    private Dictionary<int, Queue<PanelArgs>> m_ArgsMap = new Dictionary<int, Queue<PanelArgs>>();
    /// <summary>
    /// Enum value to PanelID of the one instance of each unique panel; the entry stays while the
    /// panel is closed and goes only when that instance is destroyed.
    /// </summary>
    private Dictionary<int, int> UniquePanelMap = new Dictionary<int, int>();
    /// <summary>
    /// Cacheable panels ordered from least to most recently closed: Close moves an entry to the
    /// back, and eviction takes the front.
    /// </summary>
    private LinkedList<PanelBase> CachePanelList = new LinkedList<PanelBase>();
    public AudioClip OpenAudio;
    public AudioClip IdleAudio;
    public AudioClip HideAudio;
    /// <summary>
    /// Deactivated click blockers returned by RemoveBlocker, reused by AddBlocker before a new
    /// prefab instance is made.
    /// </summary>
    private Stack<GameObject> BlockerStack = new Stack<GameObject>();
    /// <summary>
    /// Set by PlayOpenAudio and cleared in LateUpdate, so at most one open sound plays per frame.
    /// </summary>
    private bool PlayingOpenAudio;

    public Texture2D DefaultCursor;
    public Texture2D DragCursor;
    /// <summary>
    /// Sorting layer given to Tooltip panels when the caller passes -1 for the layer.
    /// </summary>
    private const int TooltipLayer = 10;

    /// <summary>
    /// ProcessKeyDown sets this to true before calling OnConfirm; if the popup's handler sets it
    /// back to false, key handling goes on to the other shortcuts that frame.
    /// </summary>
    public bool OnConfirmed = false;// 命令重复,取消、确定操作(如:快捷键等)只能触发一个，OnCancel/OnClick施放后置为true

    /// <summary>
    /// Refreshed at the start of each ProcessKeyDown; GetKeyDown asks it which keys to suppress.
    /// </summary>
    private PanelBase CurrentAvailableTopPopup = null;
    /// <summary>
    /// PanelIDs of popups, topmost first: a higher RuntimeLayer comes earlier, and within one layer
    /// a higher sibling index comes earlier.
    /// </summary>
    private List<int> PopUpPanelList = new List<int>();
    /// <summary>
    /// The single shared popup blocker, created lazily and moved behind whichever popup owns it at
    /// the moment.
    /// </summary>
    private UIBlocker PopupBlocker = null;

    /// <summary>
    /// 初始化<para />
    /// 加载UIRoot、DontDestroy
    /// </summary>
    public void Init()
    {
        // The root is kept across scene loads, so panels and layers parented under it are kept
        // with it.
        GameObject UIRootGo = Util.Find("UIRoot");
        mUIRootTransform = UIRootGo.transform;
        DontDestroyOnLoad(UIRootGo);
        
        // The LayerTemplate child is the prototype that the pool clones for each new layer.
        Transform template = Util.FindChild(mUIRootTransform, "LayerTemplate");
        mLayerPool = gameObject.AddComponent<ObjectPool>();
        mLayerPool.Init(template);

        m_LayerMap = new Dictionary<int, UILayer>();

        SetDefaultCursor();
    }

    #region 实现自定义鼠标

    public void SetDefaultCursor()
    {
        // The hotspot (9, 1) is the pixel offset inside the cursor texture that counts as the
        // click point.
        Cursor.SetCursor(DefaultCursor, new Vector2(9, 1), CursorMode.Auto);
    }

    public void SetSystemCursor()
    {
        // A null texture gives back the operating system's cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void SetDragCursor()
    {
        Cursor.SetCursor(DragCursor, Vector2.zero, CursorMode.Auto);
    }
    #endregion

    #region 层管理器（LayerManager）
    /// <summary>
    /// Pool of layer objects cloned from LayerTemplate, created in Init.
    /// </summary>
    private ObjectPool mLayerPool;

    /// <summary>
    /// Builds a layer for a sorting index and overwrites any map entry at that index; GetLayer
    /// calls it only on a miss. Because sortingOrder equals the index, layer 10 (the tooltip
    /// default) draws above layer 3.
    /// </summary>
    public UILayer CreateLayer(int index)
    {
        UILayer layer = new UILayer();

        //使用ObjectPool.Get注意一下，会导致Resource.UnLoadUnusedAssets时，没有任何资源可清理；
        Transform layerTrans = mLayerPool.Get(true);

        layerTrans.name = "layer" + index;
        // The layer is parented under the root so it shares the root's lifetime across scene
        // loads.
        layerTrans.SetParent(mUIRootTransform);

        layer.layerTrans = layerTrans;

        Canvas canvas = layerTrans.GetComponent<Canvas>();
        // The sorting order is the same number as the map key, so layer order on screen follows
        // the index.
        canvas.sortingOrder = index;
        layer.canvas = canvas;
        m_LayerMap[index] = layer;
        return layer;
    }

    public UILayer GetLayer(int index)
    {
        UILayer layer;
        // Layers are created lazily the first time any index is asked for.
        if (!m_LayerMap.TryGetValue(index, out layer)) 
            layer = CreateLayer(index);

        return layer;
    }

    #endregion

    #region 面板管理器（PanelManager）
    /// <summary>
    /// 刷新指定的唯一的面板
    /// </summary>
    /// <param name="panelEnum"></param>
    public void RefreshUniquePanel(PanelEnum panelEnum, params object[] args)
    {
        // Does nothing when the unique panel was never created or is closed.
        int intType = (int)panelEnum;
        if (UniquePanelMap.TryGetValue(intType, out int panelId))
        {
            PanelBase panel = mPanelDict[panelId];
            if (panel.isOpen)
            {
                panel.SwitchStatus(UIStatus.Refresh, args);
            }
        }
    }

    /// <summary>
    /// 设置面板的层级
    /// </summary>
    /// <param name="panel"></param>
    /// <param name="layer"></param>
    /// <param name="asLastSibling"></param>
    public void SetPanelLayer(PanelBase panel, int layer, bool asLastSibling)
    {
        // 层替换
        UILayer uiLayer = GetLayer(layer);

        // Reparenting happens only when the layer changes; worldPositionStays is false, so the
        // panel keeps its local layout under the new layer.
        if (panel.transform.parent != uiLayer.layerTrans)
        {
            panel.transform.SetParent(uiLayer.layerTrans, false);
        }
        // RuntimeLayer is what IsCovered, the popup ordering and AddPopUpBlocker read later.
        panel.RuntimeLayer = layer;
        // The Map panel is always sent to the back of its layer, so other panels on that layer
        // draw over it. Other panels go to the front only when asLastSibling is set.
        if (panel.panelEnum != (int)PanelEnum.Map && asLastSibling)
            panel.transform.SetAsLastSibling();
        else
            panel.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// 创建新界面Panel
    /// </summary>
    /// <param name="panelEnum"></param>
    /// <returns></returns>
    private PanelBase CreateNewPanel(PanelEnum panelEnum)
    {
        int intType = (int) panelEnum;
        // The resource name is "Panel" plus the enum name plus ".prefab", for example
        // PanelSell.prefab for Sell; it is built once per type and then reused.
        if (!PanelNameMap.TryGetValue(intType, out string url))
        {
            url = "Panel" + panelEnum.ToString() + ".prefab";
            PanelNameMap[intType] = url;
        }

        GameObject prefabOfPanel =
            Singleton<ResourcesManager>.Instance.GetInstance(url, string.Empty) as GameObject;
        // When the resource can't be loaded the result is null, and every caller skips setup and
        // returns null.
        if (prefabOfPanel != null)
        {
            Transform panelTrans = prefabOfPanel.transform;
            prefabOfPanel.SetActive(true);

            panelTrans.name = url;
            PanelBase panelBase = panelTrans.GetComponent<PanelBase>();
            panelBase.panelEnum = intType;
            // The transform's instance ID is unique among live objects, so it serves as the key in
            // mPanelDict, BlockerMap and PopUpPanelList.
            panelBase.PanelID = panelBase.transform.GetInstanceID();
            return panelBase;
        }

        return null;
    }

    /// <summary>
    /// 打开唯一Panel，+"Panel"
    /// </summary>
    /// <param name="panelEnum">只用TransforModel+类名字</param>
    /// <param name="args">参数</param>
    public PanelBase OpenUnique(PanelEnum panelEnum, params object[] args)
    {
        // Passing -1 means the layer comes from the panel type: 10 for tooltips, otherwise
        // DefaultSetting.Layer.
        return OpenUniqueInLayer(panelEnum, -1, args);
    }

    public PanelBase OpenUniqueInLayer(PanelEnum panelEnum, int runtimeLayer, params object[] args)
    {
        int intType = (int)panelEnum;

        PanelBase panelBase;
        // Without an entry the panel is built now; with one, the instance registered earlier is
        // reused even when it is closed.
        if (!UniquePanelMap.TryGetValue(intType, out int panelID))
        {
            //创建界面
            panelBase = CreateNewPanel(panelEnum);
        }
        else
        {
            panelBase = mPanelDict[panelID];
        }

        if (panelBase != null)
        {
            int layer;
            // An explicit runtimeLayer overrides both defaults; for example, a Tooltip opened with
            // -1 lands on layer 10, and one opened with 4 lands on layer 4.
            if (panelBase.panelType == PanelType.Tooltip)
            {
                layer = (runtimeLayer == -1) ? TooltipLayer : runtimeLayer;
            }
            else
            {
                layer = (runtimeLayer == -1) ? panelBase.DefaultSetting.Layer : runtimeLayer;
            }
            // The setting is applied on every open, before layering and before the popup
            // bookkeeping below reads RuntimeSetting.
            panelBase.ApplyDefaultSetting();
            // SetPanelLayer makes the panel the last sibling, which changes its place among popups
            // on the same layer, so an already open popup is re-sorted below.
            SetPanelLayer(panelBase, layer, true);

            // 更新mPanelMap里关键信息
            if (UniquePanelMap.ContainsKey(intType))
            {
                if (!panelBase.isOpen)
                {
                    panelBase.SwitchStatus(UIStatus.Show, args);
                    if (panelBase.panelType == PanelType.Popup)
                    {
                        AddPopUpPanel(panelBase);
                    }
                }
                else
                {
                    panelBase.SwitchStatus(UIStatus.Refresh, args);
                    if (panelBase.panelType == PanelType.Popup)
                    {
                        ResortPopUpPanel(panelBase);
                    }
                }
            }
            else
            {
                // First open: the panel is registered here and goes through InitPanel, which adds
                // it to mPanelDict and shows it.
                UniquePanelMap[intType] = panelBase.PanelID;
                InitPanel(panelBase, args);
            }
        }

        return panelBase;
    }

    /// <summary>
    /// Same flow as OpenUniqueInLayer, but the layer comes from runtimeSetting.Layer (-1 keeps the
    /// defaults) and ApplyNewSetting replaces ApplyDefaultSetting; the battle character shortcut
    /// uses it to force a blocker and hide the record panel.
    /// </summary>
    public PanelBase OpenUnique(PanelEnum panelEnum, PanelDynamicSetting runtimeSetting, params object[] args)
    {
        int intType = (int)panelEnum;

        PanelBase panelBase;
        if (!UniquePanelMap.TryGetValue(intType, out int panelID))
        {
            //创建界面
            panelBase = CreateNewPanel(panelEnum);
        }
        else
        {
            panelBase = mPanelDict[panelID];
        }

        if (panelBase != null)
        {
            int layer;
            if (panelBase.panelType == PanelType.Tooltip)
            {
                layer = (runtimeSetting.Layer == -1) ? TooltipLayer : runtimeSetting.Layer;
            }
            else
            {
                layer = (runtimeSetting.Layer == -1) ? panelBase.DefaultSetting.Layer : runtimeSetting.Layer;
            }
            panelBase.ApplyNewSetting(runtimeSetting);
            SetPanelLayer(panelBase, layer, true);

            // 更新mPanelMap里关键信息
            if (UniquePanelMap.ContainsKey(intType))
            {
                if (!panelBase.isOpen)
                {
                    panelBase.SwitchStatus(UIStatus.Show, args);
                    if (panelBase.panelType == PanelType.Popup)
                    {
                        AddPopUpPanel(panelBase);
                    }
                }
                else
                {
                    panelBase.SwitchStatus(UIStatus.Refresh, args);
                    if (panelBase.panelType == PanelType.Popup)
                    {
                        ResortPopUpPanel(panelBase);
                    }
                }
            }
            else
            {
                UniquePanelMap[intType] = panelBase.PanelID;
                InitPanel(panelBase, args);
            }
        }

        return panelBase;
    }

    /// <summary>
    /// 可打开多个Panel，+"Panel"
    /// </summary>
    /// <param name="panelEnum">只用TransforModel+类名字</param>
    /// <param name="args">参数</param>
    public PanelBase Open(PanelEnum panelEnum, params object[] args)
    {
        int intType = (int) panelEnum;
        bool cached = true;
        PanelBase panelBase;
        // Takes the least recently closed cached panel of the same enum; only when none is free is
        // a new one created. These panels never enter UniquePanelMap, so several can be open at
        // once.
        if (!TryGetCache(intType, out panelBase))
        {
            cached = false;
            //创建界面
            panelBase = CreateNewPanel(panelEnum);
        }

        if (panelBase != null)
        {
            panelBase.ApplyDefaultSetting();
            SetPanelLayer(panelBase, panelBase.DefaultSetting.Layer, true);
            // A cached panel is already in mPanelDict and was initialised before, so it only needs
            // Show; a new one must go through InitPanel.
            if (cached)
            {
                panelBase.SwitchStatus(UIStatus.Show, args);
                if (panelBase.panelType == PanelType.Popup)
                {
                    AddPopUpPanel(panelBase);
                }
            }
            else
            {
                InitPanel(panelBase, args);
            }
        }

        return panelBase;
    }

    private void InitPanel(PanelBase panelBase, params object[] args)
    {
        // Dictionary.Add throws on a duplicate key, so each panel must pass through here only
        // once.
        mPanelDict.Add(panelBase.PanelID, panelBase);
        // The container starts transparent and ignores clicks until the Show status sets it up.
        panelBase.Container.CanvasGroup.alpha = 0;
        panelBase.Container.CanvasGroup.blocksRaycasts = false;

        // Order matters: the tweener is set up before Init, and both run before the first Show.
        panelBase.InitTweener();
        panelBase.Init(args);
        panelBase.SwitchStatus(UIStatus.Show, args);
        if (panelBase.panelType == PanelType.Popup)
        {
            AddPopUpPanel(panelBase);
        }
    }

    private bool TryGetCache(int panelEnumID, out PanelBase panelBase)
    {
        // Scans from the oldest entry and returns the first closed panel with the enum; open
        // instances of the same type are skipped.
        for (var node = CachePanelList.First; node != null; node = node.Next)
        {
            if (node.Value.panelEnum == panelEnumID && !node.Value.isOpen)
            {
                panelBase = node.Value;
                return true;
            }
        }

        panelBase = null;
        return false;
    }

    public void Close(PanelBase panelBase)
    {
        // A panel that is already closed is ignored, so closing twice does nothing.
        if (panelBase.isOpen)
        {
            if (panelBase.panelType == PanelType.Popup)
            {
                // IsOpen==True 证明已经在集合里 不用判断ListContains
                ValidatePopUpList(panelBase.PanelID);
                // When the closing popup used the shared blocker, the blocker passes to the next
                // open popup from the top that has EnableBlocker. If there is none, the blocker is
                // hidden. The record panel stays in front only when that new owner has ShowRecord.
                if (panelBase.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
                {
                    bool hidePopUpBlocker = true;
                    bool resetRecordPanel = true;
                    for (int i = 0; i < PopUpPanelList.Count; i++)
                    {
                        if (mPanelDict.TryGetValue(PopUpPanelList[i], out PanelBase p))
                        {
                            if (p.isOpen && p.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
                            {
                                hidePopUpBlocker = false;
                                AddPopUpBlocker(p);
                                if (p.RuntimeSetting.IsSettingEffective(PanelSettingFlags.ShowRecord))
                                {
                                    resetRecordPanel = false;
                                    SetRecordPanelTop(p);
                                }
                                break;
                            }
                        }
                    }
                    if (hidePopUpBlocker)
                    {
                        HidePopUpBlocker();
                    }
                    if (resetRecordPanel)
                    {
                        ResetRecordPanelLayer();
                    }
                }
            }

            // A per-panel click blocker is destroyed here rather than returned to BlockerStack.
            if (BlockerMap.TryGetValue(panelBase.PanelID, out GameObject blocker))
            {
                Destroy(blocker);
                BlockerMap.Remove(panelBase.PanelID);
            }

            if (panelBase.Cacheable)
            {
                // If the panel is already cached it moves to the back as the most recent.
                // Otherwise it is appended; for example, a 16th entry makes the count 16, which is
                // over 15, so the front entry leaves the list and is destroyed if it is closed.
                var node = CachePanelList.First;
                for (; node != null; node = node.Next)
                {
                    if (node.Value.PanelID == panelBase.PanelID) break;
                }

                if (node != null)
                {
                    CachePanelList.Remove(node);
                    CachePanelList.AddLast(node);
                }
                else
                {
                    CachePanelList.AddLast(panelBase);
                    if (CachePanelList.Count > CacheCount)
                    {
                        PanelBase panel = CachePanelList.First.Value;
                        if (!panel.isOpen) Destroy(panel);

                        CachePanelList.RemoveFirst();
                    }
                }
            }

            // The Hiding status comes after all bookkeeping, so the lists above already treat the
            // panel as leaving.
            panelBase.SwitchStatus(UIStatus.Hiding);
        }
    }

    public void Close(int panelID)
    {
        // Unknown or destroyed IDs are ignored.
        if (mPanelDict.TryGetValue(panelID, out PanelBase panelBase)) Close(panelBase);
    }

    /// <summary>
    /// 关闭唯一Panel
    /// </summary>
    /// <param name="panelEnum"></param>
    public void CloseUnique(PanelEnum panelEnum)
    {
        if (UniquePanelMap.TryGetValue((int)panelEnum, out int panelID))
        {
            Close(mPanelDict[panelID]);
        }
    }

    /// <summary>
    /// 删除panel
    /// </summary>
    /// <param name="panelBase"></param>
    public void Destroy(PanelBase panelBase)
    {
        // UnInit runs before the panel leaves the dictionaries. The unique entry is removed only
        // when it points to this exact instance, so destroying a cached non-unique panel of the
        // same enum leaves the unique mapping alone.
        panelBase.UnInit();

        mPanelDict.Remove(panelBase.PanelID);

        if (UniquePanelMap.TryGetValue(panelBase.panelEnum, out int panelId))
        {
            if (panelBase.PanelID == panelId)
            {
                UniquePanelMap.Remove(panelBase.panelEnum);
            }
        }
        panelBase.KillTweener();
        // This resolves to UnityEngine.Object.Destroy on the GameObject, which takes effect at the
        // end of the frame.
        Destroy(panelBase.gameObject);
        TransformContainer.Check();
    }

    public void CloseAll()
    {
        // The values are copied first because Close can evict a cached panel through Destroy,
        // which removes it from mPanelDict during the loop.
        using (ListPool<PanelBase>.Block(out var tempList))
        {
            foreach (var keyValuePair in mPanelDict)
            {
                tempList.Add(keyValuePair.Value);
            }

            foreach (var panelBase in tempList)
            {
                // Prompt panels stay open through a close-all.
                if (panelBase.panelEnum == (int)PanelEnum.Prompt) continue;

                Close(panelBase);
            }
        }
    }

    public void CloseAllPopUpExceptFor(int exceptPanelType)
    {
        // Targets are collected first because Close rewrites PopUpPanelList through
        // ValidatePopUpList.
        using (ListPool<PanelBase>.Block(out var tempList))
        {
            foreach (int popupPanelId in PopUpPanelList)
            {
                PanelBase panel = GetPanel(popupPanelId);
                // exceptPanelType is compared with the panel's enum value, not its PanelType.
                if (panel == null || !panel.isOpen || panel.panelType != PanelType.Popup || panel.panelEnum == exceptPanelType) continue;
                // Option, SubtabDetail, Confirm and Debug popups are never closed by this call.
                if (panel.panelEnum == (int)PanelEnum.Option || panel.panelEnum == (int)PanelEnum.SubtabDetail ||
                    panel.panelEnum == (int)PanelEnum.Confirm || panel.panelEnum == (int)PanelEnum.Debug) continue;
                tempList.Add(panel);
            }
            foreach (var panelBase in tempList)
            {
                Close(panelBase);
            }
        }
    }
    
    /// <summary>
    /// 显示界面
    /// </summary>
    /// <param name="panel"></param>
    /// <param name="show"></param>
    public void ShowPanel(PanelBase panel, bool show)
    {
        // Only toggles the GameObject; isOpen, the popup list and the blockers are unchanged.
        panel.gameObject.SetActive(show);
    }

    /// <summary>
    /// 隐藏所有（弹窗和提示直接关闭）
    /// </summary>
    public void HideAll()
    {
        using (ListPool<PanelBase>.Block(out var tempList))
        {
            foreach (var keyValuePair in mPanelDict)
            {
                tempList.Add(keyValuePair.Value);
            }

            foreach (var panelBase in tempList)
            {
                // Closed panels are left as they are.
                if (!panelBase.isOpen) continue;

                // Popups and tooltips really close. Other open panels, except Record and Loading,
                // are only deactivated, so ShowAll can bring them back.
                if (panelBase.panelType == PanelType.Popup || panelBase.panelType == PanelType.Tooltip)
                {
                    Close(panelBase);
                }
                else if (panelBase.panelEnum != (int)PanelEnum.Record && panelBase.panelEnum != (int)PanelEnum.Loading)
                {
                    panelBase.gameObject.SetActive(false);
                    if (BlockerMap.TryGetValue(panelBase.PanelID, out GameObject blocker))
                    {
                        // The map entry is not removed inside the loop; the Clear after the loop
                        // drops every entry at once.
                        Destroy(blocker);
                    }
                }
            }
        }
        // Every entry is dropped, including blockers of Record or Loading panels, which are not
        // destroyed here.
        BlockerMap.Clear();
    }

    /// <summary>
    /// 显示所有
    /// </summary>
    public void ShowAll()
    {
        foreach (var item in mPanelDict)
        {
            var panel = item.Value;
            // isOpen is not checked, so any inactive panel that is not a popup or tooltip is
            // activated again.
            if (panel.panelType != PanelType.Popup && panel.panelType != PanelType.Tooltip)
            {
                if (!panel.gameObject.activeSelf)
                {
                    panel.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// 获取栈顶的弹窗
    /// </summary>
    /// <returns></returns>
    public bool TryGetFirstPopUpPanel(int panelEnum, out PanelBase panelBase)
    {
        if (PopUpPanelList.Count > 0)
        {
            // The list is topmost first, so the first match is the highest open popup of that
            // enum.
            foreach (var panelID in PopUpPanelList)
            {
                var panel = GetPanel(panelID);
                if (panel != null && panel.isOpen && panel.panelEnum == panelEnum)
                {
                    panelBase = panel;
                    return true;
                }
            }
        }
        panelBase = null;
        return false;
    }
    
    public int GetOpenedPanelCount(int panelEnum)
    {
        int count = 0;
        foreach (var item in mPanelDict)
        {
            if(item.Value.isOpen && item.Value.panelEnum == panelEnum) ++count;
        }
        return count;
    }
    
    /// <summary>
    /// 获取面板,并不包括isOpen状态，可能已被Destroy只剩下缓存
    /// </summary>
    /// <param name="panelID"></param>
    /// <returns></returns>
    public PanelBase GetPanel(int panelID)
    {
        // Returns null when the ID is unknown or the panel has been destroyed.
        mPanelDict.TryGetValue(panelID, out PanelBase panelBase);
        return panelBase;
    }

    /// <summary>
    /// 获取唯一面板，判断需判断isOpen
    /// </summary>
    /// <returns></returns>
    public PanelBase GetUniquePanel(PanelEnum panelEnum)
    {
        if (UniquePanelMap.TryGetValue((int)panelEnum, out int panelId))
        {
            // May return a closed instance; callers check isOpen themselves.
            return mPanelDict[panelId];
        }
        return null;
    }

    public bool IsCovered(PanelBase panelBase, out PanelBase coverPanel)
    {
        // Reports whether any panel covers the given one. Among the coverers, the one with the
        // highest RuntimeLayer is given back, and ties keep the first found in dictionary order.
        int maxLayer = -1;
        bool result = false;

        coverPanel = null;
        foreach (var panel in mPanelDict)
        {
            if (panel.Value.IsCover(panelBase))
            {
                result = true;
                if (panel.Value.RuntimeLayer > maxLayer)
                {
                    maxLayer = panel.Value.RuntimeLayer;
                    coverPanel = panel.Value;
                }
            }
        }
        return result;
    }

    public bool IsFocusOnInputField()
    {
        // With nothing selected no text field can have focus, so hotkeys are allowed.
        if (EventSystem.current.currentSelectedGameObject == null)
            return false;

        // Both the built-in InputField and TextMeshPro's TMP_InputField are checked, so typing in
        // either kind of field blocks hotkeys.
        InputField inputField =
            EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
        if (inputField != null)
        {
            if (inputField.isFocused)
                return true;
        }

        TMPro.TMP_InputField TMPinputField =
            EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>();
        if (TMPinputField != null && TMPinputField.isFocused)
            return true;

        return false;
    }

    #endregion

    #region UI相关操作

    private void Update()
    {
        // Keys and tooltip positions are handled only once the global state is DataLoaded.
        if (SingletonMonoBehaviour<GlobalManager>.Instance.mGlobalState != GlobalState.DataLoaded)
        {
            //not playing
        }
        else
        {
            ProcessKeyDown();

            //暂时只处理Tooltip类型面板实时更新位置，但实际上任何类型都应该实时处理检查修改
            foreach (var item in mPanelDict)
            {
                var panel = item.Value;
                if (panel.panelType == PanelType.Tooltip)
                {
                    // Open tooltips that are not fixed follow the mouse every frame.
                    if (panel.isOpen && !panel.IsFixedPosition)
                    {
                        panel.SetRootPositionAccordingToMousePosition(0);
                    }
                }
            }
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update in the frame, so clearing the flag here allows one
        // open sound again in the next frame.
        PlayingOpenAudio = false;
    }

    //仅绝对屏蔽外部快捷键，以保证关闭弹框快捷键有效，如ESC在取消保持个人信息面板内，是无效的
    private bool GetKeyDown(KeyCode keyCode)
    {
        // Returns true only for a key pressed this frame that the current top popup doesn't
        // disable.
        if (Input.GetKeyDown(keyCode))
        {
            if (CurrentAvailableTopPopup != null && CurrentAvailableTopPopup.IsKeyDisabled(keyCode))
            {
                return false;
            }
            return true;
        }
        return false;
    }
    
    private bool TryGetAvailableTopPopup(out PanelBase panel)
    {
        PanelBase c;
        // Only the first list entry is considered; if it is inactive, closed, not interactable or
        // covered, no popup gets keys, even when a lower popup would qualify.
        if (PopUpPanelList.Count > 0 && mPanelDict.TryGetValue(PopUpPanelList[0], out panel) && panel.gameObject.activeSelf && panel.isOpen 
            && panel.Interactable && (!IsCovered(panel, out c)))
        {
            return true;
        }
        panel = null;
        return false;
    }
    //处理键盘按键
    private void ProcessKeyDown()
    {
        // Nothing runs when no key went down this frame or while a text field has focus.
        if (!Input.anyKeyDown || IsFocusOnInputField()) return;
        
        //显示在最顶层的弹框
        TryGetAvailableTopPopup(out CurrentAvailableTopPopup);
        
        if (!GameTempValue.EditorMode)
        {
            if (CurrentAvailableTopPopup != null)
            {
                // When the cancel key is Escape and CanCancel is false, that press only sets
                // CanCancel to true and is used up; the next Escape cancels the popup.
                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Cancel)))
                {
                    if (GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Cancel) == KeyCode.Escape)
                    {
                        if (!GameTempValue.CanCancel)
                        {
                            GameTempValue.CanCancel = true;
                            return;
                        }
                    }
                    CurrentAvailableTopPopup.OnCancel();
                    return;
                }
                //设置为鼠标右键back时
                if (GetKeyDown(KeyCode.Mouse1) && !GameTempValue.DisableMouse1)
                {
                    CurrentAvailableTopPopup.OnCancel();
                    return;
                }
                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Confirm)))
                {
                    OnConfirmed = true;
                    CurrentAvailableTopPopup.OnConfirm();
                    // If OnConfirm left the flag true, the key is used up; if the handler cleared
                    // it, the other shortcuts still get this key.
                    if (OnConfirmed)
                    {
                        return;
                    }
                }
            }
            
            // The speed and pause shortcuts act only while TimeStop is 0, and each broadcasts only
            // when the Main panel exists and nothing covers it; isOpen is not checked for these.
            if (SingletonMonoBehaviour<TimeModel>.Instance.TimeStop == 0)
            {
                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.TimePause)))//快捷键-暂停
                {
                    PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                    if(mainPanel != null && !IsCovered(mainPanel, out var c))
                    {
                        EventDispatcher.Broadcast("Main.TimePauseKeyDown");
                        return;
                    }
                }

                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Speed0)))//快捷键-1倍恢复
                {
                    PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                    if (mainPanel != null && !IsCovered(mainPanel, out var c))
                    {
                        EventDispatcher.Broadcast("Main.X1KeyDown");
                        return;
                    }
                }
                
                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Speed1)))//快捷键-X2
                {
                    PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                    if (mainPanel != null && !IsCovered(mainPanel, out var c))
                    {
                        EventDispatcher.Broadcast("Main.X2KeyDown");
                        return;
                    }
                }
                
                if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Speed3)))//快捷键-X6
                {
                    PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                    if (mainPanel != null && !IsCovered(mainPanel, out var c))
                    {
                        EventDispatcher.Broadcast("Main.X6KeyDown");
                        return;
                    }
                }
            }

            // ForbidInput stops every shortcut below, but the cancel, confirm and time keys above
            // have already run.
            if (CurrentAvailableTopPopup != null && CurrentAvailableTopPopup.ForbidInput)
            {
                return;
            }

            //快捷键-系统菜单
            if (GetKeyDown(KeyCode.Escape))
            {
                // Escape opens the Option menu only while Main is open and uncovered; when a top
                // popup exists and the cancel key is Escape, that key has already been used up
                // above.
                PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                if (mainPanel != null && mainPanel.isOpen && !IsCovered(mainPanel, out var c))
                {
                    OpenUnique(PanelEnum.Option);
                    return;
                }
            }

            //人物详情交互
            PanelBase character = GetUniquePanel(PanelEnum.EntityDetail);
            // Interaction hotkeys act only while the entity detail panel is open and uncovered.
            if (character != null && character.isOpen && !IsCovered(character, out var characterCover))
            {
                int index = 1;
                // This walk relies on Interaction0 to Interaction9 having consecutive enum values.
                // index sends 1 to 10 for those keys.
                for (HotkeyType i = HotkeyType.Interaction0; i <= HotkeyType.Interaction9;)
                {
                    if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(i)))
                    {
                        EventDispatcher.Broadcast("EntityDetail.OnInteraction", index);
                        return;
                    }

                    index++;
                    i = (HotkeyType) (((int) i) + 1);
                }
            }

            //快捷键-选择（按键盘选择对话选项）
            PanelBase dialog = GetUniquePanel(PanelEnum.Dialog);
            if (dialog != null && dialog.isOpen && !IsCovered(dialog, out var dialogCover))
            {
                int index = 1;
                // Alpha1 to Alpha9 are consecutive KeyCode values, and index minus 1 gives a
                // zero-based option, so Alpha3 selects option 2.
                for (KeyCode i = KeyCode.Alpha1; i <= KeyCode.Alpha9;)
                {
                    if (GetKeyDown(i))
                    {
                        EventDispatcher.Broadcast("Dialog.OnSelectOption", index - 1); //第几个选项0开始
                        return;
                    }

                    index++;
                    i = (KeyCode) (((int) i) + 1);
                }
            }
            
            // Travel, item, character, debug and the quick save or load shortcuts are ignored
            // while IsOverture is set.
            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Travel)) && !GameTempValue.IsOverture)
            {
                PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                if (mainPanel != null && !IsCovered(mainPanel, out var panel))
                {
                    EventDispatcher.Broadcast("Main.OpenMainCityUI");
                    return;
                }
            }

            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Item)) && !GameTempValue.IsOverture)
            {
                PanelBase detailPanel = GetUniquePanel(PanelEnum.CharacterDetailWithList);
                // The backpack opens only when the character detail panel is not open and the Map
                // panel is open and uncovered, starting on the leader with a final argument of 5.
                if (detailPanel == null || !detailPanel.isOpen)
                {
                    PanelBase mapPanel = GetUniquePanel(PanelEnum.Map);
                    if (mapPanel != null && mapPanel.isOpen && !IsCovered(mapPanel, out var panel))
                    {
                        GameTempValue.PressBackpackBtn = true;
                        OpenUnique(PanelEnum.CharacterDetailWithList, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID, UIAccess.Normal, 5);
                        return;
                    }
                }
            }
            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.Character)) && !GameTempValue.IsOverture)
            {
                PanelBase detailPanel = GetUniquePanel(PanelEnum.CharacterDetailWithList);
                // The character key toggles: an open, uncovered detail panel is closed. Otherwise
                // it is opened from the character list or from an open battle.
                if (detailPanel != null && detailPanel.isOpen)
                {
                    if (!IsCovered(detailPanel, out var panel))
                    {
                        Close(detailPanel);
                        return;
                    }
                }
                else
                {
                    PanelBase listPanel = GetUniquePanel(PanelEnum.CharacterList);
                    // This checks whether the list panel is active, not isOpen, and opens the
                    // detail panel on the first player character.
                    if (listPanel != null && listPanel.gameObject.activeSelf && !IsCovered(listPanel, out var panel))
                    {
                        OpenUnique(PanelEnum.CharacterDetailWithList,SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList,SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList[0], UIAccess.Normal);
                        return;
                    }
                    else
                    {
                        PanelBase battlePanel = GetUniquePanel(PanelEnum.Battle);
                        if (battlePanel != null && battlePanel.isOpen && !IsCovered(battlePanel, out var battleCover))
                        {
                            // The pooled list is returned when the using block ends; chrIDList[0]
                            // needs at least one battle entity.
                            using (ListPool<int>.Block(out var chrIDList))
                            {
                                foreach (var entity in BattleManager.Instance.mEntities)
                                {
                                    chrIDList.Add(entity.Value.Chr.ID);
                                }
                                // In battle the detail panel is read-only, always gets the popup
                                // blocker and never moves the record panel to the front.
                                PanelDynamicSetting setting = new PanelDynamicSetting
                                {
                                    Layer = -1,
                                    EnabledFlags = PanelSettingFlags.EnableBlocker,
                                    DisabledFlags = PanelSettingFlags.ShowRecord
                                };
                                OpenUnique(PanelEnum.CharacterDetailWithList, setting, chrIDList, chrIDList[0], UIAccess.ReadOnly);
                                return;
                            }
                        }
                    }
                }
            }

            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.MiniMap)))
            {
                // The mini map shortcut does nothing while the map is moving or updating.
                if (!SingletonMonoBehaviour<MapModel>.Instance.IsMoving && !SingletonMonoBehaviour<MapModel>.Instance.IsUpdating)
                {
                    PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                    // It is allowed when Main is uncovered or when the top panel covering it is
                    // RegionMap; it closes an open SmallMap and otherwise asks for the map to be
                    // shown.
                    if (mainPanel != null && mainPanel.isOpen &&
                        (!IsCovered(mainPanel, out var coverPanel) || coverPanel.panelEnum == (int) PanelEnum.RegionMap))
                    {
                        PanelBase smallMapPanel = GetUniquePanel(PanelEnum.SmallMap);
                        if (smallMapPanel == null || !smallMapPanel.isOpen)
                        {
                            EventDispatcher.Broadcast("Map.ShowMap");
                            return;
                        }
                        else
                        {
                            CloseUnique(PanelEnum.SmallMap);
                            return;
                        }
                    }
                }
            }

            if (GetKeyDown(KeyCode.F9) && !GameTempValue.IsOverture)
            {
                PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                if (mainPanel != null && mainPanel.isOpen && !IsCovered(mainPanel, out var panel))
                {
                    OnDebug();
                    return;
                }
            }
            
            //快捷键-快速保存
            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.QuickSave)) && !GameTempValue.IsOverture &&!GameTempValue.EndingGame)
            {
                PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                // Quick save is refused on Master difficulty and runs as a coroutine on this
                // manager.
                if (mainPanel != null && mainPanel.isOpen && !IsCovered(mainPanel, out var panel) && SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty != GameDifficulty.Master)
                {
                    base.StartCoroutine(SingletonMonoBehaviour<ArchiveModel>.Instance.SaveAutoData());
                    return;
                }
            }
            
            //快捷键-快速读档
            if (GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.QuickLoad)) && !GameTempValue.IsOverture &&!GameTempValue.EndingGame)
            {
                PanelBase mainPanel = GetUniquePanel(PanelEnum.Main);
                if (mainPanel != null && mainPanel.isOpen && !IsCovered(mainPanel, out var panel))
                {
                    SingletonMonoBehaviour<ArchiveModel>.Instance.QuickLoad();
                    return;
                }
            }

            // Keys not used up by any shortcut above go on to the map and battle handlers as
            // broadcasts.
            EventDispatcher.Broadcast(Events.EventType.Map_ProcessKeyDown);


            EventDispatcher.Broadcast("Battle.ProcessKeyDown");
        }
        else
        {
            //Editor模式下接受这2个快捷键
            if (CurrentAvailableTopPopup != null)
            {
                // In editor mode only Space (confirm) and Escape (cancel) are handled, and only
                // for a top popup; Escape has the same CanCancel gate as above.
                if (GetKeyDown(KeyCode.Space))
                {
                    OnConfirmed = true;
                    CurrentAvailableTopPopup.OnConfirm();
                    if (OnConfirmed)
                    {
                        return;
                    }
                }
                else if (GetKeyDown(KeyCode.Escape))
                {
                    if (!GameTempValue.CanCancel)
                    {
                        GameTempValue.CanCancel = true;
                        return;
                    }
                    CurrentAvailableTopPopup.OnCancel();
                }
            }
        }
    }

    private void OnDebug()
    {
        // The first time, a confirm prompt is shown; HadDebug is set and Debug opens only when the
        // callback gets true. Once HadDebug is set, Debug opens at once.
        if(!SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.HadDebug)
        {
            Action<bool> callback = delegate (bool isOn)
            {
                if (isOn)
                {
                    SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.HadDebug = true;
                    OpenUnique(PanelEnum.Debug);
                }
            };

            string content = "开启快捷功能后此存档将不再解锁成就，确定要开启吗?";
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
            {
                Content = content,
                Callback = callback,
                Buttons = PromptButton.Cancel | PromptButton.Confirm
            });
        }
        else
        {
            OpenUnique(PanelEnum.Debug);
        }
    }
    
    #endregion

    #region

    public void PlayOpenAudio(AudioClip clip)
    {
        // A second call in the same frame is ignored, so several panels opening together play one
        // sound.
        if (PlayingOpenAudio) return;

        PlayingOpenAudio = true;

        // A null clip falls back to the manager's default open sound.
        AudioClip realClip = clip != null ? clip : OpenAudio;
        SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(realClip);
    }

    public void PlayIdleAudio(AudioClip clip)
    {
        // The default idle sound is used when no clip is given, and nothing plays when both are
        // null.
        AudioClip realClip = clip ?? IdleAudio;

        if (realClip != null) SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(realClip);
    }

    public void PlayHideAudio(AudioClip clip)
    {
        AudioClip realClip = clip ?? HideAudio;

        if (realClip != null) SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(realClip);
    }

    public void SetInteractable(bool isEnable)
    {
        // Works as a counter: each disable adds one and each enable takes one away, floored at 0.
        // Raycasts work again only at 0; for example, two disables then one enable leave 1, so
        // clicks stay blocked.
        if (isEnable)
            nonBlocksRaycasts--;
        else
            nonBlocksRaycasts++;

        if (nonBlocksRaycasts < 0)
        {
            nonBlocksRaycasts = 0;
        }

        cg.blocksRaycasts = nonBlocksRaycasts == 0;
    }

    /// <summary>
    /// Count of outstanding SetInteractable(false) calls.
    /// </summary>
    public int nonBlocksRaycasts = 0;

    /// <summary>
    /// 添加阻挡层,当点击阻挡层后，则触发Panel关闭操作，用于点击弹出框以外的部分关闭点击的界面
    /// </summary>
    /// <param name="panelID">PanelBase.PanelID</param>
    /// <param name="callback"></param>
    public void AddBlocker(int panelID, UILayer uILayer, UnityAction callback)
    {
        // At most one blocker per panel; a second call while one is showing is ignored, including
        // its callback.
        if (BlockerMap.TryGetValue(panelID, out GameObject blocker))
        {
            return;
        }

        if (BlockerStack.Count > 0)
        {
            blocker = BlockerStack.Pop();
        }
        else
        {
            blocker =
                Singleton<ResourcesManager>.Instance.GetInstance("Blocker.prefab", string.Empty) as GameObject;
        }

        blocker.transform.SetParent(uILayer.layerTrans, false);

        Button btn = blocker.GetComponent<Button>();
        // Listeners from the blocker's previous owner are cleared before it is reused.
        btn.onClick.RemoveAllListeners();
        if (callback != null)
        {
            btn.onClick.AddListener(callback);
        }

        // UnityEvent calls listeners in the order they were added, so the caller's callback runs
        // before the blocker returns to the pool.
        btn.onClick.AddListener(() => { RemoveBlocker(panelID); });

        BlockerMap[panelID] = blocker;
        blocker.SetActive(true);
    }

    public void AddFadeBlocker(int layer, float fadeTime, UnityAction callback)
    {
        // A fresh instance is made for every call and placed on the requested layer; FadeBlocker
        // runs the fade and the callback.
        GameObject fader =
            Singleton<ResourcesManager>.Instance.GetInstance("FadeBlocker.prefab", string.Empty) as GameObject;

        fader.transform.SetParent(GetLayer(layer).layerTrans, false);

        FadeBlocker action = fader.GetComponent<FadeBlocker>();
        action.StartFade(fadeTime, callback);
    }


    /// <summary>
    /// 移除阻隔层
    /// </summary>
    /// <param name="panelID"></param>
    public void RemoveBlocker(int panelID)
    {
        // The blocker is deactivated and pooled for AddBlocker; an ID without a blocker is
        // ignored.
        if (BlockerMap.TryGetValue(panelID, out GameObject blocker))
        {
            blocker.SetActive(false);
            BlockerStack.Push(blocker);
            BlockerMap.Remove(panelID);
        }
    }

    public bool IsUniquePanelOpened(PanelEnum panelEnum)
    {
        PanelBase panelBase = GetUniquePanel(panelEnum);
        if (panelBase == null)
        {
            return false;
        }
        else
        {
            return panelBase.isOpen;
        }
    }

    public bool IsPanelOpened(int panelID)
    {
        PanelBase panelBase = GetPanel(panelID);
        if (panelBase == null)
        {
            return false;
        }
        else
        {
            return panelBase.isOpen;
        }
    }

    private void AddPopUpBlocker(PanelBase panelBase)
    {
        // The shared blocker is created and initialised only once, on first use.
        if (PopupBlocker == null)
        {
            GameObject blocker =
                Singleton<ResourcesManager>.Instance.GetInstance("PopUpBlocker.prefab", string.Empty) as GameObject;
            PopupBlocker = blocker.GetComponent<UIBlocker>();
            PopupBlocker.Init();
        }

        PopupBlocker.transform.SetParent(GetLayer(panelBase.RuntimeLayer).layerTrans, false);
        // Moving the blocker to the end and then to the popup's index puts it just behind the
        // popup. For example, children A, Blocker, P become A, P, Blocker, then P's index is 1, so
        // setting the blocker to 1 gives A, Blocker, P.
        PopupBlocker.transform.SetAsLastSibling();
        int idx = panelBase.transform.GetSiblingIndex();
        PopupBlocker.transform.SetSiblingIndex(idx);
        // The Option menu over an open battle gets a plain white blocker with no blur.
        if ((IsUniquePanelOpened(PanelEnum.Battle) && panelBase.panelEnum == (int) PanelEnum.Option))
        {
            // 设置无模糊效果
            PopupBlocker.SetColor(Color.white);
            PopupBlocker.EnableBlur(false);
        }
        else
        {
            PopupBlocker.SetColor(panelBase.BlockerColor);
            // Otherwise the panel's own color is used, and blur is on only outside editor mode,
            // for panels other than Option that ask for it.
            PopupBlocker.EnableBlur(!GameTempValue.EditorMode && panelBase.panelEnum != (int) PanelEnum.Option &&
                                    panelBase.BlurBlocker);
        }

        // Whether the blocker's mask catches clicks depends on the owning panel.
        PopupBlocker.mRevertMask.raycastTarget = panelBase.IsBlockerInteractable;
        PopupBlocker.gameObject.SetActive(true);
    }

    public void ShowPopUpBlocker()
    {
        // Does nothing before the shared blocker has been created.
        if (PopupBlocker != null)
        {
            PopupBlocker.gameObject.SetActive(true);    
        }
    }

    public void HidePopUpBlocker()
    {
        if (PopupBlocker != null)
        {
            PopupBlocker.gameObject.SetActive(false);    
        }
    }
    /// <summary>
    /// 设置记录界面置顶
    /// </summary>
    /// <param name="panelBase"></param>
    private void SetRecordPanelTop(PanelBase panelBase)
    {
        // Moves the record panel to the front of its layer; it does nothing when the record panel
        // was never created.
        PanelBase recordPanel = GetUniquePanel(PanelEnum.Record);
        if (recordPanel != null)
        {
            recordPanel.transform.SetAsLastSibling();
        }
    }

    private void ResetRecordPanelLayer()
    {
        PanelBase recordPanel = GetUniquePanel(PanelEnum.Record);
        if (recordPanel != null)
        {
            // Sends the record panel back behind the other panels on its layer.
            recordPanel.transform.SetAsFirstSibling();
        }
    }

    public bool HasPopUpPanel()
    {
        // Counts entries as stored; closed entries are pruned only when popups are added,
        // re-sorted or closed.
        return PopUpPanelList.Count > 0;
    }

    private void AddPopUpPanel(PanelBase addedPanel)
    {
        // A popup that is already listed is not added again.
        if (PopUpPanelList.Contains(addedPanel.PanelID))
            return;
        // Pruning first keeps every ID in the list present in mPanelDict, which the indexer in the
        // loop below needs.
        ValidatePopUpList();
        bool hasBlockerSetting = false;
        int idx = 0;
        // Walks from the top and counts the entries that belong above the new popup, noting
        // whether any of them already owns the blocker. For example, layers [10, 5(sibling 7),
        // 5(sibling 3)] with a new layer-5 popup at sibling 6 give an insert position of 2.
        for (int i = 0; i < PopUpPanelList.Count; i++)
        {
            var p = mPanelDict[PopUpPanelList[i]];
            if (p.RuntimeLayer < addedPanel.RuntimeLayer)
            {
                break;
            }
            if (p.RuntimeLayer == addedPanel.RuntimeLayer)
            {
                int siblingIndex1 = p.transform.GetSiblingIndex();
                int siblingIndex2 = addedPanel.transform.GetSiblingIndex();
                if (siblingIndex1 < siblingIndex2)
                {
                    break;
                }
            }
            if (p.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
            {
                hasBlockerSetting = true;
            }
            idx++;
        }

        PopUpPanelList.Insert(idx, addedPanel.PanelID);
        // The blocker moves to the new popup only when no popup above it already uses a blocker.
        if (!hasBlockerSetting && addedPanel.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
        {
            AddPopUpBlocker(addedPanel);
            if (addedPanel.RuntimeSetting.IsSettingEffective(PanelSettingFlags.ShowRecord))
            {
                SetRecordPanelTop(addedPanel);
            }
        }
    }

    public void ResortPopUpPanel(PanelBase targetPanel)
    {
        // Only a popup that is already listed is re-sorted; it is removed and then placed again
        // with the same rule as AddPopUpPanel.
        if (!PopUpPanelList.Remove(targetPanel.PanelID))
            return;
        ValidatePopUpList();
        bool hasBlockerSetting = false;
        int idx = 0;
        for (int i = 0; i < PopUpPanelList.Count; i++)
        {
            var p = mPanelDict[PopUpPanelList[i]];
            if (p.RuntimeLayer < targetPanel.RuntimeLayer)
            {
                break;
            }
            if (p.RuntimeLayer == targetPanel.RuntimeLayer)
            {
                int siblingIndex1 = p.transform.GetSiblingIndex();
                int siblingIndex2 = targetPanel.transform.GetSiblingIndex();
                if (siblingIndex1 < siblingIndex2)
                {
                    break;
                }
            }
            if (p.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
            {
                hasBlockerSetting = true;
            }
            idx++;
        }

        PopUpPanelList.Insert(idx, targetPanel.PanelID);
        if (!hasBlockerSetting && targetPanel.RuntimeSetting.IsSettingEffective(PanelSettingFlags.EnableBlocker))
        {
            AddPopUpBlocker(targetPanel);
            if (targetPanel.RuntimeSetting.IsSettingEffective(PanelSettingFlags.ShowRecord))
            {
                SetRecordPanelTop(targetPanel);
            }
        }
    }

    private void ValidatePopUpList(int panelID = -1)
    {
        // With an ID, that entry is removed even while its panel is still open, along with missing
        // or closed ones; with the default -1 only missing or closed entries go.
        if (panelID != -1)
        {
            // Iterating backwards keeps the indices still to visit valid after each RemoveAt.
            for (int i = PopUpPanelList.Count - 1; i >= 0; i--)
            {
                if (PopUpPanelList[i] == panelID)
                {
                    PopUpPanelList.RemoveAt(i);
                    continue;
                }
                var panel = GetPanel(PopUpPanelList[i]);
                if (panel == null || !panel.isOpen)
                {
                    PopUpPanelList.RemoveAt(i);
                    continue;
                }
            }
        }
        else
        {
            for (int i = PopUpPanelList.Count - 1; i >= 0; i--)
            {
                var panel = GetPanel(PopUpPanelList[i]);
                if (panel == null || !panel.isOpen)
                {
                    PopUpPanelList.RemoveAt(i);
                }
            }
        }
    }

    #endregion

    #region 面板参数缓存
    /// <summary>
    /// 通过索引获取面板参数类实例
    /// Cache机制，避免频繁GC
    /// </summary>
    /// <param name="panelEnum"></param>
    /// <returns></returns>
    public T GetArgs<T>(int panelEnum) where T : PanelArgs, new()
    {
        // The queue is created on the first request, and RecycleArgs accepts objects only for
        // enums that already have a queue.
        if (!m_ArgsMap.TryGetValue(panelEnum, out var queue))
        {
            queue = new Queue<PanelArgs>();
            m_ArgsMap[panelEnum] = queue;
        }

        if (queue.Count > 0)
        {
            // Queues are per enum, not per type, so a queued object that is not a T comes back as
            // null from the as cast.
            return queue.Dequeue() as T;
        }
        else
        {
            return new T();
        }
    }

    /// <summary>
    /// 通过索引回收面板参数类
    /// </summary>
    /// <param name="panelEnum"></param>
    /// <param name="args"></param>
    public void RecycleArgs(int panelEnum, PanelArgs args)
    {
        // Objects for an enum that GetArgs never created a queue for are simply dropped.
        if (!m_ArgsMap.TryGetValue(panelEnum, out var queue))
        {
            return;
        }

        // The object is cleared before queueing, so the next GetArgs caller gets it reset.
        args.Clear();
        queue.Enqueue(args);
    }
    #endregion
}
