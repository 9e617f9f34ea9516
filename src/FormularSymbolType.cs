/*
 * Six operator and parenthesis symbols, each with its printed sign as its Description; Count is 6.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum FormularSymbolType
{
	[Description("+")]
	Add,
	[Description("-")]
	Subtract,
	[Description("×")]
	Multiple,
	[Description("÷")]
	Divide,
	[Description("(")]
	LeftParenthesis,
	[Description(")")]
	RightParenthesis,
	Count
}
