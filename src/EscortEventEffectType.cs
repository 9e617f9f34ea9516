/*
 * Which quantity an escort event affects; None is 0, the default value.
 */
using System;

[Serializable]
public enum EscortEventEffectType
{
	None,
	Distance,
	CargoValue,
	Prestige
}
