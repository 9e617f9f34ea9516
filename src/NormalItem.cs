/// <summary>
/// An item entry given by its item info ID and the largest amount allowed, as edited in
/// PanelEditorNormalItem.
/// </summary>
public class NormalItem
{
    public string InfoID;
    public int MaxAmount;
}
