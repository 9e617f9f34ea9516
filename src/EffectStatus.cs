/// <summary>
/// Cooldown state of a combat effect, kept as the int Flag of an EffectCooldown: an attack effect
/// that fired is OnCooldown until the action applies the cooldowns, then InCooldown until its
/// cooldown ends; None is free.
/// </summary>
public enum EffectStatus
{
    None,
    EffectOnCooldown,
    EffectInCooldown
}
