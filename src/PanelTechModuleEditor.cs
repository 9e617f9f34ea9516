/*
 * Edits the technology values and flags held by the TechnologyModel singleton through two
 * searchable row lists. Init wires the buttons and search fields. Show empties both search fields,
 * hides the content panel, then calls UpdateAll, which shows the panel and rebuilds both lists.
 * Each rebuild asks the model to filter by the current search text, clears the list and creates
 * one row per result. The row listeners write straight into the model's item objects and maps, and
 * those edits reach storage only when a save button calls SaveModuleInfos.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelTechModuleEditor : PanelBase
{
    /// <summary>
    /// Keys for looking up UI elements. The row-level keys (ValueName, ValueDefaultInput, FlagName,
    /// FlagDefaultToggle, RemoveBtn) are looked up in each row's TransformContainer, not in the
    /// panel's mContainer, and RemoveBtn is shared by value rows and flag rows.
    /// </summary>
    private static class UIElement
    {
        public const string SaveBtn = "SaveBtn";
        public const string SaveCloseBtn = "SaveCloseBtn";
        public const string CloseBtn = "CloseBtn";
        public const string RevertBtn = "RevertBtn";

        public const string ContentPanel = "ContentPanel";

        public const string ClearValueBtn = "ClearValueBtn";
        public const string ClearFlagBtn = "ClearFlagBtn";

        public const string ValueSearchInput = "ValueSearchInput";
        public const string ValueList = "ValueList";
        public const string ValueName = "ValueName";
        public const string ValueDefaultInput = "ValueDefaultInput";
        public const string NewValueInput = "NewValueInput";
        public const string NewValueBtn = "NewValueBtn";

        public const string FlagSearchInput = "FlagSearchInput";
        public const string FlagList = "FlagList";
        public const string FlagName = "FlagName";
        public const string NewFlagInput = "NewFlagInput";
        public const string NewFlagBtn = "NewFlagBtn";
        public const string RemoveBtn = "RemoveBtn";
        public const string FlagDefaultToggle = "FlagDefaultToggle";
    }

    /// <summary>
    /// Wires every panel-level control; the rows and their handlers are built later, in
    /// UpdateValueList and UpdateFlagList.
    /// </summary>
    public override void Init(params object[] args)
    {
        mContainer[UIElement.SaveBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.SaveModuleInfos();
        });

        mContainer[UIElement.SaveCloseBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.SaveModuleInfos();
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        mContainer[UIElement.CloseBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        // Revert calls UpdateAll, so both lists are rebuilt from whatever the model currently
        // holds.
        mContainer[UIElement.RevertBtn].SetButtonOnClick(() =>
        {
            UpdateAll();
        });

        mContainer[UIElement.ClearValueBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.ClearCurModuleValue();
        });

        mContainer[UIElement.ClearFlagBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.ClearCurModuleFlag();
        });

        // Existing listeners are removed first, so calling Init again replaces the search handler
        // instead of stacking a second copy.
        mContainer[UIElement.ValueSearchInput].InputField.onValueChanged.RemoveAllListeners();
        mContainer[UIElement.ValueSearchInput].InputField.onValueChanged.AddListener((value) =>
        {
            SingletonMonoBehaviour<TechnologyModel>.Instance.SearchValues(value);
            UpdateValueList();
        });

        mContainer[UIElement.FlagSearchInput].InputField.onValueChanged.RemoveAllListeners();
        // UpdateFlagList reads the field's text and runs SearchFlags itself, so the passed value
        // is not needed here.
        mContainer[UIElement.FlagSearchInput].InputField.onValueChanged.AddListener((value) => UpdateFlagList());

        mContainer[UIElement.NewValueBtn].SetButtonOnClick(() =>
        {
            // New names are lowercased invariantly, so "Speed" is added as "speed". Renames made
            // in the rows below are stored as typed.
            string valueName = mContainer[UIElement.NewValueInput].InputField.text.ToLowerInvariant();
            SingletonMonoBehaviour<TechnologyModel>.Instance.AddNewValue(valueName);
            // Clearing the input and rebuilding shows the new entry, provided it matches the
            // current search text.
            mContainer[UIElement.NewValueInput].InputField.text = string.Empty;
            UpdateValueList();
        });

        mContainer[UIElement.NewFlagBtn].SetButtonOnClick(() =>
        {
            string flagName = mContainer[UIElement.NewFlagInput].InputField.text.ToLowerInvariant();
            SingletonMonoBehaviour<TechnologyModel>.Instance.AddNewFlag(flagName);
            mContainer[UIElement.NewFlagInput].InputField.text = string.Empty;
            UpdateFlagList();
        });

        mContainer[UIElement.ValueList].ItemList.Init(null);
        mContainer[UIElement.FlagList].ItemList.Init(null);
    }

    /// <summary>
    /// Empties the model's three result lists, both search fields and both item lists.
    /// </summary>
    public override void UnInit()
    {
        SingletonMonoBehaviour<TechnologyModel>.Instance.mResultFlags.Clear();
        SingletonMonoBehaviour<TechnologyModel>.Instance.mResultValues.Clear();
        SingletonMonoBehaviour<TechnologyModel>.Instance.mResultModules.Clear();
        mContainer[UIElement.ValueSearchInput].InputField.text = string.Empty;
        mContainer[UIElement.FlagSearchInput].InputField.text = string.Empty;
        mContainer[UIElement.ValueList].ItemList.Clear(true);
        mContainer[UIElement.FlagList].ItemList.Clear(true);
    }

    /// <summary>
    /// Setting the search text fires the onValueChanged handlers from Init when the text actually
    /// changes. UpdateAll then rebuilds both lists again.
    /// </summary>
    public override void Show(params object[] args)
    {
        mContainer[UIElement.ValueSearchInput].InputField.text = string.Empty;
        mContainer[UIElement.FlagSearchInput].InputField.text = string.Empty;
        ShowContent(false);
        UpdateAll();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    private void UpdateAll()
    {
        ShowContent(true);
        UpdateValueList();
        UpdateFlagList();
    }

    private void ShowContent(bool isShow)
    {
        mContainer[UIElement.ContentPanel].Active = isShow;
    }

    /// <summary>
    /// Filters by the search field's current text, then replaces every row. Each row's handlers
    /// capture the model's own TechValueItem, so edits change that object directly.
    /// </summary>
    private void UpdateValueList()
    {
        SingletonMonoBehaviour<TechnologyModel>.Instance.SearchValues(mContainer[UIElement.ValueSearchInput].InputField.text);
        List<string> resultValues = SingletonMonoBehaviour<TechnologyModel>.Instance.mResultValues;
        ItemList itemList = mContainer[UIElement.ValueList].ItemList;
        itemList.Clear(true);
        foreach (string valueId in resultValues)
        {
            TechValueItem item = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValueInfo(valueId);
            var container = new TransformContainer(itemList.InstantiateItem(-1, true));
            container[UIElement.ValueName].InputField.onEndEdit.RemoveAllListeners();
            // Unity's onEndEdit does not fire when text is set from code, so filling in the ID
            // here triggers no rename.
            container[UIElement.ValueName].InputField.text = item.ID;
            container[UIElement.ValueName].InputField.onEndEdit.AddListener((value) =>
            {
                // An empty name, or one another value already uses, is ignored, which keeps the
                // item under its old key.
                if (String.IsNullOrEmpty(value) || (value != item.ID && SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.ValueMap.ContainsKey(value)))
                    return;

                // The item is re-keyed by removing the old ID before adding the new one.
                SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.ValueMap.Remove(item.ID);
                item.ID = value;
                SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.ValueMap.Add(item.ID, item);
            });
            container[UIElement.ValueDefaultInput].InputField.onEndEdit.RemoveAllListeners();
            // The float becomes text in the current culture, so 1.5 may show as "1,5" on some
            // locales.
            container[UIElement.ValueDefaultInput].InputField.text = item.defaultValue + string.Empty;
            container[UIElement.ValueDefaultInput].InputField.onEndEdit.AddListener((value) =>
            {
                // float.Parse uses the current culture. Text that is not a number throws
                // FormatException and leaves defaultValue unchanged.
                item.defaultValue = float.Parse(value);
            });
            container[UIElement.RemoveBtn].SetButtonOnClick(() =>
            {
                // item.ID reflects any rename made in this row, so the value is removed under its
                // current key before the list is rebuilt.
                SingletonMonoBehaviour<TechnologyModel>.Instance.RemoveValue(item.ID);
                UpdateValueList();
            });
        }
    }

    /// <summary>
    /// Mirrors UpdateValueList for flags. Here the name field re-keys on onValueChanged, so every
    /// keystroke renames: appending "x" to "speed" moves the map entry to "speedx" at once. A
    /// partial name that collides with another flag is skipped while later keystrokes still apply.
    /// </summary>
    private void UpdateFlagList()
    {
        SingletonMonoBehaviour<TechnologyModel>.Instance.SearchFlags(mContainer[UIElement.FlagSearchInput].InputField.text);
        List<string> resultFlags = SingletonMonoBehaviour<TechnologyModel>.Instance.mResultFlags;
        ItemList itemList = mContainer[UIElement.FlagList].ItemList;
        itemList.Clear(true);
        foreach (string flagId in resultFlags)
        {
            TechFlagItem item = SingletonMonoBehaviour<TechnologyModel>.Instance.GetFlagInfo(flagId);
            var container = new TransformContainer(itemList.InstantiateItem(-1, true));
            // Unity's InputField.text setter fires onValueChanged. Listeners are cleared before
            // the ID is set and the rename handler is added after, so setting up the row renames
            // nothing.
            container[UIElement.FlagName].InputField.onValueChanged.RemoveAllListeners();
            container[UIElement.FlagName].InputField.text = item.ID;
            container[UIElement.FlagName].InputField.onValueChanged.AddListener((value) =>
            {
                if (String.IsNullOrEmpty(value) || (value != item.ID && SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.FlagMap.ContainsKey(value)))
                    return;
                SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.FlagMap.Remove(item.ID);
                item.ID = value;
                SingletonMonoBehaviour<TechnologyModel>.Instance.mGameData.FlagMap.Add(item.ID, item);
            });
            container[UIElement.FlagDefaultToggle].Toggle.onValueChanged.RemoveAllListeners();
            // The isOn setter fires onValueChanged, so the handler is attached only after the
            // stored default is shown.
            container[UIElement.FlagDefaultToggle].Toggle.isOn = item.defaultValue;
            container[UIElement.FlagDefaultToggle].Toggle.onValueChanged.AddListener((value) =>
            {
                item.defaultValue = value;
            });
            container[UIElement.RemoveBtn].SetButtonOnClick(() =>
            {
                // After removal the list is rebuilt from a fresh SearchFlags result, so the
                // removed flag's row disappears.
                SingletonMonoBehaviour<TechnologyModel>.Instance.RemoveFlag(item.ID);
                UpdateFlagList();
            });
        }
    }
}
