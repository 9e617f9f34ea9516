/// <summary>
/// Lets an implementer replace modifier references from oldID to newID, returning a bool outcome.
/// </summary>
public interface IModifierIDCheck
{
    bool UpdateModifierID(string oldID, string newID);
}
