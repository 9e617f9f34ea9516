/*
 * Editor panel for injury records held by InjuryModel: a list shows every injury, and choosing a
 * row loads that record into the ID, name, description, property and factor fields. Init builds
 * the property and factor rows once and binds their end-edit handlers, which write straight into
 * mCurInjuryInfo. Show and UpdateInjuryList rebuild the injury rows, and each row's toggle sets
 * mInjuryID and calls UpdateCurInjuryInfo to refill the fields. Renames, name and description
 * edits and additions go through InjuryModel and then redraw the affected row and the detail
 * fields. The save buttons hand the current record, or all of them, back to the model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelEditorInjury : PanelBase
{
    private class UIElement
    {
        public const string InjuryItemList = "InjuryItemList";
        public const string PropertyItemList = "PropertyItemList";
        public const string InjuryIDInputField = "InjuryIDInputField";
        public const string InjuryNameInputField = "InjuryNameInputField";
        public const string InjuryNameBtn = "InjuryNameBtn";
        public const string InjuryDescInputField = "InjuryDescInputField";
        public const string InjuryDescBtn = "InjuryDescBtn";
        public const string MedicineMaterialList = "MedicineMaterialList";
        public const string AddMedicineMaterialBtn = "AddMedicineMaterialBtn";
        public const string AddBtn = "AddBtn";
        public const string OKBtn = "OKBtn";
        public const string SaveBtn = "SaveBtn";
        public const string SaveAllBtn = "SaveAllBtn";
        public const string RevertBtn = "RevertBtn";
        public const string CloseBtn = "CloseBtn";
    }

    private string mInjuryID;

    private ItemList mInjuryItemList;
    /// <summary>
    /// Maps each injury ID to its row, so one row can be redrawn or re-keyed after a rename without
    /// rebuilding the whole list.
    /// </summary>
    private Dictionary<string, TransformContainer> mInjuryUIMap = new Dictionary<string, TransformContainer>();

    /// <summary>
    /// The record the detail fields show and the edit handlers write into; it is null until a row
    /// is selected, and again after Hide.
    /// </summary>
    private InjuryInfo mCurInjuryInfo;

    private ItemList mPropertyItemList;
    private ItemList FactorList;

    public override void Init(params object[] args)
    {
        mInjuryItemList = mContainer[UIElement.InjuryItemList].ItemList;
        mInjuryItemList.Init();
        mPropertyItemList = mContainer[UIElement.PropertyItemList].ItemList;
        mPropertyItemList.Init();

        FactorList = mContainer["FactorList"].ItemList;
        FactorList.Init();

        mContainer[UIElement.InjuryIDInputField].SetInputFieldOnEndEdit(OnInjuryIDInputFieldEndEdit);
        mContainer[UIElement.InjuryNameBtn].SetButtonOnClick(OnInjuryNameBtnClick);
        mContainer[UIElement.InjuryDescBtn].SetButtonOnClick(OnInjuryDescBtnClick);
        mContainer[UIElement.AddBtn].SetButtonOnClick(OnAddBtnClick);
        mContainer[UIElement.OKBtn].SetButtonOnClick(OnOKBtnClick);
        mContainer[UIElement.SaveBtn].SetButtonOnClick(OnSaveBtnClick);
        mContainer[UIElement.SaveAllBtn].SetButtonOnClick(OnSaveAllBtnClick);
        mContainer[UIElement.CloseBtn].SetButtonOnClick(OnCloseBtnClick);

        // Builds one property row per enum value from RecoverFactor up to Count, in enum order;
        // UpdateCurInjuryInfo later reads these rows back by index starting at 0, so row order
        // must match the enum values.
        for (InjuryInfoProperty prop = InjuryInfoProperty.RecoverFactor; prop < InjuryInfoProperty.Count; ++prop)
        {
            // Copied on each pass because the for-loop variable is shared by every lambda; without
            // the copy, each handler would see the value Count that the loop ends on.
            InjuryInfoProperty curProp = prop;
            var item = mPropertyItemList.InstantiateItem();
            var itemContainer = mContainer[item];
            itemContainer["NameText"].Text.text = curProp.ToChinese();
            itemContainer["ValueInputField"].SetInputFieldOnEndEdit((content) =>
            {
                // Text that int.Parse cannot read throws here, before SetProperty runs, so the
                // stored value stays as it was.
                int curValue = int.Parse(content);
                mCurInjuryInfo.SetProperty(curProp, curValue);
            });
        }


        for (InjuryFactor prop = InjuryFactor.HPFactor; prop < InjuryFactor.Count; ++prop)
        {
            // Declared inside the loop, so each handler writes its own FactorMap key.
            int index = prop.ToInt();
            var item = FactorList.InstantiateItem();
            var itemContainer = mContainer[item];

            // Display names come from InjuryFactorInfoList at the factor's int index, so that list
            // needs an entry for every factor below Count.
            InjuryFactorInfo inforInfo = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.InjuryFactorInfoList[prop.ToInt()];
            itemContainer["NameText"].Text.text = LocalizationManager.Instance.GetText(inforInfo.NameID);
            itemContainer["ValueInputField"].SetInputFieldOnEndEdit((content) =>
            {
                float curValue = float.Parse(content);
                mCurInjuryInfo.FactorMap[index] = curValue;
            });
        }
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        // An optional first argument names the injury; an argument that is not a string gives
        // null.
        if (args.Length > 0)
        {
            mInjuryID = args[0] as string;
        }

        UpdateInjuryList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mCurInjuryInfo = null;
        mInjuryID = null;
    }

    #region 界面更新

    public void UpdateInjuryList()
    {
        // Both the map and the rows are dropped, so no container from an earlier build is reused.
        mInjuryUIMap.Clear();
        mInjuryItemList.Clear(true);
        var infoMap = InjuryModel.Instance.InjuryInfoMap;

        foreach (var kv in infoMap)
        {
            string injuryID = kv.Key;
            // Rows start inactive; UpdateInjuryItem activates each one after filling its texts and
            // binding its toggle.
            var item = mInjuryItemList.InstantiateItem(active: false);
            var itemContainer = mContainer[item];

            mInjuryUIMap[injuryID] = itemContainer;
            UpdateInjuryItem(injuryID);
        }

        if (mInjuryItemList.Count > 0)
        {
            // Turning the first row on fires its toggle listener, which replaces mInjuryID with
            // that row's ID and loads it. Whenever the list has rows, an ID passed to Show is
            // overwritten.
            mContainer[mInjuryItemList.GetItem(0)]["Toggle"].Toggle.isOn = true;
        }
    }

    public void UpdateInjuryItem(string injuryID)
    {
        TransformContainer itemContainer;
        if (mInjuryUIMap.TryGetValue(injuryID, out itemContainer))
        {
            var injuryInfo = InjuryModel.Instance.GetInjuryInfoByID(injuryID);
            itemContainer["IDText"].Text.text = injuryInfo.ID;
            itemContainer["NameText"].Text.text = injuryInfo.GetName();

            // Old listeners are removed first, so redrawing a row after a rename or name edit does
            // not stack handlers. isOn is reset before the new listener is bound, so the reset
            // does not trigger a reload.
            itemContainer["Toggle"].Toggle.onValueChanged.RemoveAllListeners();
            itemContainer["Toggle"].Toggle.isOn = false;
            // The listener ignores isOn, so it reloads the record both when the row turns on and
            // when it turns off.
            itemContainer["Toggle"].SetToggleOnValueChanged((isOn) =>
            {
                mInjuryID = injuryInfo.ID;
                UpdateCurInjuryInfo();
            });

            itemContainer.Active = true;
        }
    }

    public void UpdateCurInjuryInfo()
    {
        // mInjuryID must name an existing record, because the lines below use the result without a
        // null check.
        mCurInjuryInfo = InjuryModel.Instance.GetInjuryInfoByID(mInjuryID);
        mContainer[UIElement.InjuryIDInputField].InputField.text = mCurInjuryInfo.ID.ToString();
        mContainer[UIElement.InjuryNameInputField].InputField.text = mCurInjuryInfo.GetName();
        mContainer[UIElement.InjuryDescInputField].InputField.text = mCurInjuryInfo.GetDesc();

        for (int propIndex = 0; propIndex < InjuryInfoProperty.Count.ToInt(); ++propIndex)
        {
            var propContainer = mContainer[mPropertyItemList.GetItem(propIndex)];
            propContainer["ValueInputField"].InputField.text = mCurInjuryInfo.GetProperty((InjuryInfoProperty)propIndex).ToString();
        }

        for (int factorIndex = 0; factorIndex < InjuryFactor.Count.ToInt(); ++factorIndex)
        {
            var factorContainer = mContainer[FactorList.GetItem(factorIndex)];

            float value;
            // A factor missing from FactorMap leaves value at 0; for example, an empty map shows 0
            // in every factor field.
            mCurInjuryInfo.FactorMap.TryGetValue(factorIndex, out value);

            factorContainer["ValueInputField"].InputField.text = value.ToString();
        }
    }

    #endregion

    #region 增删改查

    private void OnInjuryIDInputFieldEndEdit(string newInjuryID)
    {
        // Read before the rename so the row can still be found under its old key afterwards.
        string oldInjuryID = mCurInjuryInfo != null ? mCurInjuryInfo.ID : null;
        // Empty input, no loaded record, or an unchanged ID does nothing.
        if (!string.IsNullOrEmpty(newInjuryID) && mCurInjuryInfo != null && mCurInjuryInfo.ID != newInjuryID)
        {
            bool result = InjuryModel.Instance.SetInjuryID(mCurInjuryInfo.ID, newInjuryID);
            if (result)
            {
                TransformContainer itemContainer;
                // On success the row keeps its container under the new key, and UpdateInjuryItem
                // rebinds its toggle to the renamed record.
                if (mInjuryUIMap.TryGetValue(oldInjuryID, out itemContainer))
                {
                    mInjuryUIMap.Remove(oldInjuryID);
                    mInjuryUIMap[newInjuryID] = itemContainer;

                    mInjuryID = newInjuryID;
                    UpdateInjuryItem(newInjuryID);
                }
            }
            else
            {
                // A refused rename reloads the fields, which puts the old ID back into the input
                // field.
                UpdateCurInjuryInfo();
            }
        }
    }

    private void OnInjuryNameBtnClick()
    {
        var action = new System.Action<string>((value) =>
        {
            mCurInjuryInfo.GetLanguageData().SetText("Name", value);

            // The name shows in the list row as well as in the detail fields, so both are redrawn;
            // the description below only refreshes the detail fields.
            UpdateInjuryItem(mCurInjuryInfo.ID);
            UpdateCurInjuryInfo();
        });

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurInjuryInfo.GetName(), action, TMPro.TMP_InputField.LineType.MultiLineSubmit));
    }

    private void OnInjuryDescBtnClick()
    {
        var action = new System.Action<string>((value) =>
        {
            mCurInjuryInfo.GetLanguageData().SetText("Desc", value);
            UpdateCurInjuryInfo();
        });

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurInjuryInfo.GetDesc(), action, TMPro.TMP_InputField.LineType.MultiLineSubmit));
    }

    private void OnAddBtnClick()
    {
        var action = new System.Action<string>((newID) =>
        {
            var injuryInfo = InjuryModel.Instance.AddInjuryInfo(newID);
            // A null result leaves the panel unchanged.
            if (injuryInfo != null)
            {
                mInjuryID = injuryInfo.ID;
                UpdateInjuryList();
                // Set again because UpdateInjuryList selects the first row, whose listener
                // overwrites mInjuryID; this brings the new record back before its fields are
                // loaded.
                mInjuryID = injuryInfo.ID;
                UpdateCurInjuryInfo();
            }
        });

        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMPro.TMP_InputField.LineType.MultiLineSubmit, action));
    }

    #endregion

    private void OnOKBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    private void OnSaveBtnClick()
    {
        // Saves only the loaded record, so a row must be selected first.
        InjuryModel.Instance.SaveInjury(mCurInjuryInfo.ID);
    }

    private void OnSaveAllBtnClick()
    {
        InjuryModel.Instance.SaveAllInjuries();
    }

    private void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }
}
