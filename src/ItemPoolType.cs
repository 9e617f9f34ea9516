/// <summary>
/// Chooses between RandomEach (0) and RandomOne (1) for item pools.
/// </summary>
public enum ItemPoolType
{
    RandomEach,
    RandomOne
}
