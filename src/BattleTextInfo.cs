/// <summary>
/// Formats a localized battle message from MessageText, filling in the ValueType's color code, a
/// name and a number; a ValueType with no BattleValueInfo makes it throw.
/// </summary>
public class BattleTextInfo
{
  public BattleValueType ValueType;
  public string MessageText;

  public string GetBattleMsg(string name, int value)
  {
    return Singleton<LocalizationManager>.Instance.Format(this.MessageText, SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueInfo(this.ValueType).ColorCode, name, value.ToString());
  }
}
