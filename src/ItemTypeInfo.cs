/// <summary>
/// One top-level item type: its ID and the text ID of its name.
/// </summary>
public class ItemTypeInfo
{
    public int ID;
    public int NameID;
    public int SortID;
}
