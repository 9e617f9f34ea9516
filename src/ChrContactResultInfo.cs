/// <summary>
/// Plain data holder of a description ID and two relation integers.
/// </summary>
public class ChrContactResultInfo
{
    public int DescID;
    public int Relation;
    public int MinRelation;
}
