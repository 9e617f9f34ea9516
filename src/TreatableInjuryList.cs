/*
 * Serializable container that holds a list of TreatableInjury entries and one integer critical
 * value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TreatableInjuryList
{
	public List<TreatableInjury> InjuryList;

	public int CriticalValue;
}
