/// <summary>
/// Values of RandomQuestEntityInfo.GenderFlag besides a gender itself. The quest editor stores the
/// gender dropdown's row index there (0 male, 1 female), and the row after them means that an
/// entity of either gender fits.
/// </summary>
public static class GenderFlag
{
    public const int Either = 2;
}
