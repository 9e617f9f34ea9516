/*
 * Holds optional custom name, description, martial id and part-of-character fields for an item,
 * read from JSON properties keyed "0" to "7". CopyDataToItem writes each field that is set into
 * the ItemData's custom int or string values.
 */
using LitJson;

public class SelfMadeData
{
	public string CustomName;

	public string CustomDesc;

	public string RelateMartialID;

	public int PartOfChrID;

	public string PartOfChrInfoID;

	public string PartOfChrName;

	public string PartOfEntityID;

	public string PartOfChrAlliance;

	public void CopyDataToItem(ItemData itemData)
	{
		// Copied when zero or more; since Convert leaves PartOfChrID at 0 when key "3" is absent,
		// such data still writes 0.
		if (PartOfChrID >= 0)
		{
			itemData.SetCustomIntValue(ItemIntValueType.PartOfChrID, PartOfChrID);
		}
		// Strings are copied only when non-empty, so a null or empty field leaves the item's
		// existing value untouched.
		if (!string.IsNullOrEmpty(CustomName))
		{
			itemData.SetCustomStringValue(ItemStringValueType.CustomName, CustomName);
		}
		if (!string.IsNullOrEmpty(CustomDesc))
		{
			itemData.SetCustomStringValue(ItemStringValueType.CustomDesc, CustomDesc);
		}
		if (!string.IsNullOrEmpty(RelateMartialID))
		{
			itemData.SetCustomStringValue(ItemStringValueType.RelateMartialID, RelateMartialID);
		}
		if (!string.IsNullOrEmpty(PartOfChrInfoID))
		{
			itemData.SetCustomStringValue(ItemStringValueType.PartOfChrInfoID, PartOfChrInfoID);
		}
		if (!string.IsNullOrEmpty(PartOfChrName))
		{
			itemData.SetCustomStringValue(ItemStringValueType.PartOfChrName, PartOfChrName);
		}
		if (!string.IsNullOrEmpty(PartOfEntityID))
		{
			itemData.SetCustomStringValue(ItemStringValueType.PartOfEntityID, PartOfEntityID);
		}
		if (!string.IsNullOrEmpty(PartOfChrAlliance))
		{
			itemData.SetCustomStringValue(ItemStringValueType.PartOfChrAlliance, PartOfChrAlliance);
		}
	}

	public static SelfMadeData Convert(IJsonWrapper input)
	{
		SelfMadeData result = new SelfMadeData();
		if (input.TryGetData("0", out var js))
		{
			// js may be null here, and the field then stays null.
			result.CustomName = js?.GetString();
		}
		if (input.TryGetData("1", out js))
		{
			result.CustomDesc = js?.GetString();
		}
		if (input.TryGetData("2", out js))
		{
			result.RelateMartialID = js?.GetString();
		}
		if (input.TryGetData("3", out js))
		{
			// Read without a null check; a missing key leaves PartOfChrID at 0.
			result.PartOfChrID = js.GetInt();
		}
		if (input.TryGetData("4", out js))
		{
			result.PartOfChrInfoID = js?.GetString();
		}
		if (input.TryGetData("5", out js))
		{
			result.PartOfChrName = js?.GetString();
		}
		if (input.TryGetData("6", out js))
		{
			result.PartOfEntityID = js?.GetString();
		}
		if (input.TryGetData("7", out js))
		{
			result.PartOfChrAlliance = js?.GetString();
		}
		return result;
	}
}
