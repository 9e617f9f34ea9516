/// <summary>
/// Holds one body part's settings and returns its name by looking up TextID in the
/// LocalizationManager singleton.
/// </summary>
public class BodyPart
{
    public int ID;
    public int TextID;
    public int AnimType;
    public float DamageFactor;
    public bool DangerPart;

    /// <summary>
    /// 获取部位名称
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(TextID);
    }
}
