/// <summary>
/// An item property: its ID (the ItemProperty value items store it under) and the text ID of its
/// name.
/// </summary>
public class ItemPropertyInfo
{
    public int ID;
    public int NameID;
}
