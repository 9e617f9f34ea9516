/// <summary>
/// AI categories for a general entity or a disciple, with Count closing the list.
/// </summary>
public enum EntityAIType
{
    Entity,
    Disciple,
    Count
}
