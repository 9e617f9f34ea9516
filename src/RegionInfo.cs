/*
 * Plain data holders for region travel: a destination with its location and region IDs, a trap's
 * injury and text IDs, and a trap hit position.
 */
using LitJson;

/// <summary>
/// 目的地信息
/// </summary>
public class DestinationData
{
    public string LocatinID;
    public string RegionID;
    public bool IsTransfer;
}

public class RegionTrap
{
    public string InjuryId;
    public string TriggerTextId;
    public string WrongDirectionTextId;
    public string DodgeLateTextId;
}

public class TrapHitPosition
{
    public int Id;
    public string TextId;
    public string DodgeTextId;
}
