/*
 * Three work stages numbered 0 to 2, with Count equal to 3.
 */
using System;

[Serializable]
public enum ForestWorkStatus
{
	Head,
	Searching,
	Working,
	Count
}
