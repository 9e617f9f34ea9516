/*
 * Static definition of one forest object: the work and progress needed to harvest it, the products
 * it may yield, and its name and description read from the attached language data.
 */
using System.Collections.Generic;

public class ForestObjectInfo
{
    public string ID;

    public int WorkType;

    public int WorkNameID;

    public List<ForestObjectProductInfo> ProductList;

    public int Progress;

    public int UpdateInterval;

    private LanguageData mLanguageData;

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    public string GetName()
    {
        return mLanguageData.GetText("Name");
    }

    public string GetDesc()
    {
        return mLanguageData.GetText("Desc");
    }
}
