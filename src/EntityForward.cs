/// <summary>
/// Facing as a sign: Left is -1 and Right is 1, and a default-initialized value is 0, matching
/// neither.
/// </summary>
public enum EntityForward
{
    Left = -1,
    Right = 1
}
