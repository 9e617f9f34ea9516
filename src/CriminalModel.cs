/*
 * Tracks a criminal value for each character in the dispatched team and runs the arrest flow that
 * follows from it. A crime is registered in one of two ways. CheckFoundCriminal fires when a
 * government entity meets a team where any member has a positive value. CrimeInFrontOfPolice fires
 * when such an entity witnesses a crime. Both store that entity in Police and call CatchCriminal,
 * which opens a dialog and broadcasts up to three option buttons. OnClickDialogBtn sends the
 * chosen option to PayMoney, Imprisoned or ResistArrest, and all three read Police. A prison
 * sentence is saved in user data as an absolute quarter count, which OnQuarterChanged settles on
 * quarter ticks.
 */
using System.Collections.Generic;
using UnityEngine;

public class CriminalModel : ModelBase<CriminalModel>, IModel
{
    private ILogService mLogService;
    public CriminalUserData mUserData;
    public CriminalGameData mGameData;
    /// <summary>
    /// Set by CheckFoundCriminal or CrimeInFrontOfPolice and read by CatchCriminal(false),
    /// PayMoney, Imprisoned and ResistArrest for names and the fight, so one of the setters must
    /// run first. PayMoney, Imprisoned and ResetPolice clear it.
    /// </summary>
    private CharacterEntity Police;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // The name set here is the key passed to DataManager in LoadUserData and SaveGame, so this
        // must run before either of them.
        mName = "Criminal";
        // Subscribes the prison countdown and release logic to quarter ticks.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged, and later arrest code still reads DialogID,
        // PrisonRegion and other fields from mGameData.
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Criminal, out mGameData))
        {
            mLogService.LogError("CriminalModel 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }

    void IModel.LoadUserData(string path, List<ulong> srcModList = null, List<ulong> newModList = null)
    {
        // A null path yields fresh defaults, and a failed load also falls back to defaults, so
        // mUserData is not left null here.
        if (path is null)
        {
            mUserData = new CriminalUserData();
        }
        else
        {
            mUserData = DataManager.Instance.Load<CriminalUserData>(mName, DataType.User, path);
            if (mUserData is null)
            {
                mUserData = new CriminalUserData();
            }
        }
        // OnQuarterChanged iterates and clears CacheFollowers without a null check, so the list is
        // created here whenever the loaded data lacks it.
        if (mUserData.CacheFollowers is null)
        {
            mUserData.CacheFollowers = new List<string>();
        }
    }

    void IModel.AfterLoadUserData()
    {

    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// 犯罪值增加（召唤师排除在外）
    /// </summary>
    public void AddCriminalValue(List<int> chrIDList, int value)
    {
        // Only characters for which IsJoinedSchool is true are changed. A single record carrying
        // value is added after the loop, even if no character was changed.
        foreach (int chrID in chrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            //召唤师不影响犯罪值
            if (chr.IsJoinedSchool())
            {
                chr.ChangeStatRawValue(CharacterPropertyType.Criminal, value);
            }
        }
        //记录消息
        string chrText = LocalizationManager.Instance.FormatTextID(ConstText.CriminalValueIncrease, value.ToString());
        RecordModel.Instance.AddRecord(CustomColor.Normal, chrText);
    }

    /// <summary>
    /// 犯罪值增加
    /// </summary>
    public void AddCriminalValue(int chrID, int value)
    {
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        // Unlike the list overload, the record is added only when this character passes
        // IsJoinedSchool and was actually changed.
        if (chr.IsJoinedSchool())
        {
            chr.ChangeStatRawValue(CharacterPropertyType.Criminal, value);
            //记录消息
            string chrText = LocalizationManager.Instance.FormatTextID(ConstText.CriminalValueIncrease, value.ToString());
            RecordModel.Instance.AddRecord(CustomColor.Normal, chrText);
        }
    }

    /// <summary>
    /// 获取最大犯罪值
    /// </summary>
    public int GetMaxCriminalValue()
    {
        // Starting at 0 means an empty team, or one where every value is zero or below, yields 0.
        // That makes GetPrisonTerm return 0, which blocks Imprisoned.
        int maxCriminalValue = 0;
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            int tempCriminalValue = chr.GetCurrentValue(CharacterPropertyType.Criminal);
            if (tempCriminalValue > maxCriminalValue)
            {
                maxCriminalValue = tempCriminalValue;
            }
        }
        return maxCriminalValue;
    }

    /// <summary>
    /// 获取总犯罪值
    /// </summary>
    public int GetTotalCriminalValue()
    {
        // Sums every dispatched character's current value; for example, values 3, 0 and 4 give 7.
        int totalCriminalValue = 0;
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            totalCriminalValue += chr.GetCurrentValue(CharacterPropertyType.Criminal);
        }
        return totalCriminalValue;
    }

    /// <summary>
    /// 获取罚款金额
    /// </summary>
    public int GetCriminalMoney()
    {
        // The fine scales with the team total: a total of 7 gives 7000.
        return GetTotalCriminalValue() * 1000;
    }

    /// <summary>
    /// 获取坐牢的时间
    /// </summary>
    public int GetPrisonTerm()
    {
        // Uses the highest single value, rounded up. A maximum of 25 gives 25 × 0.06 = 1.5, so a
        // term of 2, and any maximum from 1 to 16 gives 1.
        return Mathf.CeilToInt(GetMaxCriminalValue() * 0.06f);
    }

    /// <summary>
    /// 将全队犯罪值清零
    /// </summary>
    public void ClearCriminalValue()
    {
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            // Sets rather than changes the raw value, so each dispatched character ends at 0
            // whatever it held before.
            chr.SetStatRawValue(CharacterPropertyType.Criminal, 0);
        }

    }

    /// <summary>
    /// 检查是否被卫兵发现犯罪
    /// </summary>
    /// <returns>true：已被官方势力抓捕，直接进入逻辑。false: 尚未被抓捕，进入发现犯罪的流程</returns>
    public bool CheckFoundCriminal(CharacterEntity entity)
    {
        // Only entities whose target character belongs to the alliance named by GovernmentID act
        // as guards. Others, and any entity flagged NoActiveAttack, return false without starting
        // an arrest.
        if (entity.GetTarget<Character>().Alliance != AllianceModel.Instance.mGameData.GovernmentID)
        {
            return false;
        }
        if (entity.HasProperty(EntityProperty.NoActiveAttack))
        {
            return false;
        }
        // A single dispatched character with a positive value is enough to trigger the arrest.
        bool hasCriminal = false;
        foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            int criminalValue = chr.GetCurrentValue(CharacterPropertyType.Criminal);
            if (criminalValue > 0)
            {
                hasCriminal = true;
                break;
            }
        }
        if (hasCriminal)
        {
            // Stored before CatchCriminal so the handlers for the dialog outcome can name and
            // fight this entity.
            Police = entity;
            string text = LocalizationManager.Instance.GetText(ConstText.FoundCriminal);
            text = text.ReplaceParam("ENTITY", entity.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
            // Guards found this way always allow resisting, so the dialog gets option 2.
            CatchCriminal(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 逮捕犯罪的玩家
    /// </summary>
    /// <param name="canResist"></param>
    public void CatchCriminal(bool canResist)
    {
        // When resisting is not allowed, an arrest message naming Police is recorded first, so
        // Police must already be set.
        if (!canResist)
        {
            string text = LocalizationManager.Instance.GetText(ConstText.ArrestedMsg);
            text = text.ReplaceParam("ENTITY", Police.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);
        }

        //弹窗显示
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData() { Content = LocalizationManager.Instance.GetText(ConstText.CriminalDialogText), DialogID = mGameData.DialogID, Type = DialogType.Criminal });

        //按最大犯罪值显示对话框按键
        int maxCriminalValue = GetMaxCriminalValue();
        // The fine option (id 0) appears only when the worst offender's value is 10 or less and
        // current money covers the fine. For example, values 4 and 6 give a maximum of 6 and a
        // fine of 10000.
        if (maxCriminalValue <= 10)
        {
            int money = ItemModel.Instance.GetMoney();
            int penalty = GetCriminalMoney();
            if (money >= penalty)
            {
                EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, mGameData.DialogID, 0, LocalizationManager.Instance.FormatTextID(ConstText.ArrestOptionTexts[0], ItemModel.Instance.GetMoneyText(penalty)));
            }
        }
        // The prison option (id 1) is offered in every case, so the dialog always has at least one
        // choice.
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, mGameData.DialogID, 1, LocalizationManager.Instance.FormatTextID(ConstText.ArrestOptionTexts[1], GetPrisonTerm().ToString()));
        if (canResist)
        {
            // Button ids 0, 1 and 2 are the ids that OnClickDialogBtn switches on.
            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, mGameData.DialogID, 2, LocalizationManager.Instance.GetText(ConstText.ArrestOptionTexts[2]));
        }

    }

    public void OnClickDialogBtn(string dialogID, int id)
    {
        // Ignores clicks from any dialog other than mGameData.DialogID. Ids outside 0 to 2 fall
        // through the switch and do nothing.
        if (!dialogID.Equals(mGameData.DialogID))
        {
            return;
        }

        switch (id)
        {
            case 0:
                PayMoney();
                break;
            case 1:
                Imprisoned();
                break;
            case 2:
                ResistArrest();
                break;
        }
    }

    /// <summary>
    /// 支付罚款，并重置全队犯罪值
    /// </summary>
    public void PayMoney()
    {
        // The fine is computed before ClearCriminalValue, which would otherwise make the total,
        // and so the fine, zero.
        int money = GetCriminalMoney();
        string text = LocalizationManager.Instance.FormatTextID(ConstText.PayCriminalMoneyMsg, money.ToString(), Police.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
        // Subtracts through AddMoney with a negative amount. CatchCriminal offered this option
        // only when money covered the fine.
        ItemModel.Instance.AddMoney(-money);
        ClearCriminalValue();
        Police = null;
    }

    public bool Imprisoned()
    {
        // Returns false without side effects when no guard is stored or when the maximum value
        // gives a term of 0.
        if (Police == null)
        {
            return false;
        }

        int term = GetPrisonTerm();//计算监狱期限
        if (term == 0)
        {
            return false;
        }

        // Stores the release time as an absolute quarter count: a term of 2 at TotalQuarters 1000
        // gives 1192, which OnQuarterChanged compares against.
        mUserData.RemainingPrisonTerm = term * 96 + TimeModel.Instance.TotalQuarters;

        using (ListPool<MapEntityData>.Block(out List<MapEntityData> tempList))
        {
            // Creates term × team-size PrisonFood entities (term 2 with 3 characters gives 6) in a
            // pooled list that is handed back when the using block ends. Each entity is moved into
            // the prison region. This must run before ClearCriminalValue, after which
            // GetPrisonTerm would return 0.
            MapEntityModel.Instance.CreateEntityData(mGameData.PrisonFood, GetPrisonTerm() * MapModel.Instance.mUserData.DispatchedChrIDList.Count, tempList);
            foreach (MapEntityData entity in tempList)
            {
                MapModel.Instance.MoveEntity(mGameData.PrisonRegion[0], mGameData.PrisonRegion[1], entity);
            }
        }

        // The current location is saved before MoveTo puts the player in prison, so that release
        // can return to it.
        mUserData.LastLocationID = MapModel.Instance.mUserData.LocationID;
        string text = LocalizationManager.Instance.FormatTextID(ConstText.ImprisonMsg, Police.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
        MapModel.Instance.MoveTo(mGameData.PrisonRegion[0], mGameData.PrisonRegion[1], true, true);
        ClearCriminalValue();
        //添加刑期到期消息
        text = LocalizationManager.Instance.FormatTextID(ConstText.PrisonTermTip, TimeModel.Instance.GetDurationChineseDate(mUserData.RemainingPrisonTerm - TimeModel.Instance.TotalQuarters));
        // Tells the player how long the new sentence lasts.
        RecordModel.Instance.AddRecord(RecordType.Travel, text);
        Police = null;
        return true;
    }

    /// <summary>
    /// 反抗逮捕的成员，犯罪值加5
    /// </summary>
    public void ResistArrest()
    {
        string text = LocalizationManager.Instance.FormatTextID(ConstText.ResistArrestMsg, Police.GetName());
        RecordModel.Instance.AddRecord(CustomColor.Normal, text);
        // Each dispatched character that passes IsJoinedSchool gains 5 before the fight starts.
        // Police is left set afterwards.
        AddCriminalValue(MapModel.Instance.mUserData.DispatchedChrIDList, 5);
        Police.FightPlayer(true, true);
    }

    /// <summary>
    /// 在官方角色面前犯罪
    /// </summary>
    public bool CrimeInFrontOfPolice(string locationID, string regionID, int chrID = -1)
    {
        // Returns false and changes nothing when no government entity is found at that location
        // and region.
        CharacterEntity police = MapModel.Instance.GetGovernmentEntity(locationID, regionID);
        if (police != null)
        {
            Police = police;
            string text = LocalizationManager.Instance.GetText(ConstText.CrimeInFrontOfPolice);
            text = text.ReplaceParam("ENTITY", police.GetName());
            RecordModel.Instance.AddRecord(CustomColor.Normal, text);

            // The default of -1 charges the whole dispatched team. Any other id charges only that
            // character, through the single-character overload.
            if (chrID == -1)//所有角色都加犯罪值
            {
                AddCriminalValue(MapModel.Instance.mUserData.DispatchedChrIDList, mGameData.CriminalForWitness);
            }
            else//只有目击的角色加犯罪值
            {
                AddCriminalValue(chrID, mGameData.CriminalForWitness);
            }
            CatchCriminal(true);
            return true;
        }

        return false;
    }

    public void ResetPolice()
    {
        // Clears the stored guard and has no other effect.
        Police = null;
    }

    private void OnQuarterChanged()
    {
        //角色不在监狱中
        if (mUserData.RemainingPrisonTerm <= 0)
        {
            return;
        }
        //刑期未到
        if (mUserData.RemainingPrisonTerm > TimeModel.Instance.TotalQuarters && MapModel.Instance.IsPlayerPosition(mGameData.PrisonRegion[0], mGameData.PrisonRegion[1]))
        {
            int leftQuarter = mUserData.RemainingPrisonTerm - TimeModel.Instance.TotalQuarters;
            //刑期倒计时（8个时段一次消息）
            if (leftQuarter % 8 == 0)
            {
                //添加刑期进行消息
                string text = LocalizationManager.Instance.FormatTextID(ConstText.PrisonTermTip, TimeModel.Instance.GetDurationChineseDate(leftQuarter));
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
            }
        }
        else //刑期到了
        {
            //重置监狱期限
            mUserData.RemainingPrisonTerm = -1;
            // Followers in CacheFollowers that still have entity data are made followers again,
            // and the cache is then emptied.
            foreach (string entityID in mUserData.CacheFollowers)
            {
                MapEntityData followerEntityData = MapEntityModel.Instance.GetEntityData(entityID);
                if (followerEntityData != null)
                {
                    MapEntityModel.Instance.SetFollower(entityID, true);
                }
            }

            mUserData.CacheFollowers.Clear();

            //当前位于监狱内，释放地点设置为上次记录的地点
            if (MapModel.Instance.IsPlayerPosition(mGameData.PrisonRegion[0], mGameData.PrisonRegion[1]))
            {
                // The release point is the prison door region mapped to the saved LastLocationID.
                // If that location has no entry, the first pair the map enumerates is used
                // instead.
                string locationID = mUserData.LastLocationID;
                if (!mGameData.PrisonDoorRegionMap.TryGetValue(mUserData.LastLocationID, out string regionID))
                {
                    foreach (var pair in mGameData.PrisonDoorRegionMap)
                    {
                        locationID = pair.Key;
                        regionID = pair.Value;
                        break;
                    }
                }
                MapModel.Instance.MoveTo(locationID, regionID, true, true);
                string text = LocalizationManager.Instance.GetText(ConstText.CriminalReleaseTip);
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
            }
            else
            {
                // Being outside the prison when the term ends counts as a break-out: each
                // dispatched character loses 5 Moral and gains 50 Criminal.
                string text = LocalizationManager.Instance.GetText(ConstText.BreakPrisonText);
                RecordModel.Instance.AddRecord(RecordType.Travel, text);
                foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
                {
                    Character chr = CharacterModel.Instance.GetChrByID(chrID);
                    chr.ChangeStatRawValue(CharacterPropertyType.Moral, -5);
                    chr.ChangeStatRawValue(CharacterPropertyType.Criminal, 50);
                }
            }

            //清理LastLocationID
            mUserData.LastLocationID = null;

            //清理监狱Region中所有Item和角色
            RegionInfo region = MapModel.Instance.GetRegionInfo(mGameData.PrisonRegion[0], mGameData.PrisonRegion[1]);
            // Every non-character entity in the prison region, such as the food created by
            // Imprisoned, is queued for destruction. Character entities and missing entity data
            // are skipped.
            foreach (string entityID in region.EntityIDList)
            {
                MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
                //忽略玩家角色
                if (entityData is null || entityData.GetEntityType()== MapEntityType.Character)
                {
                    continue;
                }
                MapEntityModel.Instance.AddToDestructionList(entityID);
            }
        }

    }

    /// <summary>
    /// Mod saving and loading do nothing here, and the mod file count is always 0.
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
