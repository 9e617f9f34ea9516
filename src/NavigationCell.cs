/*
 * Data for route finding across maps: a cell with cost, direction and parent link, and a step
 * naming map, region and direction.
 */
using UnityEngine;
using Custom;
using DG.Tweening;
using Steamworks;
using Custom.Distribution;

public class NavigationCell
{
    public int Cost;
    public NavigationCell Parent;
    public string MapId;
    public string RegionID;
    public int Direction;
}

public class NavigationStep
{
    public string MapID;
    public string RegionID;
    public int Direction;
}
