/// <summary>
/// Where a set of combat effects comes from, kept as the int Type of AttackEffectSet and
/// DefenceEffectSet: a martial art, an item, or a modifier.
/// </summary>
public enum CombatEffectSource
{
    Martial,
    Item,
    Modifier
}
