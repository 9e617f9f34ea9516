/// <summary>
/// Runtime record of one spawned quest entity and its source location.
/// </summary>
public class RandomQuestEntityData
{
    public string ID;
    public int EntityIdx;
    public string SrcMapID;
    public string SrcRegionID;
    public string Name;
    public string GenderName;
}
