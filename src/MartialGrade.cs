/// <summary>
/// Martial grades as indexes of MartialSkillGameData.MartialGradeList (0 to 4, the highest that a
/// martial paper's PaperMaxGrade may hold). A paper without PaperMaxGrade reads as Wuzhi (2).
/// </summary>
public enum MartialGrade
{
    Wuzhi = 2,
    Itemless = 4,
}
