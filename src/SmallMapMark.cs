/*
 * Draws one marker icon on a small-map region and handles its clicks and tooltip. A left click on
 * an Exit mark reopens the small map panel for the map of the region it sits on. A left click on
 * any other mark is passed to that region's SmallMapUIItem, found on the mark's grandparent
 * transform. ShowPanel builds tooltip text from Type and from whichever data field the region
 * filled in: HouseId, QuestIds, RandomQuestIds or BountyDatas. It then opens a unique panel
 * showing that text and stores the panel's ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class SmallMapMark : ToolTip, IPointerClickHandler
{
    public SmallMapMarkType Type;

    [NonSerialized]
    public int HouseId;

    [NonSerialized]
    public List<string> QuestIds;

    [NonSerialized]
    public List<int> RandomQuestIds;

    [NonSerialized]
    public List<BountyData> BountyDatas;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // The lookup needs the grandparent transform to carry a SmallMapUIItem; otherwise the
            // later dereference throws.
            SmallMapUIItem smallMapUIItem = base.transform.parent.parent.GetComponent<SmallMapUIItem>();
            if (Type == SmallMapMarkType.Exit)
            {
                // An Exit mark reloads the small map in Show mode for the map ID of the region it
                // belongs to, then refreshes the open panel.
                PanelSmallMap.SetArgs(SmallMapMode.Show, smallMapUIItem.MapID, null, true);
                SingletonMonoBehaviour<UIManager>.Instance.RefreshUniquePanel(PanelEnum.SmallMap);
            }
            else
            {
                // For every other mark type, clicking the mark acts like clicking the region, so
                // the region-clicked broadcast still fires.
                smallMapUIItem.OnPointerClick(eventData);
            }
        }
    }

    public override void ShowPanel()
    {
        // Types with no case below leave the text empty, so the tooltip still opens but blank.
        string text = string.Empty;
        switch (Type)
        {
            case SmallMapMarkType.PlayerPosition:
                text = Singleton<LocalizationManager>.Instance.GetText("1965");
                break;
            case SmallMapMarkType.Temporary:
                text = Singleton<LocalizationManager>.Instance.GetText("1966");
                break;
            case SmallMapMarkType.House:
                {
                    // HouseId is used as a building ID to find the house.
                    HouseData houseByBuildingID = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByBuildingID(HouseId);
                    if (houseByBuildingID != null)
                    {
                        Character chrByID = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(houseByBuildingID.OwnerChrID);
                        if (chrByID != null)
                        {
                            text = Singleton<LocalizationManager>.Instance.FormatTextID("1238", chrByID.GetName());
                        }
                        else
                        {
                            // A house with no resolvable owner gets the same "1238" format, filled
                            // with the none text.
                            text = Singleton<LocalizationManager>.Instance.FormatTextID("1238", Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
                        }
                    }
                    else
                    {
                        // A house that cannot be found also falls back to the none text, so the
                        // tooltip always has this line shape.
                        text = Singleton<LocalizationManager>.Instance.FormatTextID("1238", Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText));
                    }
                    break;
                }
            case SmallMapMarkType.Abuilding:
                text = Singleton<LocalizationManager>.Instance.GetText("1969");
                break;
            case SmallMapMarkType.Clearing:
                text = Singleton<LocalizationManager>.Instance.GetText("1970");
                break;
            case SmallMapMarkType.Harbour:
                text = Singleton<LocalizationManager>.Instance.GetText("1967");
                break;
            case SmallMapMarkType.Bounty:
                {
                    // The builder comes from a shared pool; ToString must run before
                    // RecycleStringBuiler, because the pooled builder can be reused afterwards.
                    StringBuilder stringBuilder2 = Custom.Util.GetStringBuilder();
                    // BountyDatas must be set before a Bounty mark shows its tooltip.
                    foreach (BountyData bountyData in BountyDatas)
                    {
                        string arg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.BountyTraceTitle, bountyData.TargetName);
                        string desc = bountyData.GetDesc();
                        // Each entry is a cyan title line, a description line and a blank line.
                        // Two bounties therefore give two such blocks, with a trailing blank line
                        // after the last.
                        stringBuilder2.Append(Singleton<LocalizationManager>.Instance.Format("<color=#00ffff>{0}</color>\n{1}\n\n", arg, desc));
                    }
                    text = stringBuilder2.ToString();
                    Custom.Util.RecycleStringBuiler(stringBuilder2);
                    break;
                }
            case SmallMapMarkType.RandomQuest:
                {
                    StringBuilder stringBuilder3 = Custom.Util.GetStringBuilder();
                    foreach (int randomQuestId in RandomQuestIds)
                    {
                        RandomQuestData questData = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestData(randomQuestId);
                        // The static quest info is reached through the runtime data's InfoID, not
                        // through the random quest ID itself.
                        RandomQuestInfo questInfo = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestInfo(questData.InfoID);
                        string arg2 = TextFormater.FormatRandomQuestText(questInfo.GetTraceTitle(), questData);
                        string traceDesc = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetTraceDesc(questData);
                        stringBuilder3.Append(Singleton<LocalizationManager>.Instance.Format("<color=#00ffff>{0}</color>\n{1}\n\n", arg2, traceDesc));
                    }
                    text = stringBuilder3.ToString();
                    Custom.Util.RecycleStringBuiler(stringBuilder3);
                    break;
                }
            case SmallMapMarkType.Quest:
                {
                    StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
                    foreach (string questId in QuestIds)
                    {
                        QuestData questData2 = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(questId);
                        QuestInfo questInfo2 = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(questId);
                        string arg3 = questInfo2.GetName();
                        // Only the description for the quest's current stage is shown, taken from
                        // the "Desc" text of that stage.
                        string arg4 = TextFormater.FormatText(TextFormater.InputTextType.Normal, questInfo2.GetStageText(questData2.Stage, "Desc"), null, null, null);
                        stringBuilder.Append(Singleton<LocalizationManager>.Instance.Format("<color=#00ffff>{0}</color>\n{1}\n\n", arg3, arg4));
                    }
                    text = stringBuilder.ToString();
                    Custom.Util.RecycleStringBuiler(stringBuilder);
                    break;
                }
            case SmallMapMarkType.Exit:
                {
                    // The exit tooltip names the map of the region this mark belongs to.
                    SmallMapUIItem component = base.transform.parent.parent.GetComponent<SmallMapUIItem>();
                    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(component.MapID);
                    text = Singleton<LocalizationManager>.Instance.FormatTextID("1230", mapInfo.GetName());
                    break;
                }
        }
        // OpenUnique keeps a single panel of this kind. Its ID is kept on the ToolTip base so that
        // later calls can address this panel.
        PanelBase panelBase = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(mPanelEnum, text);
        base.PanelID = panelBase.PanelID;
        ShowAtFixedPosition(panelBase);
    }
}
