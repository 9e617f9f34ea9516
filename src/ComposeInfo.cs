/*
 * Serializable data that pairs an integer material amount with a product ID string.
 */
using System;
using UnityEngine;

[Serializable]
public class ComposeInfo
{
	public int MaterialAmount;

	public string ProductID;
}
