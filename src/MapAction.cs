/*
 * A map action that either runs on a character chosen in a picker or runs on the leader character.
 * DoAction works only while the map is idle. For the chosen character it can first offer the
 * action to triggered events, and it skips the map action function when an event handles it.
 */
using System;
using Custom;

public class MapAction
{
    public int Type;
    public string NameID;
    public string DescID;
    public string ExecuteTextID;
    public bool SelectChr;
    public bool TriggerEventFirst;

    /// <summary>
    /// Fills a pooled context with the action type, the character and the current location and
    /// region. It fires both map action event kinds and returns true if either succeeded. The
    /// non-short-circuit | makes the second event fire even when the first succeeds.
    /// </summary>
    public bool TryTriggerMapActionEvent(int chrID)
    {
        var context = ContextModel.Instance.GetContext();
        context.SetIntArg(ContextArgType.TriggerMapAction, Type);
        context.SetIntArg(ContextArgType.TriggerPlayer, chrID);
        context.SetObjectArg(ContextArgType.LocationID, MapModel.Instance.mUserData.LocationID);
        context.SetObjectArg(ContextArgType.RegionID, MapModel.Instance.mUserData.RegionID);
        var success1 = TriggerModel.Instance.TriggerEvent(CustomFunctionType.MapActionEvent, context);
        var success2 = TriggerModel.Instance.TriggerEvent(CustomFunctionType.MapActionWithPositionEvent, context);
        ContextModel.Instance.Recycle(context);
        return success1 | success2;
    }

    public void DoAction()
    {
        if (MapModel.Instance.CurrentState != MapPlayerState.Idle)
        {
            return;
        }

        if (SelectChr)
        {
            // Runs after a selection is made; it reads only the first ID, which matches MaxCount
            // 1.
            var callback = new Action<System.Collections.Generic.List<int>>((chrIDList) =>
            {
                var selectedChrID = chrIDList[0];
                if (TriggerEventFirst && TryTriggerMapActionEvent(selectedChrID))
                {
                    return;
                }
                MapModel.Instance.ExecuteMapActionFunction(Type, selectedChrID);
            });

            Func<int, string> ExtraTextFunc = null;
            // For action type 2, characters sort by ComparisonPractice and each row gets extra
            // text. That text is the skill rank name when the character can practice on the map,
            // and text 890 otherwise.
            if(Type == 2)
            {
                ExtraTextFunc = (chrID) => 
                {
                    var chr = CharacterModel.Instance.GetChrByID(chrID);
                    if(chr.CanPracticeInMap())
                    {
                        return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.SelectChrFlag_Rank, MartialSkillModel.Instance.GetSkillRankName(chr.GetRank()));
                    }
                    else
                    {
                        return Singleton<LocalizationManager>.Instance.GetText("890");
                    }
                    
                };
            }

            var args = new SelectCharacterArgs()
            {
                SortComparison = Type == 2 ? CharacterModel.Instance.ComparisonPractice : CharacterModel.Instance.ComparisonID,
                Callback = callback,
                CanCancel = true,
                MaxCount = 1,
                ExtraTextFunc = ExtraTextFunc,
                ChrIDList = MapModel.Instance.mUserData.DispatchedChrIDList
            };

            UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
        }
        else
        {
            // Without a picker, the leader character is both the event's trigger player and the
            // action's executor.
            if (TriggerEventFirst && TryTriggerMapActionEvent(CharacterModel.Instance.mUserData.LeaderChrID))
            {
                return;
            }

            MapModel.Instance.ExecuteMapActionFunction(Type, CharacterModel.Instance.mUserData.LeaderChrID);
        }
    }
}
