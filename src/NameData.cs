/*
 * Plain container of name lists: surnames, int-keyed name lists, monk and nun generation names,
 * and monk names.
 */
using System.Collections.Generic;

public class NameData
{
    public List<string> SurNameList;
    public Dictionary<int, List<string>> NameMap;
    public Dictionary<int, string> MonkGenerationNameMap;
    public Dictionary<int, string> NunGenerationNameMap;
    public List<string> MonkNameList;
}
