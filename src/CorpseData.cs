/*
 * Manages corpse records: CorpseModel builds a CorpseData from a map entity and character, files
 * it in CorpseDataMap under a fresh ID, and hands back released objects through a stack pool. Each
 * corpse's Decay advances it through stages 0, 1 and 2 and schedules the next step in absolute
 * quarters, while its name and description are looked up from stage-indexed text lists. Decapitate
 * turns a fresh or stage-1 corpse into a head item and marks it headless, which switches all later
 * text to the headless lists. Release is the way out: it drops the map entry and returns the
 * object to the pool, where GenerateCorpse may reuse it.
 */
using System.Collections.Generic;
using UnityEngine;
using Custom;
using UnityEngine.Events;

/// <summary>
/// Pooled corpse record. Decaying goes 0 (fresh), 1, 2 and beyond; text lookups clamp at 2.
/// </summary>
public class CorpseData
{
    /// <summary>
    /// Key of this corpse in CorpseDataMap, taken from CorpseUserData.NextID when the corpse is
    /// generated.
    /// </summary>
    public int ID;
    public string ChrInfoID;
    public string EntityID;
    public string EntityInfoID;
    public string Alliance;
    public int ChrID;
    public int Gender;
    public string ChrDesc;
    public string ChrName;

    public int Decaying;
    /// <summary>
    /// Absolute quarter count, built from TimeModel's TotalQuarters plus CorpseModel's DecayTime,
    /// at which the next decay step is due.
    /// </summary>
    public int NextDecayTime;
    /// <summary>
    /// Set by Decapitate. It switches GetName and GetDesc to the gender-independent headless lists.
    /// GenerateCorpse sets it back to false when it reuses a pooled object.
    /// </summary>
    public bool Headless;
    public bool StopDecay;


    /// <summary>
    /// Only a fresh corpse with its head shows the character's own description, with the IT
    /// parameter replaced by the gender's pronoun text; later stages use generic text.
    /// </summary>
    public string GetDesc()
    {
        if (!Headless)
        {
            if (Decaying == 0)
            {
                // With ChrDesc "A tall man" and stage text "It lies still", the result is "A tall
                // man" on the first line and "It lies still" on the second, with IT then replaced
                // by the pronoun text.
                var desc = SingletonMonoBehaviour<CorpseModel>.Instance.GetDesc(Decaying, Gender);
                var genderTypeInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(Gender);
                var itText = Singleton<LocalizationManager>.Instance.GetText(genderTypeInfo.PersonID);
                // The builder comes from a shared pool, so it is returned only after ToString has
                // copied out the text.
                var stringBuilder = Custom.Util.GetStringBuilder();
                stringBuilder.AppendFormat("{0}\n{1}", ChrDesc, desc);
                stringBuilder.ReplaceParam("IT", itText);
                desc = stringBuilder.ToString();
                Custom.Util.RecycleStringBuiler(stringBuilder);
                return desc;
            }
            else
            {
                return SingletonMonoBehaviour<CorpseModel>.Instance.GetDesc(Decaying, Gender);
            }
        }
        else
        {
            return SingletonMonoBehaviour<CorpseModel>.Instance.GetHeadlessDesc(Decaying);
        }
    }

    /// <summary>
    /// Like GetDesc, only a fresh corpse with its head gets personal text: the stage-0 name with
    /// ENTITY replaced by ChrName. Every other case returns the generic name for the stage.
    /// </summary>
    public string GetName()
    {
        if (!Headless)
        {
            if (Decaying == 0)
            {
                var name = SingletonMonoBehaviour<CorpseModel>.Instance.GetName(Decaying, Gender);
                name = name.ReplaceParam("ENTITY", ChrName);
                return name;
            }
            else
            {
                return SingletonMonoBehaviour<CorpseModel>.Instance.GetName(Decaying, Gender);
            }
        }
        else
        {
            return SingletonMonoBehaviour<CorpseModel>.Instance.GetHeadlessName(Decaying);
        }
    }

