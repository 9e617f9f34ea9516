/*
 * Three startup stages in declaration order, from CheckVersion (0) through LoadData to DataLoaded
 * (2).
 */
using System;

[Serializable]
public enum GlobalState
{
	CheckVersion,
	LoadData,
	DataLoaded
}
