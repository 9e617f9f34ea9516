/// <summary>
/// Separates injuries (0) from diseases (1); the default value is Injury.
/// </summary>
public enum InjuryType
{
    Injury,
    Disease
}
