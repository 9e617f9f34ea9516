/// <summary>
/// Declares a combat modifier with paired setters and getters for its ID, temporary probability and
/// effect value, and a rage tuple. TryGetCooldownRound reports the cooldown through an out
/// parameter and returns a bool alongside it.
/// </summary>
public interface ICombatEffect
{
    void SetModifierId(int id);
    int GetModifierId();
    void SetTempProbability(float value);
    float GetDisplayTempProbability();
    void SetTempEffectValue(float value);
    float GetDisplayTempEffectValue();
    void SetRageValue((int, int) value);
    (int, int) GetRageValue();
    VariableValue GetEffectValue();
    bool TryGetCooldownRound(out int round);
    string GetModifierInfoId();
}
