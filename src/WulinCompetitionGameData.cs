/*
 * Keeps competition data as plain public fields on a BaseGameData subclass, with no methods or
 * initializers, so every collection and string field stays null until a caller or loader assigns
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using static WulinCompetitionModel;
using System.Diagnostics.SymbolStore;


public class WulinCompetitionGameData : BaseGameData
{
    public GameDateTime NoticeTime;
    public int NoticeDuration;
    public string HostEntityID;
    public string CompetitionMapID;
    public string CompetitionRegionID;
    public Dictionary<string, string> AllianceTeammateMap;
    public Dictionary<string, int> AlliancePowerMap;
    public Dictionary<string, string> AllianceMedicineMap;
    public List<EventEntity> EventEntities;
    public Dictionary<int, Stratagem> Stratagems;
    public string FoodID;
    public string TokenID;
    /// <summary>
    /// Nested lookup: an outer string key selects an inner map, whose string key selects a list of
    /// strings.
    /// </summary>
    public Dictionary<string, Dictionary<string, List<string>>> BattleDialogueMap;
    public Dictionary<int, int> TokenCountMap;
}