    /// <summary>
    /// Returns exactly what GetName returns.
    /// </summary>
    public string GetFullName()
    {
        return GetName();
    }
    /// <summary>
    /// The map entry is removed before the object is pooled. After this call the instance can come
    /// back out of GenerateCorpse as a different corpse, so holders must drop their reference.
    /// </summary>
    public void Release()
    {
        SingletonMonoBehaviour<CorpseModel>.Instance.RemoveCorpse(ID);
        SingletonMonoBehaviour<CorpseModel>.Instance.RecycleCorpseData(this);
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Call when the decay time is reached. It schedules the next step DecayTime quarters ahead and
    /// describes the stage being left, naming the corpse only when leaving the fresh stage. It
    /// returns false once Decaying passes 2, signalling the corpse is fully decayed.
    /// </summary>
    public bool Decay(out string decayDesc)
    {
        // Unlike GenerateCorpse, no extra quarter is added here. With TotalQuarters 109 and
        // DecayTime 8, the next step is due at 117.
        NextDecayTime = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters + SingletonMonoBehaviour<CorpseModel>.Instance.mGameData.DecayTime;
        // The text belongs to the current stage, so it is read before Decaying is incremented
        // below.
        decayDesc = SingletonMonoBehaviour<CorpseModel>.Instance.GetDecayDesc(Decaying, Gender);
        if (Decaying == 0)
        {
            // GetName is called before Decaying is incremented so it still yields the personal
            // name.
            decayDesc = decayDesc.ReplaceParam("ENTITY", GetName());
        }
        // Starting from 0, successive calls move Decaying to 1, 2 and then 3 and return true, true
        // and false. Decaying stays at 3 afterwards, and the text lookups clamp it to index 2.
        Decaying++;
        if (Decaying > 2)
        {
            return false;
        }
        return true;
    }
}

/// <summary>
/// Saved state: the ID counter and every corpse not yet released, keyed by ID.
/// </summary>
public class CorpseUserData
{
    public int NextID;
    public Dictionary<int, CorpseData> CorpseDataMap;
}
/// <summary>
/// Each text list holds localization IDs indexed by decay stage. HeadItemInfoID is the item created
/// by Decapitate.
/// </summary>
public class CorpseGameData : BaseGameData
{
    public int DecayTime;
    public List<int> NameIDList;
    public List<int> RobotNameIDList;
    public List<int> DescIDList;
    public List<int> RobotDescIDList;
    public List<int> HeadLessNameIDList;
    public List<int> HeadLessDescIDList;
    public List<int> DecayedDescIDList;
    public List<int> RobotDecayedDescIDList;
    public string HeadItemInfoID;
}

public class CorpseModel : ModelBase<CorpseModel>, IModel
{
    ILogService mLogService;
    public CorpseUserData mUserData;
    public CorpseGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Corpse";
    }

