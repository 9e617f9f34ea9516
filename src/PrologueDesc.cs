/// <summary>
/// Prologue entry holding a type number and a text id.
/// </summary>
public class PrologueDesc
{
    public int Type;
    public int TextID;
}
