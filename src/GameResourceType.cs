/*
 * Seven resources; First aliases Wood at 0, so Count is 7.
 */
using System;

[Serializable]
public enum GameResourceType
{
	First,
	Wood = 0,
	Food,
	Stone,
	Copper,
	Iron,
	Coal,
	Uranium,
	Count
}
