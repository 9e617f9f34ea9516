/*
 * Gender type data with a list of couple gender IDs and a localized name.
 */
using System.Collections.Generic;

public class GenderTypeInfo
{
	public int ID;
	public int NameID;
	public int PersonID;
	public List<int> CoupleGenders;

	public string GetName()
	{
		return Singleton<LocalizationManager>.Instance.GetText(NameID);
	}
}
