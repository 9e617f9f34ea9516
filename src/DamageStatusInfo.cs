/// <summary>
/// One threshold row for GetDamageStatusDesc: a ratio at or above Value maps to DescID.
/// </summary>
public class DamageStatusInfo
{
  public int Value;
  public int DescID;
}
