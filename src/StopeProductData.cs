/*
 * Per-ore counters: prospected stock, remaining reserve, and mining progress toward the ore's
 * threshold.
 */
using System;

public class StopeProductData
{
	public string ItemID;

	public int Stock;

	public int Reserve;

	public float Progress;
}
