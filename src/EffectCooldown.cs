/// <summary>
/// Holds a cooldown's type, a flag value and its ending turn.
/// </summary>
public class EffectCooldown
{
    public EffectCooldownType Type;
    public int Flag;
    public int EndTurn;
}
