/*
 * Holds one active bounty and builds its description text. GetDesc looks up the bounty's info and
 * the target entity's map and region. It formats the info's description with the reward money for
 * this level, then fills in the MAP and REGION parameters.
 */
using System.Text;

public class BountyData
{
  public int ID;
  public int Level;
  public string InfoID;
  public string TargetEntityID;
  public string TargetName;
  public int StartTime;
  public int EndTime;
  public bool IsTrace;

  public string GetDesc()
  {
    BountyInfo bountyInfo = SingletonMonoBehaviour<BountyModel>.Instance.GetBountyInfo(this.InfoID);
    MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(this.TargetEntityID);
    MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entityData != null ? entityData.LocationID : (string) null);
    RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entityData != null ? entityData.LocationID : (string) null, entityData != null ? entityData.RegionID : (string) null);
    StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
    // Rewards is indexed by Level - MinLevel, so Level must lie within the info's range. For
    // example, MinLevel 2 and Level 4 read Rewards[2].
    stringBuilder.AppendFormat(bountyInfo.GetDesc(), (object) SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(bountyInfo.Rewards[this.Level - bountyInfo.MinLevel].Money));
    // When the target entity or its location can't be resolved, MAP shows the unknown-position
    // text and REGION is left blank.
    if (mapInfo != null && regionInfo != null)
    {
      stringBuilder.ReplaceParam("MAP", mapInfo.GetName());
      stringBuilder.ReplaceParam("REGION", regionInfo.GetName());
    }
    else
    {
      stringBuilder.ReplaceParam("MAP", Singleton<LocalizationManager>.Instance.GetText(ConstText.UnknownPos));
      stringBuilder.ReplaceParam("REGION", string.Empty);
    }
    string desc = stringBuilder.ToString();
    // The builder is returned to the shared pool only after ToString has taken its text.
    Custom.Util.RecycleStringBuiler(stringBuilder);
    return desc;
  }
}
