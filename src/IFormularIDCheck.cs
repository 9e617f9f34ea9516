/// <summary>
/// Lets an implementer replace references to oldID with newID, returning a bool outcome.
/// </summary>
public interface IFormularIDCheck
{
    bool UpdateFormualrID(string oldID, string newID);
}
