/*
 * Defines shared data types for JSON-backed game content. There is a generic two-value holder and
 * a composite key that pairs a ModID with an ID and reads and writes itself through LitJson. There
 * is also a pair of string-keyed maps and a base class whose static Convert reads a DataType
 * number from a JSON object, then deserializes the whole object into the matching subclass.
 * CompoundKey.Convert and Export use the same two property names, so a key written by Export reads
 * back through Convert with the same values. BaseGameData.Convert throws for any DataType it has
 * no case for.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plain mutable pair. The parameterless constructor leaves Item1 and Item2 at their type
/// defaults, for example null for reference types and 0 for int.
/// </summary>
public class CompoundData<T, K>
{
    public T Item1;
    public K Item2;

    public CompoundData()
    {

    }
    public CompoundData(T item1, K item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}

//由于数据包中ID可能相同，所以将数组中的元素变为一个结构体，从而可以区分出ID相同内容的物品
public struct CompoundKey
{
    /// <summary>
    /// ModID is an unsigned 64-bit number while ID is a signed int, so Convert reads them and
    /// Export writes them as different numeric types.
    /// </summary>
    public ulong ModID;
    public int ID;

    public CompoundKey(ulong modID, int id)
    {
        ModID = modID;
        ID = id;
    }

    public override bool Equals(object obj)
    {
        // obj is unboxed directly, so it must be a boxed CompoundKey: a null obj or an object of
        // another type makes the cast throw instead of returning false.
        var tempObj = (CompoundKey)obj;
        return tempObj.ModID == ModID && tempObj.ID == ID;
    }

    public bool Equals(CompoundKey target)
    {
        // This typed overload is picked when the argument is statically a CompoundKey; it avoids
        // boxing and gives the same result as the == operator.
        return target.ModID == ModID && target.ID == ID;
    }

    public override int GetHashCode()
    {
        // Hashes the (ModID, ID) value tuple, so keys that are equal under Equals and == also hash
        // equal, which lets CompoundKey serve as a Dictionary or HashSet key.
        return (ModID, ID).GetHashCode();
    }

    public override string ToString()
    {
        // Example: new CompoundKey(3, 7) prints as (3, 7).
        return $"({ModID}, {ID})";
    }

    public static bool operator ==(CompoundKey a, CompoundKey b)
    {
        return a.ModID == b.ModID && a.ID == b.ID;
    }

    public static bool operator !=(CompoundKey a, CompoundKey b)
    {
        return !(a.ModID == b.ModID && a.ID == b.ID);
    }

    /// <summary>
    /// This is the cached (0, 0) key returned by zero. Because CompoundKey is a struct, each read
    /// of zero yields a copy, so callers cannot change the cached value through it.
    /// </summary>
    private static readonly CompoundKey zeroValue = new CompoundKey(0, 0);
    public static CompoundKey zero => zeroValue;

    public static CompoundKey Convert(LitJson.IJsonWrapper input)
    {
        // Starting at (0, 0) means a missing ModID or ID property leaves that part at 0, so an
        // input with neither property converts to a key equal to zero.
        CompoundKey key = new CompoundKey(0, 0);
        LitJson.IJsonWrapper modIDWrapper;

        if (input.TryGetData("ModID", out modIDWrapper))
        {
            // A ModID the wrapper reports as Int is read with GetInt, and any other type is read
            // with GetLong; either result is then cast to ulong, so for example an Int of 42
            // becomes 42.
            if (modIDWrapper.GetJsonType() == LitJson.JsonType.Int)
            {
                key.ModID = (ulong)modIDWrapper.GetInt();
            }
            else
            {
                key.ModID = (ulong)modIDWrapper.GetLong();
            }
        }

        LitJson.IJsonWrapper IDWrapper;
        if (input.TryGetData("ID", out IDWrapper))
        {
            // ID has a single read path through GetInt, with no branch for a wider number as ModID
            // has.
            key.ID = IDWrapper.GetInt();
        }

        return key;
    }

    public static void Export(CompoundKey value, LitJson.JsonStreamWriter writer)
    {
        // Writes an object with ModID then ID, the same property names Convert looks up, so Export
        // followed by Convert reproduces the key.
        writer.WriteObjectStart();
        writer.WritePropertyName("ModID");
        writer.Write(value.ModID);
        writer.WritePropertyName("ID");
        writer.Write(value.ID);
        writer.WriteObjectEnd(true);
    }
}

public class BuildPackData<T>
{
    /// <summary>
    /// Both maps are keyed by string; nothing in this class links a DataMap entry to a TextMap
    /// entry.
    /// </summary>
    public Dictionary<string, T> DataMap;
    public Dictionary<string, LanguageData> TextMap;
}

public class BaseGameData
{
    public GameDataType DataType;

    public static BaseGameData Convert(LitJson.IJsonWrapper input)
    {
        int gameDataType = 0;
        // input is cast to IDictionary to index the DataType property, so it must implement that
        // interface. A null result leaves gameDataType at 0, and the switch then runs on enum
        // value 0.
        LitJson.IJsonWrapper jsonType = (LitJson.IJsonWrapper)((System.Collections.IDictionary)input)["DataType"];
        if (jsonType != null)
        {
            gameDataType = jsonType.GetInt();
        }

        // Each case deserializes the same input into its own subclass; for example, DataType Item
        // yields an ItemGameData. WudaoTower is the one case whose subclass, WudaoGameData, does
        // not repeat the enum name. A new GameDataType member needs a case here, otherwise it
        // falls to the default and throws.
        switch ((GameDataType)gameDataType)
        {
            case GameDataType.Alliance:
                return input.ToObject<AllianceGameData>();
            case GameDataType.Appreciate:
                return input.ToObject<AppreciateGameData>();
            case GameDataType.Archive:
                return input.ToObject<ArchiveGameData>();
            case GameDataType.Audio:
                return input.ToObject<AudioGameData>();
            case GameDataType.Battle:
                return input.ToObject<BattleGameData>();
            case GameDataType.Bounty:
                return input.ToObject<BountyGameData>();
            case GameDataType.Building:
                return input.ToObject<BuildingGameData>();
            case GameDataType.Challenge:
                return input.ToObject<ChallengeGameData>();
            case GameDataType.Channel:
                return input.ToObject<ChannelGameData>();
            case GameDataType.Character:
                return input.ToObject<CharacterGameData>();
            case GameDataType.ClassRoom:
                return input.ToObject<ClassRoomGameData>();
            case GameDataType.Clinic:
                return input.ToObject<ClinicGameData>();
            case GameDataType.CommonRegion:
                return input.ToObject<CommonRegionGameData>();
            case GameDataType.Corpse:
                return input.ToObject<CorpseGameData>();
            case GameDataType.Criminal:
                return input.ToObject<CriminalGameData>();
            case GameDataType.EscortAgency:
                return input.ToObject<EscortAgencyGameData>();
            case GameDataType.Fairyland:
                return input.ToObject<FairylandGameData>();
            case GameDataType.Farm:
                return input.ToObject<FarmGameData>();
            case GameDataType.Festival:
                return input.ToObject<FestivalGameData>();
            case GameDataType.Gamble:
                return input.ToObject<GambleGameData>();
            case GameDataType.Guide:
                return input.ToObject<GuideGameData>();
            case GameDataType.Injury:
                return input.ToObject<InjuryGameData>();
            case GameDataType.Item:
                return input.ToObject<ItemGameData>();
            case GameDataType.Kitchen:
                return input.ToObject<KitchenGameData>();
            case GameDataType.Knowledge:
                return input.ToObject<KnowledgeGameData>();
            case GameDataType.Map:
                return input.ToObject<MapGameData>();
            case GameDataType.MapEntity:
                return input.ToObject<MapEntityGameData>();
            case GameDataType.MapEntityAI:
                return input.ToObject<MapEntityAIGameData>();
            case GameDataType.MapInteraction:
                return input.ToObject<MapInteractionGameData>();
            case GameDataType.MartialCompete:
                return input.ToObject<MartialCompeteGameData>();
            case GameDataType.MartialSkill:
                return input.ToObject<MartialSkillGameData>();
            case GameDataType.Modifier:
                return input.ToObject<ModifierGameData>();
            case GameDataType.Obstacle:
                return input.ToObject<ObstacleGameData>();
            case GameDataType.PointStore:
                return input.ToObject<PointStoreGameData>();
            case GameDataType.Produce:
                return input.ToObject<ProduceGameData>();
            case GameDataType.RandomQuest:
                return input.ToObject<RandomQuestGameData>();
            case GameDataType.Recipe:
                return input.ToObject<RecipeGameData>();
            case GameDataType.Schedule:
                return input.ToObject<ScheduleGameData>();
            case GameDataType.School:
                return input.ToObject<SchoolGameData>();
            case GameDataType.SchoolShop:
                return input.ToObject<SchoolShopGameData>();
            case GameDataType.SchoolTheatre:
                return input.ToObject<SchoolTheatreGameData>();
            case GameDataType.Shop:
                return input.ToObject<ShopGameData>();
            case GameDataType.Smithy:
                return input.ToObject<SmithyGameData>();
            case GameDataType.SocialContact:
                return input.ToObject<SocialContactGameData>();
            case GameDataType.Forest:
                return input.ToObject<ForestGameData>();
            case GameDataType.Poison:
                return input.ToObject<PoisonGameData>();
            case GameDataType.Stable:
                return input.ToObject<StableGameData>();
            case GameDataType.Stope:
                return input.ToObject<StopeGameData>();
            case GameDataType.Tech:
                return input.ToObject<TechGameData>();
            case GameDataType.Time:
                return input.ToObject<TimeGameData>();
            case GameDataType.Tips:
                return input.ToObject<TipsGameData>();
            case GameDataType.Trigger:
                return input.ToObject<TriggerGameData>();
            case GameDataType.WineWorkshop:
                return input.ToObject<WineWorkshopGameData>();
            case GameDataType.WudaoTower:
                return input.ToObject<WudaoGameData>();
            case GameDataType.WulinCompetition:
                return input.ToObject<WulinCompetitionGameData>();
            case GameDataType.Music:
                return input.ToObject<MusicGameData>();
            default:
                // Reached for any value without a case, including numbers that match no
                // GameDataType member at all, so an unknown DataType ends in an exception rather
                // than a BaseGameData.
                throw new System.NotImplementedException();
        }
    }
}
