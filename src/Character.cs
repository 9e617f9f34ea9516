/*
 * Reads and writes a character's saved state as JSON, and derives display text, age and lifespan
 * from that state. InitExportNameMap must run before Convert or Export, because both look up every
 * JSON key through the static ExportNameMap. That map is keyed by field name and filled by
 * reflection from the ExportName attributes. Convert rebuilds a Character from a parsed JSON node,
 * trying the short key first and, for most fields, the plain field name next. Export writes the
 * same shape back, leaving out defaults and empty collections. Convert creates the collections
 * that stand in for them. While loading modifiers, Convert also hands each one to this character
 * and gathers its state flags.
 */
using System.Text;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Custom;
using UnityEngine;

public partial class Character
{   
    /// <summary>
    /// The ExportName value is the short key used in saved JSON; Convert and Export reach it
    /// through ExportNameMap using the field name as the lookup key.
    /// </summary>
    [ExportName("0")] public int ID;
    [ExportName("1")] public string InfoID;
    [ExportName("3")] public string Name;
    [ExportName("4")] public string LaityName;
    [ExportName("5")] public int ChrClass;
    [ExportName("6")] public int Age;
    [ExportName("7")] public int Gender;
    [ExportName("8")] public int Nature;
    [ExportName("9")] public string Alliance;
    [ExportName("11")] public int Gen;
    [ExportName("12")] public bool Betrayed;
    [ExportName("13")] public Dictionary<int, int> EquipMap;
    [ExportName("14")] public List<int> Backpack;
    [ExportName("15")] public Dictionary<string, MartialSkillData> MartialSkills;
    [ExportName("16")] public Dictionary<string, KnowledgeSkillData> KnowledgeSkills;
    [ExportName("17")] public Dictionary<int, string> EquipMartials;
    [ExportName("18")] public Dictionary<int, string> SecondEquipMartials;

    [ExportName("19")] public Dictionary<string, InjuryData> InjuryMap;
    [ExportName("20")] public List<int> PoisonList;
    [ExportName("21")] public Dictionary<int, ICharacterStat> Stats;
    /// <summary>
    /// Though private, this field is still exported, because InitExportNameMap reflects over
    /// non-public fields too. It maps a modifier info ID to the IDs of modifier instances this
    /// character owns.
    /// </summary>
    [ExportName("22")] private Dictionary<string, List<int>> ModifierIDMap;
    /// <summary>
    /// Convert reads both this and ChangedFactors from either integer or floating JSON numbers and
    /// stores them as float.
    /// </summary>
    [ExportName("23")] public Dictionary<int, float> ChangedConsts;
    [ExportName("24")] public Dictionary<int, float> ChangedFactors;
    [ExportName("25")] public Dictionary<string, int> ItemUsedCountMap;
    /// <summary>
    /// Unlike the other collections, this list and characterSettings stay null after Convert when
    /// their key is absent from the JSON.
    /// </summary>
    [ExportName("26")] public List<string> Characteristics;//性格特性
    [ExportName("27")] public List<CharacterSettingData> characterSettings;//角色细节
    [ExportName("28")] public float Potential;
    [ExportName("29")] public PlayerCharacterData playerData;

    [ExportName("30")] public string CustomTitle;
    [ExportName("31")] public string CustomNickName;
    [ExportName("32")] public int ElapsedDays;
    [ExportName("33")] public int LifeSpan;

    /// <summary>
    /// These fields and the properties below carry no ExportName attribute, so Export never writes
    /// them and Convert never restores them.
    /// </summary>
    private Dictionary<string, int> FavorKnowledgeMap;
    private int TotalEquipWeight;
    private int rank;

    public Dictionary<int, Dictionary<int, int>> MartialAdditionMap { get; set; }
    public int LiterateAddition { get;set ; }

    /// <summary>
    /// Stays null until InitExportNameMap runs; Convert and Export index it directly, so a missing
    /// entry throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<string, string> ExportNameMap;

    public int UpdateID{ get ; set ; }

    /// <summary>
    /// Looked up again through CharacterModel on every access and may be null, which is why the
    /// name helpers check it before use.
    /// </summary>
    public virtual CharacterInfo Info => CharacterModel.Instance.GetChrInfoByID(InfoID);

    private HashSet<int> DisabledJobs;
    /// <summary>
    /// These are built in Convert by OR-ing the flags of every modifier info that still has at
    /// least one live modifier on this character.
    /// </summary>
    private ModifierState ContainState;
    private ModifierState AvoidState;

