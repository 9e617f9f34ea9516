/*
 * Declares a numeric stat with current, max and raw values plus per-StatSource factor and constant
 * changes that ClearFactorAndConstant resets. It can be reset to a new base value and property
 * type, and CurrentValueNormalized exposes the current value as a float.
 */
using TMPro;

public interface ICharacterStat
{
    int CurrentValue { get; }
    int MaxValue { get; }
    int RawValue { get; }
    float CurrentValueNormalized { get; }
    void SetCurrentRawValue(int value);
    void ChangeFactor(StatSource source, float change);
    void ChangeConstant(StatSource source, float change);
    void ChangeCurrentRawValue(int change);
    void SetMaxValueRaw(int change);
    void ClearFactorAndConstant();
    void SetBaseValue(int baseValue);
    void SetPropertyType(CharacterPropertyType propertyType);
    int GetValue(int value);
    void CacheValueForComplexStat();
    /// <summary>
    /// Writes the stat into a caller-supplied TextMeshProUGUI rather than returning a string.
    /// </summary>
    void GetStatText(TextMeshProUGUI tmpText);
}