    /// <summary>
    /// The pool sits outside mUserData, so SaveGame does not write it and UnloadUserData does not
    /// clear it.
    /// </summary>
    private Stack<CorpseData> CorpseDataCache = new Stack<CorpseData>();
    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Corpse, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }
    void IModel.LoadInfo()
    {
    }
    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// Both a null path and a save that fails to load give an empty map with NextID at 0.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<CorpseUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new CorpseUserData()
                {
                    NextID = 0,
                     CorpseDataMap = new Dictionary<int, CorpseData>()
                };
            }
        }
        else
        {
            mUserData = new CorpseUserData()
            {
                NextID = 0,
                CorpseDataMap = new Dictionary<int, CorpseData>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Clears reference fields only; the numeric fields and Headless are overwritten by
    /// GenerateCorpse on reuse.
    /// </summary>
    public void RecycleCorpseData(CorpseData corpse)
    {
        corpse.ChrInfoID = null;
        corpse.Alliance = null;
        corpse.EntityID = null;
        corpse.EntityInfoID = null;
        corpse.ChrDesc = null;
        corpse.ChrName = null;
        // Only the object is pooled here; the CorpseDataMap entry is left as it is. Release
        // removes that entry first.
        CorpseDataCache.Push(corpse);
    }

    public CorpseData GenerateCorpse(MapEntityData entityData)
    {
        // chr is used below without a null check, so TargetID must identify an existing character.
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entityData.TargetID);
        CorpseData corpse;
        // A pooled object keeps its old numeric fields until they are overwritten below.
        if (CorpseDataCache.Count > 0)
        {
            corpse = CorpseDataCache.Pop();
        }
        else
        {
            corpse = new CorpseData();
        }
        // NextID only grows, so IDs of released corpses are not reused even though the objects
        // are.
        corpse.ID = mUserData.NextID++;
        corpse.Decaying = 0;
        // The extra 1 delays the first decay by a quarter; with TotalQuarters 100 and DecayTime 8
        // the first decay is due at quarter 109.
        corpse.NextDecayTime = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters
            + mGameData.DecayTime + 1;
        corpse.Headless = false;
        corpse.ChrDesc = entityData.GetDesc();
        corpse.ChrName = entityData.GetName();
        corpse.ChrID = chr.ID;
        corpse.EntityID = entityData.ID;
        corpse.EntityInfoID = entityData.InfoID;
        corpse.Alliance = chr.Alliance;
        corpse.ChrInfoID = chr.InfoID;
        corpse.Gender = chr.GetGender();
        // Dictionary.Add throws if a corpse with this ID is already in the map.
        mUserData.CorpseDataMap.Add(corpse.ID, corpse);
        return corpse;
    }

    /// <summary>
    /// An ID that is not in the map is ignored.
    /// </summary>
    public void RemoveCorpse(int id)
    {
        mUserData.CorpseDataMap.Remove(id);
    }

    /// <summary>
    /// Each ID list must hold at least three entries, indexed 0 to 2 by decay stage.
    /// </summary>
    public string GetName(int decaying, int gender)
    {
        // Only the upper end is clamped: stage 3 reads index 2. A negative stage is passed through
        // unchanged.
        if (decaying > 2)
        {
            decaying = 2;
        }
        // Only the robot gender uses the robot list; every other gender shares the default list.
        if (gender != (int)GenderType.Robot)
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.NameIDList[decaying]);
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.RobotNameIDList[decaying]);
        }
    }

    public string GetDesc(int decaying, int gender)
    {
        if (decaying > 2)
        {
            decaying = 2;
        }
        if (gender != (int)GenderType.Robot)
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.DescIDList[decaying]);
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.RobotDescIDList[decaying]);
        }
    }

    /// <summary>
    /// Headless text takes no gender and has no robot variant.
    /// </summary>
    public string GetHeadlessName(int decaying)
    {
        if (decaying > 2)
        {
            decaying = 2;
        }
        return Singleton<LocalizationManager>.Instance.GetText(mGameData.HeadLessNameIDList[decaying]);
    }

    public string GetHeadlessDesc(int decaying)
    {
        if (decaying > 2)
        {
            decaying = 2;
        }
        return Singleton<LocalizationManager>.Instance.GetText(mGameData.HeadLessDescIDList[decaying]);
    }

    /// <summary>
    /// Decay passes in the stage being left, so index 0 describes the move from fresh to stage 1.
    /// </summary>
    public string GetDecayDesc(int decaying, int gender)
    {
        if (decaying > 2)
        {
            decaying = 2;
        }
        if (gender != (int)GenderType.Robot)
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.DecayedDescIDList[decaying]);
        }
        else
        {
            return Singleton<LocalizationManager>.Instance.GetText(mGameData.RobotDecayedDescIDList[decaying]);
        }
    }

    /// <summary>
    /// Returns null when no user data is loaded, as well as when the ID is not found.
    /// </summary>
    public CorpseData GetCorpseData(int dataID)
    {
        if (mUserData == null)
        {
            return null;
        }
        mUserData.CorpseDataMap.TryGetValue(dataID, out var corpse);
        return corpse;
    }

    /// <summary>
    /// Allowed only on a corpse that still has its head and has decayed fewer than 2 steps. A fresh
    /// head carries the character's identity; a stage-1 head gets generic rotten text. Returns
    /// false, after a record message, otherwise.
    /// </summary>
    public bool Decapitate(CorpseData corpseData, string mapID, string regionID)
    {
        if (!corpseData.Headless)
        {
            if (corpseData.Decaying < 2)
            {
                // One head item is generated into a pooled list, and list[0] relies on at least
                // one item being produced.
                var list = ListPool<ItemData>.Get();
                SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(mGameData.HeadItemInfoID, list, 1);
                var headItem = list[0];
                // Only a fresh head records whose head it was: the character's ID, info ID, name,
                // entity and alliance are stored as custom values on the item.
                if (corpseData.Decaying == 0)
                {
                    headItem.SetCustomStringValue(ItemStringValueType.CustomName,
                        Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.HeadName, corpseData.ChrName));
                    headItem.SetCustomIntValue(ItemIntValueType.PartOfChrID, corpseData.ChrID);
                    headItem.SetCustomStringValue(ItemStringValueType.PartOfChrInfoID, corpseData.ChrInfoID);
                    headItem.SetCustomStringValue(ItemStringValueType.PartOfChrName, corpseData.ChrName);
                    headItem.SetCustomStringValue(ItemStringValueType.PartOfEntityID, corpseData.EntityID);
                    headItem.SetCustomStringValue(ItemStringValueType.PartOfChrAlliance, corpseData.Alliance);
                }
                else
                {
                    headItem.SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.GetText(ConstText.RotHeadName));
                    headItem.SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.GetText(ConstText.RotHeadDesc));
                }
                // The corpse is marked headless before the head goes anywhere, so a head that does
                // not fit the backpack and is dropped still counts as taken.
                corpseData.Headless = true;
                // Recycling the list does not invalidate headItem, which was read out of it
                // beforehand.
                ListPool<ItemData>.Recycle(list);
                // Whether the leader has an item in the weapon slot decides between the by-hand
                // and with-weapon record text.
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                if (!chr.TryGetEquipItem((int)EquipmentPosition.Weapon, out var usedItem))
                {
                    var headlessDesc = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.DecapitateWithHand,
                        chr.GetName(), headItem.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, headlessDesc);
                }
                else
                {
                    var headlessDesc = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.DecapitateWithWeapon,
                        chr.GetName(), usedItem.GetName(), headItem.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, headlessDesc);
                }
                // If the backpack refuses the head, it is dropped on the given map and region
                // using the item's own Amount.
                if (!SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryAddBackpackItem(headItem, 1))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.DropItemInMap(headItem, headItem.Amount, mapID, regionID);
                }
                return true;
            }
            else
            {
                // Reached when Decaying is 2 or more, the stage the text calls a skeleton.
                var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotCutSkeleton);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            }
        }
        else
        {
            var noHead = Singleton<LocalizationManager>.Instance.GetText(ConstText.CorpseNoHead);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, noHead);
        }
        return false;
    }

    /// <summary>
    /// Corpses take no part in mods: nothing is saved or loaded, and the file count is always 0.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}
