/*
 * Plain record tying a character ID to a travel status, progress toward a total, an area, and item
 * lists.
 */
using System;
using System.Collections.Generic;

public class StableWorkData
{
	public int ChrID;

	public StableTravelStatus Status;

	public float Progress;

	public float TotalProgress;

	public string AreaID;

	public List<int> FoodList;

	public List<int> Backpack;

	public int Wallet;

	public int MoralType;
}
