/*
 * Drives a character detail screen: property rows grouped by category, strips of modifier, injury
 * and poison badges, and nine tab toggles that each lazily load a sub-panel prefab. Awake must run
 * before Init, and Init before Show. Show subscribes to character events and rents the badge maps
 * only when moving from closed to open. Hide unsubscribes, recycles those maps and hides
 * sub-panels, and UnInit destroys the sub-panels. Badges are rebuilt in full on each Show and then
 * patched by event handlers that ignore other characters' IDs, while Update refreshes property
 * text and visible sub-panels about once a second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using Custom;

public class CharacterDetailUI : MonoBehaviour
{
    /// <summary>
    /// Shared backdrop sprite for modifier badges drawn without a custom icon; SetModifierUI tints
    /// it with the modifier's colour.
    /// </summary>
    [SerializeField]
    Sprite m_ModifierBackground = null;

    public ItemList PropertyItemList = null;
    public ItemList TabToggleItemList = null;
    /// <summary>
    /// Parent transforms indexed by a property's category value; InitPropertyItem moves each row
    /// under the entry for its category, so there must be an entry for every category in use.
    /// </summary>
    public List<Transform> PropertyItemTransformList;

    /// <summary>
    /// Built in Awake and used everywhere to reach named children and wrap instantiated items, so
    /// Init fails if it runs before Awake.
    /// </summary>
    TransformContainer mContainer = null;
    ItemList mInjuryItemList = null;
    ItemList ModifierItemList = null;
    ItemList PoisonList = null;
    /// <summary>
    /// Badge lookup maps keyed by modifier ID, injury ID and poison ID. They are rented from a pool
    /// on the first Show of a session, returned in Hide, and used by the Remove handlers to find
    /// the badge to delete.
    /// </summary>
    Dictionary<int, TransformContainer> mModifierUIMap = null;
    Dictionary<string, TransformContainer> mInjuryUIMap = null;
    Dictionary<int, TransformContainer> mPoisonUIMap = null;
    /// <summary>
    /// Keyed by tab index, which matches the SubPanelType values and the positions in
    /// SubPanelNames. Entries appear only when a tab is first opened, so any tab may be absent.
    /// </summary>
    Dictionary<int, CharacterUISubPanel> SubPanelMap = null;//子面板队列
    List<UIPropertyItem> UIPropertyItemList = null;

    /// <summary>
    /// Prefab loaded for tab i is SubPanelNames[i], so this order must stay aligned with
    /// TabToggleNames and SubPanelType.
    /// </summary>
    string[] SubPanelNames = new string[]
    {
        "CharacterUIBasicPanel.prefab",
        "CharacterUIMartialPanel.prefab",
        "CharacterUIKnowledgePanel.prefab",
        "CharacterUITrainPanel.prefab",
        "CharacterUIEquipPanel.prefab",
        "CharacterUIPropPanel.prefab",
        "CharacterUIChannelPanel.prefab",
        "CharacterUIContactPanel.prefab",
        "CharacterUIDietPanel.prefab"
    };

    string[] TabToggleNames = new string[] 
    {
        "背景", "武功", "知识", "修习", "装备", "物品", "经脉", "社交", "进食"
    };

    /// <summary>
    /// Keeps Show from subscribing twice when it is called again to switch characters, and gates
    /// the once-a-second refresh in Update.
    /// </summary>
    bool IsOpen = false;
    Character mChr = null;
    float ElapsedTime = 0f;
    /// <summary>
    /// Access mode passed to every sub-panel's Show; ShowInfo also disables the training tab unless
    /// it is Normal.
    /// </summary>
    UIAccess CurUIAccess;

    PanelBase ParentPanel = null;

    void Awake()
    {
        mContainer = new TransformContainer(transform);
    }

    public void Init(PanelBase parentPanel)
    {
        // Rented here and returned in UnInit, so it lives for the whole Init/UnInit span rather
        // than one Show/Hide session.
        UIPropertyItemList = ListPool<UIPropertyItem>.Get();

        SubPanelMap = new Dictionary<int, CharacterUISubPanel>(SubPanelNames.Length);
        PropertyItemList.Init();
        mInjuryItemList = mContainer["InjuryItemList"].ItemList;
        mInjuryItemList.Init();
        PoisonList = mContainer["PoisonList"].ItemList;
        PoisonList.Init();
        ModifierItemList = mContainer["ModifierItemList"].ItemList;
        ModifierItemList.Init();

        ParentPanel = parentPanel;
        TabToggleItemList.Init();
        for (int i = 0; i < TabToggleNames.Length; i++)
        {
            // A C# for-loop variable is shared across iterations, so capturing i would make every
            // listener see 9; the copy gives each tab its own index.
            int index = i;
            TransformContainer TCTabToggle = mContainer[TabToggleItemList.InstantiateItem()];
            TCTabToggle["Label"].TextMeshProUGUI.text = TabToggleNames[i];
            TCTabToggle.Toggle.onValueChanged.AddListener((bool isOn) =>
            {
                // Only the switch to on opens a panel. A toggle turning off does nothing here,
                // because the newly selected toggle's own event does the switch.
                if (isOn)
                {
                    OpenSubPanel(index);
                }
            });
        }
        // Builds the property rows once; UpdateProperties fills their values for whichever
        // character is shown.
        InitPropertyItem();
    }

    /// <summary>
    /// Can be called while already open to show another character. An openPanel of -1 keeps
    /// whichever tab is currently on.
    /// </summary>
    public void Show(Character character, UIAccess type, int openPanel = -1)
    {
        if (!IsOpen)
        {
            IsOpen = true;
            mModifierUIMap = DictionaryPool<int, TransformContainer>.Get();
            mInjuryUIMap = DictionaryPool<string, TransformContainer>.Get();
            mPoisonUIMap = DictionaryPool<int, TransformContainer>.Get();

            EventDispatcher.AddListener<int>("Character.RemovePlayerChr", OnRemovePlayerChr);
            EventDispatcher.AddListener<int, Modifier>("Character.AddModifier", AddModifierUI);
            EventDispatcher.AddListener<int, int>("Character.RemoveModifier", RemoveModifierUI);
            EventDispatcher.AddListener<int, InjuryData>("Character.AddInjury", AddInjuryUI);
            EventDispatcher.AddListener<int, string>("Character.RemoveInjury", RemoveInjuryUI);
            EventDispatcher.AddListener<int, Poison>("Character.AddPoison", AddPoisonUI);
            EventDispatcher.AddListener<int, int>("Character.RemovePoison", RemovePoisonUI);
        }

        // These must be set before ShowInfo, because ShowInfo, the badge builders and the
        // sub-panels read mChr and CurUIAccess.
        CurUIAccess = type;
        ElapsedTime = 0f;
        mChr = character;
        ShowInfo(openPanel);
    }

    /// <summary>
    /// Undoes what Show set up: handlers come off before the maps go back to the pool, so no late
    /// event writes into a recycled dictionary.
    /// </summary>
    public void Hide()
    {
        EventDispatcher.RemoveListener<int>("Character.RemovePlayerChr", OnRemovePlayerChr);
        EventDispatcher.RemoveListener<int, Modifier>("Character.AddModifier", AddModifierUI);
        EventDispatcher.RemoveListener<int, int>("Character.RemoveModifier", RemoveModifierUI);
        EventDispatcher.RemoveListener<int, InjuryData>("Character.AddInjury", AddInjuryUI);
        EventDispatcher.RemoveListener<int, string>("Character.RemoveInjury", RemoveInjuryUI);
        EventDispatcher.RemoveListener<int, Poison>("Character.AddPoison", AddPoisonUI);
        EventDispatcher.RemoveListener<int, int>("Character.RemovePoison", RemovePoisonUI);
        DictionaryPool<int, TransformContainer>.Recycle(mModifierUIMap);
        DictionaryPool<string, TransformContainer>.Recycle(mInjuryUIMap);
        DictionaryPool<int, TransformContainer>.Recycle(mPoisonUIMap);

        // Clears the EventSystem selection, so keyboard or gamepad focus does not stay on a
        // control in the closed screen.
        EventSystem.current.SetSelectedGameObject(null);

        IsOpen = false;
        // Sub-panels are only hidden, not destroyed, and stay in SubPanelMap for reuse on the next
        // Show.
        foreach (var kvp in SubPanelMap)
        {
            if (kvp.Value.IsShow)
            {
                kvp.Value.Hide();
            }
        }
        GlobalManager.Instance.CopiedMartialPreset = null;
    }

    /// <summary>
    /// Returns the pooled property list, then uninitialises and destroys every sub-panel created so
    /// far and empties the map.
    /// </summary>
    public void UnInit()
    {
        ListPool<UIPropertyItem>.Recycle(UIPropertyItemList);
        foreach (var kvp in SubPanelMap)
        {
            CharacterUISubPanel subPanel = kvp.Value;
            subPanel.UnInit();
            Destroy(subPanel.gameObject);
        }

        SubPanelMap.Clear();
    }

    void Update()
    {
        if (IsOpen)
        {
            ElapsedTime += Time.deltaTime;
            // At 60 fps the sum passes 1.0 after about 61 frames and is reset to zero, so any
            // overshoot is dropped and each interval runs slightly over a second.
            if (ElapsedTime > 1.0f)
            {
                ElapsedTime = 0f;
                UpdateProperties();
                foreach (var kvp in SubPanelMap)
                {
                    if (kvp.Value.IsShow)
                    {
                        kvp.Value.UpdatePerSec();
                    }
                }
            }
        }
    }

    void OnRemovePlayerChr(int chrID)
    {
        // If the character on display is removed, the whole detail panel is closed rather than
        // left showing stale data.
        if(chrID == mChr.ID)
        {
            UIManager.Instance.CloseUnique(PanelEnum.CharacterDetailWithList);
        }
    }

    void HideSubPanel(SubPanelType type)
    {
        CharacterUISubPanel subPanel;
        // Does nothing for a tab that was never opened, because its panel is not in the map.
        if(SubPanelMap.TryGetValue((int)type, out subPanel))
        {
            if(subPanel.IsShow)
                subPanel.Hide();
        }
    }

    /// <summary>
    /// Refreshes the property text and badges, then sets tab availability for the current
    /// character. After that it fires the selected tab's listener once, so the right sub-panel is
    /// shown with fresh data.
    /// </summary>
    void ShowInfo(int openPanel)
    {
        //更新属性信息
        UpdateProperties();

        //更新伤势信息
        UpdateInjuryInfo();

        // 更新毒素信息
        UpdatePoisonInfo();

        //更新状态信息
        UpdateModifierInfo();

        //如果其有打开的面板
        if (openPanel != -1)
        {
            // Set without notifying, so the panel is not opened here; the loop at the end opens it
            // once after the availability checks.
            TransformContainer TCTabToggle = mContainer[TabToggleItemList.GetItem(openPanel)];
            TCTabToggle.Toggle.SetIsOnWithoutNotify(true);
        }

        // During the overture the item tab (index 5) is locked. If it was selected, the selection
        // falls back silently to the basic tab and the item panel is hidden.
        if (GameTempValue.IsOverture)
        {
            mContainer[TabToggleItemList.GetItem(5)].Toggle.interactable = false;
            if (mContainer[TabToggleItemList.GetItem(5)].Toggle.isOn)
            {
                mContainer[TabToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
                //隐藏子面板
                HideSubPanel(SubPanelType.Prop);
            }
        }
        else
        {
            mContainer[TabToggleItemList.GetItem(5)].Toggle.interactable = true;
        }

        // The training tab needs both a joined school and Normal access; either failing locks it
        // with the same fallback to tab 0.
        if (!mChr.IsJoinedSchool() || CurUIAccess != UIAccess.Normal)
        {
            mContainer[TabToggleItemList.GetItem(3)].Toggle.interactable = false;
            if (mContainer[TabToggleItemList.GetItem(3)].Toggle.isOn)
            {
                mContainer[TabToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
                //隐藏子面板
                HideSubPanel(SubPanelType.Train);
            }
        }
        else
        {
            mContainer[TabToggleItemList.GetItem(3)].Toggle.interactable = true;
        }

        // The channel and diet tabs need a joined school. Channel is reached through the enum,
        // while diet uses its raw index 8, which equals SubPanelType.Eating.
        if (!mChr.IsJoinedSchool())
        {
            mContainer[TabToggleItemList.GetItem(SubPanelType.Channel.ToInt())].Toggle.interactable = false;
            if (mContainer[TabToggleItemList.GetItem(SubPanelType.Channel.ToInt())].Toggle.isOn)
            {
                mContainer[TabToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
                //隐藏子面板
                HideSubPanel(SubPanelType.Channel);
            }
        }
        else
        {
            mContainer[TabToggleItemList.GetItem(SubPanelType.Channel.ToInt())].Toggle.interactable = true;
        }

        if (!mChr.IsJoinedSchool())
        {
            mContainer[TabToggleItemList.GetItem(8)].Toggle.interactable = false;
            if (mContainer[TabToggleItemList.GetItem(8)].Toggle.isOn)
            {
                mContainer[TabToggleItemList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
                //隐藏子面板
                HideSubPanel(SubPanelType.Eating);
            }
        }
        else
        {
            mContainer[TabToggleItemList.GetItem(8)].Toggle.interactable = true;
        }

        // Every toggle above was changed without notifying, so the first toggle found on gets its
        // listener invoked by hand. That re-runs OpenSubPanel and reloads the new character. If
        // none is on, setting tab 0 normally fires its listener.
        bool HasOn = false;
        for (int i = 0; i < TabToggleItemList.Count; i++)
        {
            if (mContainer[TabToggleItemList.GetItem(i)].Toggle.isOn)
            {
                HasOn = true;
                mContainer[TabToggleItemList.GetItem(i)].Toggle.onValueChanged.Invoke(true);
                break;
            }
        }
        if (!HasOn)
        {
            mContainer[TabToggleItemList.GetItem(0)].Toggle.isOn = true;
        }
    }

    void InitPropertyItem()
    {
        //初始化属性界面
        foreach (CharacterPropertyType t in CharacterModel.Instance.SortedPropertyList)
        {
            //角色属性外层格子
            var property = CharacterModel.Instance.mGameData.ChrPropertyInfoMap[(int)t];
            if (property.HasFlag(ChrPropertyFlags.ShowUI))
            {
                TransformContainer BasicAttrItem = mContainer[PropertyItemList.InstantiateItem()];
                BasicAttrItem.transform.SetParent(PropertyItemTransformList[(int)property.category]);
                UIPropertyItem Item = BasicAttrItem.GetComponent<UIPropertyItem>();
                // Each row gets a fixed-position property detail popup; its ChrID is filled in
                // later by UpdateProperties.
                Item.InitFixedPositionPanel(PanelEnum.PropertyDetail);
                Item.ChrProperty = t;
                Item.Text = BasicAttrItem["Value"].TextMeshProUGUI;
                UIPropertyItemList.Add(Item);
                // The name label gets a full-width colon, and the value text is captured in
                // Item.Text for GetStatText to write into.
                BasicAttrItem["Name"].TextMeshProUGUI.text = CharacterModel.Instance.GetPropertyName(t) + "：";
            }
        }
    }

    public void UpdateProperties()
    {
        foreach (var item in UIPropertyItemList)
        {
            // ChrID is reassigned on every refresh because Show can swap the character without
            // rebuilding the rows.
            item.ChrID = mChr.ID;
            mChr.GetStatText(item.ChrProperty, item.Text);
        }
    }

    /// <summary>
    /// On a tab's first request, loads the prefab, initialises it and parents it under MainRoot
    /// without keeping world position. Then it hides and reshows the target panel even if it was
    /// already visible, forcing Show and UpdateUI to run again, and hides all other panels.
    /// </summary>
    void OpenSubPanel(int type)
    {
        if(!SubPanelMap.ContainsKey(type))
        {
            GameObject subPanelGo = Singleton<ResourcesManager>.Instance.GetInstance(SubPanelNames[type]) as GameObject;
            CharacterUISubPanel subPanel = subPanelGo.GetComponent<CharacterUISubPanel>();
            SubPanelMap[type] = subPanel;
            subPanel.Init(mContainer, ParentPanel);
            subPanelGo.transform.SetParent(mContainer["MainRoot"].transform, false);
        }

        foreach (var kvp in SubPanelMap)
        {
            if (kvp.Key == type)
            {
                if (kvp.Value.IsShow)
                {
                    kvp.Value.Hide();
                }
                kvp.Value.Show(CurUIAccess);
                kvp.Value.UpdateUI(mChr);
            }
            else
            {
                if (kvp.Value.IsShow)
                {
                    kvp.Value.Hide();
                }
            }
        }
    }

    void UpdateModifierInfo()
    {
        // Full rebuild: old badges and map entries are cleared first, so a reopened or switched
        // character never keeps badges from the last one.
        ModifierItemList.Clear();
        mModifierUIMap.Clear();
        // The pooled ID list is rented only for this using block and returned when it ends.
        using (ListPool<int>.Block(out var modifierIDList))
        {
            mChr.GetAllModifierIDList(modifierIDList);
            foreach (var modifierID in modifierIDList)
            {
                Modifier modifier = ModifierModel.Instance.GetModifier(modifierID);
                // Each item is activated only after SetModifierUI has filled it in.
                Transform modifierTran = ModifierItemList.InstantiateItem(-1, false);
                TransformContainer modifierUI = mContainer[modifierTran];
                SetModifierUI(modifierUI, modifier);
                modifierTran.gameObject.SetActive(true);
            }
        }
    }

    void UpdateInjuryInfo()
    {
        
        mInjuryItemList.Clear();
        mInjuryUIMap.Clear();
        // A null injury map means no injuries, and the strip stays empty.
        if (mChr.InjuryMap != null)
        {
            foreach (var injuryPair in mChr.InjuryMap)
            {
                Transform injuryItemTrans = mInjuryItemList.InstantiateItem(-1, false);
                TransformContainer injuryDetailUI = mContainer[injuryItemTrans];
                SetInjuryUI(injuryDetailUI, injuryPair.Value);
                injuryItemTrans.gameObject.SetActive(true);
            }
        }
    }

    void UpdatePoisonInfo()
    {
        PoisonList.Clear();
        mPoisonUIMap.Clear();
        if (mChr.PoisonList != null)
        {
            // IDs are skipped when the poison or its effect record cannot be found, so the strip
            // can hold fewer badges than the character's poison list.
            foreach (var poisonId in mChr.PoisonList)
            {
                Poison poison = PoisonModel.Instance.GetPoison(poisonId);
                if (poison != null)
                {
                    var effectData = PoisonModel.Instance.GetPoisonEffect(poison.EffectID);
                    if (effectData != null)
                    {
                        Transform poisonItemTrans = PoisonList.InstantiateItem(-1, false);
                        TransformContainer poisonDetailUI = mContainer[poisonItemTrans];
                        SetPoisonUI(poisonDetailUI, poison);
                        poisonItemTrans.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// These lookups return null when no badge is recorded for the ID; the Remove handlers then do
    /// nothing.
    /// </summary>
    TransformContainer GetModifierUI(int modifierID)
    {
        TransformContainer modifierUI;
        mModifierUIMap.TryGetValue(modifierID, out modifierUI);
        return modifierUI;
    }

    TransformContainer GetInjuryUI(string injuryID)
    {
        TransformContainer injuryUI;
        mInjuryUIMap.TryGetValue(injuryID, out injuryUI);
        return injuryUI;
    }

    TransformContainer GetPoisonUI(int id)
    {
        TransformContainer poisonUI;
        mPoisonUIMap.TryGetValue(id, out poisonUI);
        return poisonUI;
    }

    void SetModifierUI(TransformContainer modifierUI, Modifier modifier)
    {
        // Registers the badge under the modifier's ID, replacing any earlier entry with the same
        // ID.
        mModifierUIMap[modifier.ID] = modifierUI;
        ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifier.InfoID);
        // With ModID zero or CustomIcon off, the badge is the shared background tinted with the
        // modifier's colour plus its short name. Otherwise it shows the texture untinted with no
        // name, falling back to the empty sprite if the texture is not found.
        if(modifierInfo.ModID == 0ul || !modifierInfo.CustomIcon)
        {
            modifierUI.Image.sprite = m_ModifierBackground;
            modifierUI.Image.color = modifierInfo.GetModifierColor();
            modifierUI["name"].TextMeshProUGUI.text = modifierInfo.GetShortName();
            modifierUI["name"].TextMeshProUGUI.color = modifierInfo.GetModifierTextColor();
            modifierUI["name"].Active = true;
        }
        else
        {
            Sprite iconSprite = Util.GetSprite(modifierInfo.TextureName);
            if (iconSprite == null)
            {
                iconSprite = Util.GetEmptySprite();
            }
            modifierUI.Image.sprite = iconSprite;
            modifierUI.Image.color = Color.white;
            modifierUI["name"].Active = false;
        }
        modifierUI.ToolTip.InitFixedPositionPanel(PanelEnum.ModifierInfo, modifier);
        // A stack count shows only above 1: a stack of 3 shows "3", and a stack of 1 clears the
        // text.
        if (modifier.Stack > 1)
        {
            modifierUI["StackText"].TextMeshProUGUI.SetText("{0}", modifier.Stack);
        }
        else
        {
            modifierUI["StackText"].TextMeshProUGUI.SetText(string.Empty);
        }

        // A click raises BattleModifierClickEvent with a pooled context carrying the modifier ID;
        // the context goes back to the pool right after the trigger.
        modifierUI.SetButtonOnClick(() =>
        {
            Context context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, modifier.ID);
            TriggerModel.Instance.TriggerEvent(CustomFunctionType.BattleModifierClickEvent, context);
            ContextModel.Instance.Recycle(context);
        });
    }

    void SetInjuryUI(TransformContainer injuryUI, InjuryData injuryData)
    {
        mInjuryUIMap[injuryData.ID] = injuryUI;
        InjuryInfo info = InjuryModel.Instance.GetInjuryInfoByID(injuryData.ID);
        // If no info is found for the ID, the name text is set to null instead of throwing.
        injuryUI["name"].TextMeshProUGUI.text = info?.GetShortName();
        injuryUI["name"].Active = true;
        injuryUI.ToolTip.InitFixedPositionPanel(PanelEnum.InjuryDetail, mChr, injuryData);
    }

    void SetPoisonUI(TransformContainer poisonUI, Poison poison)
    {
        mPoisonUIMap[poison.ID] = poisonUI;
        // Poison badges carry only a tooltip; they set no name or icon here.
        poisonUI.ToolTip.InitFixedPositionPanel(PanelEnum.PoisonDetail, poison);
    }

    void AddModifierUI(int chrID, Modifier modifier)
    {
        // Adds a single badge for the shown character without a rebuild; events for other
        // characters are ignored.
        if (mChr.ID == chrID)
        {
            TransformContainer modifierUI = mContainer[ModifierItemList.InstantiateItem(-1, false)];
            SetModifierUI(modifierUI, modifier);
            modifierUI.Active = true;
        }
    }

    void AddInjuryUI(int chrID, InjuryData injuryData)
    {
        if (mChr.ID == chrID)
        {
            TransformContainer injuryUI = mContainer[mInjuryItemList.InstantiateItem(-1, false)];
            SetInjuryUI(injuryUI, injuryData);
            injuryUI.Active = true;
        }
    }

    void AddPoisonUI(int chrID, Poison poison)
    {
        if (mChr.ID == chrID)
        {
            TransformContainer poisonUI = mContainer[PoisonList.InstantiateItem(-1, false)];
            SetPoisonUI(poisonUI, poison);
            poisonUI.Active = true;
        }
    }

    void RemoveModifierUI(int chrID, int modifierID)
    {
        // Removes the badge found through the ID map; an ID with no badge is ignored.
        if (mChr.ID == chrID)
        {
            var modifierUI = GetModifierUI(modifierID);
            if (modifierUI != null)
            {
                ModifierItemList.RemoveItem(modifierUI.transform);
            }
        }
    }

    void RemoveInjuryUI(int chrID, string injuryID)
    {
        if (mChr.ID == chrID)
        {
            var injuryUI = GetInjuryUI(injuryID);
            if (injuryUI != null)
            {
                mInjuryItemList.RemoveItem(injuryUI.transform);
            }
        }
    }

    void RemovePoisonUI(int chrID, int poisonID)
    {
        if (mChr.ID == chrID)
        {
            var poisonUI = GetPoisonUI(poisonID);
            if (poisonUI != null)
            {
                PoisonList.RemoveItem(poisonUI.transform);
            }
        }
    }

    /// <summary>
    /// Cycles forward through the interactable tabs only, wrapping around. For example, with tabs
    /// 0,1,2,4,5 enabled and 5 on, tab 0 is turned on and its listener opens the panel. If no
    /// enabled tab is on, nothing changes.
    /// </summary>
    public void SwitchToNextTab()
    {
        using (ListPool<Toggle>.Block(out var toggleList))
        {
            for (int i = 0; i < TabToggleItemList.Count; i++)
            {
                Toggle Toggle = mContainer[TabToggleItemList.GetItem(i)].Toggle;
                if (Toggle.interactable)
                {
                    toggleList.Add(Toggle);
                }
            }
            for (int i = 0; i < toggleList.Count; i++)
            {
                if (toggleList[i].isOn)
                {
                    if (i == toggleList.Count - 1)
                    {
                        toggleList[0].isOn = true;
                    }
                    else
                    {
                        toggleList[i + 1].isOn = true;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of SwitchToNextTab: from the first enabled tab it wraps to the last enabled one.
    /// </summary>
    public void SwitchToPreviousTab()
    {
        using (ListPool<Toggle>.Block(out var toggleList))
        {
            for (int i = 0; i < TabToggleItemList.Count; i++)
            {
                Toggle Toggle = mContainer[TabToggleItemList.GetItem(i)].Toggle;
                if (Toggle.interactable)
                {
                    toggleList.Add(Toggle);
                }
            }
            for (int i = 0; i < toggleList.Count; i++)
            {
                if (toggleList[i].isOn)
                {
                    if (i > 0)
                    {
                        toggleList[i - 1].isOn = true;
                    }
                    else
                    {
                        toggleList[toggleList.Count - 1].isOn = true;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Asks each visible sub-panel to cancel in turn and stops at the first refusal, returning
    /// false. It returns true when every visible panel agrees or none is visible.
    /// </summary>
    public bool TryCancel()
    {
        bool res = true;
        foreach (var kvp in SubPanelMap)
        {
            if (kvp.Value.IsShow)
            {
                var isCancel = kvp.Value.TryCancel();
                if (!isCancel)
                {
                    res = false;
                    break;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Values mirror the tab indices, so (int)type works directly as a SubPanelMap key and a toggle
    /// index.
    /// </summary>
    public enum SubPanelType
    {
        Basic = 0,    //基本信息面板
        Martial = 1,  //武学信息面板
        Knowledge = 2,//知识信息面板
        Train = 3,    //当前修炼武功页面
        Equip = 4,    //装备面板
        Prop = 5,     //背包相关面板
        Channel = 6,  //经脉面板
        Contract = 7, //社交关系面板
        Eating = 8    //食谱面板
    }
}
