/// <summary>
/// Keys fifteen string values stored on an item, implicitly numbered 0 to 14, covering origin,
/// reading, gift, treasure, reforge and custom text.
/// </summary>
public enum ItemStringValueType
{
    OriginMap,
    OriginRegion,
    ReadContent,
    MarryGift,
    TreasureLocation,
    TreasureRegion,
    ReforgePropertyID,
    PartOfChrInfoID,
    PartOfChrName,
    PartOfEntityID,
    PartOfChrAlliance,
    CustomName,
    CustomDesc,
    RelateMartialID,
    EquipEffectText
}
