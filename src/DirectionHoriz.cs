using System.ComponentModel;

/// <summary>
/// The horizontal facing a script function reports for a battle entity (from its EntityForward),
/// as a value with a readable description for trigger conditions.
/// </summary>
public enum DirectionHoriz
{
    [Description("面向左")]
    FaceLeft,
    [Description("面向右")]
    FaceRight,
}
