/*
 * Serializable settings for one battle effect; Fix converts the obsolete placement flags into
 * PositionType.
 */
using System;
using UnityEngine;

[Serializable]
public class BattleEffectConfig
{
	public int Type;
	public string Name;
	public int Delay;
	public int Duration;
	public bool PlayAtHit;
	[Obsolete]
	public bool PlayInTarget;
	[Obsolete]
	public bool PlayAtCastPoint;
	[Obsolete]
	public int TargetPosType;
	public BattleEffectPosition PositionType;
	public bool UseCustomColor;
	public Color CustomColor = Color.white;

	/// <summary>
	/// Fix overwrites PositionType in every case. PlayInTarget takes priority, and TargetPosType is
	/// shifted by one, so TargetPosType 0 gives enum value 1.
	/// </summary>
	public void Fix()
	{
		if (PlayInTarget)
		{
			PositionType = (BattleEffectPosition)(TargetPosType + 1);
		}
		else if (PlayAtCastPoint)
		{
			PositionType = BattleEffectPosition.CastPoint;
		}
		else
		{
			PositionType = BattleEffectPosition.EffectSlot;
		}
	}
}
