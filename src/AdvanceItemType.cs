/// <summary>
/// What Character.UseItem hands to PlayerInventoryData.AddItem's quality argument for the item
/// inside a marriage gift: Merchandise for goods, None otherwise. Only equipment and decorations
/// keep a quality, so for other items it reads as 0.
/// </summary>
public enum AdvanceItemType
{
    None,
    Merchandise,
}