    /// <summary>
    /// Fields are read in a fixed order, and ID comes first. The ModifierIDMap step stamps chr.ID
    /// onto each modifier as its owner, so ID must already be set by then.
    /// </summary>
    public static Character Convert(IJsonWrapper input)
    {
        var chr = new Character();
        // Scalars keep their default value when neither key is present. ElapsedDays, LifeSpan,
        // CustomTitle and CustomNickName below have no field-name fallback and are read only under
        // the short key.
        if (input.TryGetData(ExportNameMap["ID"], out var data) || input.TryGetData("ID", out data))
        {
            chr.ID = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["InfoID"], out data) || input.TryGetData("InfoID", out data))
        {
            chr.InfoID = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["ElapsedDays"],out data))
        {
            chr.ElapsedDays = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["LifeSpan"],out data))
        {
            chr.LifeSpan = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["CustomTitle"], out data))
        {
            chr.CustomTitle = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["CustomNickName"], out data))
        {
            chr.CustomNickName = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["Name"], out data) || input.TryGetData("Name", out data))
        {
            chr.Name = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["LaityName"], out data) || input.TryGetData("LaityName", out data))
        {
            chr.LaityName = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["ChrClass"], out data) || input.TryGetData("ChrClass", out data))
        {
            chr.ChrClass = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["Age"], out data) || input.TryGetData("Age", out data))
        {
            chr.Age = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["Gender"], out data) || input.TryGetData("Gender", out data))
        {
            chr.Gender = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["Nature"], out data) || input.TryGetData("Nature", out data))
        {
            chr.Nature = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["Alliance"], out data) || input.TryGetData("Alliance", out data))
        {
            chr.Alliance = data?.GetString();
        }
        if (input.TryGetData(ExportNameMap["Gen"], out data) || input.TryGetData("Gen", out data))
        {
            chr.Gen = data.GetInt();
        }
        if (input.TryGetData(ExportNameMap["Betrayed"], out data) || input.TryGetData("Betrayed", out data))
        {
            chr.Betrayed = data.GetBoolean();
        }
        // The collections from here to ItemUsedCountMap are created before the key check, so a
        // loaded character has empty rather than null collections even when Export left them out.
        chr.EquipMap = new Dictionary<int, int>();
        if (input.TryGetData(ExportNameMap["EquipMap"], out data) || input.TryGetData("EquipMap", out data))
        {
            // JSON object keys arrive as strings and are turned back into integer slots with
            // int.Parse. For example, {"3": 1052} becomes EquipMap[3] = 1052. A non-numeric key
            // makes int.Parse throw.
            foreach (var o3 in (IDictionary)data)
            {
                var entry3 = (DictionaryEntry)o3;
                chr.EquipMap.Add(int.Parse(entry3.Key as string), (entry3.Value as IJsonWrapper).GetInt());
            }
        }
        chr.Backpack = new List<int>();
        if (input.TryGetData(ExportNameMap["Backpack"], out data) || input.TryGetData("Backpack", out data))
        {
            foreach (IJsonWrapper jsonObject in (IEnumerable)data)
            {
                chr.Backpack.Add(jsonObject.GetInt());
            }
        }
        chr.MartialSkills = new Dictionary<string, MartialSkillData>();
        if (input.TryGetData(ExportNameMap["MartialSkills"], out data) || input.TryGetData("MartialSkills", out data))
        {
            // Accepts both the array form that Export writes and an object keyed by ID. Entries
            // whose ID is null are dropped. The indexer is used, so a later entry with the same ID
            // replaces an earlier one instead of throwing.
            if (data.IsArray)
            {
                foreach (IJsonWrapper jsonObject3 in (IEnumerable)data)
                {
                    var martialSkillData = MartialSkillData.Convert(jsonObject3);
                    if (martialSkillData.ID != null)
                    {
                        chr.MartialSkills[martialSkillData.ID] = martialSkillData;
                    }
                }
            }
            else
            {
                foreach (var o4 in (IDictionary)data)
                {
                    var entry4 = (DictionaryEntry)o4;
                    var martialSkillData2 = MartialSkillData.Convert(entry4.Value as IJsonWrapper);
                    if (martialSkillData2.ID != null)
                    {
                        chr.MartialSkills[martialSkillData2.ID] = martialSkillData2;
                    }
                }
            }
        }
        // Same array-or-object handling as MartialSkills: null IDs are skipped and a repeated ID
        // keeps the last entry.
        chr.KnowledgeSkills = new Dictionary<string, KnowledgeSkillData>();
        if (input.TryGetData(ExportNameMap["KnowledgeSkills"], out data) || input.TryGetData("KnowledgeSkills", out data))
        {
            if (data.IsArray)
            {
                foreach (IJsonWrapper jsonObject4 in (IEnumerable)data)
                {
                    var knowledgeSkillData = KnowledgeSkillData.Convert(jsonObject4);
                    if (knowledgeSkillData.ID != null)
                    {
                        chr.KnowledgeSkills[knowledgeSkillData.ID] = knowledgeSkillData;
                    }
                }
            }
            else
            {
                foreach (var o5 in (IDictionary)data)
                {
                    var entry5 = (DictionaryEntry)o5;
                    var knowledgeSkillData2 = KnowledgeSkillData.Convert(entry5.Value as IJsonWrapper);
                    if (knowledgeSkillData2.ID != null)
                    {
                        chr.KnowledgeSkills[knowledgeSkillData2.ID] = knowledgeSkillData2;
                    }
                }
            }
        }
        chr.EquipMartials = new Dictionary<int, string>();
        if (input.TryGetData(ExportNameMap["EquipMartials"], out data) || input.TryGetData("EquipMartials", out data))
        {
            foreach (var o6 in (IDictionary)data)
            {
                var entry6 = (DictionaryEntry)o6;
                // The slot key is parsed as an integer, and the martial ID may be stored as null
                // because of the null-conditional read.
                chr.EquipMartials.Add(int.Parse(entry6.Key as string), (entry6.Value as IJsonWrapper)?.GetString());
            }
        }
        chr.SecondEquipMartials = new Dictionary<int, string>();
        if (input.TryGetData(ExportNameMap["SecondEquipMartials"], out data) || input.TryGetData("SecondEquipMartials", out data))
        {
            foreach (var o7 in (IDictionary)data)
            {
                var entry7 = (DictionaryEntry)o7;
                chr.SecondEquipMartials.Add(int.Parse(entry7.Key as string), (entry7.Value as IJsonWrapper)?.GetString());
            }
        }
        // Injuries use the same array-or-object form and are keyed by the ID each InjuryData
        // reports.
        chr.InjuryMap = new Dictionary<string, InjuryData>();
        if (input.TryGetData(ExportNameMap["InjuryMap"], out data) || input.TryGetData("InjuryMap", out data))
        {
            if (data.IsArray)
            {
                foreach (IJsonWrapper jsonObject5 in (IEnumerable)data)
                {
                    var injuryData = InjuryData.Convert(jsonObject5);
                    if (injuryData.ID != null)
                    {
                        chr.InjuryMap[injuryData.ID] = injuryData;
                    }
                }
            }
            else
            {
                foreach (var o8 in (IDictionary)data)
                {
                    var entry8 = (DictionaryEntry)o8;
                    var injuryData2 = InjuryData.Convert(entry8.Value as IJsonWrapper);
                    if (injuryData2.ID != null)
                    {
                        chr.InjuryMap[injuryData2.ID] = injuryData2;
                    }
                }
            }
        }
        // Poisons are stored as a plain array of integers, read in order.
        chr.PoisonList = new List<int>();
        if (input.TryGetData(ExportNameMap["PoisonList"], out data) || input.TryGetData("PoisonList", out data))
        {
            foreach (IJsonWrapper jsonObject6 in (IEnumerable)data)
            {
                chr.PoisonList.Add(jsonObject6.GetInt());
            }
        }
        chr.Stats = new Dictionary<int, ICharacterStat>();
        if (input.TryGetData(ExportNameMap["Stats"], out data) || input.TryGetData("Stats", out data))
        {
            foreach (var o9 in (IDictionary)data)
            {
                var entry9 = (DictionaryEntry)o9;
                var jsonData = entry9.Value as IJsonWrapper;
                IJsonWrapper jsonData2;
                // Each stat carries a type tag under "t" or "Type". A value of 0 selects
                // SimpleCharacterStat and any other value selects ComplexCharacterStat. A stat
                // with neither tag is skipped without error.
                if (jsonData.TryGetData("t", out jsonData2) || jsonData.TryGetData("Type", out jsonData2))
                {
                    if (jsonData2.GetInt() == 0)
                    {
                        chr.Stats.Add(int.Parse(entry9.Key as string), SimpleCharacterStat.Convert(jsonData));
                    }
                    else
                    {
                        chr.Stats.Add(int.Parse(entry9.Key as string), ComplexCharacterStat.Convert(jsonData));
                    }
                }
            }
        }
        
        chr.ModifierIDMap = new Dictionary<string, List<int>>();
        if (input.TryGetData(ExportNameMap["ModifierIDMap"], out data) || input.TryGetData("ModifierIDMap", out data))
        {
            foreach (var o10 in (IDictionary)data)
            {
                var entry10 = (DictionaryEntry)o10;
                // An entry whose key matches no known modifier info is skipped entirely, so it is
                // not even kept as an empty list.
                var modifierInfoByID = ModifierModel.Instance.GetModifierInfoByID(entry10.Key as string);
                if (modifierInfoByID == null)
                {
                    continue;
                }

                var list = new List<int>();
                var list2 = entry10.Value as IList;
                for (var i = 0; i < list2.Count; i++)
                {
                    // Each stored integer is resolved to a live modifier. It is kept only if that
                    // modifier exists and belongs to the info named by the key; kept modifiers are
                    // stamped with this character as owner.
                    var @int = ((IJsonWrapper)list2[i]).GetInt();
                    var modifier = ModifierModel.Instance.GetModifier(@int);
                    if (modifier != null && modifier.InfoID == modifierInfoByID.ID)
                    {
                        modifier.OwnerID = chr.ID;
                        list.Add(@int);
                    }    
                }

                // Flags are merged only when at least one modifier survived. The list is still
                // added below even when empty.
                if (list.Count > 0)
                {
                    chr.ContainState |= modifierInfoByID.ContainState;
                    chr.AvoidState |= modifierInfoByID.AvoidState;
                }

                chr.ModifierIDMap.Add(entry10.Key as string, list);
            }
        }
        chr.ChangedConsts = new Dictionary<int, float>();
        if (input.TryGetData(ExportNameMap["ChangedConsts"], out data) || input.TryGetData("ChangedConsts", out data))
        {
            foreach (var o11 in (IDictionary)data)
            {
                var entry11 = (DictionaryEntry)o11;
                var jsonData2 = entry11.Value as IJsonWrapper;
                // A JSON number may be parsed as int or as double, so both paths are needed to
                // store the value as float. For example, 2 and 2.5 become 2f and 2.5f.
                if (jsonData2.IsInt)
                {
                    chr.ChangedConsts.Add(int.Parse(entry11.Key as string), (float)jsonData2.GetInt());
                }
                else
                {
                    chr.ChangedConsts.Add(int.Parse(entry11.Key as string), (float)jsonData2.GetDouble());
                }
            }
        }
        chr.ChangedFactors = new Dictionary<int, float>();
        if (input.TryGetData(ExportNameMap["ChangedFactors"], out data) || input.TryGetData("ChangedFactors", out data))
        {
            foreach (var o12 in (IDictionary)data)
            {
                var entry12 = (DictionaryEntry)o12;
                var jsonData2 = entry12.Value as IJsonWrapper;
                if (jsonData2.IsInt)
                {
                    chr.ChangedFactors.Add(int.Parse(entry12.Key as string), (float)jsonData2.GetInt());
                }
                else
                {
                    chr.ChangedFactors.Add(int.Parse(entry12.Key as string), (float)jsonData2.GetDouble());
                }
            }
        }
        // Counts are keyed by the item ID string exactly as written in the JSON.
        chr.ItemUsedCountMap = new Dictionary<string, int>();
        if (input.TryGetData(ExportNameMap["ItemUsedCountMap"], out data) || input.TryGetData("ItemUsedCountMap", out data))
        {
            foreach (var o13 in (IDictionary)data)
            {
                var entry13 = (DictionaryEntry)o13;
                chr.ItemUsedCountMap.Add(entry13.Key as string, (entry13.Value as IJsonWrapper).GetInt());
            }
        }
        
        if (input.TryGetData(ExportNameMap["Characteristics"], out data) || input.TryGetData("Characteristics", out data))
        {
            chr.Characteristics = new List<string>();
            foreach (IJsonWrapper jsonObject in (IEnumerable)data)
            {
                chr.Characteristics.Add(jsonObject?.GetString());
            }
        }
        // Each element is converted by CharacterSettingData, in file order.
        if (input.TryGetData(ExportNameMap["characterSettings"], out data) || input.TryGetData("characterSettings", out data))
        {
            chr.characterSettings = new List<CharacterSettingData>();
            foreach (IJsonWrapper jsonObject in (IEnumerable)data)
            {
                chr.characterSettings.Add(CharacterSettingData.Convert(jsonObject));
            }
        }
        if (input.TryGetData(ExportNameMap["Potential"], out data) || input.TryGetData("Potential", out data))
        {
            // Read as double and narrowed to float, matching how Export writes the float back.
            chr.Potential = (float) data.GetDouble();
        }

        // Player-only data exists only when the key is present; otherwise playerData stays null,
        // and Export skips it in the same way.
        if (input.TryGetData(ExportNameMap["playerData"], out data) || input.TryGetData("playerData", out data))
        {
            chr.playerData = PlayerCharacterData.Convert(data);
        }
        return chr;
    }    
    
    /// <summary>
    /// Writes short keys from ExportNameMap. ID and InfoID are always written, while most other
    /// members are left out when they hold a default or an empty value.
    /// </summary>
    public static void Export(Character character, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName(ExportNameMap["ID"]);
        writer.Write(character.ID);
        writer.WritePropertyName(ExportNameMap["InfoID"]);
        writer.Write(character.InfoID);
        // Only positive values are written, so zero or negative days and lifespans come back as 0
        // after Convert.
        if (character.ElapsedDays > 0)
        {
            writer.WritePropertyName(ExportNameMap["ElapsedDays"]);
            writer.Write(character.ElapsedDays);
        }
        if (character.LifeSpan > 0)
        {
            writer.WritePropertyName(ExportNameMap["LifeSpan"]);
            writer.Write(character.LifeSpan);
        }
        // CustomTitle is omitted when empty, but CustomNickName is written whenever it is
        // non-null. An empty nickname therefore survives a save and still takes priority in
        // GetNickname.
        if (!string.IsNullOrEmpty(character.CustomTitle))
        {
            writer.WritePropertyName(ExportNameMap["CustomTitle"]);
            writer.Write(character.CustomTitle);
        }
        
        if (character.CustomNickName != null)
        {
            writer.WritePropertyName(ExportNameMap["CustomNickName"]);
            writer.Write(character.CustomNickName);
        }
        if (!string.IsNullOrEmpty(character.Name))
        {
            writer.WritePropertyName(ExportNameMap["Name"]);
            writer.Write(character.Name);
        }

        if (!string.IsNullOrEmpty(character.LaityName))
        {
            writer.WritePropertyName(ExportNameMap["LaityName"]);
            writer.Write(character.LaityName);
        }
        // ChrClass, Age, Gender, Nature, Alliance and Gen are written unconditionally, so they
        // always round-trip.
        writer.WritePropertyName(ExportNameMap["ChrClass"]);
        writer.Write(character.ChrClass);
        writer.WritePropertyName(ExportNameMap["Age"]);
        writer.Write(character.Age);
        writer.WritePropertyName(ExportNameMap["Gender"]);
        writer.Write(character.Gender);
        writer.WritePropertyName(ExportNameMap["Nature"]);
        writer.Write(character.Nature);
        writer.WritePropertyName(ExportNameMap["Alliance"]);
        writer.Write(character.Alliance);
        writer.WritePropertyName(ExportNameMap["Gen"]);
        writer.Write(character.Gen);
        // Only true is written; Convert leaves Betrayed false when the key is missing.
        if (character.Betrayed)
        {
            writer.WritePropertyName(ExportNameMap["Betrayed"]);
            writer.Write(character.Betrayed);
        }
        // Integer dictionary keys are written as strings, which is why Convert parses them back
        // with int.Parse.
        if (character.EquipMap != null && character.EquipMap.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["EquipMap"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<int, int> keyValuePair in character.EquipMap)
            {
                writer.WritePropertyName(((int)keyValuePair.Key).ToString());
                writer.Write(keyValuePair.Value);
            }
            writer.WriteObjectEnd(true);
        }
        if (character.Backpack != null && character.Backpack.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["Backpack"]);
            writer.WriteArrayStart();
            foreach (var i in character.Backpack)
            {
                writer.Write(i);
            }
            writer.WriteArrayEnd(true);
        }
        // Skill dictionaries are written as arrays of their values. Each value's own Export must
        // include its ID so that Convert's array branch can rebuild the keys.
        if (character.MartialSkills != null && character.MartialSkills.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["MartialSkills"]);
            writer.WriteArrayStart();
            foreach (KeyValuePair<string,MartialSkillData> data in character.MartialSkills)
            {
                data.Value.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }
        if (character.KnowledgeSkills != null && character.KnowledgeSkills.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["KnowledgeSkills"]);
            writer.WriteArrayStart();
            foreach (KeyValuePair<string,KnowledgeSkillData> data in character.KnowledgeSkills)
            {
                data.Value.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }
        if (character.EquipMartials != null && character.EquipMartials.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["EquipMartials"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<int,string> data in character.EquipMartials)
            {
                writer.WritePropertyName(((int)data.Key).ToString());
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd(true);
        }
        if (character.SecondEquipMartials != null && character.SecondEquipMartials.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["SecondEquipMartials"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<int,string> data in character.SecondEquipMartials)
            {
                writer.WritePropertyName(((int)data.Key).ToString());
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd(true);
        }
        if (character.InjuryMap != null && character.InjuryMap.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["InjuryMap"]);
            writer.WriteArrayStart();
            foreach (KeyValuePair<string, InjuryData> injuryData in character.InjuryMap)
            {
                injuryData.Value.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }
        // Poison IDs are written in list order as a bare integer array.
        if (character.PoisonList != null && character.PoisonList.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["PoisonList"]);
            writer.WriteArrayStart();
            foreach (var i in character.PoisonList)
            {
                writer.Write(i);
            }
            writer.WriteArrayEnd(true);
        }
        if (character.Stats != null && character.Stats.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["Stats"]);
            writer.WriteObjectStart();
            foreach (var keyValuePair2 in character.Stats)
            {
                // Stats flagged Dynamic but not ComplexStat are skipped and not saved. Any stat
                // value that is not a SimpleCharacterStat is treated as a ComplexCharacterStat.
                var property = CharacterModel.Instance.GetPropertyInfo((CharacterPropertyType) keyValuePair2.Key);
                if (!property.HasFlag(ChrPropertyFlags.ComplexStat) && property.HasFlag(ChrPropertyFlags.Dynamic))
                {
                    continue;
                }

                writer.WritePropertyName(keyValuePair2.Key.ToString());
                if (keyValuePair2.Value is SimpleCharacterStat stat)
                {
                    stat.Export(writer);
                }
                else
                {
                    ((ComplexCharacterStat) keyValuePair2.Value).Export(writer);
                }
            }
            writer.WriteObjectEnd(true);
        }
        // Modifier lists with no entries are not written. The flag given to WriteObjectEnd is true
        // only when at least one list was written, while every other block here passes true.
        if (character.ModifierIDMap.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["ModifierIDMap"]);
            writer.WriteObjectStart();
            bool item = false;
            foreach (var keyValuePair in character.ModifierIDMap)
            {
                if (keyValuePair.Value.Count > 0)
                {
                    item = true;
                    writer.WritePropertyName(keyValuePair.Key);
                    writer.WriteArrayStart();
                    foreach (var integer in keyValuePair.Value)
                    {
                        writer.Write(integer);
                    }
                    writer.WriteArrayEnd(true);
                }
            }
            writer.WriteObjectEnd(item);
        }
        // Constant and factor overrides are written as objects with the integer key turned into a
        // string.
        if (character.ChangedConsts != null && character.ChangedConsts.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["ChangedConsts"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<int,float> keyValuePair in character.ChangedConsts)
            {
                writer.WritePropertyName(keyValuePair.Key.ToString());
                writer.Write(keyValuePair.Value);
            }
            writer.WriteObjectEnd(true);
        }
        if (character.ChangedFactors != null && character.ChangedFactors.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["ChangedFactors"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<int,float> keyValuePair in character.ChangedFactors)
            {
                writer.WritePropertyName(keyValuePair.Key.ToString());
                writer.Write(keyValuePair.Value);
            }
            writer.WriteObjectEnd(true);
        }
        if (character.ItemUsedCountMap != null && character.ItemUsedCountMap.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["ItemUsedCountMap"]);
            writer.WriteObjectStart();
            foreach (KeyValuePair<string,int> keyValuePair in character.ItemUsedCountMap)
            {
                writer.WritePropertyName(keyValuePair.Key);
                writer.Write(keyValuePair.Value);
            }
            writer.WriteObjectEnd(true);
        }
        
        // Characteristics are written as a string array, and characterSettings through each
        // entry's own Export.
        if (character.Characteristics != null && character.Characteristics.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["Characteristics"]);
            writer.WriteArrayStart();
            foreach (string i in character.Characteristics)
            {
                writer.Write(i);
            }
            writer.WriteArrayEnd(true);
        }
        
        if (character.characterSettings != null && character.characterSettings.Count > 0)
        {
            writer.WritePropertyName(ExportNameMap["characterSettings"]);
            writer.WriteArrayStart();
            foreach (CharacterSettingData i in character.characterSettings)
            {
                i.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }
        // Potential is always written, even when it is zero.
        writer.WritePropertyName(ExportNameMap["Potential"]);
        writer.Write(character.Potential);
        if (character.playerData != null)
        {
            writer.WritePropertyName(ExportNameMap["playerData"]);
            character.playerData.Export(writer);
        }
        writer.WriteObjectEnd(true);
    }


    /// <summary>
    /// Fields are scanned with public and non-public instance binding. Properties are scanned with
    /// the default GetProperties, which returns public ones only. Each map entry is keyed by the
    /// member name, which is the string Convert and Export pass to the indexer.
    /// </summary>
    public static void InitExportNameMap()
    {
        Character.ExportNameMap = new Dictionary<string, string>();
        Type typeFromHandle = typeof(Character);
        FieldInfo[] fields = typeFromHandle.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        foreach (FieldInfo fieldInfo in fields)
        {
            if (fieldInfo.IsDefined(typeof(ExportNameAttribute), false))
            {
                string name = fieldInfo.GetCustomAttribute<ExportNameAttribute>().Name;
                Character.ExportNameMap[fieldInfo.Name] = name;
            }
        }
        PropertyInfo[] properties = typeFromHandle.GetProperties();
        foreach (PropertyInfo propertyInfo in properties)
        {
            if (propertyInfo.IsDefined(typeof(ExportNameAttribute), false))
            {
                string name2 = propertyInfo.GetCustomAttribute<ExportNameAttribute>().Name;
                Character.ExportNameMap[propertyInfo.Name] = name2;
            }
        }
    }

    /// <summary>
    /// The new ID takes the current NextChrID and then advances the counter. For example, NextChrID
    /// 12 gives ID 12 and leaves 13. Without user data the ID is 0. Collections not set here, such
    /// as KnowledgeSkills and Backpack, stay null.
    /// </summary>
    public static Character Construct(string chrInfoID)
    {
        var chr = new Character()
        {
            ID = CharacterModel.Instance.mUserData == null ? 0: CharacterModel.Instance.mUserData.NextChrID++,
            InfoID = chrInfoID,
            MartialSkills = new Dictionary<string, MartialSkillData>(),
            EquipMartials = new Dictionary<int, string>(),
            EquipMap = new Dictionary<int, int>(),
            Stats = new Dictionary<int, ICharacterStat>(),
            Characteristics = new List<string>(),
            ModifierIDMap = new Dictionary<string, List<int>>()
        };
        return chr;
    }
    
    /// <summary>
    /// The ID stays 0 and no counter is advanced. Only the listed collections are created, so
    /// ModifierIDMap stays null.
    /// </summary>
    public static EditorCharacter ConstructInEditor(string chrInfoID)
    {
        var chr = new EditorCharacter()
        {
            InfoID = chrInfoID,
            MartialSkills = new Dictionary<string, MartialSkillData>(),
            EquipMartials = new Dictionary<int, string>(),
            EquipMap = new Dictionary<int, int>(),
            Stats = new Dictionary<int, ICharacterStat>(),
            Characteristics = new List<string>(),
        };
        return chr;
    }

    public string GetName()
    {
        return Name;
    }

    /// <summary>
    /// Returns Name with color markup tags removed, for places that need plain text.
    /// </summary>
    public string GetColorlessName()
    {
        return TextFormater.StripColorTags(Name);
    }

    /// <summary>
    /// Priority order is a non-null custom nickname, even an empty one, then the info's nickname,
    /// then an empty string when Info is null.
    /// </summary>
    public string GetNickname()
    {
        if (CustomNickName!=null)
        {
            return CustomNickName;
        }
        else if (Info != null)
        {
            return Info.GetNickName();
        }
        return string.Empty;
    }

    /// <summary>
    /// Checks sources in order. A hidden title gives empty text. Next comes a school member's
    /// non-empty group, then the custom title, then the school leader or member text with the
    /// school name. After that, for others, come the info title, the betrayer title for a family
    /// alliance, and the preset title for Gen in its color markup.
    /// </summary>
    public string GetTitle()
    {
        if (CharacterModel.Instance.IsCharacterTitleHidden(this))
        {
            return string.Empty;
        }
        if (IsJoinedSchool() && !String.IsNullOrEmpty(playerData.Group))
        {
            return playerData.Group;
        }
        if (!string.IsNullOrEmpty(CustomTitle))
        {
            return CustomTitle;
        }
        if (this.IsJoinedSchool())
        {
            if (this.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID("1044", SchoolModel.Instance.mUserData.SchoolName);
            }
            return Singleton<LocalizationManager>.Instance.FormatTextID("1045", SchoolModel.Instance.mUserData.SchoolName);
        }
        else
        {
            AllianceInfo allianceInfo;
            
            if (this.Info != null)
            {
                string title = this.Info.GetTitle();
                if (!string.IsNullOrEmpty(title))
                {
                    return title;
                }
            }
            allianceInfo = AllianceModel.Instance.GetAllianceInfo(this.Alliance);
            // A betrayer of a family alliance gets the betrayer title instead of any preset title
            // for their generation.
            if (allianceInfo.IsFamily && this.Betrayed)
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.BetrayerTitle, allianceInfo.GetName());
            }
            // The preset title is looked up by Gen, and an empty result means no title. A
            // non-empty one is wrapped in a color tag whose color also depends on Gen.
            string presetTitle = allianceInfo.GetPresetTitle(this.Gen);
            if (presetTitle.Length > 0)
            {
                string titleColor = AllianceModel.Instance.GetTitleColor(this.Gen);
                return Singleton<LocalizationManager>.Instance.Format("<color={0}>{1}</color>", titleColor, presetTitle);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the text as title, space, nickname in corner brackets, then Name, with empty parts
    /// left out. For example, title "Elder", nickname "Iron" and name "Wu" give "Elder 「Iron」 Wu".
    /// </summary>
    public string GetFullName()
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        string title = this.GetTitle();
        if (title.Length > 0)
        {
            stringBuilder.Append(title);
            stringBuilder.Append(" ");
        }
        string nickname = this.GetNickname();
        if (nickname.Length > 0)
        {
            stringBuilder.AppendFormat("「{0}」 ", nickname);
        }
        stringBuilder.Append(this.Name);
        string result = stringBuilder.ToString();
        // The builder comes from a shared pool, so it is returned only after ToString has copied
        // its contents.
        Util.RecycleStringBuiler(stringBuilder);
        return result;
    }

    /// <summary>
    /// A non-empty info description wins, with its [IT] placeholder replaced by the gender's
    /// pronoun text. Otherwise the text starts with a fixed second-person word for the leader, or
    /// the pronoun for anyone else, followed by the appearance description for the current
    /// Appearance value.
    /// </summary>
    public string GetDesc()
    {
        GenderTypeInfo info = GetGenderInfo();

        string desc = this.Info.GetDesc();
        if (!string.IsNullOrEmpty(desc))
        {
            if (desc.Contains("[IT]"))
            {
                desc = desc.ReplaceParam("IT", Singleton<LocalizationManager>.Instance.GetText(info.PersonID));
            }
            return desc;
        }
        string text2 = (ID == CharacterModel.Instance.mUserData.LeaderChrID)
            ? "你"
            : Singleton<LocalizationManager>.Instance.GetText(info.PersonID);
        return text2 + Singleton<LocalizationManager>.Instance.GetAppearanceDesc(info.ID, GetCurrentValue(CharacterPropertyType.Appearance));
    }

    /// <summary>
    /// Age is clamped to at least 1. ElapsedDays is reset before SetLifeSpan because the lifespan
    /// is computed from GetRealAge, which adds the elapsed days.
    /// </summary>
    public void SetAge(int age)
    {
        Age = UnityEngine.Mathf.Clamp(age, 1, int.MaxValue);
        ElapsedDays = 0;
        SetLifeSpan();
    }

    /// <summary>
    /// A random roll picks an exclusive upper bound. A roll up to 0.6 gives 61, up to 0.9 gives 81,
    /// and above that gives 101, so lifespans reach at most 60, 80 or 100. The lower bound is one
    /// year past the real age.
    /// </summary>
    public void SetLifeSpan()
    {
        var age = GetRealAge();
        var min = age + 1;
        int max;
        var elapsed = UnityEngine.Random.value;
        if (elapsed <= 0.6f)
        {
            max = 61;
        }
        else if (elapsed <= 0.9f)
        {
            max = 81;
        }
        else
        {
            max = 101;
        }

        // When the real age already reaches the bound, it is lifted so the integer Range returns
        // exactly min. For example, real age 70 with a roll of 0.5 gives min 71 and max 72, so
        // LifeSpan is 71.
        if (max <= min)
        {
            max = min + 1;
        }
        LifeSpan = UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Every 120 elapsed days count as one year, and any remainder is dropped by integer division.
    /// For example, Age 20 with 250 days gives 22.
    /// </summary>
    public int GetRealAge()
    {
        return Age + (ElapsedDays / 120);
    }

    public int GetGender()
    {
        return Gender;
    }

    /// <summary>
    /// The pronoun is the localized text of the gender type's PersonID, the same text GetDesc uses.
    /// </summary>
    public string GetPersonalPronoun()
    {
        var info = CharacterModel.Instance.GetGenderTypeInfo(Gender);
        return Singleton<LocalizationManager>.Instance.GetText(info.PersonID);
    }

    /// <summary>
    /// Only gender codes 0, 1 and 3 count as human; every other code returns false.
    /// </summary>
    public bool IsHuman()
    {
        return Gender == 0 || Gender == 1 || Gender == 3;
    }

    /// <summary>
    /// Returns true only when this character has work data whose dispatch is Sleeping; no work data
    /// means false.
    /// </summary>
    public bool IsSleeping()
    {
        WorkData data = SchoolModel.Instance.GetWorkData(ID);
        if (data != null && data.Dispatch == DispatchType.Sleeping)
        {
            return true;
        }

        return false;
    }

    public int GetNature()
    {
        return Nature;
    }
}
