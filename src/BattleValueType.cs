/*
 * Serializable battle value kinds from WaigongDmg (0) to EnergyLoss (10), with Count at 11. Shared
 * names differ from BattleTextType in number; HealthLoss is 9 here but 0 there.
 */
using System;

[Serializable]
public enum BattleValueType
{
    WaigongDmg,
    NeigongDmg,
    TrueDmg,
    ReflectDmg,
    PoisonDmg,
    RedirectedDmg,
    ShieldLoss,
    HealthRecovery,
    EnergyRecovery,
    HealthLoss,
    EnergyLoss,
    Count
}
