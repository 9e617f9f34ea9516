/*
 * Two usage groups whose names match the CustomFlag strings on FormatParamType members.
 */
using System;

[Serializable]
public enum FormatParamUsage
{
	Battle,
	Quest
}
