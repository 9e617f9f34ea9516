/// <summary>
/// Pairs an intruder count with a level; a default instance has both at zero.
/// </summary>
public struct IntruderData
{
    public int Count;
    public int Level;
}
