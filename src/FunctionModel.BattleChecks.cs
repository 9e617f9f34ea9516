/*
 * Condition and value functions for a script system, grouped by subject (quests, map entities,
 * characters, competitions, fairylands, martial skills, battle, modifiers). Each method evaluates
 * its arguments from a CustomFunction against a Context, queries a singleton model or
 * BattleManager, and writes a bool or int into a FunctionReturnData that it returns. Most bool
 * checks compare a computed condition with a bool argument, so one script function can test either
 * "is" or "is not", and fall back to a fixed answer when a lookup finds nothing. Argument holders
 * from GetArg(...).GetValue are passed to RecycleReturnData once read, unless the first one is
 * reused as the result.
 */
using System;
using static FunctionModel;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region 任务

    /// <summary>
    /// 是否在指定点追踪任务
    /// </summary>
    FunctionReturnData CheckQuestTracePos(CustomFunction function, Context context)
    {
        // Args: 0 is a position string, 1 is whether tracing is expected, 2 is the quest ID.
        FunctionReturnData data = GetReturnData();
        bool is_tracing = GetArgBoolValue(function, 1, context);
        // Starts from the "not tracing" answer, so a missing quest, a quest without extra trace
        // positions or a bad position string all report as not tracing. For example, with
        // is_tracing true and an unknown quest ID, the result is false.
        data.BoolValue = !is_tracing;

        string questID = GetArgObjectValue<string>(function, 2, context);
        QuestData quest = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestData(questID);
        if (quest?.ExtraTracePosList == null)
            return data;

        string posString = GetArgObjectValue<string>(function, 0, context);
        // The position string must split into a map ID and a region ID. Those two IDs are matched
        // against each entry of the quest's ExtraTracePosList; if the split fails, the default
        // answer stands.
        if (!TrySplitMapRegion(posString, out string mapID, out string regionID))
            return data;

        foreach (QuestData.MapRegion region in quest.ExtraTracePosList)
        {
            // Both IDs must match the same entry. The first match flips the result to is_tracing
            // and stops the scan.
            if (region.MapID == mapID && region.RegionID == regionID)
            {
                data.BoolValue = is_tracing;
                break;
            }
        }

        return data;
    }
    #endregion    

    #region 角色列表
    /// <summary>
    /// Args: 0 is the map entity ID, 1 is an EntityState given as an int, 2 is the expected answer.
    /// </summary>
    FunctionReturnData CheckEntityState(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        string entity_id = arg_0.ObjectValue as string;
        // Each argument holder is recycled as soon as its value is copied out, so later GetValue
        // calls may reuse it.
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        EntityState state = (EntityState)arg_1.IntValue;
        RecycleReturnData(arg_1);

        FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
        bool flag = arg_2.BoolValue;
        RecycleReturnData(arg_2);

        MapEntityData entity_data = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entity_id);

        // An entity with no data is treated as dead and in no other state. Asking whether it is
        // Dead with flag true gives true; asking about any other state with flag true gives false.
        if (entity_data == null)
        {
            data.BoolValue = ((EntityState.Dead == state) == flag);
        }
        else
        {
            data.BoolValue = (entity_data.CheckState(state) == flag);
        }

        return data;
    }

    /// <summary>
    /// Unlike most checks here, arg_0's holder is not recycled. It becomes the returned result
    /// after its string has been read.
    /// </summary>
    FunctionReturnData CheckEntityFollow(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        string entity_id = arg_0.ObjectValue as string;

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        // IsFollower's answer is compared with flag, so flag false asks whether the entity is not
        // a follower.
        arg_0.BoolValue = (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entity_id) == flag);

        return arg_0;
    }
    #endregion

    #region 角色
    /// <summary>
    /// Args: 0 is a character info ID, 1 is the expected NeedRandomName value.
    /// </summary>
    FunctionReturnData IsCharacterInfoRandomName(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string chrInfoID = GetArgObjectValue<string>(function, 0, context);
        CharacterInfo info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(chrInfoID);

        // When no info is found, flag is never read and BoolValue keeps whatever GetReturnData
        // supplied.
        if (info != null)
        {
            bool flag = GetArgBoolValue(function, 1, context);
            data.BoolValue = (info.NeedRandomName == flag);
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is a character ID read as an int. Its holder is reused as the result instead of being
    /// recycled.
    /// </summary>
    FunctionReturnData IsPlayer(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        Character player = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg_0.IntValue);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        // A missing character counts as not having joined the school. For example, an unknown ID
        // with flag false yields true.
        arg_0.BoolValue = ((player != null && player.IsJoinedSchool()) == flag);

        return arg_0;
    }

    /// <summary>
    /// The leader test compares the character's ID with LeaderChrID from CharacterModel's user
    /// data.
    /// </summary>
    FunctionReturnData IsPlayerLeader(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        Character player = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg_0.IntValue);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        // A missing character counts as not the leader, so only flag false can give true for an
        // unknown ID.
        arg_0.BoolValue = ((player != null && player.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID) == flag);

        return arg_0;
    }
    #endregion

    #region 武林大会相关
    /// <summary>
    /// Args: 0 is a character ID, 1 is the expected answer.
    /// </summary>
    FunctionReturnData IsCharacterWulinCompetitor(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        int chr_id = GetArgIntValue(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);

        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chr_id);
        // An unknown character is treated as not a competitor, so the result is !flag without
        // querying WulinCompetitionModel.
        if (chr == null)
        {
            data.BoolValue = !flag;
        }
        else
        {
            data.BoolValue = (SingletonMonoBehaviour<WulinCompetitionModel>.Instance.IsCompetitor(chr) == flag);
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected answer.
    /// </summary>
    FunctionReturnData IsWulinCompetitionStarted(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        bool flag = GetArgBoolValue(function, 0, context);
        // The test is true only while the competition user data State equals
        // CompetitionState.Ready; every other state counts as false before the comparison with
        // flag.
        data.BoolValue = (SingletonMonoBehaviour<WulinCompetitionModel>.Instance.mUserData.State == WulinCompetitionModel.CompetitionState.Ready) == flag;

        return data;
    }

    /// <summary>
    /// There is no polarity argument: the result is true exactly when MartialCompeteModel's state
    /// equals arg 0 cast to LunWuState. arg_0's holder is reused as the result.
    /// </summary>
    FunctionReturnData CheckLunWuState(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        LunWuState lunwu_state = (LunWuState)arg_0.IntValue;

        arg_0.BoolValue = (SingletonMonoBehaviour<MartialCompeteModel>.Instance.mUserData.State == lunwu_state);

        return arg_0;
    }
    #endregion

    #region 状态

    #region 仙境状态
    /// <summary>
    /// Args: 0 is a fairyland ID, 1 is a FairylandState given as an int. arg_0's holder becomes the
    /// result.
    /// </summary>
    FunctionReturnData CheckFairylandState(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        string fairyland_id = arg_0.ObjectValue as string;

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        FairylandState fairyland_state = (FairylandState)arg_1.IntValue;

        FairylandData fairyland_data = SingletonMonoBehaviour<FairylandModel>.Instance.GetFairylandData(fairyland_id);
        // An unknown fairyland matches no state and gives false.
        if (fairyland_data != null)
        {
            arg_0.BoolValue = fairyland_data.State == fairyland_state;
        }
        else
        {
            arg_0.BoolValue = false;
        }

        return arg_0;
    }
    #endregion

    #endregion

    #region 武功
    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is a martial skill ID. The result is true only when the
    /// entity's character currently has an attack martial skill with that ID.
    /// </summary>
    FunctionReturnData CheckBattleEntityAtkMartial(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        string martial_id = arg_1.ObjectValue as string;
        RecycleReturnData(arg_1);

        // A null entity yields no attack skill, and the check falls to false.
        MartialSkillData atk_martial = (entity != null) ? entity.Chr.GetAtkMartialSkill() : null;
        // The instance Equals is called on the skill's ID, so a null martial_id compares unequal
        // instead of being dereferenced.
        if (atk_martial != null && atk_martial.ID.Equals(martial_id))
        {
            data.BoolValue = true;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// A plain string comparison of args 0 and 1. Arg 2 picks the mode: true means equal, false
    /// means different. Two null strings count as equal.
    /// </summary>
    FunctionReturnData CheckMartial(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        string martial_target = arg_0.ObjectValue as string;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        string martial_id = arg_1.ObjectValue as string;
        RecycleReturnData(arg_1);

        FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
        bool include = arg_2.BoolValue;
        RecycleReturnData(arg_2);

        if (include)
        {
            data.BoolValue = (martial_target == martial_id);
        }
        else
        {
            data.BoolValue = (martial_target != martial_id);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a MartialSkillData, 1 is the expected answer, 2 is a feature value. Args 1 and 2
    /// are evaluated only when arg 0 is a skill.
    /// </summary>
    FunctionReturnData CheckMartialFeature(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        MartialSkillData martial = arg_0.ObjectValue as MartialSkillData;
        RecycleReturnData(arg_0);
        // The result is false from here unless both the skill and its MartialSkillInfo are found.
        data.BoolValue = false;

        if (martial != null)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool include = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
            int feature = arg_2.IntValue;
            RecycleReturnData(arg_2);

            // The feature comes from the static skill info looked up by the runtime skill's ID,
            // not from the MartialSkillData itself.
            MartialSkillInfo martial_data = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martial.ID);
            if (martial_data != null)
                data.BoolValue = (martial_data.Feature == feature) == include;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is the acting skill ID, 1 is the target skill ID. The result is true when the acting
    /// skill's feature lists the target's feature in its DamageFactorMap.
    /// </summary>
    FunctionReturnData CheckMartialRestriction(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string skill_id = GetArgObjectValue<string>(function, 0, context);
        string target_id = GetArgObjectValue<string>(function, 1, context);

        MartialSkillInfo data_skill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill_id);
        // If either skill lookup fails, the method returns before setting BoolValue, so the result
        // is whatever GetReturnData supplied.
        if (data_skill == null)
        {
            return data;
        }

        MartialSkillInfo data_target = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(target_id);
        if (data_target == null)
        {
            return data;
        }

        // The acting skill's Feature is used to pick an entry from MartialFeatureList in
        // MartialSkillModel's game data.
        var skill_feature = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList[data_skill.Feature];
        data.BoolValue = skill_feature.DamageFactorMap.ContainsKey(data_target.Feature);

        return data;
    }

    /// <summary>
    /// Args: 0 is a skill ID, 1 is the expected answer, 2 is a gender value passed to the skill's
    /// GenderFlag.IsMatchGender.
    /// </summary>
    FunctionReturnData CheckMartialGender(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string skill_id = GetArgObjectValue<string>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);
        int gender = GetArgIntValue(function, 2, context);

        MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill_id);
        // If the skill is unknown, BoolValue is left as supplied by GetReturnData.
        if (info != null)
        {
            data.BoolValue = (info.GenderFlag.IsMatchGender(gender) == flag);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a skill ID, 1 is whether the skill should be available.
    /// </summary>
    FunctionReturnData CheckMartialAvailable(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string skill_id = GetArgObjectValue<string>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);

        MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill_id);
        if (info != null)
        {
            // Availability is the inverse of Unavailable, so the test uses !=. With flag true and
            // Unavailable false the result is true; with Unavailable true it is false.
            data.BoolValue = (info.Unavailable != flag);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a skill ID, 1 is the expected answer, 2 is a nature value tested through
    /// NatureFlag.IsMatchNature. An unknown skill leaves BoolValue unset.
    /// </summary>
    FunctionReturnData CheckMartialNature(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string skill_id = GetArgObjectValue<string>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);
        int nature = GetArgIntValue(function, 2, context);

        MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill_id);
        if (info != null)
        {
            data.BoolValue = (info.NatureFlag.IsMatchNature(nature) == flag);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a skill ID, 1 is the expected answer, 2 is a type ID searched for in the skill's
    /// TypeList.
    /// </summary>
    FunctionReturnData CheckMartialType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string skill_id = GetArgObjectValue<string>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);
        int skill_type_id = GetArgIntValue(function, 2, context);

        MartialSkillInfo info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skill_id);
        if (info != null)
        {
            data.BoolValue = (info.TypeList.Contains(skill_type_id) == flag);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 and 2 are the type values to compare, and 1 is an int operator.
    /// </summary>
    FunctionReturnData CompareMartialType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        int origin_type = GetArgIntValue(function, 0, context);
        int operate = GetArgIntValue(function, 1, context);
        int comp_type = GetArgIntValue(function, 2, context);

        // Operator 0 means equal; any other value means not equal. For example, types 3 and 3 give
        // true with operator 0 and false with operator 1.
        if (operate == 0)
        {
            data.BoolValue = (origin_type == comp_type);
        }
        else
        {
            data.BoolValue = (origin_type != comp_type);
        }

        return data;
    }

    /// <summary>
    /// Args: 0 and 2 are move IDs, 1 is the expected answer. The static string.Equals treats two
    /// nulls as equal and one null as unequal.
    /// </summary>
    FunctionReturnData CompareMartialMove(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        string move_id = GetArgObjectValue<string>(function, 0, context);
        bool operate = GetArgBoolValue(function, 1, context);
        string move_check = GetArgObjectValue<string>(function, 2, context);

        // 武功招式
        data.BoolValue = (string.Equals(move_id, move_check) == operate);

        return data;
    }
    #endregion

    #region 战斗
    /// <summary>
    /// Arg 0 is the expected auto-battle state. Its holder is read and then reused as the result.
    /// </summary>
    FunctionReturnData CheckAutoBattle(CustomFunction function, Context context)
    {
        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        bool is_auto = arg_0.BoolValue;
        arg_0.BoolValue = (BattleManager.Instance.IsAutoBattle() == is_auto);
        return arg_0;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected answer. A chase effect on the current action or
    /// a positive NormalChaseCount counts as an additional attack.
    /// </summary>
    FunctionReturnData CheckBattleActionAdditionAttack(CustomFunction function, Context context)
    {
        BattleEntity arg_0 = GetArgObjectValue<BattleEntity>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);

        FunctionReturnData func_ret = GetReturnData();
        // Without an entity, or with a current action that is not InUse, BoolValue is left as
        // GetReturnData supplied it.
        if (arg_0 != null && arg_0.CurrentAction.InUse)
        {
            func_ret.BoolValue = ((arg_0.CurrentAction.IsChaseEffecting || arg_0.NormalChaseCount > 0) == flag);
        }
        return func_ret;
    }

    /// <summary>
    /// Same shape as the addition-attack check, but only the current action's IsComboEffecting is
    /// tested.
    /// </summary>
    FunctionReturnData CheckBattleActionCombo(CustomFunction function, Context context)
    {
        BattleEntity arg_0 = GetArgObjectValue<BattleEntity>(function, 0, context);
        bool flag = GetArgBoolValue(function, 1, context);

        FunctionReturnData func_ret = GetReturnData();
        if (arg_0 != null && arg_0.CurrentAction.InUse)
        {
            func_ret.BoolValue = (arg_0.CurrentAction.IsComboEffecting == flag);
        }
        return func_ret;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is a team number. There is no polarity argument, and a null
    /// entity gives false.
    /// </summary>
    FunctionReturnData CheckBattleEntityTeam(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        int team = arg_1.IntValue;
        RecycleReturnData(arg_1);

        if (entity != null)
        {
            data.BoolValue = entity.Team == team;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is the expected answer, 1 is a battle type as an int. BattleManager's current battle
    /// type is cast to int before the comparison.
    /// </summary>
    FunctionReturnData CheckBattleType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        bool include = GetArgBoolValue(function, 0, context);
        int type = GetArgIntValue(function, 1, context);
        data.BoolValue = (((int)BattleManager.Instance.GetBattleType()) == type) == include;
        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected IsAlive value.
    /// </summary>
    FunctionReturnData CheckBattleEntityAlive(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        // A null entity gives false whatever flag asks, so "is not alive" is also false for a
        // missing entity.
        if (entity != null)
        {
            data.BoolValue = entity.IsAlive == flag;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected IsFallen() value.
    /// </summary>
    FunctionReturnData CheckBattleEntityFallen(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        if (entity != null)
        {
            data.BoolValue = entity.IsFallen() == flag;
        }
        else
        {
            // A null entity gives true whatever flag asks, unlike the alive check above, which
            // gives false for a missing entity.
            data.BoolValue = true;
        }
        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected Moved value. A null entity gives false.
    /// </summary>
    FunctionReturnData IsBattleEntityMoved(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        if (entity != null)
        {
            data.BoolValue = entity.Moved == flag;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected IsSummoned value. A null entity leaves
    /// BoolValue as GetReturnData supplied it.
    /// </summary>
    FunctionReturnData IsBattleEntitySummoned(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        if (entity != null)
        {
            data.BoolValue = entity.IsSummoned == flag;
        }
        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected Attacked value. A null entity gives false.
    /// </summary>
    FunctionReturnData IsBattleEntityAttacked(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        bool flag = arg_1.BoolValue;
        RecycleReturnData(arg_1);

        if (entity != null)
        {
            data.BoolValue = entity.Attacked == flag;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// The caster is not an argument: it is the entity whose ID BattleManager holds as
    /// CurrentEntityID. Arg 0 is the entity to look for among the caster's action targets.
    /// </summary>
    FunctionReturnData CheckBattleActionTarget(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity caster_entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        BattleEntity check_entity = GetArgObjectValue<BattleEntity>(function, 0, context);

        // Arg 1 is evaluated only when there is a caster with an in-use action and an entity to
        // check. Otherwise the result is false.
        if (caster_entity != null && caster_entity.CurrentAction.InUse && check_entity != null)
        {
            bool include = GetArgBoolValue(function, 1, context);
            bool find = false;
            foreach (BattleEntity target in caster_entity.CurrentAction.Targets)
            {
                // Targets are matched by ID, not by reference, and the scan stops at the first
                // hit.
                if (target.ID == check_entity.ID)
                {
                    find = true;
                    break;
                }
            }
            data.BoolValue = (find == include);
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is a BattleActionType as an int. Arg 1 is read only when the
    /// entity's current action is InUse; otherwise the result is false.
    /// </summary>
    FunctionReturnData CheckBattleActionType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        if (entity != null && entity.CurrentAction.InUse)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            BattleActionType action_type = (BattleActionType)arg_1.IntValue;
            RecycleReturnData(arg_1);

            data.BoolValue = (entity.CurrentAction.ActionType == action_type);
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected answer. Both the entity and its Chr must exist,
    /// otherwise the result is false and arg 1 is never evaluated.
    /// </summary>
    FunctionReturnData CheckBattleEntityHasPoison(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        if (entity?.Chr != null)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool flag = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            data.BoolValue = (entity.Chr.ContainsPoisonModifier() == flag);
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected answer, 2 is the round flag name.
    /// </summary>
    FunctionReturnData CheckBattleEntityRoundFlag(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        bool include = GetArgBoolValue(function, 1, context);
        // A missing entity is treated as having no round flag, so the answer is !include and arg 2
        // is never evaluated.
        if (entity == null)
        {
            data.BoolValue = !include;
            return data;
        }

        string flag = GetArgObjectValue<string>(function, 2, context);
        // The flag is looked up under the context's current mod ID, so the same flag name can mean
        // different things under different mods.
        data.BoolValue = entity.HasRoundFlag(context.CurModID, flag) == include;

        return data;
    }

    /// <summary>
    /// Args: 0 and 2 are the two entities, 1 is whether they should share a team. Args 0 and 2 are
    /// evaluated first, and arg 1 only when the entities are valid.
    /// </summary>
    FunctionReturnData CheckBattleEntityTeamMate(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity_0 = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
        BattleEntity entity_2 = arg_2.ObjectValue as BattleEntity;
        RecycleReturnData(arg_2);

        // Comparing an entity with itself, by ID, always gives false, as does a missing entity.
        // For example, two different entities both on team 1 with flag true give true.
        if (entity_0 != null && entity_2 != null && entity_0.ID != entity_2.ID)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool flag = arg_1.BoolValue;
            RecycleReturnData(arg_1);
            data.BoolValue = (entity_0.Team == entity_2.Team) == flag;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 and 1 are BattleEntities. IntValue is BattleGrid.GetAxialLength between their
    /// GridPos values, or 0 when either is missing, so 0 also stands for "no distance".
    /// </summary>
    FunctionReturnData GetBattleDistance(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity0 = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);
        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        BattleEntity entity1 = arg_1.ObjectValue as BattleEntity;
        RecycleReturnData(arg_1);

        if (entity0 != null && entity1 != null)
        {
            data.IntValue = BattleGrid.GetAxialLength(entity0.GridPos, entity1.GridPos);
        }
        else
        {
            data.IntValue = 0;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is a BattleEntity. IntValue is its character's attack skill type, and it stays as
    /// GetReturnData supplied it when the entity or its Chr is missing.
    /// </summary>
    FunctionReturnData GetAtkMartialType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        BattleEntity entity = GetArgObjectValue<BattleEntity>(function, 0, context);
        if (entity?.Chr != null)
            data.IntValue = entity.Chr.GetAtkMartialSkillType();
        return data;
    }

    /// <summary>
    /// Args: 0 and 1 are BattleEntities. Only the first entity's GridPos is passed, together with
    /// the second entity itself, to BattleManager.GetBackStabLevel. A missing entity gives 0.
    /// </summary>
    FunctionReturnData GetBackStabLevel(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity0 = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);
        FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
        BattleEntity entity1 = arg_1.ObjectValue as BattleEntity;
        RecycleReturnData(arg_1);

        if (entity0 != null && entity1 != null)
        {
            data.IntValue = BattleManager.Instance.GetBackStabLevel(entity0.GridPos, entity1);
        }
        else
        {
            data.IntValue = 0;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a BattleEntity, 1 is the expected answer, 2 is a target type as an int. Args 1
    /// and 2 are read only while the entity's action is InUse; otherwise the result is false.
    /// </summary>
    FunctionReturnData CheckBattleActionTargetType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleEntity entity = arg_0.ObjectValue as BattleEntity;
        RecycleReturnData(arg_0);

        if (entity != null && entity.CurrentAction.InUse)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool include = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
            int target_type = arg_2.IntValue;
            RecycleReturnData(arg_2);

            data.BoolValue = ((int)entity.CurrentAction.TargetType == target_type) == include;
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is a BattleActionResult flag as an int. The result being tested comes from the
    /// context's BattleActionResult entry, not from an argument.
    /// </summary>
    FunctionReturnData CheckBattleActionResult(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        BattleActionResult flag = (BattleActionResult)arg_0.IntValue;
        RecycleReturnData(arg_0);

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        if (result_data != null)
        {
            // CheckFlag tests the stored Result against the requested flag. With no result data in
            // the context the answer is false.
            data.BoolValue = ((result_data.Result).CheckFlag(flag));
        }
        else
        {
            data.BoolValue = false;
        }

        return data;
    }

    /// <summary>
    /// Every entry in the caster's ResultMap must pass CheckFlag for the answer to be true. An
    /// empty map passes, because pass starts at true and the loop never runs.
    /// </summary>
    FunctionReturnData CheckBattleActionResultAll(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity caster_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        // Without a caster in the context, arg 0 is not evaluated and BoolValue stays as
        // GetReturnData supplied it.
        if (caster_entity != null)
        {
            FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
            BattleActionResult flag = (BattleActionResult)arg_0.IntValue;
            RecycleReturnData(arg_0);

            bool pass = true;

            foreach (var kvp in caster_entity.ResultMap)
            {
                if (!(kvp.Value.Result).CheckFlag(flag))
                {
                    // The first failing entry settles the answer, so the remaining entries are
                    // skipped.
                    pass = false;
                    break;
                }
            }

            data.BoolValue = pass;
        }

        return data;
    }

    /// <summary>
    /// The counterpart of the all-results check: one passing entry is enough. An empty ResultMap
    /// gives false, because pass starts at false.
    /// </summary>
    FunctionReturnData CheckBattleActionResultAny(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity caster_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        if (caster_entity != null)
        {
            FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
            BattleActionResult flag = (BattleActionResult)arg_0.IntValue;
            RecycleReturnData(arg_0);

            bool pass = false;

            foreach (var kvp in caster_entity.ResultMap)
            {
                if ((kvp.Value.Result).CheckFlag(flag))
                {
                    pass = true;
                    break;
                }
            }

            data.BoolValue = pass;
        }

        return data;
    }

    /// <summary>
    /// The caster comes from the context. Arg 0 is the target entity, arg 1 the expected answer and
    /// arg 2 a body part ID.
    /// </summary>
    FunctionReturnData CheckMartialMoveBodyPart(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity caster_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);

        if (caster_entity != null && caster_entity.CurrentAction != null)
        {
            BattleEntity target_entity = GetArgObjectValue<BattleEntity>(function, 0, context);

            // The target must be one of the caster's current action targets, otherwise the method
            // returns without setting BoolValue.
            if (target_entity == null || !caster_entity.CurrentAction.IsTarget(target_entity))
                return data;

            // The result data is fetched by the target's ID from the caster, and its
            // AttackBodyPart.ID is compared with arg 2.
            BattleActionResultData result_data = caster_entity.GetResultData(target_entity.ID);

            bool include = GetArgBoolValue(function, 1, context);
            int body_part = GetArgIntValue(function, 2, context);

            data.BoolValue = (result_data.AttackBodyPart.ID == body_part) == include;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is the expected answer, 1 is a team filter value. It is compared with the
    /// CastTeamFilter property of the caster's current attack move.
    /// </summary>
    FunctionReturnData CheckBattleTeamFilter(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity caster_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        // The null-conditional chain needs the caster, its CurrentAction and the AtkMoveInfo; if
        // any is missing, BoolValue is left unset.
        if (caster_entity?.CurrentAction?.AtkMoveInfo != null)
        {
            bool include = GetArgBoolValue(function, 0, context);
            int target_type = GetArgIntValue(function, 1, context);

            int cast_team_filter = caster_entity.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.CastTeamFilter);
            data.BoolValue = (cast_team_filter == target_type) == include;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected answer. Arg 1 names a martial skill and move as "martialID/moveID",
    /// compared with the caster's current attack martial and move.
    /// </summary>
    FunctionReturnData CheckMartialMove(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        BattleEntity cast_battle_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        if (cast_battle_entity != null && cast_battle_entity.CurrentAction != null)
        {
            bool flag = GetArgBoolValue(function, 0, context);
            string str = GetArgObjectValue<string>(function, 1, context);
            if (!string.IsNullOrEmpty(str))
            {
                string[] sarrys = str.Split('/');
                // Only a string with exactly one '/' is used. Strings with none or several leave
                // BoolValue unset, as does a null or empty string.
                if (sarrys.Length == 2)
                {
                    string martialid = sarrys[0];
                    // A move part that is not an integer parses as 0, so "abc/x" is tested like
                    // "abc/0". For example, "abc/3" needs martial ID "abc" and move ID 3.
                    _ = int.TryParse(sarrys[1], out int moveid);
                    data.BoolValue = ((cast_battle_entity.CurrentAction.AtkMartialInfo.ID == martialid && cast_battle_entity.CurrentAction.AtkMoveInfo.ID == moveid)) == flag;
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected answer. The caster's current attack move SkillType is looked up in
    /// MartialSkillModel, and its IsAttackType flag is compared.
    /// </summary>
    FunctionReturnData IsMartialMoveOffensive(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity cast_battle_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        if (cast_battle_entity != null && cast_battle_entity.CurrentAction != null)
        {
            bool flag = GetArgBoolValue(function, 0, context);
            MartialSkillTypeInfo skill_info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(cast_battle_entity.CurrentAction.AtkMoveInfo.SkillType);
            data.BoolValue = skill_info.IsAttackType == flag;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is the expected answer, 1 is a skill type compared directly with the current attack
    /// move's SkillType, without a type info lookup.
    /// </summary>
    FunctionReturnData CheckMoveMartialType(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleEntity cast_battle_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
        if (cast_battle_entity != null && cast_battle_entity.CurrentAction != null)
        {
            bool flag = GetArgBoolValue(function, 0, context);
            int skill_type = GetArgIntValue(function, 1, context);

            data.BoolValue = (cast_battle_entity.CurrentAction.AtkMoveInfo.SkillType == skill_type) == flag;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected answer. The move result from the context counts as ignoring Huajing if
    /// its own flag is set or the caster is under the Toujin state.
    /// </summary>
    FunctionReturnData IsMoveResultIgnoreHuajing(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        bool flag = GetArgBoolValue(function, 0, context);
        if (result_data != null)
        {
            BattleEntity cast_battle_entity = context.GetObjectArg<BattleEntity>(ContextArgType.CasterBattleEntity);
            // Comparing with true turns a null caster or Chr in the chain into false instead of a
            // null bool.
            bool is_toujin = (cast_battle_entity?.Chr?.IsStateEffective(ModifierState.Toujin) == true);
            data.BoolValue = (result_data.IgnoreHuajing | is_toujin) == flag;
        }
        else
        {
            // With no action result in the context, the move is treated as not ignoring Huajing,
            // so the answer is !flag. The same fallback is used by the other move-result checks
            // below.
            data.BoolValue = !flag;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected IgnoreShield value of the context's action result. A missing result
    /// counts as not ignoring the shield.
    /// </summary>
    FunctionReturnData IsMoveResultIgnoreShield(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        bool flag = GetArgBoolValue(function, 0, context);
        if (result_data != null)
        {
            data.BoolValue = result_data.IgnoreShield == flag;
        }
        else
        {
            data.BoolValue = !flag;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected HitWithoutFail value of the context's action result. A missing result
    /// counts as false.
    /// </summary>
    FunctionReturnData IsMoveResultHitWithoutFail(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        bool flag = GetArgBoolValue(function, 0, context);
        if (result_data != null)
        {
            data.BoolValue = result_data.HitWithoutFail == flag;
        }
        else
        {
            data.BoolValue = !flag;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected ForceCrit value of the context's action result. A missing result
    /// counts as no forced crit.
    /// </summary>
    FunctionReturnData IsMoveResultForceCrit(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        bool flag = GetArgBoolValue(function, 0, context);
        if (result_data != null)
        {
            data.BoolValue = result_data.ForceCrit == flag;
        }
        else
        {
            data.BoolValue = !flag;
        }

        return data;
    }

    /// <summary>
    /// Arg 0 is the expected SpecialDodge value of the context's action result. A missing result
    /// counts as no special dodge.
    /// </summary>
    FunctionReturnData IsMoveResultSpecialDodge(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        BattleActionResultData result_data = context.GetObjectArg<BattleActionResultData>(ContextArgType.BattleActionResult);

        bool flag = GetArgBoolValue(function, 0, context);
        if (result_data != null)
        {
            data.BoolValue = result_data.SpecialDodge == flag;
        }
        else
        {
            data.BoolValue = !flag;
        }

        return data;
    }

    // Modifier
    FunctionReturnData CheckModifierInfoFlag(CustomFunction function, Context context)
    {
        // Args: 0 is a modifier info ID read through StringValue, 1 is the expected answer, 2 is a
        // ModifierFlags value as an int.
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        ModifierInfo modifier_info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(arg_0.StringValue);
        RecycleReturnData(arg_0);

        // Args 1 and 2 are evaluated only when the modifier info exists. Otherwise BoolValue is
        // left as GetReturnData supplied it, as in the group and state checks below.
        if (modifier_info != null)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool flag = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
            int mod_flag = arg_2.IntValue;
            RecycleReturnData(arg_2);

            data.BoolValue = modifier_info.HasFlag((ModifierFlags)mod_flag) == flag;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a modifier info ID, 1 is the expected answer, 2 is a group ID compared with the
    /// modifier's GroupID by string equality.
    /// </summary>
    FunctionReturnData CheckModifierInfoGroup(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        ModifierInfo modifier_info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(arg_0.StringValue);
        RecycleReturnData(arg_0);

        if (modifier_info != null)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool flag = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
            string group_id = arg_2.StringValue;
            RecycleReturnData(arg_2);

            data.BoolValue = (modifier_info.GroupID == group_id) == flag;
        }

        return data;
    }

    /// <summary>
    /// Args: 0 is a modifier info ID, 1 is the expected answer, 2 is a ModifierState as an int,
    /// tested with the modifier's ContainStates.
    /// </summary>
    FunctionReturnData CheckModifierInfoState(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        FunctionReturnData arg_0 = function.GetArg(0).GetValue(context);
        ModifierInfo modifier_info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(arg_0.StringValue);
        RecycleReturnData(arg_0);

        if (modifier_info != null)
        {
            FunctionReturnData arg_1 = function.GetArg(1).GetValue(context);
            bool flag = arg_1.BoolValue;
            RecycleReturnData(arg_1);

            FunctionReturnData arg_2 = function.GetArg(2).GetValue(context);
            ModifierState mod_state = (ModifierState)arg_2.IntValue;
            RecycleReturnData(arg_2);

            data.BoolValue = modifier_info.ContainStates(mod_state) == flag;
        }

        return data;
    }
    #endregion
}
