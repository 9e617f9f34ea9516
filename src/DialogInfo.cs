/// <summary>
/// Holds only a string ID for a dialog.
/// </summary>
public class DialogInfo
{
    public string ID;
}
