/// <summary>
/// Indexes five instrument values, from TreatValue at 0 to Cooldown at 4.
/// </summary>
public enum InstrumentValue
{
    TreatValue,
    StaminaRecoverValue,
    BonusMusicScoreLevel,
    BuffDuration,
    Cooldown
}
