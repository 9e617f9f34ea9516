/*
 * Five return kinds, with Object as 0 and Compound as 4.
 */
using System;

[Serializable]
public enum FunctionReturnType
{
	Object,
	Int,
	Float,
	Bool,
	Compound
}
