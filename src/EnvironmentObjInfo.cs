/// <summary>
/// Definition of an environment object type. GetLanguageText reads a key from the language data
/// stored by SetLanguageData, which must be set first; with replaceName, NAME is filled with the
/// DefaultName text.
/// </summary>
public class EnvironmentObjInfo
{
    public string ID;
    public ulong ModID;
    private LanguageData mLanguageData;

    public string Comment;
    public string Catalog;
    public string RequiredTool;
    public int ReduceToolDurability;
    public string CustomSP;

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    public string GetLanguageText(string name, bool replaceName = false)
    {
        string text = mLanguageData.GetText(name);
        if (replaceName)
        {
            text = text.ReplaceParam("NAME", mLanguageData.GetText("DefaultName"));
        }
        return text;
    }
}
