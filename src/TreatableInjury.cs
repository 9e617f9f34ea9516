/*
 * Serializable record that pairs an injury ID string with an integer treat value.
 */
using System;
using UnityEngine;

[Serializable]
public class TreatableInjury
{
	public string InjuryID;

	public int TreatValue;
}
