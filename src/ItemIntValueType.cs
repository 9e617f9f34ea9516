/// <summary>
/// Numbers item int values; MarryGiftAmount and ReforgeCount are 0 and 1, 2 is skipped, and
/// SpecialForgeFlag follows 3 as 4.
/// </summary>
public enum ItemIntValueType
{
    MarryGiftAmount,
    ReforgeCount,
    PartOfChrID = 3,
    SpecialForgeFlag
}
