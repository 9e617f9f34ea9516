/*
 * Shows one character's detail beside a scrolling list of characters, and lets the list toggles
 * and the W, S, A and D keys switch the character or the tab. Show copies IDs from args into a
 * pooled list, may pause time, and hands off to ShowCharacterList; Hide undoes each step and
 * recycles the list. List rows are reused, so UIChrIDMap maps each row's transform instance ID to
 * the character it currently shows, and the single toggle handler on each row reads that map. Init
 * and UnInit bracket the panel's life, and Show and Hide may repeat between them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PanelCharacterDetailWithList : PanelBase
{
    public CharacterDetailUI CharacterDetailUI;

    public ItemList CharacterList;

    List<int> ChrIDList;

    int CurrentID;

    UIAccess UIType;

    /// <summary>
    /// Holds the timeScale that Show replaced, or null when Show left time running; Hide reads it
    /// and then clears it.
    /// </summary>
    float? TimeScaleBeforeShow;

    Dictionary<int, int> UIChrIDMap;

    public override void Init(params object[] args)
    {
        // Taken from the pool for the panel's whole life and returned in UnInit. Entries are never
        // removed, only overwritten as rows are reused.
        UIChrIDMap = DictionaryPool<int, int>.Get();
        this.mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
        this.CharacterDetailUI.Init(this);
        CharacterList.Init(InitChrItem);
        CharacterList.onItemSelected += OnCharacterItemSelected;
    }

    public override void Show(params object[] args)
    {
        GuideModel.Instance.TryGuide(19);

        if (!RuntimeSetting.IsSettingEffective(PanelSettingFlags.ShowRecord))
        {
            mContainer["root/CharacterDetailUI/EmptyRoot"].Active = true;
            TimeScaleBeforeShow = Time.timeScale;
            Time.timeScale = 0;
        }
        else
        {
            mContainer["root/CharacterDetailUI/EmptyRoot"].Active = false;
        }

        ChrIDList = ListPool<int>.Get();

        // The args are: [0] an optional ID list, [1] the selected ID, [2] the UIAccess, and [3] an
        // optional panel index that defaults to -1. Without a list, the single ID becomes the
        // whole list; for example, args (null, 7, Normal) list only character 7.
        List<int> chrIDList = args[0] as List<int>;
        int chrID = (int)args[1];
        if (chrIDList != null)
        {
            ChrIDList.AddRange(chrIDList);
        }
        else
        {
            ChrIDList.Add(chrID);
        }
        int openPanel = -1;
        if (args.Length > 3)
        {
            openPanel = (int)args[3];
        }

        ShowCharacterList(chrID, (UIAccess)args[2], openPanel);

        EventDispatcher.AddListener<int>("Character.OnNameChanged", OnNameChanged);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Empties the list view first; ChrIDList is still read below and is recycled only after
        // that.
        CharacterList.SetDynamicTotalCount(0, false);

        //对应单角色按来源的描述刷新
        if (this.ChrIDList.Count == 1)
        {
            var entityID = MapEntityModel.Instance.GetEntityIDByChrID(ChrIDList[0]);
            if (!String.IsNullOrEmpty(entityID))
            {
                EventDispatcher.Broadcast("EntityDetail.RefreshDesc", entityID);
            }
        }

        ListPool<int>.Recycle(ChrIDList);

        this.CharacterDetailUI.Hide();

        EventDispatcher.RemoveListener<int>("Character.OnNameChanged", OnNameChanged);
        if (BattleManager.Instance.BattleState != BattleState.Exited)
        {
            // timeScale is restored from the battle state if a battle has not exited. Otherwise the
            // value from before Show is restored if Show paused time.
            Time.timeScale = BattleManager.Instance.Paused ? 0 : (int)BattleManager.Instance.PlaySpeed; ;
        }
        else if (TimeScaleBeforeShow.HasValue)
        {
            Time.timeScale = TimeScaleBeforeShow.Value;
        }
        TimeScaleBeforeShow = null;

        //停止所有的协程，防止tween打断
        this.StopAllCoroutines();
        GameTempValue.DisableMouse1 = false;
    }

    public override void UnInit()
    {
        CharacterList.onItemSelected -= OnCharacterItemSelected;
        this.CharacterDetailUI.UnInit();

        DictionaryPool<int, int>.Recycle(UIChrIDMap);
    }

    private void OnNameChanged(int chrID)
    {
        for (int i = 0; i < ChrIDList.Count; i++)
        {
            if (ChrIDList[i] == chrID)
            {
                // Row index equals list index. A null item means no built row shows that index, so
                // there is nothing to relabel.
                var itemTransform = this.CharacterList.GetItem(i);
                if (itemTransform != null)
                {
                    var container = mContainer[itemTransform];
                    container["Name"].TextMeshProUGUI.text = CharacterModel.Instance.GetChrByID(chrID).GetName();
                }

                break;
            }
        }
    }

    void ShowCharacterList(int chrID, UIAccess uiType, int openPanel)
    {
        CurrentID = chrID;
        UIType = uiType;
        this.CharacterDetailUI.Show(CharacterModel.Instance.GetChrByID(CurrentID), UIType, openPanel);

        // Drops characters that no longer exist. The loop walks backwards so RemoveAt does not
        // shift entries still to be checked; this runs after the detail for chrID is already
        // shown.
        for (int i = ChrIDList.Count - 1; i >= 0; i--)
        {
            var chr = CharacterModel.Instance.GetChrByID(ChrIDList[i]);
            if (chr == null)
            {
                ChrIDList.RemoveAt(i);
            }
        }

        // If CurrentID is not in the list, IndexOf gives -1 for the selection.
        this.CharacterList.SelectItem(ChrIDList.IndexOf(this.CurrentID), false);
        this.CharacterList.SetDynamicTotalCount(ChrIDList.Count, true);
        this.CharacterList.LookatByIdx(this.CharacterList.SelectedIndex);
    }

    private void InitChrItem(Transform transform, int index)
    {
        // Rows built while the panel is closed are skipped, since Hide recycles ChrIDList.
        if (!this.isOpen)
            return;

        var container = mContainer[transform];
        var chrID = ChrIDList[index];
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        container["Name"].TextMeshProUGUI.text = chr.GetGroupOrName();
        container.Toggle.SetIsOnWithoutNotify(CurrentID == chrID);

        var instanceID = container.transform.GetInstanceID();
        // The toggle handler is attached once per row object and looks up the row's current
        // character when clicked, so a reused row only needs the map entry updated below.
        if (!this.UIChrIDMap.ContainsKey(instanceID))
        {
            container.SetToggleOnValueChanged((isOn) =>
            {
                if (this.UIChrIDMap.TryGetValue(instanceID, out var curChrID))
                {
                    // Turning a row on selects its character: every built toggle goes off, this
                    // one comes back on without notifying, and the detail shows the character with
                    // openPanel -1.
                    if (isOn)
                    {
                        this.CurrentID = curChrID;
                        SetAllTogglesOff();
                        container.Toggle.SetIsOnWithoutNotify(true);
                        this.CharacterDetailUI.Show(CharacterModel.Instance.GetChrByID(curChrID), UIType, -1);
                        var selectIndex = this.ChrIDList.IndexOf(curChrID);
                        this.CharacterList.SelectItem(selectIndex, false);
                    }
                    else
                    {
                        //如果当前就是亮着的按钮，取消选择需要及时刷新
                        if (this.CurrentID == curChrID)
                        {
                            // Turning off the lit toggle would leave no row lit, so it is forced
                            // back on without notifying.
                            container.Toggle.SetIsOnWithoutNotify(true);
                        }
                    }
                }
            });
        }
        this.UIChrIDMap[instanceID] = chrID;
    }

    void OnCharacterItemSelected(int index)
    {
        var itemTransform = this.CharacterList.GetItem(index);
        if (itemTransform != null)
        {
            var container = mContainer[itemTransform];
            var toggle = container.Toggle;

            // The toggle is set silently and its listeners are then invoked with true, so the
            // selection logic runs even when the toggle was already on.
            toggle.SetIsOnWithoutNotify(true);
            toggle.onValueChanged.Invoke(true);
        }
    }

    //只关心关闭
    void SetAllTogglesOff()
    {
        //只遍历创建过的item
        for (int i = 0; i < CharacterList.Count; i++)
        {
            var item = CharacterList.GetItemInList(i);
            TransformContainer container = mContainer[item];
            container.Toggle.SetIsOnWithoutNotify(false);
        }
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    void Update()
    {
        if (!isOpen)
            return;

        // Keys are ignored while another panel covers this one.
        if (UIManager.Instance.IsCovered(this, out var _))
            return;

        if (Input.GetKeyDown(KeyCode.S))
        {
            this.CharacterList.SwitchToNextItem();
        }
        else if (Input.GetKeyDown(KeyCode.W))
        {
            this.CharacterList.SwitchToPreviousItem();
        }
        else if (Input.GetKeyDown(KeyCode.A))
        {
            this.CharacterDetailUI.SwitchToPreviousTab();
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            this.CharacterDetailUI.SwitchToNextTab();
        }
    }

    public override void OnCancel()
    {
        // base.OnCancel runs only when TryCancel returns true.
        if (this.CharacterDetailUI.TryCancel())
            base.OnCancel();
    }
}
