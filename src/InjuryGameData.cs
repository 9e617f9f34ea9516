/*
 * Config data for injuries: per-factor name ID, percent flag and affected property, plus a text ID
 * and a doctor visit cost.
 */
using UnityEngine;
using System.Collections.Generic;
public class InjuryFactorInfo
{
    public InjuryFactor FactorType;
    public int NameID;

    public bool IsPercent;
    public CharacterPropertyType EffectProperty;
}

public class InjuryGameData : BaseGameData
{
    public List<InjuryFactorInfo> InjuryFactorInfoList;

    public string NeishangID;

    public int SeeDoctorCost;
}
