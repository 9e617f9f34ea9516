/*
 * Three forest work kinds numbered 0 to 2, with Count equal to 3.
 */
using System;

[Serializable]
public enum ForestWorkType
{
	Cutdown,
	Hunt,
	Gather,
	Count
}
