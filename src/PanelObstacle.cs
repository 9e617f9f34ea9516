/*
 * Shows one map obstacle by entity ID: its name, description, backpack items, clearing progress
 * and the characters listed on it, and lets the player toggle whether it should be cleared. Init
 * wires the buttons and sets the slider range once. Show takes the entity ID and an optional
 * callback, rents a pooled status-label map, subscribes to game events and draws everything.
 * Refresh redraws for new arguments without resubscribing. Hide must pair with Show, because it
 * removes the same listeners and returns the map to its pool, and every event handler ignores
 * entity IDs other than the one shown.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelObstacle : PanelBase
{
    private string mEntityID;
    private ObstacleData mObstacleData;
    private ItemList mBackpackItemList;
    private ItemList mChrItemList;
    private Slider mProgressSlider;

    /// <summary>
    /// Maps a character ID to that character's status label in the list, so a dispatch event can
    /// update one label without rebuilding the list; it is rented in Show and recycled in Hide.
    /// </summary>
    private Dictionary<int, TextMeshProUGUI> mChrStatusTextMap;

    /// <summary>
    /// Optional action taken from the second Show or Refresh argument, invoked after either the
    /// clear or the cancel button is clicked.
    /// </summary>
    System.Action Callback;

    public override void Init(params object[] args)
    {
        mBackpackItemList = mContainer["BackpackItemList"].ItemList;
        mBackpackItemList.Init();
        mChrItemList = mContainer["ChrList"].ItemList;
        mChrItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        mContainer["ClearBtn"].SetButtonOnClick(OnClearBtnClick);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancelBtnClick);
        mProgressSlider = mContainer["ProgressSlider"].Slider;
        // The slider range is read from game data once at Init, so every later ClearProgress value
        // is shown against this fixed total.
        mProgressSlider.maxValue = ObstacleModel.Instance.mGameData.ClearTotalProgress;
    }

    public override void Show(params object[] args)
    {
        mChrStatusTextMap = DictionaryPool<int, TextMeshProUGUI>.Get();
        // args[0] must be the entity ID; a second argument is taken as the callback, and any other
        // count resets it to null so a callback from an earlier Show never fires.
        mEntityID = args[0] as string;
        if (args.Length == 2)
        {
            Callback = args[1] as System.Action;
        }
        else
        {
            Callback = null;
        }
        mObstacleData = ObstacleModel.Instance.GetObstacleData(mEntityID);
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener<string>("Obstacle.UpdateObstacle", UpdateInfo);
        EventDispatcher.AddListener<string>("Obstacle.UpdateChrList", UpdateChrList);
        EventDispatcher.AddListener<string>("Obstacle.FinishClear", OnFinishClear);
        EventDispatcher.AddListener<int, int>("UpdateChrDispatch", UpdateChrStatus);
        // Moving the player closes the panel the same way the close button does.
        EventDispatcher.AddListener("OnPlayerMove", OnCloseBtn);

        // Drawing runs after subscribing, and both update methods are called with the current ID
        // so their entity check passes.
        ShowInfo();
        UpdateInfo(mEntityID);
        UpdateChrList(mEntityID);
    }

    public override void Refresh(params object[] args)
    {
        // Reuses the listeners and status map set up in Show, so Refresh must only run on a panel
        // that is already shown.
        mEntityID = args[0] as string;
        if (args.Length == 2)
        {
            Callback = args[1] as System.Action;
        }
        else
        {
            Callback = null;
        }
        mObstacleData = ObstacleModel.Instance.GetObstacleData(mEntityID);

        ShowInfo();
        UpdateInfo(mEntityID);
        UpdateChrList(mEntityID);
    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener("GameUpdate", GameUpdate);
        EventDispatcher.RemoveListener<string>("Obstacle.UpdateObstacle", UpdateInfo);
        EventDispatcher.RemoveListener<string>("Obstacle.UpdateChrList", UpdateChrList);
        EventDispatcher.RemoveListener<string>("Obstacle.FinishClear", OnFinishClear);
        EventDispatcher.RemoveListener<int, int>("UpdateChrDispatch", UpdateChrStatus);
        EventDispatcher.RemoveListener("OnPlayerMove", OnCloseBtn);

        // Recycled after the listeners are removed, so no dispatch event reaches the map once it
        // is back in the pool.
        DictionaryPool<int, TextMeshProUGUI>.Recycle(mChrStatusTextMap);
    }

    public override void UnInit()
    {
    }

    private void GameUpdate()
    {
        // Polled on every game update, and it assigns only on change; for example, with the slider
        // at 3 and progress at 3 nothing is written.
        if (mProgressSlider.value != mObstacleData.ClearProgress)
        {
            mProgressSlider.value = mObstacleData.ClearProgress;
        }
    }

    private void UpdateChrStatus(int buildingID, int chrID)
    {
        // Only characters in the currently drawn list have an entry, so dispatch changes for
        // anyone else are ignored.
        if (mChrStatusTextMap.TryGetValue(chrID, out TextMeshProUGUI status))
        {
            status.text = CharacterModel.Instance.GetDispatchingNameByChrID(chrID);
        }
    }

    private void OnClearBtnClick()
    {
        ObstacleModel.Instance.SetClear(mEntityID, true);
        // Syncs the slider at once instead of waiting for the next GameUpdate.
        mProgressSlider.value = mObstacleData.ClearProgress;

        Callback?.Invoke();
    }

    private void OnCancelBtnClick()
    {
        ObstacleModel.Instance.SetClear(mEntityID, false);

        Callback?.Invoke();
    }

    private void ShowInfo()
    {
        MapEntityData rMapEntityData = MapEntityModel.Instance.GetEntityData(mEntityID);
        mContainer["NameText"].TextMeshProUGUI.text = rMapEntityData.GetName();
        mContainer["DescText"].TextMeshProUGUI.text = rMapEntityData.GetDesc();
        mBackpackItemList.Clear();
        // Item IDs with no item data are collected first and removed from the list returned by
        // GetBackpackList after the loop, because removing inside the foreach would throw.
        List<int> backpacks = rMapEntityData.GetBackpackList();
        if (backpacks != null)
        {
            // The pooled list goes back to its pool when the using block ends.
            using (ListPool<int>.Block(out List<int> invalidIDs))
            {
                foreach (var id in backpacks)
                {
                    var itemData = ItemModel.Instance.GetItemDataByID(id);
                    if (itemData != null)
                    {
                        var item = mBackpackItemList.InstantiateItem();
                        var container = mContainer[item];
                        container.TextMeshProUGUI.text = itemData.GetName();
                    }
                    else
                    {
                        invalidIDs.Add(id);
                    }
                }
                foreach (var id in invalidIDs)
                {
                    backpacks.Remove(id);
                }
            }
        }

        mProgressSlider.value = mObstacleData.ClearProgress;
    }

    public void UpdateInfo(string entityID)
    {
        if (entityID == mEntityID)
        {
            // Exactly one of the two buttons is visible: NeedClear true shows Cancel and false
            // shows Clear. OnConfirm relies on ClearBtn's visibility.
            if (mObstacleData.NeedClear)
            {
                mContainer["ClearBtn"].Active = false;
                mContainer["CancelBtn"].Active = true;
            }
            else
            {
                mContainer["ClearBtn"].Active = true;
                mContainer["CancelBtn"].Active = false;
            }
        }
    }

    private void UpdateChrList(string entityID)
    {
        if (entityID == mEntityID)
        {
            // Rebuilds every row from ChrList and stores each row's status label by character ID
            // for UpdateChrStatus.
            mChrItemList.Clear();
            for (int i = 0; i < mObstacleData.ChrList.Count; i++)
            {
                // chrID is a local declared inside the loop, so each DetailBtn lambda captures its
                // own character rather than the shared index.
                int chrID = mObstacleData.ChrList[i];
                var chr = CharacterModel.Instance.GetChrByID(chrID);
                var item = mChrItemList.InstantiateItem();
                var container = mContainer[item];
                container["Name"].TextMeshProUGUI.text = chr.GetName();
                container["DetailBtn"].SetButtonOnClick(() =>
                {
                    UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
                });

                // A duplicate ID in ChrList overwrites the earlier entry, leaving the map pointing
                // at the last row for that character.
                mChrStatusTextMap[chrID] = container["Status"].TextMeshProUGUI;
                mChrStatusTextMap[chrID].text = CharacterModel.Instance.GetDispatchingNameByChrID(chr.ID);
            }
        }
    }

    private void OnFinishClear(string entityID)
    {
        if (entityID == mEntityID)
        {
            // Closes only when the obstacle on display finishes clearing.
            UIManager.Instance.Close(this);
        }
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    public override void OnConfirm()
    {
        // Confirm clears only while the Clear button is showing; while Cancel is showing it does
        // nothing.
        if (mContainer["ClearBtn"].Active)
        {
            OnClearBtnClick();
        }
    }
}
