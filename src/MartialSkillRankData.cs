/// <summary>
/// A rank entry whose GetName localizes NameID; it also carries BattlePotential.
/// </summary>
public class MartialSkillRankData
{
	public int NameID;

	public int BattlePotential;

	public string GetName()
	{
		return LocalizationManager.Instance.GetText(NameID);
	}
}
