using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One item quality: its name and colour, its chance when a quality is rolled, the enchase holes
/// it gives and its factors indexed by QualityEffect (durability, value, additional properties).
/// </summary>
public class ItemQualityInfo
{
    public int NameID;
    public Color NameColor;
    public float GenerateChance;
    public int EnchaseHoleCount;
    public List<float> EffectFactors;

    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }

    /// <summary>
    /// The factor for one effect; 0 when the quality lists none for it.
    /// </summary>
    public float GetEffectFactor(QualityEffect effect)
    {
        int index = (int)effect;
        if (EffectFactors == null || index < 0 || index >= EffectFactors.Count)
        {
            return 0f;
        }
        return EffectFactors[index];
    }
}
