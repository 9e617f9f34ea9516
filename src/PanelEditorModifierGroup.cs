/*
 * Lets the user pick, add, rename and delete modifier groups, then passes the chosen group's ID to
 * a callback supplied by the caller. Show receives a mod ID and the callback, and lists the base
 * game's groups before the mod's own groups. A ModID of 0 means base game data is being edited.
 * Row toggles write the shared selection fields (mSelectedID, IsModVariable, mSelectedTransform),
 * and the OK and Delete buttons read them. Hide saves the model for ModID, so adds, renames and
 * deletes are kept however the panel is closed.
 */
using Custom;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelEditorModifierGroup : PanelBase
{
    ItemList mItemList;
    private System.Action<string> mCallback;
    private string mSelectedID;
    /// <summary>
    /// True when the selected row came from the mod's list rather than the base list. Delete uses
    /// it to choose which list to remove from.
    /// </summary>
    private bool IsModVariable;
    /// <summary>
    /// Row of the current selection. Delete removes this row from the list once the model deletion
    /// succeeds.
    /// </summary>
    private Transform mSelectedTransform;

    /// <summary>
    /// 0 means base game data is being edited; any other value is the mod being edited. It decides
    /// which rows can be renamed and where new groups are stored.
    /// </summary>
    private ulong ModID;
    public override void Init(params object[] args)
    {
        mItemList = mContainer["ItemList"].ItemList;
        mItemList.Init();

        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["DeleteBtn"].SetButtonOnClick(OnDeleteBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        mSelectedID = string.Empty;
        IsModVariable = false;
        // args[0] must be a boxed ulong. An unboxing cast of any other boxed type, such as an int,
        // throws an InvalidCastException.
        ModID = (ulong)args[0];
        // An `as` cast, so a wrong argument gives null and OK then closes the panel without
        // calling back.
        mCallback = args[1] as System.Action<string>;
        ShowVariableList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mSelectedTransform = null;
        mCallback = null;
        ModifierModel.Instance.SaveInfo(ModID);
    }

    private void ShowVariableList()
    {
        mItemList.Clear();
        // Switch-off is allowed while the rows are rebuilt, because each editable row is set to
        // off as it is created. It is disallowed again once the first row has been selected.
        mItemList.transform.GetComponent<CustomToggleGroup>().allowSwitchOff = true;

        foreach (ModifierGroup modifierGroup in ModifierModel.Instance.mGameData.ModifierGroups)
        {
            NewItem(modifierGroup.ID, modifierGroup.Name, false);
        }
        // Mod groups are only listed while a mod is being edited. With ModID 0 only the base
        // groups appear.
        if (ModID != 0)
        {
            ModifierModGameData modGameData = ModifierModel.Instance.GetModGameData(ModID);
            if (modGameData?.ModifierGroups != null)
            {
                foreach (ModifierGroup modifierGroup in modGameData.ModifierGroups)
                {
                    NewItem(modifierGroup.ID, modifierGroup.Name, true);
                }
            }
        }
        // Turning the first row on runs its toggle handler, which fills the selection fields. On
        // an empty list mSelectedID stays at the empty value set in Show.
        if (mItemList.Count > 0) mContainer[mItemList.GetItem(0)].CustomToggle.isOn = true;
        mItemList.transform.GetComponent<CustomToggleGroup>().allowSwitchOff = false;
    }
    /// <summary>
    /// Builds one row. isMod picks a red or green tag and, together with ModID, decides whether the
    /// name can be edited. Base rows shown while a mod is being edited are read-only.
    /// </summary>
    private void NewItem(string id, string name, bool isMod)
    {
        Transform itemTrans = mItemList.InstantiateItem(-1);
        TransformContainer itemContainer = mContainer[itemTrans];
        if (!isMod)
        {
            itemContainer["Tag"].Text.text = "<color=#ff0000>系统</color>";
        }
        else
        {
            itemContainer["Tag"].Text.text = "<color=#00ff00>Mod</color>";
        }
        itemContainer["Name"].Text.text = name;
        // The closure captures this row's id, isMod and transform, so turning the row on copies
        // its own values into the shared selection. Turning a row off changes nothing.
        itemContainer.SetCustomToggleOnValueChanged((bool isOn) =>
        {
            if (isOn)
            {
                mSelectedID = id;
                IsModVariable = isMod;
                mSelectedTransform = itemTrans;
            }
        });
        if (isMod || ModID == 0)
        {
            // 点击修改名称
            itemContainer.CustomToggle.onDelayClick.AddListener((go, eventData) =>
            {
                var rectTrans = itemContainer["InputField"].rectTransform;
                // Converts the press position into the InputField's local space. The name editor
                // only opens when the delayed click landed inside that rect; clicks elsewhere only
                // select the row.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTrans, eventData.pressPosition, eventData.enterEventCamera, out Vector2 eventPos);
                if (eventPos.x >= rectTrans.rect.xMin && eventPos.x <= rectTrans.rect.xMax && eventPos.y >= rectTrans.rect.yMin && eventPos.y <= rectTrans.rect.yMax)
                {
                    itemContainer["InputField"].SetActive(true);
                    itemContainer["InputField"].InputField.ActivateInputField();
                    // The editor is seeded from the Name label, and the onValueChanged listener
                    // below mirrors each keystroke back to the label.
                    itemContainer["InputField"].InputField.text = itemContainer["Name"].Text.text;
                }
            });
            itemContainer["InputField"].InputField.onValueChanged.AddListener((value) =>
            {
                itemContainer["Name"].Text.text = value;
            });
            itemContainer["InputField"].InputField.onEndEdit.AddListener((value) =>
            {
                // An empty name is replaced by the default name, in the model and in the label.
                if (value.Length == 0)
                {
                    value = "未命名";
                    itemContainer["Name"].Text.text = value;
                }
                // The new name is written to the group whose ID is currently selected, looked up
                // through the model.
                ModifierModel.Instance.GetModifierGroup(mSelectedID).Name = value;
                itemContainer["InputField"].SetActive(false);
            });

            // 默认不选
            itemContainer.CustomToggle.isOn = false;
        }
        else
        {
            // Read-only row: the delayed-click listeners are removed, so the name editor cannot be
            // opened.
            itemContainer.CustomToggle.onDelayClick.RemoveAllListeners();
        }
    }

    private void OnOKBtn()
    {
        // OK only calls back when a row is selected and a callback exists, but it always closes
        // the panel.
        if (mSelectedID.Length > 0 && mCallback != null)
        {
            mCallback(mSelectedID);
        }
        UIManager.Instance.Close(this);
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
    private void OnAddBtn()
    {
        if (ModID == 0)
        {
            // Base groups get sequential string IDs from the NextID counter. For example, NextID 7
            // yields "7" and leaves the counter at 8.
            string id = ModifierModel.Instance.mGameData.NextID.ToString();
            ModifierModel.Instance.mGameData.NextID++;
            ModifierModel.Instance.mGameData.ModifierGroups.Add(new ModifierGroup()
            {
                ID = id,
                Name = "未命名"
            });
            NewItem(id, "未命名", false);
        }
        else
        {
            // In a mod, the new ID is asked for through the string editor panel. onOk runs later,
            // when the user confirms that panel.
            void onOk(string newID)
            {
                // The entered ID is passed through Util.CheckInfoID with the mod ID. The returned
                // value is what gets checked and stored.
                newID = Util.CheckInfoID(newID, ModID, string.Empty);

                bool isHas = false;
                ModifierModGameData modGameData = ModifierModel.Instance.GetModGameData(ModID);
                // The mod's data and its group list are created on the first add.
                if (modGameData == null)
                {
                    modGameData = ModifierModel.Instance.AddModGameData(ModID);
                }
                if (modGameData.ModifierGroups == null)
                {
                    modGameData.ModifierGroups = new System.Collections.Generic.List<ModifierGroup>();
                }
                // The duplicate check only covers this mod's groups. A match shows a prompt and
                // adds nothing.
                for (int i = 0; i < modGameData.ModifierGroups.Count; i++)
                {
                    ModifierGroup modifierGroup = modGameData.ModifierGroups[i];
                    if (modifierGroup.ID == newID)
                    {
                        isHas = true;
                        break;
                    }
                }
                if (!isHas)
                {
                    modGameData.ModifierGroups.Add(new ModifierGroup
                    {
                        ID = newID,
                        Name = "未命名",
                    });
                    NewItem(newID, "未命名", true);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                    {
                        Content = "ID已存在",
                        YesText = LocalizationManager.Instance.GetText(ConstText.Confirm),
                        Buttons = PromptButton.Yes,
                    });
                }
            }
            UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty, TMP_InputField.LineType.SingleLine, onOk));
        }
        // Selects the last row, which in the base game case is the group just added.
        mContainer[mItemList.GetItem(mItemList.Count - 1)].CustomToggle.isOn = true;
    }
    private void OnDeleteBtn()
    {
        if (mSelectedID.Length > 0)
        {
            bool isDel = false;
            // Base rows can only be deleted while ModID is 0. When a mod is being edited, a
            // selected base row leaves isDel false and nothing is removed.
            if (!IsModVariable)
            {
                if (ModID == 0)
                {
                    for (int i = 0; i < ModifierModel.Instance.mGameData.ModifierGroups.Count; i++)
                    {
                        if (ModifierModel.Instance.mGameData.ModifierGroups[i].ID.Equals(mSelectedID))
                        {
                            isDel = true;
                            ModifierModel.Instance.mGameData.ModifierGroups.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                ModifierModGameData modGameData = ModifierModel.Instance.GetModGameData(ModID);
                if (modGameData?.ModifierGroups != null)
                {
                    for (int i = 0; i < modGameData.ModifierGroups.Count; i++)
                    {
                        ModifierGroup modifierGroup = modGameData.ModifierGroups[i];
                        if (modifierGroup.ID == mSelectedID)
                        {
                            isDel = true;
                            modGameData.ModifierGroups.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            if (isDel)
            {
                // RemoveItem returns the removed row's former index, which decides the next
                // selection.
                int idx = mItemList.RemoveItem(mSelectedTransform);
                // The next selection takes the removed row's index, or the previous row when the
                // last row was removed. For example, deleting index 2 of 3 rows leaves Count 2,
                // which equals idx, so index 1 is selected. Deleting index 0 selects the new index
                // 0.
                if (mItemList.Count == 0)
                {
                    // An emptied list clears the selection, so OK and Delete then do nothing.
                    mSelectedTransform = null;
                    mSelectedID = string.Empty;
                    IsModVariable = false;
                }
                else if (idx != mItemList.Count)
                {
                    mContainer[mItemList.GetItem(idx)].CustomToggle.isOn = true;
                }
                else
                {
                    mContainer[mItemList.GetItem(idx - 1)].CustomToggle.isOn = true;
                }
            }
        }
    }

    public override void OnConfirm()
    {
        OnOKBtn();
    }
}
