/*
 * Serializable combat effect trigger conditions: None (0), Critical (1) and BeforeDodge (2).
 */
using System;

[Serializable]
public enum CombatEffectTriggerFlag
{
    None,
    Critical,
    BeforeDodge
}
