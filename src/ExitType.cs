/*
 * Four exit modes; Normal is 0, so an unset field holds it.
 */
using System;

[Serializable]
public enum ExitType
{
	Normal,
	PassDependsFlag,
	ShowDependsFlag,
	HideDependsFlag
}
