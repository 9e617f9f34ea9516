/*
 * Keeps the game's message log and its floating texts. Records live in mUserData.RecordList,
 * capped at MaxRecordCount; every record that is dropped or cleared is pushed onto RecordStack,
 * and GetRecordData pops from it before allocating, so RecordData instances are reused. All AddMsg
 * and AddRecord overloads funnel into AddRecord(RecordData), while floating text is only broadcast
 * as an event. Item gains and consumptions are summed per item name and flushed as one floating
 * text each on the late-update event. InitModel must run first, because it creates the pool and
 * both maps that most other methods use without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Custom;
using Custom.Distribution;
using UnityEngine;
using DG.Tweening;
using ExcelDataReader;
using TMPro;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.UI;
// ReSharper disable All

public class RecordModel : ModelBase<RecordModel>, IModel
{
    private ILogService mLogService;
    public RecordUserData mUserData;
    public const int MaxRecordCount = 120;

    private Stack<RecordData> RecordStack;
    /// <summary>
    /// Per-item totals waiting for the next late update, so one name yields one floating text
    /// however many amounts were reported.
    /// </summary>
    private Dictionary<string,int> ItemGainAmountMap ;
    private Dictionary<string,int> ItemConsumedAmountMap ;


    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Record";
        RecordStack = new Stack<RecordData>();
        ItemGainAmountMap = new Dictionary<string, int>();
        ItemConsumedAmountMap = new Dictionary<string, int>();
        // GameLateUpdate uses the maps created above, so they must exist before this listener
        // first fires.
        EventDispatcher.AddListener("Time.LateUpdate",GameLateUpdate);
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    void IModel.LoadUserData(string path,List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<RecordUserData>(mName, DataType.User, path);
            // When Load yields null, the model falls back to empty data; the empty MsgList still
            // lets AfterLoadUserData build an empty RecordList.
            if (mUserData == null)
            {
                mUserData = new RecordUserData
                {
                    MsgList = new List<WritableKeyValuePair<string, string>>(),
                };
            }
        }
        else
        {
            mUserData = new RecordUserData
            {
                MsgList = new List<WritableKeyValuePair<string, string>>(),
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
        
        // Converts the saved MsgList of color-string and text pairs into RecordData; when MsgList
        // is null, the loaded RecordList is kept as is.
        if (mUserData.MsgList!=null)
        {
            // Group 1 captures exactly four characters inside the bracketed label, and group 2
            // captures the indented body text.
            var regex = new System.Text.RegularExpressions.Regex("<color=#[A-Za-z0-9]+>【(.{4})】<\\/color><indent=6em>(.+)</indent>");
            mUserData.RecordList = new List<RecordData>();
            foreach (var pair in mUserData.MsgList)
            {
                ColorUtility.TryParseHtmlString(pair.Key,out var color);
                // Text that does not match keeps Type -1 and the whole rich-text string; matched
                // text keeps only the body.
                var data = new RecordData()
                {
                    Type = -1,
                    Color = color,
                    Text = pair.Value
                };
                var match = regex.Match(pair.Value);
                if (match.Success)
                {
                    var key = match.Groups[1].Value;
                    var dataText = match.Groups[2].Value;
                    data.Text = dataText;
                    // The eight known labels map to Type 0 to 7 in this order; an unknown
                    // four-character label leaves Type at -1, but its text is still stripped.
                    if (key=="系统提示")
                    {
                        data.Type = 0;
                    }
                    else if (key=="门派纪事")
                    {
                        data.Type = 1;
                    }
                    else if (key=="江湖传闻")
                    {
                        data.Type = 2;
                    }
                    else if (key=="物品使用")
                    {
                        data.Type = 3;
                    }
                    else if (key=="游历信息")
                    {
                        data.Type = 4;
                    }
                    else if (key=="四时变化")
                    {
                        data.Type = 5;
                    }
                    else if (key=="任务信息")
                    {
                        data.Type = 6;
                    }
                    else if (key=="历练信息")
                    {
                        data.Type = 7;
                    }
                }
                mUserData.RecordList.Add(data);
            }
            // Nulling MsgList stops a later call from rebuilding RecordList and discarding records
            // added since.
            mUserData.MsgList = null;
        }
    }

    void IModel.UnloadUserData()
    {
        // Only the pending item totals are dropped; the record pool keeps its instances across
        // unloads.
        mUserData = null;
        ItemGainAmountMap?.Clear();
        ItemConsumedAmountMap?.Clear();
    }

    void IModel.LoadGameData()
    {
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }

    /// <summary>
    /// Removes at most one record per call, the oldest, and recycles it; each add calls this once,
    /// so 121 entries drop back to 120. A list loaded longer than the cap shrinks by one per add.
    /// </summary>
    private void CheckRecordAmount()
    {
        if (mUserData.RecordList.Count > MaxRecordCount)
        {
            var data = mUserData.RecordList[0];
            RecycleRecord(data);
            mUserData.RecordList.RemoveAt(0);
        }
    }

    public void AddFloatText(string msg)
    {
        EventDispatcher.Broadcast("Record.AddFloatText", msg);
    }

    public void AddMsg(MsgShowType showType, string msg)
    {
        // Record and All log with the normal color and type -1; any other MsgShowType value does
        // nothing.
        switch (showType)
        {
            case MsgShowType.Record:
                AddRecord(CustomColor.Normal, msg);
                break;
            case MsgShowType.FloatText:
                AddFloatText(msg);
                break;
            case MsgShowType.All:
                AddRecord(CustomColor.Normal, msg);
                AddFloatText(msg);
                break;
        }
    }

    public void AddMsg(RecordType recordType, MsgShowType showType, string msg)
    {
        switch (showType)
        {
            case MsgShowType.Record:
                AddRecord(recordType, msg);
                break;
            case MsgShowType.FloatText:
                AddFloatText(msg);
                break;
            case MsgShowType.All:
                AddRecord(recordType, msg);
                AddFloatText(msg);
                break;
        }
    }

    public void AddRecord(Color color,string msg)
    {
        var record = GetRecordData(-1,color, msg);
        AddRecord(record);
    }

    public void AddRecord(RecordType recordType, string msg)
    {
        var record = GetRecordData((int)recordType,CustomColor.Normal, msg);
        AddRecord(record);
    }


    public void AddRecord(RecordType recordType, Color color, string msg)
    {
        var record = GetRecordData((int)recordType, color, msg);
        AddRecord(record);
    }

    public void AddRecord(RecordType recordType, Color color, string format, string arg0)
    {
        var sb = Util.GetStringBuilder();
        // Formats through a pooled StringBuilder; the string is taken before the builder is
        // recycled, so later reuse of the builder cannot change this record's text.
        sb.AppendFormat(format, arg0);
        var record = GetRecordData((int)recordType, color, sb.ToString());
        Util.RecycleStringBuiler(sb);
        AddRecord(record);
    }

    public void AddRecord(RecordData record)
    {
        // While the unique QuestMessage panel is open, the record is only broadcast as
        // "CacheMessage"; here it is neither stored nor counted against the cap.
        if (SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            EventDispatcher.Broadcast("CacheMessage",record);
        }
        else
        {
            mUserData.RecordList.Add(record);
            EventDispatcher.Broadcast("Record.AddRecord", record);
            CheckRecordAmount();
        }
    }

    
    public void ShowTravePotentialGainMsg(int value)
    {
        var str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.GainPotential, value.ToString());
        AddRecord(RecordType.Travel,str);
    }

    /// <summary>
    /// These overloads resolve textID through LocalizationManager, with GetText for no arguments
    /// and FormatTextID for one or two, then log with the given color and type -1.
    /// </summary>
    public void AddRecordWithTextID(Color color, string textID)
    {
        var str = Singleton<LocalizationManager>.Instance.GetText(textID);
        AddRecord(color, str);
    }
    
    public void AddRecordWithTextID(Color color, string textID,string arg0)
    {
        var str = Singleton<LocalizationManager>.Instance.FormatTextID(textID,arg0);
        AddRecord(color, str);
    }

    public void AddRecordWithTextID(Color color, string textID, string arg0,string arg1)
    {
        var str = Singleton<LocalizationManager>.Instance.FormatTextID(textID, arg0,arg1);
        AddRecord(color, str);
    }

    public void AddRecordWithTextID(RecordType recordType, string textID)
    {
        var str = Singleton<LocalizationManager>.Instance.GetText(textID);
        AddRecord(recordType,str);
    }
    
    public void ShowQuestMessage(QuestMessageData messageData)
    {
        if (!SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.QuestMessage);
        }
        EventDispatcher.Broadcast("AddMessageData", messageData);
    }
    
    public void ClearRecord()
    {
        // Every record goes back to the pool before the list is cleared, so later GetRecordData
        // calls reuse them.
        foreach (var record in mUserData.RecordList)
        {
            RecycleRecord(record);
        }
        mUserData.RecordList.Clear();
        EventDispatcher.Broadcast("Record.ClearRecord");
    }

    
    public RecordData GetRecordData(int type,Color color, string text)
    {
        // Overwrites all three fields of a pooled instance, so nothing from its previous use
        // remains; callers must not keep references to records they recycled.
        if (RecordStack.Count>0)
        {
            var data = RecordStack.Pop();
            data.Type = type;
            data.Color = color;
            data.Text = text;
            return data;
        }
        var newData = new RecordData()
        {
            Type = type,
            Color = color,
            Text = text,
        };
        return newData;
    }

    /// <summary>
    /// The record is neither reset nor checked, so each instance must be pushed once and no longer
    /// used by its owner.
    /// </summary>
    public void RecycleRecord(RecordData record)
    {
        RecordStack.Push(record);
    }
    
    public void ShowItemGainFloatText(string itemName, int amount)
    {
        // Only accumulates: TryGetValue leaves v at 0 for a new name, so "Wood" +3 then +2 in one
        // frame becomes one floating text showing 5.
        ItemGainAmountMap.TryGetValue(itemName, out var v);
        ItemGainAmountMap[itemName] = (v + amount);
    }
    
    public void ShowItemConsumedFloatText(string itemName, int amount)
    {
        ItemConsumedAmountMap.TryGetValue(itemName, out var v);
        ItemConsumedAmountMap[itemName] = (v + amount);
    }

    private void GameLateUpdate()
    {
        // Consumed totals are shown before gained ones; each map is cleared after its loop, since
        // clearing inside the foreach would invalidate the enumeration.
        if (ItemConsumedAmountMap!=null && ItemConsumedAmountMap.Count>0)
        {
            foreach (var kv in ItemConsumedAmountMap)
            {
                var str = Singleton<LocalizationManager>.Instance.FormatTextID("2042", kv.Key,kv.Value.ToString());
                AddFloatText(str);
            }
            ItemConsumedAmountMap.Clear();
        }

        if (ItemGainAmountMap!=null && ItemGainAmountMap.Count>0)
        {
            foreach (var kv in ItemGainAmountMap)
            {
                var str = Singleton<LocalizationManager>.Instance.FormatTextID("1578", kv.Key,kv.Value.ToString());
                AddFloatText(str);
            }
            ItemGainAmountMap.Clear();
        }
    }
}
