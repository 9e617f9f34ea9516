/*
 * Static channel definition whose ordered acupoint ids BreakAcupoint walks.
 */
using System.Collections.Generic;

public class ChrChannelInfo
{
	public int ID;
	public string Name;
	public int NameID;
	public List<int> AcupointList;
}
