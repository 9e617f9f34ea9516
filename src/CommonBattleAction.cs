/// <summary>
/// A configurable battle action with cooldown, key binding, sprite and tooltip, plus condition and
/// action trigger strings.
/// </summary>
public class CommonBattleAction
{
  public ulong ModID;
  public CommonBattleActionType Type;
  public int NameID;
  public int DescID;
  public int Cooldown;
  public int KeyCode;
  public string KeyName;
  public string SpriteName;
  public bool Refreshable;
  public int CustomID;
  public string Tooltip;
  public string ConditionTrigger;
  public string ActionTrigger;
}
