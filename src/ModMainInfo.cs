/// <summary>
/// Plain data record of a mod's identity, description, encryption settings and three-part version.
/// </summary>
public class ModMainInfo
{
    public ulong ID;
    public string Title;
    public string Desc;
    public bool Encrypt;
    public string Password;
    public bool OpenSource;
    public int MainVersion;
    public int FunctionVersion;
    public int FixVersion;
}
