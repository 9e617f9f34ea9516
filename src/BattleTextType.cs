/*
 * Serializable battle text kinds from HealthLoss (0) to InvalidFatalDmg (15), with Count at 16.
 * The damage entries sit at different numbers than in BattleDamageType, for example WaigongDmg is
 * 5 here and WaiGong is 0 there.
 */
using System;

[Serializable]
public enum BattleTextType
{
    HealthLoss,
    EnergyLoss,
    SPLoss,
    ShieldLoss,
    EnergyBlock,
    WaigongDmg,
    NeigongDmg,
    TrueDmg,
    ReflectDmg,
    PoisonDmg,
    RedirectedDmg,
    HealthDrain,
    EnergyDrain,
    HealthRecovery,
    EnergyRecovery,
    InvalidFatalDmg,
    Count
}
