/*
 * Edits the intruder waves of an AllianceInfo in place, showing one row per wave and, nested in
 * each row, one row per character in that wave. Show stores the alliance and a callback, then
 * ShowIntruderList builds every row and wires its input fields and buttons straight to the stored
 * wave objects. Every add or delete changes the list or map, then rebuilds the whole view. Closing
 * through OK, cancel or confirm runs the callback and then closes the panel.
 */
using System;
using System.Collections.Generic;
using Custom;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Editor panel for intruder waves: each wave has a contrast value, a prestige bonus and a map from
/// character ID to count and level.
/// </summary>
public class PanelEditorAllianceIntruder : PanelBase
{
    private ItemList mIntruderItemList;
    private AllianceInfo mAllianceInfo;
    /// <summary>
    /// Cleared in Hide but not otherwise read or written here.
    /// </summary>
    private Dictionary<string, string> mDataMap;
    private Action mCallback;

    /// <summary>
    /// Buttons are bound once here, while Show may run many times with different alliances.
    /// </summary>
    public override void Init(params object[] args)
    {
        mDataMap = new Dictionary<string, string>();
        mIntruderItemList = mContainer["IntruderList"].ItemList;
        mIntruderItemList.Init();

        mContainer["AddLevelBtn"].SetButtonOnClick(OnAddLevelBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Expects args[0] to be the AllianceInfo to edit and args[1] the Action to run when the panel
    /// closes.
    /// </summary>
    public override void Show(params object[] args)
    {
        mAllianceInfo = args[0] as AllianceInfo;
        mCallback = args[1] as Action;

        ShowIntruderList();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Clears references so a hidden panel keeps no alliance data.
    /// </summary>
    public override void Hide()
    {
        mDataMap.Clear();
        mCallback = null;
        mAllianceInfo = null;
    }


    /// <summary>
    /// Rebuilds everything from scratch; Clear runs first so rows from the previous build are not
    /// left behind next to the new ones.
    /// </summary>
    private void ShowIntruderList()
    {
        mIntruderItemList.Clear();

        // Assumes IntruderList is not null; new waves are only appended to it.
        for (int i = 0; i < mAllianceInfo.IntruderList.Count; i++)
        {
            // Copied per iteration so each delete button keeps its own index. Indices stay valid
            // because every delete rebuilds the rows: deleting wave 1 of 3 makes the old wave 2
            // become index 1 on the next build.
            var idx = i;
            IntruderInfo type = mAllianceInfo.IntruderList[i];
        
            var transform = mContainer[mIntruderItemList.InstantiateItem()];
            ItemList chrIIntruderList = transform["IntruderDataList"].ItemList;
            chrIIntruderList.Init();
        
            transform["ValueInputField"].InputField.text = type.ContrastValue.ToString();
            transform["ValueInputField"].SetInputFieldOnEndEdit(content =>
            {
                // Text that does not parse is ignored and the old value is kept.
                if (int.TryParse(content, out int value))
                {
                    type.ContrastValue = value;
                }
            });
            
            transform["PrestigeInputField"].InputField.text = type.BonusPrestige.ToString();
            transform["PrestigeInputField"].SetInputFieldOnEndEdit(content =>
            {
                if (int.TryParse(content, out int value))
                {
                    type.BonusPrestige = value;
                }
            });

            // Removes the wave by position, then rebuilds so the remaining rows get their new
            // indices.
            transform["DeleteBtn"].SetButtonOnClick(() =>
            {
                mAllianceInfo.IntruderList.RemoveAt(idx);
                ShowIntruderList();
            });
         
            // Removals happen later inside button callbacks, not during this loop, so the
            // dictionary is not changed while it is being enumerated.
            foreach (var item in type.IntruderDataMap)
            {
                // IntruderData is replaced as a whole instead of edited in place, keeping the
                // other field from the stored entry.
                var chrIntruder = item.Value;
                var chrInfo = CharacterModel.Instance.GetChrInfoByID(item.Key);
                var container = mContainer[chrIIntruderList.InstantiateItem()];
                container["ID"].Text.text = chrInfo.ID;
                container["Name"].Text.text = chrInfo.GetName();
                container["CountInputField"].InputField.text = chrIntruder.Count.ToString();
                container["LevelInputField"].InputField.text = chrIntruder.Level.ToString();
                container["CountInputField"].SetInputFieldOnEndEdit(value =>
                {
                    if (!int.TryParse(value, out int count)) return;
                    var data = type.IntruderDataMap[chrInfo.ID];
                    type.IntruderDataMap[chrInfo.ID] = new IntruderData()
                    {
                        Count = count, Level = data.Level,
                    };
                });
                container["LevelInputField"].SetInputFieldOnEndEdit(value =>
                {
                    if (!int.TryParse(value, out int level)) return;
                    var data = type.IntruderDataMap[chrInfo.ID];
                    type.IntruderDataMap[chrInfo.ID] = new IntruderData()
                    {
                        Level = level, Count = data.Count
                    };
                });
                // Deletes by the dictionary key captured for this row, then rebuilds so the row
                // disappears.
                container["DeleteBtn"].SetButtonOnClick(() =>
                {
                    type.IntruderDataMap.Remove(item.Key);
                    ShowIntruderList();
                });
            }

            transform["AddChrBtn"].SetButtonOnClick(() =>
            {
                // Receives the character IDs picked in the selection panel.
                Action<List<string>> callback = delegate(List<string> chrInfoIDList)
                {
                    foreach (var chrInfoID in chrInfoIDList)
                    {
                        // Adding a character already in the wave resets its entry to a new default
                        // IntruderData.
                        type.IntruderDataMap[chrInfoID] = new IntruderData();
                    }
                    ShowIntruderList();
                };
                // int.MaxValue lets any number of characters be chosen.
                UIManager.Instance.OpenUnique(PanelEnum.SelectCharacterInfo, callback, int.MaxValue);
            });
        }
    }

    /// <summary>
    /// Starts the new wave with an empty map so characters can be added to it straight away.
    /// </summary>
    private void OnAddLevelBtn()
    {
        var info = new IntruderInfo
        {
            IntruderDataMap = new Dictionary<string, IntruderData>()
        };
        mAllianceInfo.IntruderList.Add(info);
        ShowIntruderList();
    }

    /// <summary>
    /// The caller is notified before the panel closes; the edits are already stored in the
    /// alliance's own objects, so nothing is copied back here.
    /// </summary>
    private void OnOKBtn()
    {
        mCallback.Invoke();
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// Cancel behaves like OK: changes are written as they are made, so closing does not undo them.
    /// </summary>
    public override void OnCancel() { OnOKBtn(); }
    public override void OnConfirm() { OnOKBtn(); }
}
