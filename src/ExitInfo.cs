/*
 * Describes one exit of a map region and decides whether a character may use it. Convert builds an
 * instance from JSON, taking an explicit Type or else deriving one from the ShowOnly, HiddenFlag
 * and ShowFlag keys. IsAcitve and IsVisible test the exit's RequiredFlag against a map of set
 * flags. CanMoveTo adds per-character checks for light and for a trigger.
 */
using UnityEngine;
using Custom;
using LitJson;
using System.Collections.Generic;

public class ExitInfo
{
    public int Direction = 0;
    public ExitType Type;
    public string RequiredFlag;
    public bool RequireLight;
    public string LocationID;
    public string RegionID;
    public string TriggerID;

    /// <summary>
    /// Absent keys leave field defaults in place, so an empty object yields a Normal exit with
    /// Direction 0, no flag and no trigger.
    /// </summary>
    public static ExitInfo Convert(IJsonWrapper input)
    {
        var output = new ExitInfo();
        if(input.TryGetData("Direction", out var directionJson))
        {
            output.Direction = directionJson.GetInt();
        }

        if(input.TryGetData("Type", out var typeJson))
        {
            output.Type = (ExitType)typeJson.GetInt();
        }
        else
        {
            // Without an explicit Type, these keys pick one in priority order: ShowOnly, then
            // HiddenFlag, then ShowFlag. For example, HiddenFlag "a" together with ShowFlag "b"
            // gives HideDependsFlag on flag "a".
            var showOnly = false;
            string showFlag = null;
            string hiddenFlag = null;

            if(input.TryGetData("ShowOnly", out var showOnlyJson))
            {
                showOnly = showOnlyJson.GetBoolean();
            }
            if(input.TryGetData("ShowFlag", out var showFlagJson))
            {
                showFlag = showFlagJson?.GetString();
            }
            if(input.TryGetData("HiddenFlag", out var hiddenFlagJson))
            {
                hiddenFlag = hiddenFlagJson?.GetString();
            }

            if(showOnly)
            {
                // ShowOnly sets no flag here, so unless a RequiredFlag key follows, this exit has
                // an empty flag and IsAcitve reports it inactive.
                output.Type = ExitType.PassDependsFlag;
            }
            else if (!string.IsNullOrEmpty(hiddenFlag))
            {
                output.Type = ExitType.HideDependsFlag;
                output.RequiredFlag = hiddenFlag;
            }
            else if (!string.IsNullOrEmpty(showFlag))
            {
                output.Type = ExitType.ShowDependsFlag;
                output.RequiredFlag = showFlag;
            }
            else
            {
                output.Type = ExitType.Normal;
            }
        }

        // This is read after the type block, so an explicit RequiredFlag replaces any flag taken
        // from HiddenFlag or ShowFlag.
        if(input.TryGetData("RequiredFlag", out var requiredFlagJson))
        {
            output.RequiredFlag = requiredFlagJson?.GetString();
        }
        if(input.TryGetData("RequireLight", out var requireLightJson))
        {
            output.RequireLight = requireLightJson.GetBoolean();
        }
        if(input.TryGetData("LocationID", out var locationIDJson))
        {
            output.LocationID = locationIDJson?.GetString();
        }
        if(input.TryGetData("RegionID", out var regionIDJson))
        {
            output.RegionID = regionIDJson?.GetString();
        }
        if(input.TryGetData("TriggerID", out var triggerIDJson))
        {
            output.TriggerID = triggerIDJson?.GetString();
        }

        return output;
    }

    /// <summary>
    /// Returns false for a null character, and fails when light is required and the character has
    /// no "use-fire" modifier. Otherwise the trigger, if one is set, decides; an exit with neither
    /// check passes.
    /// </summary>
    public bool CanMoveTo(Character character, bool showFailedMsg = false)
    {
        if(character == null)
        {
            return false;
        }
        
        if (RequireLight && 
            !character.TryGetFirstModifierID("use-fire", out var fireModID))
        {
            // This record is added whether or not showFailedMsg is set; only the trigger call
            // receives that flag.
            RecordModel.Instance.AddRecordWithTextID(CustomColor.Normal, "2014");
            return false;
        }

        if(!string.IsNullOrEmpty(TriggerID))
        {
            // The pooled context carries the moving character's ID to the trigger and is recycled
            // before the result is returned.
            var context = ContextModel.Instance.GetContext();
            context.SetIntArg(ContextArgType.MovedCharacter, character.ID);
            var result = TriggerModel.Instance.ExecuteIgnoreEvent(TriggerID, showFailedMsg, context, false);
            ContextModel.Instance.Recycle(context);
            return result;
        }

        return true;
    }

    /// <summary>
    /// Only the presence of a key in flagMap counts, never its bool value. PassDependsFlag and
    /// ShowDependsFlag need the flag set, HideDependsFlag needs it unset or unnamed, and Normal or
    /// any other type is always active.
    /// </summary>
    public bool IsAcitve(Dictionary<string, bool> flagMap)
    {
        switch (Type)
        {
            case ExitType.Normal:
                return true;

            case ExitType.PassDependsFlag:
            case ExitType.ShowDependsFlag:
                return !string.IsNullOrEmpty(RequiredFlag) && flagMap.ContainsKey(RequiredFlag);

            case ExitType.HideDependsFlag:
                return string.IsNullOrEmpty(RequiredFlag) || !flagMap.ContainsKey(RequiredFlag);

            default:
                break;
        }

        return true;
    }

    /// <summary>
    /// Differs from IsAcitve only for PassDependsFlag, which is always visible even while inactive,
    /// so such an exit can be shown but not passed until its flag is set.
    /// </summary>
    public bool IsVisible(Dictionary<string, bool> flagMap)
    {
        switch (Type)
        {
            case ExitType.Normal:
            case ExitType.PassDependsFlag:
                return true;

            case ExitType.ShowDependsFlag:
                return !string.IsNullOrEmpty(RequiredFlag) && flagMap.ContainsKey(RequiredFlag);

            case ExitType.HideDependsFlag:
                return string.IsNullOrEmpty(RequiredFlag) || !flagMap.ContainsKey(RequiredFlag);

            default:
                break;
        }

        return true;
    }
}
