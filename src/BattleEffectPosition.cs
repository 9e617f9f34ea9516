/// <summary>
/// Names the positions for battle effects: an effect slot, points on the target, the cast point,
/// and the bottom slots of self or target.
/// </summary>
public enum BattleEffectPosition
{
    EffectSlot,

    TargetMiddle,

    TargetUp,

    TargetDown,

    Target,
    CastPoint,

    SelfBottomSlot,

    TargetBottomSlot
}
