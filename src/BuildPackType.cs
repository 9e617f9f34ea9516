/// <summary>
/// Build packaging modes: Normal (0), SingleFile (1) and NoLanguage (2).
/// </summary>
public enum BuildPackType
{
    Normal,
    SingleFile,
    NoLanguage
}
