/// <summary>
/// Holds a raw relation value; Level maps it through AllianceModel's relation info.
/// </summary>
public class AllianceRelation
{
	public int RelationValue;
    [NonSerializedProperty]
    public AllianceRelationLevel Level
    {
        get
        {
            return AllianceModel.Instance.GetRelationInfo(RelationValue).Level;
        }
    }
}
