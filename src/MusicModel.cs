/*
 * Loads the music tables from the global game-data store, keeps a per-save map of collected score
 * IDs, and answers lookups for instrument effects and sheet-music scores. A model manager drives
 * it through the IModel hooks: InitModel sets the name, LoadGameData fills mGameData, LoadUserData
 * fills mUserData, and SaveGame writes mUserData back. The lookup and collection methods read both
 * fields without checks, so they must run only after both loads. The static LoadExcelData reads a
 * workbook chosen in a file dialog, rebuilds both tables inside the existing JSON, and writes
 * Music.json. MusicScore and InstrumentEffectData turn that data into modifiers, stat changes and
 * zhenqi on a list of characters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using ExcelDataReader;
using LitJson;
using UnityEngine;

/// <summary>
/// Holds instrument and sheet-music effects from game data, plus which scores the player has
/// collected.
/// </summary>
public class MusicModel : ModelBase<MusicModel>, IModel
{
    /// <summary>
    /// Set in InitModel; only the game-data load failure is logged through it.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// After LoadUserData this is never null, because a missing save is replaced by an object with
    /// an empty map.
    /// </summary>
    public MusicUserData mUserData;

    /// <summary>
    /// Filled by LoadGameData; the lookups below dereference it and its tables directly.
    /// </summary>
    public MusicGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        // mName is both the save key for Load and Save and the prefix of the error text, so
        // renaming it would stop existing music saves from loading.
        this.mName = "Music";
    }

    void IModel.LoadGameData()
    {
        // A failed load is only logged; initialisation carries on without the music tables.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData<MusicGameData>(GameDataType.Music, out this.mGameData))
        {
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.AfterLoadGameData()
    {
    }
    
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // The name, type and trailing arguments match the Save call in SaveGame, so the two must
        // be changed together.
        this.mUserData = Singleton<DataManager>.Instance.Load<MusicUserData>(this.mName, DataType.User, path, 0UL, false);
        // A missing music save is not an error; collection starts empty.
        if (this.mUserData == null)
        {
            this.mUserData = new MusicUserData
            {
                CollectedMap = new Dictionary<string, bool>()
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
    }

    void IModel.SaveMod(ulong modID)
    {
    }

    /// <summary>
    /// The model declares zero mod files, and SaveMod and LoadModGameData are empty, so mod data is
    /// not read or written here.
    /// </summary>
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
    
    void IModel.SaveGame(string path)
    {
        // The collected map is the only user state this model persists.
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path, 0UL, false);
    }

    void IModel.LoadInfo()
    {
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, one score per collected ID still present
    /// in MusicScores; IDs missing from game data are skipped without notice. The order follows
    /// dictionary enumeration.
    /// </summary>
    public void GetCollectedScores(List<MusicScore> scores)
    {
        if (mUserData.CollectedMap == null)
        {
            return;
        }
        foreach (KeyValuePair<string, bool> keyValuePair in mUserData.CollectedMap)
        {
            MusicScore second;
            if (mGameData.MusicScores.TryGetValue(keyValuePair.Key, out second))
            {
                scores.Add(second);
            }
        }
    }

    public List<string> GetPlayTexts(int level)
    {
        // Level indexes the list directly, so it must be from 0 to PlayTexts.Count - 1.
        return mGameData.PlayTexts[level];
    }
    /// <summary>
    /// A null or empty ID returns false before the lookup, since Dictionary.TryGetValue throws on a
    /// null key.
    /// </summary>
    public bool TryGetInstrumentEffect(string itemInfoID, out InstrumentEffectData effect)
    {
        effect = null;
        return !string.IsNullOrEmpty(itemInfoID) && mGameData.InstrumentEffects.TryGetValue(itemInfoID, out effect);
    }

    /// <summary>
    /// Same guard as TryGetInstrumentEffect, so a null ID gives false rather than an exception.
    /// </summary>
    public bool TryGetMusicScore(string itemInfoID, out MusicScore score)
    {
        score = null;
        return !string.IsNullOrEmpty(itemInfoID) && mGameData.MusicScores.TryGetValue(itemInfoID, out score);
    }

    public bool IsMusicCollected(string itemInfoID)
    {
        // Guards only a missing save; a save whose CollectedMap is null throws here.
        return mUserData != null  && mUserData.CollectedMap.ContainsKey(itemInfoID);
    }
    
    /// <summary>
    /// Returns false when already collected, true on first collection.
    /// </summary>
    public bool CollectMusic(string itemInfoID)
    {
        // A save loaded with a null map gets a new one here, so collecting works on it.
        if (mUserData.CollectedMap == null)
        {
            mUserData.CollectedMap = new Dictionary<string, bool>();
        }
        // Only key presence counts; the stored value is always true, and a repeated ID leaves the
        // map unchanged.
        if (mUserData.CollectedMap.ContainsKey(itemInfoID))
        {
            return false;
        }
        mUserData.CollectedMap[itemInfoID] = true;
        return true;
    }
    
    public static void LoadExcelData()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.RegisterJsonExporter();
        string jsonStr = FileUtil.ReadGameText("Game/Music.json");
        MusicGameData gameData;
        // An empty or missing Music.json starts from two empty tables; PlayTexts and
        // NegativeComments are then left unset in the written file.
        if (string.IsNullOrEmpty(jsonStr))
        {
            gameData = new MusicGameData()
            {
                InstrumentEffects = new Dictionary<string, InstrumentEffectData>(),
                MusicScores = new Dictionary<string, MusicScore>()
            };
        }
        else
        {
            gameData = JsonMapper.ToObject<MusicGameData>(jsonStr);
            // Existing entries are cleared so the spreadsheet fully replaces both tables while
            // other fields of the JSON are kept.
            gameData.InstrumentEffects.Clear();
            gameData.MusicScores.Clear();
        }
        
        // The dialog opens in persistentDataPath and filters for xlsx and xls files; the rest of
        // the import runs only when a path comes back.
        string path = WindowsUtil.OpenFilePanel("打开Excel文件", Application.persistentDataPath, "*.xlsx;*.xls", "Excel文件");
        if (path.Length > 0)
        {
            using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (IExcelDataReader exceldataReader = ExcelReaderFactory.CreateReader(fileStream, null))
                {
                    // NextResult advances sheet by sheet, so every sheet is visited; only the two
                    // with these exact names are read and others are passed over.
                    do
                    {
                        if (exceldataReader.Name.Equals("乐器效果"))
                        {
                            // The first row is a header and is skipped.
                            exceldataReader.Read();
                            while (exceldataReader.Read())
                            {
                                // Column layout for this sheet: 0 ID, 2 description, 3 to 5
                                // integer properties, 6 zhenqi range, 7 buff ID, 8 buff duration,
                                // 9 cooldown modifier ID, 10 cooldown; column 1 is not read.
                                string musicID = exceldataReader.GetString(0);
                                if (string.IsNullOrEmpty(musicID))
                                {
                                    // The first row with an empty ID ends the sheet; rows after a
                                    // gap are ignored.
                                    break;
                                }
                                InstrumentEffectData effectData = new InstrumentEffectData()
                                {
                                    Properties = new Dictionary<int, int>()
                                };
                            
                                effectData.Desc = exceldataReader.GetString(2);
                                // Blank or non-numeric cells leave the property key absent rather
                                // than storing zero, so GetValue and ApplyEffect treat it as
                                // unset.
                                if (int.TryParse(exceldataReader.GetValue(3)?.ToString(), out int injuryValue))
                                {
                                    // Keys 0 to 4 must equal the InstrumentValue members that
                                    // GetValue and ApplyEffect cast to int, or those reads find
                                    // nothing.
                                    effectData.Properties[0] = injuryValue;
                                }

                                if (int.TryParse(exceldataReader.GetValue(4)?.ToString(), out int staminaValue))
                                {
                                    effectData.Properties[1] = staminaValue;
                                }

                                if (int.TryParse(exceldataReader.GetValue(5)?.ToString(), out int chanceValue))
                                {
                                    effectData.Properties[2] = chanceValue;
                                }
                            
                                if (int.TryParse(exceldataReader.GetValue(8)?.ToString(), out int buffValue))
                                {
                                    effectData.Properties[3] = buffValue;
                                }
                            
                                if (int.TryParse(exceldataReader.GetValue(10)?.ToString(), out int cooldownValue))
                                {
                                    effectData.Properties[4] = cooldownValue;
                                }
                            
                                string zhenqiValue = exceldataReader.GetValue(6)?.ToString();
                                if (!string.IsNullOrEmpty(zhenqiValue))
                                {
                                    // The cell holds "min,max", e.g. "10,20" gives a bonus range
                                    // of 10 to 20.
                                    string[] values = zhenqiValue.Split(',');
                                    // Both parts must be integers and the comma must be present,
                                    // otherwise int.Parse or the index throws and the whole import
                                    // stops before any JSON is written.
                                    effectData.BonusZhenqi.Min = int.Parse(values[0]);
                                    effectData.BonusZhenqi.Max = int.Parse(values[1]);
                                }

                                string buffID = exceldataReader.GetValue(7)?.ToString();
                                if (!string.IsNullOrEmpty(buffID))
                                {
                                    effectData.BuffID = buffID;
                                }
                            
                                string cooldownID = exceldataReader.GetValue(9)?.ToString();
                                if (!string.IsNullOrEmpty(cooldownID))
                                {
                                    effectData.CooldownModifierID = cooldownID;
                                }

                                // A later row with the same ID replaces the earlier one.
                                gameData.InstrumentEffects[musicID] = effectData;
                            }
                        }
                        else if (exceldataReader.Name.Equals("曲谱效果"))
                        {
                            // As in the other sheet, the header row is skipped.
                            exceldataReader.Read();
                            while (exceldataReader.Read())
                            {
                                // In this sheet the ID sits in column 2; columns 0 and 1 are not
                                // read.
                                string musicID = exceldataReader.GetString(2);
                                if (string.IsNullOrEmpty(musicID))
                                {
                                    break;
                                }
                                // Values holds per-level numbers; more than 10 comma-separated
                                // entries would overflow the array.
                                MusicScore score = new MusicScore{Values = new int[10]};
                                // These cells must be filled, since ToString is called without a
                                // null check.
                                score.NameID = exceldataReader.GetValue(3).ToString();
                                score.DescID = exceldataReader.GetValue(4).ToString();
                                score.DetailID = exceldataReader.GetValue(5).ToString();
                                score.BuffID = exceldataReader.GetValue(6).ToString();
                                
                                string values = exceldataReader.GetValue(7).ToString();
                                // For example "5,10,15" fills Values[0] to Values[2] with 5, 10
                                // and 15, and the remaining seven entries stay 0.
                                string[] value = values.Split(',');
                                for (int i = 0; i < value.Length; i++)
                                {
                                    score.Values[i] = int.Parse(value[i]);
                                }
                                
                                // Duplicate IDs overwrite, so the last row for an ID wins.
                                gameData.MusicScores[musicID] = score;
                            }
                        }
                    }
                    while (exceldataReader.NextResult());
                }
            }
            // JSON is written only when a file was picked; cancelling leaves Music.json untouched.
            JsonMapper.ToJson(FileUtil.GameDataDir + "Game/Music.json", gameData, false, true, null);
        }
    }
}

/// <summary>
/// A sheet-music entry: localization IDs for its texts, a buff modifier ID, and one number per
/// level where level n reads Values[n - 1].
/// </summary>
public class MusicScore
{
    public string NameID;
    
    public string DescID;
    
    public string DetailID;

    public string BuffID;
    
    public int[] Values;

    /// <summary>
    /// NameID and DescID are localization keys and are resolved on each call.
    /// </summary>
    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }
    
    public string GetDesc()
    {
        return Singleton<LocalizationManager>.Instance.GetText(DescID);
    }

    public string GetDetail(int level)
    {
        // Level 0 or below shows 0; level n shows Values[n - 1].
        return Singleton<LocalizationManager>.Instance.FormatTextID(DetailID, (level <= 0 ? 0 : Values[level - 1]).ToString());
    }

    public void ApplyEffect(List<Character> characters, int level)
    {
        // If BuffID names no known modifier, no character is touched.
        ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(BuffID);
        if (modifierInfo == null)
        {
            return;
        }
        // Level must be 1 or more, since level n reads Values[n - 1].
        int value = Values[level - 1];
        foreach (Character character in characters)
        {
            // A null modifier from AddModifier skips that character, and the remaining characters
            // are still processed.
            Modifier modifier = character.AddModifier(BuffID, -1, 1);
            if (modifier == null)
            {
                continue;
            }
            // The level value is stored on the modifier before its over-time values and properties
            // are computed, so both see it.
            modifier.SetCustomValue("music_value", value);
            // The context is taken from the pool and must be handed back with Recycle once
            // UpdateValuesOverTime is done.
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, modifier.ID);
            modifier.UpdateValuesOverTime(context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            // The pooled list is returned when the using block ends; UpdateProperties fills it and
            // SetProperties pairs it with the modifier's defined properties for this character.
            using (ListPool<float>.Block(out List<float> list))
            {
                modifier.UpdateProperties(list);
                SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(character, modifierInfo.Properties, list, CharacterStatUtility.StatAction.Use, StatSource.Modifier, true);
            }
        }
    }
}

/// <summary>
/// An instrument's effect on the listeners: healing and stamina amounts, a buff, a cooldown
/// modifier and a random zhenqi bonus, all filled from the spreadsheet import.
/// </summary>
public class InstrumentEffectData
{
    public string Desc;
    
    public Dictionary<int, int> Properties;

    public RandomValueInt BonusZhenqi;
    
    public string BuffID;
    
    public string CooldownModifierID;

    /// <summary>
    /// An absent key returns 0, because TryGetValue sets the out value to its default when the key
    /// is missing.
    /// </summary>
    public int GetValue(InstrumentValue key)
    {
        Properties.TryGetValue((int)key, out int value);
        return value;
    }

    public void ApplyEffect(List<Character> characters)
    {
        foreach (Character character in characters)
        {
            // Characters still carrying the cooldown modifier get nothing from this play.
            if (!string.IsNullOrEmpty(CooldownModifierID) && character.HasModifier(CooldownModifierID))
            {
                continue;
            }
            // Each recovery step runs only when its key exists, so a blank spreadsheet cell means
            // no recovery rather than a recovery of zero.
            if (Properties.TryGetValue((int) InstrumentValue.TreatValue, out var injuryValue))
            {
                // Sheet values are scaled by 1000 before use, e.g. 5 becomes 5000.
                character.RecoverAllInjury(injuryValue * 1000);
            }
            if (Properties.TryGetValue((int) InstrumentValue.StaminaRecoverValue, out var staminaValue))
            {
                character.ChangeStatRawValue(CharacterPropertyType.Stamina, staminaValue * 1000);
            }
            if (!string.IsNullOrEmpty(BuffID))
            {
                // A missing buff or cooldown duration falls back to 0.
                Properties.TryGetValue((int) InstrumentValue.BuffDuration, out var buffValue);
                // The buff is added only when a BuffID was given; its duration comes from the
                // BuffDuration property.
                character.AddModifier(BuffID, buffValue, 1);
            }
            if (!string.IsNullOrEmpty(CooldownModifierID))
            {
                Properties.TryGetValue((int) InstrumentValue.Cooldown, out var cooldownValue);
                // Adding the cooldown modifier here is what makes the check at the top of the loop
                // skip this character on a later play.
                character.AddModifier(CooldownModifierID, cooldownValue, 1);
            }
            // A new random roll is made for each character, and only a positive result is passed
            // to AddZhenqi.
            var zhenqi = BonusZhenqi.GetValue();
            if (zhenqi > 0)
            {
                SingletonMonoBehaviour<ChannelModel>.Instance.AddZhenqi(character.ID, zhenqi);
            }
        }
    }
}

/// <summary>
/// Keys are score IDs, the same keys used in MusicGameData.MusicScores.
/// </summary>
public class MusicUserData
{
    public Dictionary<string, bool> CollectedMap;
}

public class MusicGameData : BaseGameData
{
    /// <summary>
    /// Keyed by the item-info ID in column 0 of the instrument sheet.
    /// </summary>
    public Dictionary<string, InstrumentEffectData> InstrumentEffects;
    
    /// <summary>
    /// Keyed by the ID in column 2 of the score sheet.
    /// </summary>
    public Dictionary<string, MusicScore> MusicScores;
    
    /// <summary>
    /// Indexed by level through GetPlayTexts; the spreadsheet import does not set it and only keeps
    /// what the existing JSON held.
    /// </summary>
    public List<List<string>> PlayTexts;

    public List<string> NegativeComments;
}
