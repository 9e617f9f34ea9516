/// <summary>
/// Plain data for one ferry: a location and region, a cost and a MoveToBoat switch.
/// </summary>
public class FerryInfo
{
    public string LocationID;
    public string RegionID;
    public int Cost;
    public bool MoveToBoat;
}
