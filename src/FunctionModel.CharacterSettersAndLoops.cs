/*
 * Script-facing character commands and loop constructs for FunctionModel, each taking a
 * CustomFunction plus an evaluation Context. The setters evaluate their arguments, look the
 * character up in CharacterModel and silently return null when a lookup or rule check fails. When
 * they succeed, they mutate the character or its social and alliance data and broadcast refresh
 * events. The Check* methods return pooled return data whose BoolValue holds the answer. The loop
 * methods store each element in a Context slot, run an action list through LoopAction for each
 * one, and afterwards put back whatever the slot held before, so nested loops and enclosing
 * filters keep their own values.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    #region Private

    #region CustomFunction
    /// <summary>
    /// Marries or divorces two characters. The character IDs come from arguments 1 and 2, and the
    /// flag comes from argument 0. The call returns null without effect if either character is
    /// missing, both IDs are the same, or either character has no map entity.
    /// </summary>
    private FunctionReturnData SetCouple(CustomFunction function, Context context)
    {
        Character chr1 = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 1, context));
        Character chr2 = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 2, context));

        if (chr1 == null || chr2 == null)
        {
            return null;
        }

        if(chr1.ID == chr2.ID)
        {
            return null;
        }

        var entity1 = MapEntityModel.Instance.GetEntityByChrID(chr1.ID);
        var entity2 = MapEntityModel.Instance.GetEntityByChrID(chr2.ID);
        if(entity1 == null || entity2 == null)
        {
            return null;
        }

        // A true flag marries the pair and a false flag divorces them. Only the marriage branch
        // applies the age and gender rules below.
        bool value = GetArgBoolValue(function, 0, context);
        if(value)
        {
            // Both characters must be at least 15 by GetRealAge. The second character's gender
            // must be listed in the first character's CoupleGenders, so the check is directional
            // and depends on argument order.
            if (chr1.GetRealAge() < 15 || chr2.GetRealAge() < 15)
                return null;

            var genderInfo = CharacterModel.Instance.GetGenderTypeInfo(chr1.Gender);

            if (!genderInfo.CoupleGenders.Contains(chr2.Gender))
                return null;

            SocialContactModel.Instance.Marry(chr1.ID, chr2.ID, true);
        }
        else
        {
            // Divorce runs with no age or gender check, so it also applies to pairs that would
            // fail the marriage rules.
            SocialContactModel.Instance.Divorce(chr1, chr2, false);
        }
        return null;
    }

    /// <summary>
    /// 关系：清空双方原有的结婚对象，再使二人结婚
    /// </summary>
    private FunctionReturnData SetOnlyMate(CustomFunction function, Context context)
    {
        // Here the two character IDs come from arguments 0 and 1, unlike SetCouple. The null,
        // same-ID, map-entity, age and CoupleGenders checks must all pass before any existing
        // mates are removed.
        Character chr1 = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 0, context));
        Character chr2 = CharacterModel.Instance.GetChrByID(GetArgIntValue(function, 1, context));

        if (chr1 == null || chr2 == null)
        {
            return null;
        }

        if (chr1.ID == chr2.ID)
        {
            return null;
        }

        var entity1 = MapEntityModel.Instance.GetEntityByChrID(chr1.ID);
        var entity2 = MapEntityModel.Instance.GetEntityByChrID(chr2.ID);
        if (entity1 == null || entity2 == null)
        {
            return null;
        }

        if (chr1.GetRealAge() < 15 || chr2.GetRealAge() < 15)
            return null;

        var genderInfo = CharacterModel.Instance.GetGenderTypeInfo(chr1.Gender);

        if (!genderInfo.CoupleGenders.Contains(chr2.Gender))
            return null;

        // Mates are cleared on both sides only after every check has passed. A rejected call
        // therefore never leaves either character unmarried as a side effect.
        ChrSocialData data1 = SocialContactModel.Instance.GetSocialData(chr1.ID);
        data1.RemoveMates();

        ChrSocialData data2 = SocialContactModel.Instance.GetSocialData(chr2.ID);
        data2.RemoveMates();

        //将彼此设为结婚对象
        SocialContactModel.Instance.Marry(chr1.ID, chr2.ID, true);
        return null;
    }

    /// <summary>
    /// Argument 0 is the character ID and argument 1 is the new gender value. Each value is copied
    /// into a local before its return data is handed to RecycleReturnData.
    /// </summary>
    private FunctionReturnData SetCharacterGender(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            retData = function.GetArg(1).GetValue(context);
            int gender = retData.IntValue;
            RecycleReturnData(retData);

            // The assignment and the UpdateBasicInfo broadcast happen only when the gender
            // actually differs from GetGender(), so an unchanged value sends no event.
            if (chr.GetGender() != gender)
            {
                chr.Gender = gender;
                EventDispatcher.Broadcast("Character.UpdateBasicInfo", chr.ID);
            }
        }
        return null;
    }

    /// <summary>
    /// Renames a character from argument 1. The leader character, identified by
    /// mUserData.LeaderChrID, is skipped, and so is a null or empty name.
    /// </summary>
    private FunctionReturnData SetCharacterName(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr == null)
            return null;

        //不允许修改玩家的名字
        if (chr.ID == CharacterModel.Instance.mUserData.LeaderChrID) 
            return null;

        retData = function.GetArg(1).GetValue(context);
        string name = retData.StringValue;
        RecycleReturnData(retData);

        // The map list item is refreshed only when the character's entity stands at the player's
        // location and region, as judged by IsPlayerPosition. The UpdateName event is sent whether
        // or not the character has an entity.
        if (!string.IsNullOrEmpty(name))
        {
            chr.Name = name;

            var entity = MapEntityModel.Instance.GetEntityByChrID(chr.ID);
            if (entity != null)
            {
                if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
            }

            EventDispatcher.Broadcast("Character.UpdateName", chr.ID);
        }
        return null;
    }

    /// <summary>
    /// Sets a custom title from argument 1 and ignores null or empty titles. Unlike
    /// SetCharacterName, it sends no character event and refreshes only the map item at the
    /// player's position.
    /// </summary>
    private FunctionReturnData SetCharacterTitle(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            retData = function.GetArg(1).GetValue(context);
            string title = retData.StringValue;
            RecycleReturnData(retData);

            if (!string.IsNullOrEmpty(title))
            {
                chr.CustomTitle = title;

                var entity = MapEntityModel.Instance.GetEntityByChrID(chr.ID);
                if (entity != null)
                {
                    if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                        EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The argument order is reversed from the other setters: argument 1 is the character ID and
    /// argument 0 is the visibility flag. The flag is read only after the character is found.
    /// </summary>
    private FunctionReturnData SetCharacterTitleVisivle(CustomFunction function, Context context)
    {
        var retData = function.GetArg(1).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            bool visible = GetArgBoolValue(function, 0, context);
            CharacterModel.Instance.SetCharacterTitleVisible(chr.ID, visible);
        }
        return null;
    }

    /// <summary>
    /// Sets the custom nickname from argument 1. The literal text "null" stores an empty string
    /// instead, so a script can clear the nickname with this command. Any other value is stored as
    /// given.
    /// </summary>
    private FunctionReturnData SetCharacterNickName(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            retData = function.GetArg(1).GetValue(context);
            string value = retData.StringValue;
            RecycleReturnData(retData);

            if (value.Equals("null"))
            {
                chr.CustomNickName = string.Empty;
            }
            else
            {
                chr.CustomNickName = value;
            }

            var entity = MapEntityModel.Instance.GetEntityByChrID(chr.ID);
            if (entity != null)
            {
                if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the character to rebuild its own data through UpdateData. A missing character is
    /// skipped by the null-conditional call.
    /// </summary>
    private FunctionReturnData UpdateCharacterData(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        chr?.UpdateData();
        return null;
    }

    /// <summary>
    /// Sets CustomNickName to null rather than to the empty string that SetCharacterNickName stores
    /// for "null". Code that reads the nickname may see these two cleared states differently.
    /// </summary>
    private FunctionReturnData UnsetCharacterNickName(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            chr.CustomNickName = null;
            var entity = MapEntityModel.Instance.GetEntityByChrID(chr.ID);
            if (entity != null)
            {
                if (MapModel.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
            }
        }
        return null;
    }

    /// <summary>
    /// Renames the leader from a surname (argument 0) and a personal name (argument 1). Both must
    /// be non-empty, or nothing changes.
    /// </summary>
    private FunctionReturnData SetLeaderName(CustomFunction function, Context context)
    {
        var leader = CharacterModel.Instance.GetLeader();

        var retData = function.GetArg(0).GetValue(context);
        string surname = retData.StringValue;
        RecycleReturnData(retData);

        retData = function.GetArg(1).GetValue(context);
        string personalName = retData.StringValue;
        RecycleReturnData(retData);

        if (!string.IsNullOrEmpty(surname) && !string.IsNullOrEmpty(personalName))
        {
            // Each part is cut to its first two characters before joining. For example, surname
            // "Abcd" and personal name "Ef" become "Ab" + "Ef" = "AbEf". The cut parts are also
            // stored separately in SchoolModel user data.
            if (surname.Length > 2) surname = surname.Substring(0, 2);
            if (personalName.Length > 2) personalName = personalName.Substring(0, 2);

            leader.Name = surname + personalName;
            SchoolModel.Instance.mUserData.LeaderSurname = surname;
            SchoolModel.Instance.mUserData.LeaderPersonalName = personalName;
            var entity = MapEntityModel.Instance.GetEntityByChrID(leader.ID);
            EventDispatcher.Broadcast("Map.RefreshEntityItem", entity.ID);
            EventDispatcher.Broadcast("Character.UpdateName", leader.ID);
        }
        return null;
    }

    /// <summary>
    /// Moves a character to the alliance named in argument 1. When the name equals the current
    /// alliance, it returns at once with no events.
    /// </summary>
    private FunctionReturnData SetCharacterAlliance(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        var chr = CharacterModel.Instance.GetChrByID(retData.IntValue);
        RecycleReturnData(retData);

        if (chr == null) return null;
        retData = function.GetArg(1).GetValue(context);
        string value = retData.StringValue;
        RecycleReturnData(retData);

        if (chr.Alliance == value) return null;

        bool resetRandomAlliance = false;
        bool resetJiazuAlliance = false;

        // The old alliance is looked up before chr.Alliance is overwritten, because this is the
        // only point where the entity can be found in the old alliance's lists.
        string entityID = MapEntityModel.Instance.GetEntityIDByChrID(chr.ID);
        AllianceData allianceData = AllianceModel.Instance.GetAllianceData(chr.Alliance);
        // The entity is removed from the random list first. Only if it was not there is the Jiazu
        // list tried, so at most one list loses the entry, and the flag records which one.
        if (allianceData != null && entityID != null)
        {
            if (allianceData.RandomEntityIDList != null && allianceData.RandomEntityIDList.Remove(entityID))
            {
                resetRandomAlliance = true;
            }
            else if (allianceData.JiazuEntityIDList != null && allianceData.JiazuEntityIDList.Remove(entityID))
            {
                resetJiazuAlliance = true;
            }
        }

        // Changing alliance also clears Betrayed. This happens even when the entity was in neither
        // list.
        chr.Alliance = value;
        chr.Betrayed = false;

        // The entity is re-added only to the same kind of list it left, and only if the new
        // alliance has data. An entity that was in neither old list is not added anywhere.
        if (resetRandomAlliance || resetJiazuAlliance)
        {
            allianceData = AllianceModel.Instance.GetAllianceData(chr.Alliance);
            if (allianceData != null)
            {
                if(resetRandomAlliance)
                    allianceData.RandomEntityIDList?.Add(entityID);
                else if (resetJiazuAlliance)
                    allianceData.JiazuEntityIDList?.Add(entityID);
            }
        }

        if (entityID != null)
            EventDispatcher.Broadcast("Map.RefreshEntityItem", entityID);

        EventDispatcher.Broadcast("Character.UpdateBasicInfo", chr.ID);

        return null;
    }

    /// <summary>
    /// Argument 0 is an entity ID. The entity must be an EnvironmentEntity; any other or missing
    /// entity is ignored. Its EnvironmentObjData gets the custom image from argument 1, which is
    /// not checked for emptiness here.
    /// </summary>
    private FunctionReturnData SetEnvObjCustomImage(CustomFunction function, Context context)
    {
        string entityID = GetArgObjectValue<string>(function, 0, context);

        EnvironmentEntity environmentEntity = MapEntityModel.Instance.GetEntityData(entityID) as EnvironmentEntity;

        if (environmentEntity != null)
        {
            string image = GetArgObjectValue<string>(function, 1, context);
            var envObjData = environmentEntity.GetTarget<EnvironmentObjData>();
            envObjData.CustomSP = image;

            EventDispatcher.Broadcast("EntityDetail.RefreshDesc", environmentEntity.ID);
        }
        return null;
    }

    /// <summary>
    /// Gives a character a custom image from argument 1. An empty or null image, or a missing
    /// character, changes nothing.
    /// </summary>
    private FunctionReturnData SetCharacterCustomImage(CustomFunction function, Context context)
    {
        int chrID = GetArgIntValue(function, 0, context);
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr != null)
        {
            string image = GetArgObjectValue<string>(function, 1, context);
            if (!string.IsNullOrEmpty(image))
            {
                // An image set is created and registered through SetCustomChrImage only when none
                // exists yet. The fields below are reset on either path, so only CustomSP stays
                // from this call, and the import, shadow and part data are dropped.
                CharacterImageSet imageSet;
                if (!CharacterModel.Instance.TryGetCustomChrImage(chrID, out imageSet))
                {
                    imageSet = new CharacterImageSet();
                    CharacterModel.Instance.SetCustomChrImage(chrID, imageSet);
                }

                //clear
                imageSet.PlayerImported = false;
                imageSet.IsShadow = false;
                imageSet.CustomSP = image;
                imageSet.PartDict = null;

                var entity = MapEntityModel.Instance.GetEntityByChrID(chrID);
                if (entity != null)
                {
                    EventDispatcher.Broadcast("EntityDetail.RefreshDesc", entity.ID);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Argument 1 is read as a bool and passed to chr.Tonsure. The character's own method decides
    /// what that flag changes.
    /// </summary>
    private FunctionReturnData SetCharacterTonsure(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            retData = function.GetArg(1).GetValue(context);
            bool isTonsure = retData.BoolValue;
            RecycleReturnData(retData);

            chr.Tonsure(isTonsure);
        }
        return null;
    }

    /// <summary>
    /// Returns true when the character has an Experience-type setting whose index equals argument
    /// 1. A missing character or a null settings list returns the return data without setting
    /// BoolValue.
    /// </summary>
    private FunctionReturnData CheckChrsetting(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        int chrID = GetArgIntValue(function, 0, context);
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr == null)
            return returnData;

        var param2 = GetArgObjectValue<string>(function, 1, context);
        if (chr.characterSettings != null)
        {
            foreach (var s in chr.characterSettings)
            {
                if (s.type == ChrSettingType.Experience && s.index == param2)
                {
                    returnData.BoolValue = true;
                    break;
                }
            }
        }
        return returnData;
    }

    /// <summary>
    /// Tests whether the characteristic named in argument 1 is in the character's Characteristics
    /// list. An empty name or a null list leaves BoolValue unset.
    /// </summary>
    private FunctionReturnData CheckCharacteristic(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        int chrID = GetArgIntValue(function, 0, context);
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr == null)
            return returnData;

        var param2 = GetArgObjectValue<string>(function, 1, context);
        if (!string.IsNullOrEmpty(param2))
        {
            if (chr.Characteristics != null)
                returnData.BoolValue = chr.Characteristics.Contains(param2);
        }

        return returnData;
    }

    /// <summary>
    /// Only the first Family-type setting is compared with argument 1, and the loop stops there
    /// whether or not it matches. A character with no Family setting leaves BoolValue unset.
    /// </summary>
    private FunctionReturnData CheckChrFamilyBackground(CustomFunction function, Context context)
    {
        var returnData = GetReturnData();

        int chrID = GetArgIntValue(function, 0, context);
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr == null)
            return returnData;

        var param2 = GetArgObjectValue<string>(function, 1, context);

        if (chr.characterSettings != null)
        {
            foreach (var s in chr.characterSettings)
            {
                if (s.type == ChrSettingType.Family)
                {
                    returnData.BoolValue = s.index == param2;
                    break;
                }
            }
        }
        return returnData;
    }

    /// <summary>
    /// Adds an Experience setting by ID, then adjusts the characteristics it implies. An ID with no
    /// entry from GetChrSetting, or a setting the character already has, results in no change at
    /// all.
    /// </summary>
    private FunctionReturnData AddChrsetting(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            retData = function.GetArg(1).GetValue(context);
            string id = retData.ObjectValue as string;
            RecycleReturnData(retData);

            var data = CharacterModel.Instance.GetChrSetting(ChrSettingType.Experience, id);
            if (data != null)
            {
                //判断数据是否已存在
                bool containData = false;
                if (chr.characterSettings != null)
                {
                    foreach (var s in chr.characterSettings)
                    {
                        if (s.type == ChrSettingType.Experience && s.index == id)
                        {
                            containData = true;
                            break;
                        }
                    }
                }


                if (!containData)
                {
                    // After the setting is added, the setting's ExclusiveCharacteristics are
                    // removed first. The mutex scan below therefore sees the list without them,
                    // and their mutex entries cannot block the new inclusive characteristics.
                    CharacterSettingData chrSetting = new CharacterSettingData();
                    chrSetting.type = ChrSettingType.Experience;
                    chrSetting.index = id;
                    chr.AddCharacterSetting(chrSetting, true);


                    //从角色人物性格中删除要排斥的性格
                    if (data.ExclusiveCharacteristics != null)
                    {
                        foreach (var c in data.ExclusiveCharacteristics)
                        {
                            chr.Characteristics?.Remove(c);
                        }
                    }

                    //从配置开始,先记录下所有互斥人物性格
                    using (DictionaryPool<string, bool>.Block(out var mutexDic))
                    {
                        // The pooled dictionary collects the MutexList entries of every
                        // characteristic the character still has. It is returned to the pool when
                        // the using block ends.
                        if (data.InclusiveCharacteristics != null)
                        {
                            if (chr.Characteristics == null)
                                chr.Characteristics = new List<string>();

                            foreach (var oldC in chr.Characteristics)
                            {
                                var oldData = CharacterModel.Instance.GetCharacteristic(oldC);
                                if (oldData.MutexList != null)
                                {
                                    foreach (var mb in oldData.MutexList)
                                    {
                                        if (!mutexDic.ContainsKey(mb))
                                            mutexDic.Add(mb, true);
                                    }
                                }

                            }

                            // An inclusive characteristic is added only if it is not already
                            // present and no current characteristic lists it as a mutex. For
                            // example, if the character has A, A's MutexList holds B, and the
                            // setting includes B and C, then only C is added.
                            foreach (var c in data.InclusiveCharacteristics)
                            {
                                if (!chr.Characteristics.Contains(c))
                                {
                                    //只有在不互斥的情况下，才添加需要加入的人物性格
                                    if (!mutexDic.ContainsKey(c))
                                        chr.Characteristics.Add(c);
                                }
                            }
                        }
                    }


                    //加入性格失败兼错误处理
                    if (chr.Characteristics.Count == 0) chr.RandomCharacteristics();

                    // If the steps above left no characteristics, RandomCharacteristics refills
                    // them first. Then disabled jobs are recomputed, a full stat update is queued
                    // for the character, and UpdateChrSetting is broadcast.
                    chr.UpdateDisabledJobs();

                    CharacterModel.Instance.AddUpdateAllStatCharacter(chr.ID);

                    EventDispatcher.Broadcast("Character.UpdateChrSetting", chr.ID);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Removes one Experience setting with the ID in argument 1. The character's characteristics
    /// that only that setting supplied are dropped with it.
    /// </summary>
    private FunctionReturnData RemoveChrsetting(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr == null)
            return null;

        retData = function.GetArg(1).GetValue(context);
        string id = retData.ObjectValue as string;
        RecycleReturnData(retData);


        var data = CharacterModel.Instance.GetChrSetting(ChrSettingType.Experience, id);
        if (data == null || chr.characterSettings == null) return null;

        // The loop walks backwards so that RemoveCharacterSetting(i) does not shift indices still
        // to be visited. The break after the first match removes only the last matching entry.
        for (int i = chr.characterSettings.Count - 1; i >= 0; i--)
        {
            var setting = chr.characterSettings[i];
            if (setting.type == ChrSettingType.Experience && setting.index == id)
            {
                chr.RemoveCharacterSetting(i);

                //从配置开始,先记录下剩下人物设定需要的人物性格
                if (data.InclusiveCharacteristics != null)
                {
                    using (DictionaryPool<string, bool>.Block(out var restDic))
                    {
                        //记录所有人物设定中需要的人物性格
                        foreach (var chrSetting in chr.characterSettings)
                        {
                            // The remaining settings of every type are scanned, not just
                            // Experience ones. Settings that no longer resolve through
                            // GetChrSetting are skipped.
                            var chrSetData = CharacterModel.Instance.GetChrSetting(chrSetting.type, chrSetting.index);
                            if (chrSetData != null && chrSetData.InclusiveCharacteristics != null)
                            {
                                foreach (var characteristic in chrSetData.InclusiveCharacteristics)
                                {
                                    restDic[characteristic] = true;
                                }
                            }
                        }

                        //再次遍历需要移除的人物性格，如果记录中已经有这个人物性格则跳过
                        foreach (var c in data.InclusiveCharacteristics)
                        {
                            // An inclusive characteristic of the removed setting is dropped only
                            // if no remaining setting also includes it. For example, if the
                            // removed setting includes X and Y and another setting includes Y,
                            // only X is removed.
                            if (!restDic.ContainsKey(c))
                                chr.Characteristics?.Remove(c);
                        }
                    }              
                }

                // The stat update and UpdateChrSetting broadcast run only when a matching setting
                // was found and removed. A call with no match falls through and returns null
                // silently.
                CharacterModel.Instance.AddUpdateAllStatCharacter(chr.ID);

                EventDispatcher.Broadcast("Character.UpdateChrSetting", chr.ID);
                break;
            }
        }
        return null;
    }

    /// <summary>
    /// Changes how character argument 0 regards character argument 1. Argument 2 is the
    /// ValueAlterMode and argument 3 is the amount. A missing social data entry for the first
    /// character skips everything.
    /// </summary>
    private FunctionReturnData ChangeImpress(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int selfID = retData.IntValue;
        RecycleReturnData(retData);

        var selfSocialData = SocialContactModel.Instance.GetSocialData(selfID);
        if (selfSocialData != null)
        {
            retData = function.GetArg(1).GetValue(context);
            int targetID = retData.IntValue;
            RecycleReturnData(retData);

            retData = function.GetArg(2).GetValue(context);
            int alterMode = retData.IntValue;
            RecycleReturnData(retData);

            retData = function.GetArg(3).GetValue(context);
            int value = retData.IntValue;
            RecycleReturnData(retData);


            // Decrease passes the negated amount to ChangeImpression, so Decrease with 5 is the
            // same as Increase with -5. Set replaces the value. Any other mode value falls through
            // the switch and changes nothing.
            switch ((ValueAlterMode)alterMode)
            {
                case ValueAlterMode.Increase:
                    selfSocialData.ChangeImpression(targetID, value);
                    break;
                case ValueAlterMode.Decrease:
                    selfSocialData.ChangeImpression(targetID, -value);
                    break;
                case ValueAlterMode.Set:
                    selfSocialData.SetImpression(targetID, value);
                    break;
            }

            //如果修改的是主角好感，则判断是否需要刷新
            if(targetID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                bool isEntityDetailOpen = UIManager.Instance.IsUniquePanelOpened(PanelEnum.EntityDetail);
                // The favor display is refreshed only when the target is the leader and the
                // EntityDetail panel is open. The panel's interacting entity must also have Type 0
                // and a TargetID equal to the first character.
                bool isSelectCharacterTarget = isEntityDetailOpen && MapModel.Instance.InteractingEntity.Type == 0 && MapModel.Instance.InteractingEntity.TargetID == selfID;

                if (isEntityDetailOpen && isSelectCharacterTarget)
                {
                    EventDispatcher.Broadcast("EntityDetail.UpdateFavor");
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 传入两个ChrID
    /// 第一个ChrID在前，第二个ChrID在后
    /// </summary>
    private FunctionReturnData SetLover(CustomFunction function, Context context)
    {
        // The IDs are copied out and recycled before the lookups. Unlike SetCouple, there is no
        // same-ID check and no map-entity check, only the age and CoupleGenders rules.
        var retData = function.GetArg(0).GetValue(context);
        int chrID1 = retData.IntValue;
        RecycleReturnData(retData);

        retData = function.GetArg(1).GetValue(context);
        int chrID2 = retData.IntValue;
        RecycleReturnData(retData);

        Character chr1 = CharacterModel.Instance.GetChrByID(chrID1);
        Character chr2 = CharacterModel.Instance.GetChrByID(chrID2);

        if (chr1 == null || chr2 == null)
        {
            return null;
        }

        // Both characters must be at least 15. The second character's gender must appear in the
        // first character's CoupleGenders, so swapping the arguments can change the result.
        if (chr1.GetRealAge() < 15 || chr2.GetRealAge() < 15)
            return null;

        var genderInfo = CharacterModel.Instance.GetGenderTypeInfo(chr1.Gender);

        if (!genderInfo.CoupleGenders.Contains(chr2.Gender))
            return null;

        SocialContactModel.Instance.SetLover(chr1, chr2);
        return null;
    }

    /// <summary>
    /// Clears the lover link between the two characters in arguments 0 and 1. Missing characters
    /// cause an early return.
    /// </summary>
    private FunctionReturnData UnsetLover(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID1 = retData.IntValue;
        RecycleReturnData(retData);

        retData = function.GetArg(1).GetValue(context);
        int chrID2 = retData.IntValue;
        RecycleReturnData(retData);

        Character chr1 = CharacterModel.Instance.GetChrByID(chrID1);
        Character chr2 = CharacterModel.Instance.GetChrByID(chrID2);

        if (chr1 == null || chr2 == null)
        {
            return null;
        }

        // This check passes only when the two gender values add up to 1. For example, 0 and 1
        // pass, but 1 and 1 or 0 and 2 return without change.
        if (chr1.Gender != 1 - chr2.Gender)
            return null;

        // Both characters must also pass IsHuman before UnsetLover is called.
        if (!chr1.IsHuman() || !chr2.IsHuman())
            return null;

        SocialContactModel.Instance.UnsetLover(chr1, chr2);

        return null;
    }

    /// <summary>
    /// Sets the character's Gen from argument 1. Characters for which IsJoinedSchool returns true
    /// are left unchanged.
    /// </summary>
    private FunctionReturnData SetCharacterAllianceGeneration(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int chrID = retData.IntValue;
        var chr = CharacterModel.Instance.GetChrByID(chrID);
        RecycleReturnData(retData);

        if (chr != null)
        {
            //只有随机门派的角色可修改
            if (chr.IsJoinedSchool()) return null;

            retData = function.GetArg(1).GetValue(context);
            int value = retData.IntValue;
            RecycleReturnData(retData);

            // The value is clamped to the range 0 to 8, so 12 becomes 8 and -3 becomes 0.
            value = Mathf.Clamp(value, 0, 8);
            chr.Gen = value;
        }
        return null;
    }

    #endregion

    #region LoopFunction
    /// <summary>
    /// Runs every action in order for one loop pass. It returns false when an action sets Returned
    /// or Breaked, which tells the calling loop to stop.
    /// </summary>
    private bool LoopAction(List<FunctionArg> actionArglist, Context context)
    {
        // Breaked is cleared before the pass so that a break left over from an earlier loop cannot
        // end this one at once.
        context.Breaked = false;

        bool success = true;
        for (int j = 0; j < actionArglist.Count; j++)
        {
            actionArglist[j].GetValue(context); //do action

            // Returned is left as it is, so a return inside the loop body still reaches the caller
            // after the loop ends. Breaked is cleared once the pass finishes.
            if (context.Returned || context.Breaked)
            {
                success = false;
                break;
            }
        }

        // Clearing Breaked here keeps the break scoped to the innermost loop. Without it, an
        // enclosing loop would also see the flag and stop.
        context.Breaked = false; //break执行完就将它重置

        return success;
    }

    /// <summary>
    /// Evaluates each condition in order and stops at the first false one. True is returned only if
    /// all are true, which includes an empty list. Each result is recycled before moving on.
    /// </summary>
    private bool LoopCondition(List<FunctionArg> conditionArgList, Context context)
    {
        for (int j = 0; j < conditionArgList.Count; j++)
        {
            var retData = conditionArgList[j].GetValue(context);
            bool tempResult = retData.BoolValue;
            RecycleReturnData(retData);

            if (!tempResult)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Counts from argument 0 to argument 1 inclusive, running the actions from parameter 2 with
    /// the current number in the LoopInt slot.
    /// </summary>
    private FunctionReturnData ForeachDoAction(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        int start = retData.IntValue;
        RecycleReturnData(retData);

        retData = function.GetArg(1).GetValue(context);
        int end = retData.IntValue;
        RecycleReturnData(retData);

        using (ListPool<FunctionArg>.Get(out var actionArglist))
        {
            function.GetArgListByParamIndex(2, actionArglist);

            // Any LoopInt value already in the context is remembered so that an enclosing loop
            // gets its counter back after this one ends.
            bool hasLastValue = context.TryGetIntArg(ContextArgType.LoopInt, out int lastValue);
            // The direction follows the bounds. A start of 1 and end of 3 runs 1, 2, 3, while a
            // start of 3 and end of 1 runs 3, 2, 1. Equal bounds run once.
            if (start <= end)
            {
                for (int i = start; i <= end; i++)
                {
                    context.SetIntArg(ContextArgType.LoopInt, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }
            }
            else
            {
                for (int i = start; i >= end; i--)
                {
                    context.SetIntArg(ContextArgType.LoopInt, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }
            }

            // The slot is restored on every exit, including a break or return. If there was no
            // earlier value, the key is removed instead of being left at the last counter.
            if (hasLastValue)
            {
                context.SetIntArg(ContextArgType.LoopInt, lastValue);
            }
            else
            {
                context.RemoveIntArg(ContextArgType.LoopInt);
            }
        }
        return null;
    }

    /// <summary>
    /// 遍历人物组，仅作为Action和Filter的遍历
    /// </summary>
    private FunctionReturnData ForCharacterGroupDoAction(CustomFunction function, Context context)
    {
        // Runs the actions from parameter 1 once per character ID in argument 0, exposing each ID
        // through the FilterCharacter slot. A null or empty list does nothing.
        var retData = function.GetArg(0).GetValue(context);
        var list = retData.ObjectValue as List<int>;
        RecycleReturnData(retData);

        if (list == null || list.Count == 0)
            return null;

        using (ListPool<int>.Get(out var targetList))
        using (ListPool<FunctionArg>.Get(out var actionArglist))
        {
            // The loop iterates a pooled copy, so actions that change the source list do not
            // disturb the iteration.
            targetList.AddRange(list);

            function.GetArgListByParamIndex(1, actionArglist);
            // The previous FilterCharacter value is saved and put back afterwards, or the key is
            // removed if there was none. This keeps the enclosing filter's character intact.
            bool hasLastValue = context.TryGetIntArg(ContextArgType.FilterCharacter, out int lastValue);
            foreach (var i in targetList)
            {
                context.SetIntArg(ContextArgType.FilterCharacter, i);
                if (!LoopAction(actionArglist, context))
                    break;
            }

            if (hasLastValue)
            {
                context.SetIntArg(ContextArgType.FilterCharacter, lastValue);
            }
            else
            {
                context.RemoveIntArg(ContextArgType.FilterCharacter);
            }
        }
        return null;
    }

    /// <summary>
    /// Same pattern as the character loop, but over battle grid cell IDs in the FilterBattleCell
    /// slot. It runs over a pooled copy, and the slot's earlier value is restored afterwards.
    /// </summary>
    private FunctionReturnData ForBattleGridCellIDListDoAction(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        var list = retData.ObjectValue as List<int>;
        RecycleReturnData(retData);

        if (list != null && list.Count > 0)
        {
            using (ListPool<int>.Get(out var targetList))
            using (ListPool<FunctionArg>.Get(out var actionArglist))
            {
                targetList.AddRange(list);

                function.GetArgListByParamIndex(1, actionArglist);
                bool hasLastValue = context.TryGetIntArg(ContextArgType.FilterBattleCell, out int lastValue);
                foreach (var i in targetList)
                {
                    context.SetIntArg(ContextArgType.FilterBattleCell, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }

                if (hasLastValue)
                {
                    context.SetIntArg(ContextArgType.FilterBattleCell, lastValue);
                }
                else
                {
                    context.RemoveIntArg(ContextArgType.FilterBattleCell);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Loops over the map region strings in argument 0, placing each one in the FilterMapRegion
    /// object slot for the actions from parameter 1.
    /// </summary>
    private FunctionReturnData ForMapRegionListDoAction(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        var list = retData.ObjectValue as List<string>;
        RecycleReturnData(retData);

        if (list != null && list.Count > 0)
        {
            using (ListPool<string>.Get(out var targetList))
            using (ListPool<FunctionArg>.Get(out var actionArglist))
            {
                targetList.AddRange(list);

                function.GetArgListByParamIndex(1, actionArglist);

                // Presence is judged by a non-null previous value. A slot that held null, or had
                // no entry, is removed after the loop rather than restored.
                var hasLastValue = context.GetObjectArg<string>(ContextArgType.FilterMapRegion);

                foreach (var i in targetList)
                {
                    context.SetObjectArg(ContextArgType.FilterMapRegion, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }

                if (hasLastValue != null)
                {
                    context.SetObjectArg(ContextArgType.FilterMapRegion, hasLastValue);
                }
                else
                {
                    context.RemoveObjectArg(ContextArgType.FilterMapRegion);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same pattern over martial IDs in the FilterMartialID slot. The list is copied element by
    /// element into pooled storage before iterating, and a null previous value means the key is
    /// removed afterwards.
    /// </summary>
    private FunctionReturnData ForMartialIDListDoAction(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        var list = retData.ObjectValue as List<string>;
        RecycleReturnData(retData);

        if (list != null && list.Count > 0)
        {
            using (ListPool<string>.Get(out var targetList))
            using (ListPool<FunctionArg>.Get(out var actionArglist))
            {
                foreach (var i in list)
                {
                    targetList.Add(i);
                }

                function.GetArgListByParamIndex(1, actionArglist);
                var hasLastValue = context.GetObjectArg<string>(ContextArgType.FilterMartialID);

                foreach (var i in targetList)
                {
                    context.SetObjectArg(ContextArgType.FilterMartialID, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }

                if (hasLastValue != null)
                {
                    context.SetObjectArg(ContextArgType.FilterMartialID, hasLastValue);
                }
                else
                {
                    context.RemoveObjectArg(ContextArgType.FilterMartialID);
                }
            }

        }
        return null;
    }

    /// <summary>
    /// Same pattern over move-group strings, using the FilterMartialMove slot. Any non-null earlier
    /// value is put back when the loop ends by completion, break or return.
    /// </summary>
    private FunctionReturnData ForMoveGroupDoAction(CustomFunction function, Context context)
    {
        var retData = function.GetArg(0).GetValue(context);
        var list = retData.ObjectValue as List<string>;
        RecycleReturnData(retData);

        if (list != null && list.Count > 0)
        {
            using (ListPool<string>.Get(out var targetList))
            using (ListPool<FunctionArg>.Get(out var actionArglist))
            {
                foreach (var i in list)
                {
                    targetList.Add(i);
                }

                function.GetArgListByParamIndex(1, actionArglist);
                var hasLastValue = context.GetObjectArg<string>(ContextArgType.FilterMartialMove);

                foreach (var i in targetList)
                {
                    context.SetObjectArg(ContextArgType.FilterMartialMove, i);
                    if (!LoopAction(actionArglist, context))
                        break;
                }

                if (hasLastValue != null)
                {
                    context.SetObjectArg(ContextArgType.FilterMartialMove, hasLastValue);
                }
                else
                {
                    context.RemoveObjectArg(ContextArgType.FilterMartialMove);
                }
            }
        }
        return null;
    }

    #endregion



    #endregion

}
