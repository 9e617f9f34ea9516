/// <summary>
/// Plain data record pairing an item info ID with an integer weight and a minimum and maximum
/// amount.
/// </summary>
public class StableRewardInfo
{
	public string ItemInfoID;

	public int Weight;

	public int AmountMin;

	public int AmountMax;
}
