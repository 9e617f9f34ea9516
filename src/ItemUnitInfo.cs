/// <summary>
/// The counting unit of an item (piece, bundle...), as a text ID.
/// </summary>
public class ItemUnitInfo
{
    public int NameID;
}
