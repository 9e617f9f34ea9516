/// <summary>
/// Records whether the provoke battle with this Id has been triggered.
/// </summary>
public class ProvokeBattleRecord
{
  public int Id;
  public bool Triggered;
}
