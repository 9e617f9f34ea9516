/*
 * Edits one or more regions at once: their name, description, attribute flags and integer
 * properties. Init takes pooled collections and builds one toggle per RegionAttributes value and
 * one input row per RegionProperty value, and UnInit returns those collections to their pools.
 * Show copies the regions in, and ShowContent fills the widgets with the values all regions share,
 * or with "-" and a mixed sprite where they differ. Edits are tracked in dirty flags and two maps.
 * OnConfirm writes only those edits into every region, passes the list to the callback and closes
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelEditorRegion : PanelBase
{
    public TMP_InputField NameInput;
    public TMP_InputField DescInput;
    public ItemList AttributeList;
    public ItemList PropertyList;
    public Sprite MixedStateSprite;
    public Sprite CheckMarkSprite;
    /// <summary>
    /// Set by any change to the name text. Together with m_IsNameCommitted, it lets a cancelled
    /// edit fall back to the state of the last accepted edit.
    /// </summary>
    private bool m_IsNameDirty;
    /// <summary>
    /// The same pair of flags, used for the description field.
    /// </summary>
    private bool m_IsDescDirty;
    /// <summary>
    /// Holds the name's dirty state as of the last edit that ended without a cancel. A cancelled
    /// edit copies it back into m_IsNameDirty.
    /// </summary>
    private bool m_IsNameCommitted;
    private bool m_IsDescCommitted;
    /// <summary>
    /// The regions being edited. OnConfirm changes these same objects and then hands this list to
    /// Callback.
    /// </summary>
    private List<RegionInfo> Regions;
    /// <summary>
    /// Holds the attribute values in enum order, so index i matches AttributeList item i.
    /// ShowContent and OnConfirm rely on this match.
    /// </summary>
    private List<RegionAttributes> AttributeValues;
    /// <summary>
    /// Maps a RegionProperty value to its accepted number. Only properties the user edited appear,
    /// so OnConfirm leaves all other properties alone.
    /// </summary>
    private Dictionary<int, int> PropertyMap;
    /// <summary>
    /// Maps an attribute value to its toggle state, and holds only the toggles the user clicked in
    /// this showing.
    /// </summary>
    private Dictionary<int, bool> AttributeMap;
    private Action<List<RegionInfo>> Callback;
    public override void Init(params object[] args)
    {
        // The pooled collections live from Init to UnInit. Show and Hide only clear or refill
        // them.
        PropertyMap = DictionaryPool<int, int>.Get();
        AttributeMap = DictionaryPool<int, bool>.Get();
        AttributeValues = ListPool<RegionAttributes>.Get();
        Regions = ListPool<RegionInfo>.Get();
        InitAttributeList();
        InitPropertyList();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        NameInput.onValueChanged.AddListener(OnNameInputValueChanged);
        DescInput.onValueChanged.AddListener(OnDescInputValueChanged);
        NameInput.onEndEdit.AddListener(OnNameInputEndEdit);
        DescInput.onEndEdit.AddListener(OnDescInputEndEdit);
    }

    public override void Show(params object[] args)
    {
        // Resetting the flags keeps edits from an earlier showing from being applied.
        m_IsNameDirty = false;
        m_IsDescDirty = false;
        m_IsNameCommitted = false;
        m_IsDescCommitted = false;
        // args[0] is the list of regions and args[1] is the confirm callback. Hide clears Regions,
        // so a showing starts from the list passed here. The list needs at least one region,
        // because ShowContent reads Regions[0].
        Regions.AddRange(args[0] as List<RegionInfo>);
        Callback = args[1] as Action<List<RegionInfo>>;
        // Clearing both maps means an attribute or property counts as changed only after the user
        // touches it in this showing.
        PropertyMap.Clear();
        AttributeMap.Clear();
        ShowContent();
    }

    public override void Refresh(params object[] args)
    {

    }
    public override void Hide()
    {
        Regions.Clear();
        Callback = null;
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(PropertyMap);
        DictionaryPool<int, bool>.Recycle(AttributeMap);
        ListPool<RegionAttributes>.Recycle(AttributeValues);
        ListPool<RegionInfo>.Recycle(Regions);
    }

    private void InitAttributeList()
    {
        AttributeList.Init();
        // Enum.GetValues returns the values in ascending order. That gives AttributeValues the
        // same order as the list items.
        Array values = Enum.GetValues(typeof(RegionAttributes));
        foreach (RegionAttributes att in values)
        {
            int intValue = (int)att;
            TransformContainer container = mContainer[AttributeList.InstantiateItem(-1, true)];
            container["Label"].TextMeshProUGUI.text = att.ToChinese();
            // A click swaps any mixed sprite for the check mark, so a mixed attribute becomes a
            // plain on/off choice. The click also records that choice for OnConfirm. The closure
            // captures this iteration's intValue and container.
            container.SetToggleOnValueChanged((isOn) =>
            {
                Image cross = container.Toggle.graphic as Image;
                cross.sprite = CheckMarkSprite;
                AttributeMap[intValue] = isOn;
            });

            container.ToolTip.Init(PanelEnum.ToolTip, att.GetCustomTooltip());
            AttributeValues.Add(att);
        }
    }

    private void InitPropertyList()
    {
        PropertyList.Init();
        Array values = Enum.GetValues(typeof(RegionProperty));
        foreach (RegionProperty property in values)
        {
            string fieldName = property.FastToString((int)property);
            TransformContainer container = mContainer[PropertyList.InstantiateItem(-1, true)];
            container["Name"].TextMeshProUGUI.text = property.ToChinese();
            container["Name"].ToolTip.Init(PanelEnum.ToolTip, property.GetCustomTooltip());
            container["InputField"].SetTMPInputFieldOnEndEdit((value) =>
            {
                // A cancelled edit stores nothing in PropertyMap.
                if(container["InputField"].TMP_InputField.wasCanceled)
                {
                    GameTempValue.CanCancel = false;
                }
                else
                {
                    // "-" is the placeholder ShowContent shows when the regions differ. Returning
                    // here keeps the property out of PropertyMap, so each region keeps its own
                    // value.
                    if (value == "-")
                        return;
                        (int min, int max) = property.GetRangeInt();
                    if (int.TryParse(value, out int result))
                    {
                        // The bounds are inclusive. Example: with a range of 0 to 10, "10" is
                        // stored as 10, while "15" or "abc" sets the field text to "0" and stores
                        // 0.
                        if (result >= min && result <= max)
                        {
                            PropertyMap[(int)property] = result;
                        }
                        else
                        {
                            container["InputField"].TMP_InputField.text = min.ToString();
                            PropertyMap[(int)property] = min;
                        }
                    }
                    else
                    {
                        container["InputField"].TMP_InputField.text = min.ToString();
                        PropertyMap[(int)property] = min;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Runs on every text change. ShowContent fills the field with SetTextWithoutNotify, so filling
    /// it does not mark it dirty.
    /// </summary>
    private void OnNameInputValueChanged(string content)
    {
        m_IsNameDirty = true;
    }

    private void OnDescInputValueChanged(string content)
    {
        m_IsDescDirty = true;
    }

    /// <summary>
    /// Example: the user types a new name and then cancels the edit. m_IsNameDirty falls back to
    /// m_IsNameCommitted, which is false if no earlier edit was accepted, so OnConfirm leaves the
    /// names alone. An edit that ends normally makes the current dirty state the new fallback
    /// point.
    /// </summary>
    private void OnNameInputEndEdit(string content)
    {
        if (NameInput.wasCanceled)
        {
            m_IsNameDirty = m_IsNameCommitted;
            GameTempValue.CanCancel = false;
        }
        else
        {
            m_IsNameCommitted = m_IsNameDirty;
        }
    }

    /// <summary>
    /// Uses the same commit and fallback rule as OnNameInputEndEdit, applied to the description.
    /// </summary>
    private void OnDescInputEndEdit(string content)
    {
        if (DescInput.wasCanceled)
        {
            m_IsDescDirty = m_IsDescCommitted;
            GameTempValue.CanCancel = false;
        }
        else
        {
            m_IsDescCommitted = m_IsDescDirty;
        }
    }

    /// <summary>
    /// Each comparison starts from Regions[0] and stops at the first region that differs.
    /// </summary>
    private void ShowContent()
    {
        bool hasSameName = true;
        string name = Regions[0].GetName();
        for (int i = 1; i < Regions.Count; i++)
        {
            if (name != Regions[i].GetName())
            {
                hasSameName = false;
                break;
            }
        }
        if (hasSameName)
            NameInput.SetTextWithoutNotify(name);
        else
            NameInput.SetTextWithoutNotify("-");

        bool hasSameDesc = true;
        string desc = Regions[0].GetDesc();
        for (int i = 1; i < Regions.Count; i++)
        {
            if (desc != Regions[i].GetDesc())
            {
                hasSameDesc = false;
                break;
            }
        }
        if (hasSameDesc)
            DescInput.SetTextWithoutNotify(desc);
        else
            DescInput.SetTextWithoutNotify("-");

        // Counts how many regions have each attribute. If all have it, the toggle is on with the
        // check mark. If none have it, the toggle is off. If only some have it, the toggle is on
        // with MixedStateSprite. Example: with 3 regions and 2 of them having the attribute, the
        // toggle shows as mixed.
        for (int i = 0; i < AttributeValues.Count; i++)
        {
            Toggle toggle = mContainer[AttributeList.GetItem(i)].Toggle;
            int hasAttributeCount = 0;
            foreach(RegionInfo region in Regions)
            {
                if (region.CheckAttributes(AttributeValues[i]))
                    hasAttributeCount++;
            }
            Image cross = toggle.graphic as Image;
            if (hasAttributeCount == Regions.Count)
            {
                toggle.SetIsOnWithoutNotify(true);
                cross.sprite = CheckMarkSprite;
            }
            else if (hasAttributeCount == 0)
            {
                toggle.SetIsOnWithoutNotify(false);
                cross.sprite = CheckMarkSprite;
            }
            else
            {
                toggle.SetIsOnWithoutNotify(true);
                cross.sprite = MixedStateSprite;
            }
        }

        Array values = Enum.GetValues(typeof(RegionProperty));
        // Index i of the enum values matches PropertyList item i, because InitPropertyList built
        // the rows in the same order.
        for (int i = 0; i < values.Length; i++)
        {
            int property = (int)values.GetValue(i);
            TransformContainer container = mContainer[PropertyList.GetItem(i)];
            // A region with no PropertyMap, or without this key, counts as 0. So a missing entry
            // and an explicit 0 show as equal.
            int value = 0;
            if (Regions[0].PropertyMap != null)
            {
                Regions[0].PropertyMap.TryGetValue(property, out value);
            }

            // hasSameName is reused here as the all-equal flag for this property.
            hasSameName = true;
            for (int j = 1; j < Regions.Count; j++)
            {
                RegionInfo regionInfo = Regions[j];
                int tempValue = 0;
                if (regionInfo.PropertyMap != null)
                {
                    regionInfo.PropertyMap.TryGetValue(property, out tempValue);
                }

                if (value != tempValue)
                {
                    hasSameName = false;
                    break;
                }
            }
            if (hasSameName)
                container["InputField"].TMP_InputField.SetTextWithoutNotify(value.ToString());
            else
                container["InputField"].TMP_InputField.SetTextWithoutNotify("-");
        }
    }

    public override void OnConfirm()
    {
        foreach (RegionInfo region in Regions)
        {
            LanguageData languageData = region.GetLanguageData();
            // The name is written only when it was edited and is non-empty. The description is
            // written whenever it was edited, even if it is empty.
            if (m_IsNameDirty)
            {
                if (!string.IsNullOrEmpty(NameInput.text))
                    languageData.Map["Name"] = NameInput.text;
            }

            if (m_IsDescDirty)
                languageData.Map["Desc"] = DescInput.text;

            // Only attributes present in AttributeMap change. On sets the flag bit with |=, off
            // clears it with &= ~, and every other bit keeps each region's own value.
            for (int i = 0; i < AttributeValues.Count; i++)
            {
                int att = (int)AttributeValues[i];
                if (AttributeMap.TryGetValue(att, out bool isOn))
                {
                    if (isOn)
                        region.Attributes |= AttributeValues[i];
                    else
                        region.Attributes &= ~AttributeValues[i];
                }
            }

            // Edited properties overwrite entries in each region's map, and the map is created
            // when it is absent. Entries that were not edited are kept.
            if(PropertyMap.Count > 0)
            {
                if (region.PropertyMap == null)
                    region.PropertyMap = new Dictionary<int, int>();
                foreach (var kvp in PropertyMap)
                {
                    region.PropertyMap[kvp.Key] = kvp.Value;
                }
            }
        }

        // The callback receives the same list whose regions were just modified. The panel closes
        // after the callback returns.
        Callback(Regions);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
