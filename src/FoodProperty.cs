/*
 * Holds only Count, whose value is 0, so no property is declared.
 */
using System;

[Serializable]
public enum FoodProperty
{
	Count
}
