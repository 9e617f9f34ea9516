/// <summary>
/// Pairs an amount with an achievement ID string and holds no behaviour of its own.
/// </summary>
public class MartialCollectAchievement
{
	public int Amount;

	public string AchievementID;
}
