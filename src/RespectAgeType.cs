/// <summary>
/// Age and gender groups that pick a form of address: the appellation table is indexed by the
/// speaker's group and then the addressee's (children under 14, young under 40, middle-aged under
/// 55, old). The values are the table's row and column numbers.
/// </summary>
public enum RespectAgeType
{
    ChildMale,
    ChildFemale,
    YoungMale,
    YoungFemale,
    MiddleMale,
    MiddleFemale,
    OldMale,
    OldFemale
}
