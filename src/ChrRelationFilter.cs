/// <summary>
/// Plain holder of three strings: name, exp and str.
/// </summary>
public class ChrRelationFilter
{
    public string name;
    public string exp;
    public string str;
}
