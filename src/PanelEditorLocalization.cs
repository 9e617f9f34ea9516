/*
 * Edits localized texts grouped into classes, where each class owns an ID range set by a start
 * index and a capacity. Show picks the class that holds the requested text, builds the class list,
 * fills the class fields and loads that class's texts into a pooled list that backs a dynamic item
 * list. Hide returns that list to the pool, so Show must run before any handler that reads
 * TextsList. mCurrentClassIndex and CurrentTextID are the selection that every handler reads and
 * writes. Each edit goes straight to LocalizationManager, and the view is then rebuilt from it. An
 * optional callback receives the chosen text ID when OK is pressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorLocalization : PanelBase
{
    /// <summary>
    /// Position in the manager's class config list, not a class ID; several methods index with it
    /// directly, so it must stay within that list's range.
    /// </summary>
    private int mCurrentClassIndex = 0;
    private ItemList mClassItemList;
    private InputField mStartIndexInputField;
    private InputField mCapacityInputField;
    private InputField mClassNameInputField;
    /// <summary>
    /// ID of the selected text, or -1 for none; UpdateLocalizationTexts replaces -1 with the first
    /// text of the current class.
    /// </summary>
    private int CurrentTextID;
    /// <summary>
    /// Key of the last entry in the current class's texts, or StartIndex - 1 when the class has no
    /// texts, so the first added text gets StartIndex.
    /// </summary>
    private int mLastTextID = 0;
    private ItemList mTextItemList;
    private InputField mTextInputField;
    private InputField mIDInputField;
    /// <summary>
    /// Rented from ListPool in Show and recycled in Hide; row i of the text list always shows entry
    /// i of this list.
    /// </summary>
    private List<KeyValuePair<int, string>> TextsList;

    private System.Action<int> mCallback;

    public override void Init(params object[] args)
    {
        mClassItemList = mContainer["ClassItemlist"].ItemList;
        mClassItemList.Init();

        mTextItemList = mContainer["TextItemlist"].ItemList;
        // The text list is dynamic, so rows are created on demand and filled by InitTextItem with
        // their index into TextsList.
        mTextItemList.Init(InitTextItem);

        mStartIndexInputField = mContainer["StartIndexInputField"].InputField;
        // All three class fields share one handler because it reads all three fields together and
        // saves them as one change.
        mStartIndexInputField.onEndEdit.AddListener(OnClassInputEndEdit);
        mCapacityInputField = mContainer["CapacityInputField"].InputField;
        mCapacityInputField.onEndEdit.AddListener(OnClassInputEndEdit);
        mClassNameInputField = mContainer["ClassNameInputField"].InputField;
        mClassNameInputField.onEndEdit.AddListener(OnClassInputEndEdit);
        mIDInputField = mContainer["IDInputField"].InputField;
        mIDInputField.onEndEdit.AddListener(OnIDInputFieldEndEdit);
        mTextInputField = mContainer["TextInputField"].InputField;
        mTextInputField.onEndEdit.AddListener(OnTextInputFieldEndEdit);

        mContainer["AddBtn"].SetButtonOnClick(OnAddBtnClick);
        mContainer["RemoveBtn"].SetButtonOnClick(OnRemoveBtnClick);
        mContainer["AddClassBtn"].SetButtonOnClick(OnAddClassBtnClick);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtnClick);
        mContainer["ReloadBtn"].SetButtonOnClick(OnReloadBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // The list is rented on each Show, and Hide hands it back, so the pair must stay balanced.
        TextsList = ListPool<KeyValuePair<int, string>>.Get();

        CurrentTextID = -1;
        if (args.Length > 0)
        {
            // Optional arguments: args[0] is the text ID to preselect, and args[1] is the callback
            // that OK will invoke.
            CurrentTextID = (int)args[0];
        }

        if (args.Length > 1)
        {
            mCallback = (System.Action<int>)args[1];
        }

        //更新当前所记录的class
        if (CurrentTextID >= 0)
        {
            // Only the first class that contains the text is used; if no class contains it,
            // mCurrentClassIndex keeps the value from the previous showing.
            List<int> classIndexList = Singleton<LocalizationManager>.Instance.GetClassByTextID(CurrentTextID);
            if (classIndexList.Count > 0)
            {
                mCurrentClassIndex = classIndexList[0];
            }
        }
        else
        {
            mCurrentClassIndex = 0;
        }

        UpdateLocalizationClassList();
        UpdateSelectedClassConfig();
        UpdateLocalizationTexts();

        // The OK button only appears when a caller supplied a callback to receive the chosen ID.
        if (mCallback != null)
        {
            mContainer["OKBtn"].Active = true;
        }
        else
        {
            mContainer["OKBtn"].Active = false;
        }
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    { 
        // The row count is set to zero before the backing list is recycled, so no row can be
        // filled from a list that is back in the pool.
        mTextItemList.SetDynamicTotalCount(0);
        ListPool<KeyValuePair<int, string>>.Recycle(TextsList);
        mCallback = null;
        mLastTextID = 0;
    }

    public void UpdateLocalizationClassList(bool notifyToggle = false)
    {
        mClassItemList.Clear();
        List<LocalizationClassConfig> classConfigList = Singleton<LocalizationManager>.Instance.GetClassConfigList();
        for (int i = 0; i < classConfigList.Count; i++)
        {
            // C# shares one for-loop variable across all iterations, so this per-iteration copy is
            // what lets each toggle's lambda remember its own class.
            int classIndex = i;
            Transform itemTran = mClassItemList.InstantiateItem();
            TransformContainer itemContainer = mContainer[itemTran];
            LocalizationClassConfig classConfig = classConfigList[i];
            // The range end is inclusive; for example, start 1000 with capacity 500 shows
            // "1000-1499".
            int endIndex = classConfig.StartIndex + classConfig.Capacity - 1;
            itemContainer["StartIndexText"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}-{1}", classConfig.StartIndex, endIndex.ToString());
            itemContainer["NameText"].Text.text = classConfig.Name;
            itemContainer["ClassToggle"].Toggle.SetIsOnWithoutNotify(false);
            // Choosing a class sets CurrentTextID to -1, so UpdateLocalizationTexts then selects
            // that class's first text.
            itemContainer["ClassToggle"].SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    CurrentTextID = -1;
                    mCurrentClassIndex = classIndex;
                    UpdateSelectedClassConfig();
                    UpdateLocalizationTexts();
                }
            });
        }

        // With notification, turning the toggle on runs the lambda above, which refreshes the
        // class fields and texts; without it, only the toggle state changes and the caller
        // refreshes the rest itself.
        if (notifyToggle)
        {
            mContainer[mClassItemList.GetItem(mCurrentClassIndex)]["ClassToggle"].Toggle.isOn = true;
        }
        else
        {
            mContainer[mClassItemList.GetItem(mCurrentClassIndex)]["ClassToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
    }

    public void UpdateSelectedClassConfig()
    {
        LocalizationClassConfig classConfig =  Singleton<LocalizationManager>.Instance.GetClassConfigByIndex(mCurrentClassIndex);
        mContainer["StartIndexInputField"].InputField.text = classConfig.StartIndex.ToString();
        mContainer["CapacityInputField"].InputField.text = classConfig.Capacity.ToString();
        mContainer["ClassNameInputField"].InputField.text = classConfig.Name;
    }

    public void OnClassInputEndEdit(string content)
    {
        int startIndex = 0;
        // Any of the three fields ends up here; if either number fails to parse, nothing is saved
        // and the fields keep the typed text.
        if (!int.TryParse(mContainer["StartIndexInputField"].InputField.text, out startIndex))
        {
            return;
        }

        int capacity = 0;
        if (!int.TryParse(mContainer["CapacityInputField"].InputField.text, out capacity))
        {
            return;
        }

        string newClassName = mContainer["ClassNameInputField"].InputField.text;
        LocalizationClassConfig newClassConfig = Singleton<LocalizationManager>.Instance.SetClass(mCurrentClassIndex, newClassName, startIndex, capacity);
        if (newClassConfig != null)
        {
            // The index is looked up again by the returned config's ID rather than assumed to be
            // unchanged; a null result falls back to the first class.
            mCurrentClassIndex = Singleton<LocalizationManager>.Instance.GetClassConfigIndexByID(newClassConfig.ID);
        }
        else
        {
            mCurrentClassIndex = 0;
        }
        // Rebuilding with notification re-fires the class toggle, which reloads the fields, resets
        // the selection and reloads the texts.
        UpdateLocalizationClassList(true);
    }

    public void UpdateLocalizationTexts()
    {
        TextsList.Clear();
        List<LocalizationClassConfig> classConfigList = Singleton<LocalizationManager>.Instance.GetClassConfigList();
        LocalizationClassConfig classConfig = classConfigList[mCurrentClassIndex];
        // The manager fills TextsList and returns the list position of CurrentTextID; that
        // position is used below for scrolling.
        int currentTextIndex = Singleton<LocalizationManager>.Instance.GetTextsByClassIndex(mCurrentClassIndex, TextsList, CurrentTextID);
        mLastTextID = classConfig.StartIndex - 1;

        // The row count is updated before any selection work, so the dynamic list's rows match the
        // new contents.
        mTextItemList.SetDynamicTotalCount(TextsList.Count);
        if (TextsList.Count > 0)
        {
            mLastTextID = TextsList[TextsList.Count - 1].Key;
            if (CurrentTextID == -1)
            {
                CurrentTextID = TextsList[0].Key;
            }
            UpdateTextInfo();

            // Scrolling is deferred to a coroutine so it runs after the new row count has been
            // applied this frame.
            StartCoroutine(ScrollTo(currentTextIndex));
        }
        else
        {
            // A class with no texts hides the ID and text fields, so there is nothing to edit.
            mContainer["IDInputField"].Active = false;
            mContainer["TextInputField"].Active = false;
        }
    }

    System.Collections.IEnumerator ScrollTo(int index)
    {
        yield return new WaitForEndOfFrame();

        mTextItemList.LookatByIdx(index);
    }

    private void InitTextItem(Transform itemTransform, int index)
    {
        var container = mContainer[itemTransform];
        KeyValuePair<int, string> textItem = TextsList[index];

        container["ContentText"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", textItem.Key.ToString(), textItem.Value);
        // Rows are reused for different entries, so each fill resets the toggle from the current
        // selection without raising events.
        container.Toggle.SetIsOnWithoutNotify(CurrentTextID == textItem.Key);
        container.SetToggleOnValueChanged((isOn) =>
        {
            // Toggles work like radio buttons: selecting one silently clears the others, and an
            // attempt to switch off the selected row turns it straight back on.
            if (isOn)
            {
                CurrentTextID = textItem.Key;
                SetAllTextToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
                UpdateTextInfo();
            }
            else
            {
                if (textItem.Key == CurrentTextID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
    }

    private void UpdateTextInfo()
    {
        mContainer["TextInputField"].InputField.text = Singleton<LocalizationManager>.Instance.GetText(CurrentTextID);
        mContainer["IDInputField"].InputField.text = CurrentTextID.ToString();
        mContainer["IDInputField"].Active = true;
        mContainer["TextInputField"].Active = true;
    }

    private void SetAllTextToggleOff()
    {
        // This only touches rows that currently exist; rows created later get the right state from
        // InitTextItem.
        for (int i = 0; i < mTextItemList.Count; i++)
        {
            var container = mContainer[mTextItemList.GetItemInList(i)];
            container.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    public void SelectText(int index)
    {
        // GetItem returns null when the index has no row, and in that case nothing is selected.
        Transform itemTran = mTextItemList.GetItem(index);
        if (itemTran != null)
        {
            TransformContainer itemContainer = mContainer[itemTran];
            // Setting isOn directly raises the change event, so any selection listener on that
            // toggle runs.
            itemContainer["TextToggle"].Toggle.isOn = true;
        }
    }

    public void OnAddBtnClick()
    {
        // New texts take the next unused ID after the range's highest one, e.g. texts 1000-1004
        // give 1005; the ID may fall outside the range's capacity, where used IDs are skipped.
        mLastTextID += 1;
        while (Singleton<LocalizationManager>.Instance.ContainsText(mLastTextID.ToString()))
        {
            mLastTextID += 1;
        }
        // The new text is saved empty, then selected and shown by rebuilding the list.
        Singleton<LocalizationManager>.Instance.SetText(mLastTextID, string.Empty);
        CurrentTextID = mLastTextID;
        UpdateLocalizationTexts();
    }

    public void OnRemoveBtnClick()
    {
        if (TextsList.Count > 0)
        {
            // After a removal the selection moves to a neighbour: the previous entry, or the next
            // one when the first was removed, or none if it was the only text. For example, with
            // keys 1000, 1001 and 1002, removing 1000 or 1002 selects 1001.
            Singleton<LocalizationManager>.Instance.RemoveText(CurrentTextID);
            for (int i = 0; i < TextsList.Count; i++)
            {
                if (TextsList[i].Key == CurrentTextID)
                {
                    if (i == 0 && TextsList.Count > 1)
                    {
                        CurrentTextID = TextsList[1].Key;
                    }
                    else if (i > 0)
                    {
                        CurrentTextID = TextsList[i - 1].Key;
                    }
                    else
                    {
                        CurrentTextID = -1;
                    }
                    break;
                }
            }
            UpdateLocalizationTexts();
        }
    }

    public void OnAddClassBtnClick()
    {
        Singleton<LocalizationManager>.Instance.AddClass();
        // mCurrentClassIndex is left unchanged, so the same class stays selected after the list is
        // rebuilt.
        UpdateLocalizationClassList(true);
    }

    public void OnSaveBtnClick()
    {
        Singleton<LocalizationManager>.Instance.Save();
    }

    public void OnReloadBtnClick()
    {
        // The index is reset before reloading so it does not point into a class list whose length
        // may have changed.
        mCurrentClassIndex = 0;
        Singleton<LocalizationManager>.Instance.ReloadText();
        UpdateLocalizationClassList(true);
    }

    public void OnOKBtnClick()
    {
        // The callback is skipped when nothing is selected, but the panel closes either way.
        if (CurrentTextID >= 0)
        {
            mCallback?.Invoke(CurrentTextID);
        }
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        OnOKBtnClick();
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    public void OnIDInputFieldEndEdit(string idText)
    {
        // An emptied field is left as it is; text that is not a number puts the current ID back
        // into the field.
        if (string.IsNullOrEmpty(idText))
            return;

        int newID;
        if (!int.TryParse(idText, out newID))
        {
            mIDInputField.text = CurrentTextID.ToString();
            return;
        }

        if (newID == CurrentTextID)
            return;

        // ModifyTextID reports success; if it fails, the field shows the old ID again and the
        // selection stays.
        var result = Singleton<LocalizationManager>.Instance.ModifyTextID(CurrentTextID, newID);
        if (result)
        {
            CurrentTextID = newID;
            UpdateLocalizationTexts();
        }
        else
        {
            mIDInputField.text = CurrentTextID.ToString();
        }
    }

    public void OnTextInputFieldEndEdit(string content)
    {
        // Only the matching row's label is updated, so the list is not rebuilt and its scroll
        // position stays.
        Singleton<LocalizationManager>.Instance.SetText(CurrentTextID, content);
        for (int i = 0; i < TextsList.Count; i++)
        {
            if (TextsList[i].Key == CurrentTextID)
            {               
                var itemTrs = mTextItemList.GetItem(i);
                if (itemTrs != null)
                {
                    mContainer[itemTrs]["ContentText"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", TextsList[i].Key.ToString(), content);
                }
                break;
            }
        }
    }
}
