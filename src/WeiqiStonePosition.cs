/*
 * Plain holder of a board coordinate pair, with no colour.
 */
using UnityEngine;


public class WeiqiStonePosition 
{ 
	public int x; 
	
	public int y;
}
