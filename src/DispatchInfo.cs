/*
 * Settings for one kind of work dispatch: speed and factor values, the knowledge and tool it
 * needs, injury and debuff IDs, and switches for eating, sleeping, stamina, food, scheduling,
 * striking, stress and forbidding. GetName looks nameID up in localization.
 */
using UnityEngine;

public class DispatchInfo
{
	public string nameID;
	public string RequiredKnowledge;
	public float BaseWorkSpeed;
	public float SkillEffectFactor;
	public bool AutoEat;
	public bool AutoSleep;
	public float PotentialFactor;
	public float ZhenqiFactor;
	public bool ConsumeStamina;
	public bool ConsumeFood;
	public bool ControlBySchedule;
	public bool CanStrike;
	public bool StressIncreasable;
	public string RequiredTool;
	public string DispatchInjury;
	public string DispatchInjuryText;
	public string LackToolDebuffID;
	public bool CanForbid;
	public bool CanOffWork;
	public bool CanDispatch;
	public bool InSchool;

	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(nameID);
	}
}
