/// <summary>
/// Declares an empty type with no fields or methods of its own.
/// </summary>
public class RandomQuestMapRegionData
{
}
