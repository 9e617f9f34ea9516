/// <summary>
/// Text slots of a modifier: name, descriptions, removal and battle text.
/// </summary>
public enum ModifierText
{
    Name,
    Desc,
    EffectDesc,
    RemoveDesc,
    BattleDesc,
}
