/// <summary>
/// Layers holds ten string constants whose values equal their own names, from Default to Terrain;
/// NumberUnit pairs an integer Value with a Format string.
/// </summary>
public class Layers
{
    public const string Default = "Default";
    public const string TransparentFX = "TransparentFX";
    public const string IgnoreRaycast = "IgnoreRaycast";
    public const string Water = "Water";
    public const string UI = "UI";
    public const string BattleEntityPlayer = "BattleEntityPlayer";
    public const string BattleEntityEnemy = "BattleEntityEnemy";
    public const string Weapon = "Weapon";
    public const string Projectile = "Projectile";
    public const string Terrain = "Terrain";
}

public class NumberUnit
{
    public int Value;

    public string Format;
}
