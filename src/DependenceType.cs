/// <summary>
/// Prerequisite kinds, from building or research level to finished tasks or stages; Count ends the
/// list.
/// </summary>
public enum DependenceType
{
    BuildingLevel,
    ResearchLevel,
    TaskFinished,
    HaveChr,
    StageFinished,
    Count
}
