/*
 * Seven value kinds numbered 0 to 6, with Count at 7.
 */
using System;

[Serializable]
public enum FunctionValueType
{
	Function,
	Int,
	Float,
	String,
	Bool,
	Variable,
	Compound,
	Count
}
