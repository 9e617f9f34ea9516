/*
 * Four difficulty levels, from Easy (0) to Master (3).
 */
using System;

[Serializable]
public enum GameDifficulty
{
	Easy,
	Normal,
	Hard,
	Master
}
