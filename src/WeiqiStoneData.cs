/*
 * Plain holder of one stone's board coordinates and colour value.
 */
using UnityEngine;

public class WeiqiStoneData
{
	public int x;

	public int y;

	public int Color;

}
