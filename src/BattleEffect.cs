/*
 * Declares an empty battle effect type with no fields or behaviour.
 */
using UnityEngine;

public class BattleEffect
{
}
