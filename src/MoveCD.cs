/// <summary>
/// Cooldown state holding an end turn and a cooldown value, both set to zero by Reset.
/// </summary>
public class MoveCD
{
    public int EndTurn;
    public int Cooldown;
    public void Reset()
    {
        EndTurn = 0;
        Cooldown = 0;
    }
}
