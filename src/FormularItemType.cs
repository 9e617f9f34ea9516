using System;

/// <summary>
/// Six kinds of formula item numbered 0 to 5, with Count at 6.
/// </summary>
[Serializable]
public enum FormularItemType
{
	Constant,
	Function,
	Symbol,
	IntFunction,
	IntVariable,
	FloatVariable,
	Count
}
