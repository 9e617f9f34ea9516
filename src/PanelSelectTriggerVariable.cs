/*
 * Lets the user either pick one trigger variable or manage the variable set, drawing on the base
 * game data when the mod ID is 0 and on one mod's data otherwise. Callers fill the static Args
 * through SetArgs and AddFilterType before the panel opens, and Show and Hide read them. A
 * non-null callback puts the panel in selection mode, where row toggles and OK are enabled. A null
 * callback puts it in edit mode, where add, delete and the type dropdown are enabled instead.
 * Every search, add, delete or ID rename reruns ShowVariableList, and the item list binds rows
 * from its result through InitVariableItem. Edits write to both the source VariableMap and the
 * model-wide VariableInfoMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSelectTriggerVariable : PanelBase
{
    /// <summary>
    /// Configuration for the next showing of the panel, kept in the static Args so it survives
    /// between openings.
    /// </summary>
    public class UIArgs
    {
        public ulong ModID;
        public Action<string> Callback;
        public string TargetID;
        public HashSet<int> FilterTypes;
    }

    private ItemList mItemList;
    private string mSelectedVariableID;
    private Array EnumValues;

    // Data
    private List<TriggerVariableInfo> VariableInfoList;
    public TMP_InputField SearchInput;

    /// <summary>
    /// Show and Hide dereference Args without a null check, so SetArgs or AddFilterType must have
    /// run before the panel is first shown.
    /// </summary>
    static UIArgs Args;
    /// <summary>
    /// Replaces every field of the previous configuration. A null filterTypes leaves the set empty,
    /// and ShowVariableList treats an empty set as accepting every type.
    /// </summary>
    public static void SetArgs(ulong modID, string targetID, Action<string> callback, List<int> filterTypes)
    {
        if (Args == null)
        {
            Args = new UIArgs
            {
                FilterTypes = new(),
            };
        }
        Args.ModID = modID;
        Args.TargetID = targetID;
        Args.Callback = callback;
        Args.FilterTypes.Clear();
        if (filterTypes != null)
        {
            foreach (var type in filterTypes)
            {
                Args.FilterTypes.Add(type);
            }
        }
    }
    /// <summary>
    /// Adds to the current filter set without clearing it, so calling it before SetArgs loses the
    /// type, because SetArgs clears the set.
    /// </summary>
    public static void AddFilterType(int type)
    {
        if (Args == null)
        {
            Args = new UIArgs
            {
                FilterTypes = new(),
            };
        }
        Args.FilterTypes.Add(type);
    }


    /// <summary>
    /// Runs once per panel instance. It wires the row binder and buttons and caches the enum values
    /// used to fill each row's type dropdown.
    /// </summary>
    public override void Init(params object[] args)
    {
        mItemList = mContainer["VariableList"].ItemList;
        mItemList.Init(InitVariableItem);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        EnumValues = Enum.GetValues(typeof(TriggerVariableType));


        // Finishing a search edit re-filters the list and uses the current selection as the scroll
        // target, so the selection is kept when it still matches.
        SearchInput.onEndEdit.AddListener((value) =>
        {
            if (SearchInput.wasCanceled)
            {
                // On Escape
                GameTempValue.CanCancel = false;
            }
            ShowVariableList(mSelectedVariableID);
        });

    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        SearchInput.SetTextWithoutNotify(string.Empty);
        // The list is rented from a pool for this showing and returned in Hide.
        VariableInfoList = ListPool<TriggerVariableInfo>.Get();
        mSelectedVariableID = null;
        // Exactly one of OK and Add is enabled, depending on whether a callback was supplied.
        mContainer["OKBtn"].Button.interactable = Args.Callback != null;
        mContainer["AddBtn"].Button.interactable = Args.Callback == null;
        // TargetID becomes the initial scroll target and, in selection mode, the initial
        // selection.
        ShowVariableList(Args.TargetID);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // SaveInfo runs before the list is emptied and returned to the pool, so edits made while
        // the panel was open are passed on when it closes.
        TriggerModel.Instance.SaveInfo(Args.ModID);
        mItemList.SetDynamicTotalCount(0, false);
        ListPool<TriggerVariableInfo>.Recycle(VariableInfoList);
    }

    /// <summary>
    /// Rebuilds VariableInfoList from the model rather than patching it. If the mod ID is not in
    /// ModGameDataMap, the list stays empty. A variable is kept only if its type is in a non-empty
    /// FilterTypes set and its name contains the search text, ignoring case. For example, the
    /// search "hp" keeps a variable named "MaxHP".
    /// </summary>
    void ShowVariableList(string targetVariableID)
    {
        VariableInfoList.Clear();
        if (Args.ModID != 0)
        {
            if (TriggerModel.Instance.ModGameDataMap.TryGetValue(Args.ModID, out var gameData))
            {
                foreach (var variableInfo in gameData.VariableMap)
                {
                    if (Args.FilterTypes.Count > 0 && !Args.FilterTypes.Contains(variableInfo.Value.Type)) continue;
                    // IndexOf returns -1 when the text is absent, so "<= -1" means no match.
                    if (!string.IsNullOrEmpty(SearchInput.text) && variableInfo.Value.Name.IndexOf(SearchInput.text, StringComparison.OrdinalIgnoreCase) <= -1) continue;

                    VariableInfoList.Add(variableInfo.Value);
                }
            }
        }
        else
        {
            foreach (var variableInfo in TriggerModel.Instance.mGameData.VariableMap)
            {
                if (Args.FilterTypes.Count > 0 && !Args.FilterTypes.Contains(variableInfo.Value.Type)) continue;
                if (!string.IsNullOrEmpty(SearchInput.text) && variableInfo.Value.Name.IndexOf(SearchInput.text, StringComparison.OrdinalIgnoreCase) <= -1) continue;

                VariableInfoList.Add(variableInfo.Value);
            }
        }

        // Only the count is set here. Rows are filled lazily by InitVariableItem as the item list
        // needs them.
        mItemList.SetDynamicTotalCount(VariableInfoList.Count, false);

        if (VariableInfoList.Count > 0)
        {
            // An empty target falls back to the first filtered entry.
            if (string.IsNullOrEmpty(targetVariableID))
            {
                targetVariableID = VariableInfoList[0].ID;
            }

            // In edit mode mSelectedVariableID is left null, so every row toggle shows as off.
            if (Args.Callback != null)
            {
                mSelectedVariableID = targetVariableID;
            }

            // If the target was filtered out, targetIndex stays 0 and the list scrolls to the top.
            int targetIndex = 0;
            for (int i = 0; i < VariableInfoList.Count; i++)
            {
                if (targetVariableID == VariableInfoList[i].ID)
                {
                    targetIndex = i;
                    break;
                }
            }

            StartCoroutine(ScrollTo(targetIndex));
        }
    }

    /// <summary>
    /// Waits until the end of the frame so the scroll happens after the count change made this
    /// frame.
    /// </summary>
    IEnumerator ScrollTo(int index)
    {
        yield return new WaitForEndOfFrame();
        mItemList.LookatByIdx(index);
    }

    /// <summary>
    /// Unchecks every instantiated row without firing their handlers. The toggle handler uses it to
    /// keep a single row checked.
    /// </summary>
    void SetAllShopToggleOff()
    {
        for (int i = 0; i < mItemList.Count; i++)
        {
            Transform itemTrans = mItemList.GetItemInList(i);
            TransformContainer con = mContainer[itemTrans];
            con.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// Row binder called by the item list with a row transform and a data index. Rows are reused,
    /// so every handler and value set here must overwrite what the previous index left behind.
    /// </summary>
    void InitVariableItem(Transform itemTransform, int index)
    {
        if (!isOpen)
        {
            return;
        }
        var variableInfo = VariableInfoList[index];

        var container = mContainer[itemTransform];

        container["NameBtn"]["Text"].TextMeshProUGUI.text = variableInfo.Name;
        container["IDBtn"]["Text"].TextMeshProUGUI.text = variableInfo.ID;

        // Turning a toggle on selects its variable and unchecks the rest. Turning off the selected
        // row re-checks it, so a click can never leave nothing selected.
        container.SetToggleOnValueChanged((isOn) =>
        {
            if (isOn)
            {
                mSelectedVariableID = variableInfo.ID;
                SetAllShopToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                if (mSelectedVariableID == variableInfo.ID)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
        // The toggle state comes from mSelectedVariableID, not from whatever the reused row showed
        // before.
        container.Toggle.SetIsOnWithoutNotify(mSelectedVariableID == variableInfo.ID);
        container.Toggle.interactable = Args.Callback != null;


        // Old listeners are removed first. Otherwise a reused row's earlier listener would write
        // to another variable's Type.
        var dropdown = container["Dropdown"].Dropdown;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.interactable = Args.Callback == null;
        // Options are added only once per dropdown, in Enum.GetValues order. The chosen index is
        // then stored directly as Type, so index and enum value line up only while the enum values
        // run 0, 1, 2 and so on.
        if (dropdown.options.Count == 0)
        {
            foreach (TriggerVariableType type in EnumValues)
            {
                dropdown.options.Add(new Dropdown.OptionData(type.ToChinese()));
            }
            dropdown.RefreshShownValue();
        }
        dropdown.SetValueWithoutNotify((int)variableInfo.Type);
        dropdown.onValueChanged.AddListener((value) =>
        {
            variableInfo.Type = value;
        });

        if (Args.Callback != null)
        {
            container["DeleteBtn"].Button.interactable = false;
        }
        else
        {
            container["DeleteBtn"].Button.interactable = true;
            container["DeleteBtn"].SetButtonOnClick(() =>
            {
                // On confirmation, removes the variable from its source map and from
                // VariableInfoMap, then rebuilds the list.
                Action<bool> callback = (confirm) =>
                {
                    if (confirm)
                    {
                        if (Args.ModID != 0)
                        {
                            if (TriggerModel.Instance.ModGameDataMap.TryGetValue(Args.ModID, out var modGameData))
                            {
                                modGameData.VariableMap.Remove(variableInfo.ID);
                            }
                        }
                        else
                        {
                            TriggerModel.Instance.mGameData?.VariableMap?.Remove(variableInfo.ID);
                        }
                        TriggerModel.Instance.VariableInfoMap.Remove(variableInfo.ID);

                        VariableInfoList.RemoveAt(index);
                        // If the deleted row was checked, focus moves to the entry before it.
                        // Deleting index 3 targets index 2, and deleting index 0 targets the new
                        // index 0.
                        if (container.Toggle.isOn && VariableInfoList.Count > 0)
                        {
                            int targetIndex = Mathf.Clamp(index - 1, 0, VariableInfoList.Count - 1);
                            ShowVariableList(VariableInfoList[targetIndex].ID);
                        }
                        else
                        {
                            ShowVariableList(mSelectedVariableID);
                        }
                    }
                };

                string content = Singleton<LocalizationManager>.Instance.Format("是否确定要删除 {0}？", variableInfo.Name);
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Content = content,
                    Callback = callback,
                    Buttons = 0 | PromptButton.Yes | PromptButton.No,
                });
            });
        }

        // An empty name is ignored. The row text is updated in place without a rebuild, so search
        // filtering does not see the new name until the next rebuild.
        container["NameBtn"].SetButtonOnClick(() =>
        {
            // 点击名字
            Action<string> nameCallback = nameString =>
            {
                if (nameString.Length > 0)
                {
                    variableInfo.Name = nameString;
                    container["NameBtn"]["Text"].TextMeshProUGUI.text = nameString;
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs("名字", variableInfo.Name, TMP_InputField.LineType.SingleLine, nameCallback)
                );
        });
        container["IDBtn"].SetButtonOnClick(() =>
        {
            // 点击ID
            Action<string> callback = value =>
            {
                // 空的或相同的直接放弃
                if (value.Length == 0 || string.Equals(value, variableInfo.ID)) return;

                // The result of CheckInfoID, not the raw input, is what gets checked for clashes
                // and stored.
                string finalID = Custom.Util.CheckInfoID(value, Args.ModID);

                // The old key is removed from each map before the new key is added. The info's ID
                // field is changed last, so the Remove calls still use the old ID.
                if (TriggerModel.Instance.GetVariableInfo(finalID) == null)
                {
                    // 不存在的话，则更新数据
                    TriggerModel.Instance.VariableInfoMap.Remove(variableInfo.ID);
                    TriggerModel.Instance.VariableInfoMap[finalID] = variableInfo;

                    if (Args.ModID != 0)
                    {
                        // If the mod entry is missing, only VariableInfoMap and the info's own ID
                        // change.
                        if (TriggerModel.Instance.ModGameDataMap.TryGetValue(Args.ModID, out var modGameData))
                        {
                            modGameData.VariableMap.Remove(variableInfo.ID);
                            modGameData.VariableMap[finalID] = variableInfo;
                        }
                        variableInfo.ID = finalID;
                    }
                    else
                    {
                        TriggerModel.Instance.mGameData.VariableMap.Remove(variableInfo.ID);
                        TriggerModel.Instance.mGameData.VariableMap[finalID] = variableInfo;
                        variableInfo.ID = finalID;
                    }

                    ShowVariableList(finalID);
                }
                else
                {
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                        new PromptData { Content = "已存在相同ID的变量", Buttons = PromptButton.Yes, YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm) });
                }
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditorString,
                new EditorStringArgs("ID", variableInfo.ID, TMP_InputField.LineType.SingleLine, callback));
        });
    }

    /// <summary>
    /// Asks for an ID and creates a variable with a default name under the checked ID. It adds the
    /// variable to the source map (if the mod exists) and to VariableInfoMap, then rebuilds the
    /// list scrolled to it. An empty ID or a clash adds nothing.
    /// </summary>
    void OnAddBtn()
    {
        Action<string> IDCallback = (newID) =>
        {
            if (newID.Length == 0) return;

            newID = Custom.Util.CheckInfoID(newID, Args.ModID);

            if (TriggerModel.Instance.GetVariableInfo(newID) == null)
            {
                var variableInfo = new TriggerVariableInfo
                {
                    ID = newID,
                    Name = "新变量",
                };
                if (Args.ModID == 0)
                {
                    TriggerModel.Instance.mGameData.VariableMap[newID] = variableInfo;
                }
                else
                {
                    if (TriggerModel.Instance.ModGameDataMap.TryGetValue(Args.ModID, out var modGameData))
                    {
                        modGameData.VariableMap[newID] = variableInfo;
                    }
                }
                TriggerModel.Instance.VariableInfoMap[newID] = variableInfo;
                ShowVariableList(newID);
            }
            else
            {
                UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                    new PromptData { Content = "ID已存在", YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm), Buttons = PromptButton.Yes });
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs("ID", string.Empty,
            TMP_InputField.LineType.SingleLine, IDCallback));
    }

    /// <summary>
    /// Acts only in selection mode with a selection. Otherwise the panel stays open.
    /// </summary>
    public override void OnConfirm()
    {
        if (!string.IsNullOrEmpty(mSelectedVariableID) && Args.Callback != null)
        {
            Args.Callback(mSelectedVariableID);
            UIManager.Instance.Close(this);
        }
    }
}
