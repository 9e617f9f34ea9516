/*
 * Plain data holder with no behavior: integer fields for impression and hatred changes and min/max
 * impression and hatred conditions, plus string-keyed injury and modifier entries.
 */
using LitJson;

public class ChrContactInfo
{
    public int ID;
    public int DescID;
    public int Weight;
    public int ChangeImpression;
    public int ChangeHatred;
    public int ReverseContanctID;
    public int ConditionImpressionMin;
    public int ConditionImpressionMax;
    public int ConditionHatredMin;
    public int ConditionHatredMax;

    public string InjuryID;
    public int InjuryProgress;

    public string ModifierID;
    public int ModifierDuration;
}
