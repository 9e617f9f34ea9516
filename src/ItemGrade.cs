/// <summary>
/// Grades of an item, as ItemInfo.Grade holds them (0 to 4): white, green, blue, purple, orange.
/// </summary>
public enum ItemGrade
{
    Normal,
    Good,
    Rare,
    Epic,
    Legend,
}
