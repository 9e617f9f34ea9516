/*
 * Serializable record of three integers: max count, value and critical value.
 */
using System;

[Serializable]
public class TreatablePoison
{
	public int MaxCount;

	public int Value;

	public int CriticalValue;
}
