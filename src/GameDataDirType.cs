/*
 * Names 34 categories of game data, numbered 0 to 33 in declaration order, with no Count member,
 * so inserting a member shifts every later value.
 */
using System;

[Serializable]
public enum GameDataDirType
{
	Alliance,
	Bounty,
	Characteristic,
	ChrInfo,
	ChrExperience,
	ChrFamily,
	EnvironmentObj,
	ForestAreaInfo,
	ForestObjectInfo,
	Formular,
	InjuryInfo,
	ItemInfo,
	Knowledge,
	Localization,
	LocalizationConfig,
	NameData,
	Map,
	MapEntityData,
	MapEntityInfo,
	MapInteraction,
	Martial,
	ModifierInfo,
	Poison,
	PoisonLocalization,
	QuestInfo,
	RandomQuest,
	Tech,
	Trigger,
	GameData,
	Function,
	FunctionArg,
	MartialSpecial,
	TerrainEffect,
	TerrainEffectLocalization
}
