/// <summary>
/// Data record holding IDs, a name, own and enemy modifier IDs, and a minimum character count.
/// </summary>
public class ZhenFa
{
    public string ID;
    public string Name;
    public string ModifierID;
    public string EnemyModifierID;
    public int MinChrCount;
}
