/*
 * Game data with two string lists, loaded by AppreciateModel.
 */
using System.Collections.Generic;

public class AppreciateGameData : BaseGameData
{
	public List<string> Developers;
	public List<string> Players;
}
