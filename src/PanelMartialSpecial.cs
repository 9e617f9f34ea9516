/*
 * Lists the leader's unlocked martial specials and lets the player bind each one to one of the
 * leader's martial skills. Show takes pooled collections and calls InitItems, which builds a
 * special-to-skill map from each skill's SpecialID and fills one row per known special. Clicking a
 * bound row offers replace and unload entries in a popup menu. Clicking an unbound row opens a
 * picker whose callback rebinds a skill. Bindings are written straight into
 * MartialSkillData.SpecialID, and Hide recomputes the leader's stats and broadcasts the change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelMartialSpecial : PanelBase
{
    /// <summary>
    /// Rows are reused across opens and are fetched through GetContainer.
    /// </summary>
    public ItemList ItemList;
    
    /// <summary>
    /// Created in Init and recycled in UnInit, so it outlives each open and tracks reused rows. Row
    /// handlers look up the special they currently show here, rather than capturing it.
    /// </summary>
    private Dictionary<int, int> UIMap; // <transform.id, specialid>
    /// <summary>
    /// Reverse view of SpecialID on the leader's skills, limited to values above 0. Taken in Show
    /// and recycled in Hide, so it is valid only while the panel is shown.
    /// </summary>
    private Dictionary<int, MartialSkillData> SpecialToMartialMap ;

    private Character Chr;
    /// <summary>
    /// Sorted copy of the unlocked special IDs that fixes the row order; it is recycled in Hide.
    /// </summary>
    private List<int> TempList;

    public override void Init(params object[] args)
    {
        ItemList.Init();
        
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        
        UIMap = DictionaryPool<int, int>.Get();
    }
    
    public override void Show(params object[] args)
    {
        TempList = ListPool<int>.Get();
        
        Chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        SpecialToMartialMap = DictionaryPool<int, MartialSkillData>.Get();;
        
        TempList.AddRange(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.UnlockedMartialSpecialList);
        // Ascending order, so InitItems and UpdateList visit the specials in the same sequence and
        // row indexes match between them.
        TempList.Sort();
        
        InitItems();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Returns the map first, then recomputes stats and broadcasts with the leader's ID so
        // listeners see the bindings changed while the panel was open. The list goes back to the
        // pool last.
        DictionaryPool<int, MartialSkillData>.Recycle(SpecialToMartialMap);
        //触发武学区域属性更新
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(this.Chr);
        EventDispatcher.Broadcast<int>("Character.OnMartialSpecialChanged", this.Chr.ID);
        ListPool<int>.Recycle(TempList);
    }
    
    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIMap);
    }

    /// <summary>
    /// Reuses the row at index if it exists, otherwise instantiates one. Callers pass increasing
    /// indexes starting at 0, so, for example, with three rows, index 3 creates the fourth.
    /// </summary>
    private TransformContainer GetContainer(int index)
    {
        return ItemList.Count > index ? mContainer[ItemList.GetItem(index)] : mContainer[ItemList.InstantiateItem()];
    }

    private void InitItems()
    {
        foreach (var martial in this.Chr.MartialSkills)
        {
            MartialSkillData data = martial.Value;
            // A SpecialID of 0 or less means the skill is unbound. If two skills hold the same
            // special, the one iterated later wins.
            if(data.SpecialID <= 0  ) continue;

            SpecialToMartialMap[data.SpecialID] = data;
        }

        int index = 0;
        foreach (int specialID in TempList)
        {
            // Specials the model does not know are skipped without using up a row index, so rows
            // stay contiguous.
            if (!SingletonMonoBehaviour<MartialSkillModel>.Instance
                    .TryGetMartialSpecial(specialID, out MartialSpecial ms)) continue;
            
            TransformContainer container = GetContainer(index++);
            container["Name"].TextMeshProUGUI.text = ms.Name;
            container["Desc"].TextMeshProUGUI.text = ms.GetDesc();

            // A positive cooldown is formatted into the localized cooldown text. Zero shows a
            // fixed localized text. A negative value hides the cooldown area.
            int CD = ms.GetCooldown();
            if (CD > 0)
            {
                container["CDRoot"].Active = true;
                container["Cooldown"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCDText), CD);
            }
            else if (CD == 0)
            {
                container["CDRoot"].Active = true;
                container["Cooldown"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("883");
            }
            else
            {
                container["CDRoot"].Active = false;
            }

            //更新关联武学
            if (SpecialToMartialMap.TryGetValue(ms.ID, out MartialSkillData martialSkillData))
            {
                container["None"].Active = false;
                MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
                container["MartialName"].TextMeshProUGUI.text = info.GetColorName();
            }
            else
            {
                container["MartialName"].TextMeshProUGUI.text = string.Empty;
                container["None"].Active = true;
            }
            
            // Handlers are attached only the first time a given row object is seen. Later opens
            // just update UIMap at 583, and the existing handlers read it when they run.
            int id = container.transform.GetInstanceID();
            if (!UIMap.ContainsKey(id))
            {
                container["Button"].SetButtonOnClick(delegate
                {
                    if (!UIMap.TryGetValue(id, out int spid)) return;

                    if (SpecialToMartialMap.TryGetValue(spid, out MartialSkillData m))
                    {
                        // Corner index 2 of GetWorldCorners is the top-right corner. A null camera
                        // converts it as a screen-space overlay point, to anchor the popup there.
                        container["Button"].rectTransform.GetWorldCorners(GlobalManager.Corners); 
                        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
                        
                        PanelPopupMenu.SetArgs(2, PanelBase.UIDirection.TopLeft, screenPoint, 115f);
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PopupMenu);
                        
                        // Replace: clears the current binding, refreshes the rows, then opens the
                        // picker for the same special.
                        UnityAction changeCb = delegate
                        {
                            SpecialToMartialMap.Remove(spid);

                            m.SpecialID = 0;
                            UpdateList();
                            OnMartialBtn(spid);
                        };
                        EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 0, "更换", changeCb);

                        // Unload: clears the binding and updates only this row's texts.
                        UnityAction unloadCb = delegate
                        {
                            SpecialToMartialMap.Remove(spid);
                            m.SpecialID = 0;
                            container["MartialName"].TextMeshProUGUI.text = string.Empty;
                            container["None"].Active = true;
                        };
                        EventDispatcher.Broadcast(Events.EventType.PopupMenu_SetItem, 1, "卸下", unloadCb);
                    }
                    else
                    {
                        OnMartialBtn(spid);
                    }
                });
                
                // The tooltip opens the skill detail panel for a bound special, or a plain tooltip
                // for an unbound one. It returns null if the row has no entry in UIMap.
                container["Button"].ToolTip.InitFixedPositionPanel(PanelEnum.MartialDetail, delegate
                {
                    PanelBase panel = null;
                    if (UIMap.TryGetValue(id, out int spid))
                    {
                        if (!SpecialToMartialMap.TryGetValue(spid, out MartialSkillData m))
                        {
                            panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, "关联武学");
                        }
                        else
                        {
                            panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MartialDetail, m, Chr, false);
                        }
                    }
                    
                    return panel;
                });
            }

            UIMap[id] = ms.ID;
        }

        // After the loop, index equals the number of rows filled in this pass.
        ItemList.TrimItem(index);
    }

    /// <summary>
    /// Refreshes only the bound-skill part of each row. It uses the same order and skip rule as
    /// InitItems, so each special lands on the same row.
    /// </summary>
    private void UpdateList()
    {
        int index = 0;
        foreach (int specialID in TempList)
        {
            if (!SingletonMonoBehaviour<MartialSkillModel>.Instance
                    .TryGetMartialSpecial(specialID, out MartialSpecial ms)) continue;
            
            TransformContainer container = GetContainer(index++);
            
            if (SpecialToMartialMap.TryGetValue(ms.ID, out MartialSkillData martialSkillData))
            {
                container["None"].Active = false;
                MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillData.ID);
                container["MartialName"].TextMeshProUGUI.text = info.GetColorName();
            }
            else
            {
                container["MartialName"].TextMeshProUGUI.text = string.Empty;
                container["None"].Active = true;
            }
        }
    }

    /// <summary>
    /// Builds candidates from the leader's non-basic skills whose types suit the special, then
    /// opens the character skill picker with a rebinding callback. If there are no candidates, it
    /// returns without opening anything.
    /// </summary>
    private void OnMartialBtn(int specialID)
    {
        if (!SingletonMonoBehaviour<MartialSkillModel>.Instance
            .TryGetMartialSpecial(specialID, out MartialSpecial ms)) return;
        
        System.Action<string> callback = (martialID) =>
        {
            MartialSkillData smd = Chr.GetMartialSkillDataByID(martialID);
            //如果已有关联武学
            SpecialToMartialMap.Remove(smd.SpecialID);

            smd.SpecialID = specialID;
            
            SpecialToMartialMap[specialID] = smd;
            
            UpdateList();
        };
        
        using (ListPool<string>.Block(out List<string> outMartialIDList))
        {
            if (Chr.MartialSkills != null)
                foreach (KeyValuePair<string, MartialSkillData> pair in Chr.MartialSkills)
                {
                    string martialID = pair.Key;
                    MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);

                    if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martialSkillInfo)) continue;
                    
                    //判断类型是否符合
                    if (!ms.ContainMartialType(martialSkillInfo.TypeList)) continue;
                    
                    outMartialIDList.Add(martialID);
                }

            if (outMartialIDList.Count == 0 )
            {
                return;
            }
            
            PanelCharacterMartialList.SetArgs(Chr.ID, true, 0, outMartialIDList, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterMartialList);
        }
    }
}
