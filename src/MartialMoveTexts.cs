/// <summary>
/// Indexes martial move texts from Name (0) to MissDesc (4); Count is 5.
/// </summary>
public enum MartialMoveTexts
{
    Name,
    Desc,
    CastDesc,
    HitDesc,
    MissDesc,
    Count
}
