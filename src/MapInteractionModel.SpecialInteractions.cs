/*
 * Handles the leader's special interactions with the map entity currently being interacted with:
 * arranging a wedding, booking activities at buildings, sleeping, martial writing, competitions,
 * sect services, selling a hostage and starting mirror-image bouts. Each handler reads the
 * interacting entity from MapModel.InteractingEntity and the leader from CharacterModel. It checks
 * its conditions in order and reports the first failure through RecordModel before returning.
 * Steps that need the player's choice go into a callback handed to a prompt, dialog, progress,
 * quest-message, amount or selection panel, so money, favor, flags and battles change only when
 * that panel answers. Only Huashan_Yihun reads the context it is given, for the selected
 * character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 目前主要是特殊互动的功能
/// </summary>
/// 
public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    #region 出嫁

    /// <summary>
    /// 进行媒妁的工作
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void PerformMarriage(SpecialInteractionContext context)
    {
        //获取媒人
        var matchMakerEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        // The matchmaker is the character behind the interacting entity. It is only used by
        // GetRespect, which supplies the form of address in the failure and shortage messages.
        var matchMakerChr = matchMakerEntity.GetTarget<Character>();

        //没有配偶不需要出嫁
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        // The checks run in a fixed order, and each failure ends the interaction with a Teal
        // record: no mate at all, then no mate with witness, then that mate not at the player's
        // position, then a wedding already recorded for that mate.
        var socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(leader.ID);

        if (!socialData.HasMate())
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1316", Singleton<LocalizationManager>.Instance.GetRespect(matchMakerChr, leader));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //没有情人不需要出嫁
        if (!socialData.HasMateWithWitness())
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1265");//[舵主没有配偶可以婚嫁]
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //如果情人不在身边
        var mate = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(socialData.MateWithWitness);
        // A mate whose entity cannot be found is handled the same way as one standing elsewhere.
        // IsPlayerPosition compares both the location ID and the region ID.
        if (mate == null || !SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mate.LocationID, mate.RegionID))
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1315", Singleton<LocalizationManager>.Instance.GetRespect(matchMakerChr, leader));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //情人已经婚嫁拉
        if (SingletonMonoBehaviour<SocialContactModel>.Instance.HaveWeddingRecord(socialData.MateWithWitness))
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1314");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        // Only the confirm branch of the prompt does anything. Deny leaves money and wedding
        // records untouched. Money is checked when the player answers, not when the prompt opens,
        // so a change in money in between counts.
        int cost = 100000;
        System.Action<bool> callback = (bool confirm) =>
        {
            if (confirm)
            {
                //银两不足
                if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < cost)
                {
                    // moneyInfo is used only to name the required sum in the shortage message, as
                    // the full name of cost units of the money item.
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID, out var moneyInfo);
                    string moneyText = moneyInfo.GetFullName(cost);
                    string text = Singleton<LocalizationManager>.Instance.FormatTextID("1260", moneyText, Singleton<LocalizationManager>.Instance.GetRespect(matchMakerChr, leader));
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
                    return;
                }

                // The cost is passed to AddMoney as a negative amount, so 100000 is subtracted,
                // with MsgShowType.All.
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-cost, MsgShowType.All);
                // StartCoroutine runs StartWedding's body up to its first yield right away, so
                // GiveWedding starts before RecordWedding below. Both use the
                // same MateWithWitness ID, and the money has already been taken by this point.
                StartCoroutine(StartWedding(socialData.MateWithWitness));
                // Once the wedding is recorded for this mate, a later call stops at the
                // HaveWeddingRecord check instead of charging again.
                SingletonMonoBehaviour<SocialContactModel>.Instance.RecordWedding(socialData.MateWithWitness);
            }
        };

        // On success this method only opens the prompt. The callback above keeps the cost, leader,
        // matchmaker and socialData captured from this call.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new object[] {
            new PromptData
            {
                // The prompt shows the same cost value that the callback later checks and
                // subtracts, so changing cost keeps both in step.
                Buttons = PromptButton.Approve | PromptButton.Deny,
                Content = Singleton<LocalizationManager>.Instance.FormatTextID("1259", SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(cost)),
                Callback = callback,
            },
        });
    }

    /// <summary>
    /// 开始婚礼
    /// </summary>
    /// <param name="loverID"></param>
    /// <returns></returns>
    private IEnumerator StartWedding(int loverID)
    {
        // The wedding scene itself is GiveWedding (dialogue, guests, banquet, toasts, gifts).
        yield return GiveWedding(loverID);
    }
    #endregion

    #region 求医问药与就寝
    /// <summary>
    /// 看病求医
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoSeeDoctor(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
        int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // DoSeeDoctor, DoMedicalCare, DoZazen, DoTrain, DoTechnology and DoReading share one
        // shape: unschedule the leader, find the building from the interacting entity's ID, then
        // schedule there. They differ only in the last ScheduleChr argument (14, 11, 30, 5, 15,
        // 31).
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);
        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);
        //安排就诊日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID,  14);
    }

    #region 医馆
    /// <summary>
    /// 医馆医治
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoMedicalCare(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
        int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // Same steps as DoSeeDoctor, passing 11 instead of 14.
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);
        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);
        //安排就诊日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID, 11);
    }

    #endregion

    /// <summary>
    /// 禅修
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoZazen(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
         int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // Same unschedule-then-schedule steps, passing 30 as the last argument.
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);

        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);

        //安排禅修日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID, 30);
    }


    /// <summary>
    /// 修炼武学
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoTrain(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
         int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // Same unschedule-then-schedule steps, passing 5 as the last argument.
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);

        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);

        //安排修炼日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID, 5);
    }

    /// <summary>
    /// 研究机关
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoTechnology(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
         int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // Same unschedule-then-schedule steps, passing 15 as the last argument.
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);

        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);

        //安排研究日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID, 15);
    }

    /// <summary>
    /// 入睡休息
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoSleep(SpecialInteractionContext context)
    {
        // Unlike the booking handlers, this one reads the leader through GetLeader and dispatches
        // to a house instead of scheduling at a building.
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        //区域日程不一起放,防止容器被清空
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leader.ID);

        //获取住宅ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);
        // The house is reached in two steps, from entity to building to house. Ownership is then
        // compared by character ID.
        var house = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByBuildingID(building.ID);

        //不是这个角色
        if (house.OwnerChrID != leader.ID)
        {
            // If another character owns the house, a System record is written and there is no
            // dispatch.
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("267"));
            return;
        }

        //精力不需要入睡
        if (leader.GetCurrentValue(CharacterPropertyType.Stamina) >= leader.GetMaxValue(CharacterPropertyType.Stamina))
        {
            // If stamina is already at or above its maximum, the method ends here with a Normal
            // record, so a rested leader is not dispatched. For example, 100 of 100 stops here,
            // while 99 of 100 goes on.
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1244"));
            return;
        }

        // DispatchChr places the leader by building ID. The Normal record is written after that
        // call returns.
        SingletonMonoBehaviour<HouseModel>.Instance.DispatchChr(building.ID, leader.ID);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1194"));
    }

    /// <summary>
    /// 读书
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoReading(SpecialInteractionContext context)
    {
        //区域日程不一起放,防止容器被清空
         int leaderID = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        // Same unschedule-then-schedule steps, passing 31 as the last argument.
        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leaderID);

        //获取建筑ID
        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID);

        //安排读书日程
        SingletonMonoBehaviour<ScheduleModel>.Instance.ScheduleChr(leaderID, building.ID, 31);
    }
    #endregion

    #region 武功修改
    /// <summary>
    /// 武功修改
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoRecordMartial(SpecialInteractionContext context)
    {
        //没有书写权限
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        // CanWrite gates both writing handlers. When it fails, DoRecordMartial and
        // DoSummaryMartial both report text 810 as a System record.
        if (!chr.CanWrite())
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("810"));//你并没有文武之才无法对此书進行编修。
            return;
        }

        // The leader is passed as the writer, and ClassRoomModel does the scheduling itself.
        SingletonMonoBehaviour<ClassRoomModel>.Instance.ScheduleRecordingManually(chr);
    }

    /// <summary>
    /// 武功总结
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void DoSummaryMartial(SpecialInteractionContext context)
    {
        //没有书写权限
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (!chr.CanWrite())
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("810"));//你并没有文武之才无法对此書進行編修。
            return;
        }

        // Same gate as DoRecordMartial, followed by the summary form of the manual scheduling.
        SingletonMonoBehaviour<ClassRoomModel>.Instance.ScheduleSummaryingManually(chr);
    }

    #endregion

    #region 论武与武林大会
    /// <summary>
    /// 进行论武
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void StartLunwu(SpecialInteractionContext context)
    {
        // The competition is started with no argument from this side. This handler adds no checks
        // of its own.
        SingletonMonoBehaviour<MartialCompeteModel>.Instance.StartCompetion();
    }

    /// <summary>
    /// 进行武林大会
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void StartWulinCompetition(SpecialInteractionContext context)
    {
        // StartCompetition receives false as given. No conditions are checked here.
        SingletonMonoBehaviour<WulinCompetitionModel>.Instance.StartCompetition(false);
    }
    #endregion

    #region 武当派祈福
    /// <summary>
    /// 武当派祈福
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void Wudang_Qifu(SpecialInteractionContext context)
    {
        // The interacting entity is read as a CharacterEntity. Its name fills every message in
        // this flow, and Wudang_Qifu_Callback reads the same entity again.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

        string text;

        //正在冷却中
        if (SingletonMonoBehaviour<TriggerModel>.Instance.HasCountdownFlag("wudang_qifu"))
        {
            // The countdown flag wudang_qifu is the one Wudang_Qifu_Callback sets to 480. While it
            // exists, the remaining countdown value is shown and nothing else happens.
            text = Singleton<LocalizationManager>.Instance.FormatTextID("1421", taishouEntity.GetName(), SingletonMonoBehaviour<TriggerModel>.Instance.GetCountdownValue("wudang_qifu").ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //太岳对我们的态度还不够好
        SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation("8", out var realtion);
        // Two gates must both pass: a relation actual value of at least 500 for alliance 8, and
        // the player's own favor with alliance 8 of at least 600. Either failure shows the same
        // text 1420.
        if (realtion.GetActualValue() < 500)
        {
            text = Singleton<LocalizationManager>.Instance.FormatTextID("1420", taishouEntity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //站队太低
        var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("8");
        // The 600 threshold matches the favor that Wudang_Qifu_Callback removes with
        // ValueAlterMode.Decrease on success.
        if (allianceData.OwnFavor < 600)
        {
            text = Singleton<LocalizationManager>.Instance.FormatTextID("1420", taishouEntity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);

             return;
        }

        //对话界面参数
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog,
            new object[] {new DialogData()
            {
                // The dialog's Callback receives the index of the button that was chosen.
                Content = Singleton<LocalizationManager>.Instance.GetText("1422"),
                 DialogID = "wudang_qifu2",
                 Type = DialogType.Custom,
                 Callback = Wudang_Qifu_Callback,
            }
        });
        // Five buttons are added by broadcast with DialogID wudang_qifu2, matching the dialog
        // above. Indices 0 to 3 are the blessing choices, and 4 is the let-it-go button, which the
        // callback ignores.
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "wudang_qifu2", 0, Singleton<LocalizationManager>.Instance.GetText("1423"));
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "wudang_qifu2", 1, Singleton<LocalizationManager>.Instance.GetText("1424"));
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "wudang_qifu2", 2, Singleton<LocalizationManager>.Instance.GetText("1425"));
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "wudang_qifu2", 3, Singleton<LocalizationManager>.Instance.GetText("1426"));
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "wudang_qifu2", 4, Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
    }

    /// <summary>
    /// Handles the chosen blessing. Indices 0 to 3 start a progress panel, and its completion
    /// applies the cost and the effect. Any index above 3 ends the interaction with no change.
    /// </summary>
    private void Wudang_Qifu_Callback(int index)
    {
        if (index > 3)
            return;

        // The entity is read when the dialog answers, and the completion callback below captures
        // it.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;
        //离开后的回调
        System.Action callback = () =>
        {
            // Nothing here runs until the progress panel finishes. Then, for every choice, the
            // message, the 600 favor cost and the 480 countdown are applied.
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1429", taishouEntity.GetName(),
                Singleton<LocalizationManager>.Instance.GetRespect(taishouEntity.GetTarget<Character>(), SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader()));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            SingletonMonoBehaviour<AllianceModel>.Instance.ChangeAllianceOwnFavor("8", 600, ValueAlterMode.Decrease, MsgShowType.Record);
            SingletonMonoBehaviour<TriggerModel>.Instance.SetCountdownFlag("wudang_qifu", 480);

            // The blessing ends 288 after the current TotalQuarters. For example, at TotalQuarters
            // 1000, Qifu_End_Time becomes 1288.
            SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Qifu_End_Time = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 288;

            // Qifu_Flag stores index plus one, so the four choices are stored as 1 to 4, and this
            // code never writes 0.
            if (index == 0 || index == 1 || index == 3)
            {
                SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Qifu_Flag = index + 1;
            }
            else if (index == 2)
            {
                // Choice 2 stores flag 3 like the other choices. It also adds the qifu_buff
                // modifier to every character in PlayerChrIDList.
                SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Qifu_Flag = index + 1;

                foreach (var chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    // AddModifier receives -1 and 1 as given. Wudu_Hanshasheying uses the same
                    // argument pair for its debuff.
                    chr.AddModifier("qifu_buff", -1, 1);
                }
            }
        };

        // The two pooled strings are the progress panel's texts. SetArgs is called before
        // OpenUnique because OpenUnique passes no arguments here.
        using (ListPool<string>.Block(out var textList))
        {
            textList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1427", taishouEntity.GetName()));
            textList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1428", taishouEntity.GetName()));
            // SetArgs receives 3f, 2, the text list, null, and then the completion callback as the
            // last argument.
            PanelInteractionProgress.SetArgs(3f, 2, textList, null, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }
    #endregion

    #region 霸刀打磨
    /// <summary>
    /// 霸刀打磨
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void Badao_Reforge(SpecialInteractionContext context)
    {
        // Only the alliance relation with 18 is checked here, against 500. No favor is spent and
        // no countdown is set.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

        //太岳对我们的态度还不够好
        SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation("18", out var realtion);
        if (realtion.GetActualValue() < 500)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1538", taishouEntity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        // Candidates come from two places, the equipped items of dispatched characters and the
        // equipment in the backpack, and each place has its own filters.
        using (ListPool<ItemData>.Block(out var itemDataList))
        {
            foreach (var chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                // Characters that cannot be found, or that have no equipment map, are skipped.
                if (chr == null || chr.EquipMap == null)
                    continue;

                // Each EquipMap key is a slot and each value an item ID. The Body and Armor slots
                // are excluded.
                foreach (var kvp in chr.EquipMap)
                {
                    //不出现衣服和披风
                    if (kvp.Key == (int)EquipmentPosition.Body || kvp.Key == (int)EquipmentPosition.Armor)
                        continue;

                    var itemID = kvp.Value;
                    // An equipped item qualifies only when it has at least one random property and
                    // its info Grade is 1 or higher.
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    //没有装备或者没有随机属性
                    if (itemData == null || itemData.RandomPropertyList == null || itemData.RandomPropertyList.Count == 0)
                        continue;

                    //装备品质
                    if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo) || itemInfo.Grade < 1)
                        continue;

                    itemDataList.Add(itemData);
                }
            }

            //包裹里面有随机属性的装备
            var inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)ItemType.Equipment);
            // Backpack equipment has no grade threshold, but its info SubType must not be Gloves
            // or Hidden. For example, a grade 0 weapon with random properties is listed from the
            // backpack but not from a slot.
            foreach (var itemID in inventoryList)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                //没有装备或者没有随机属性
                if (itemData == null || itemData.RandomPropertyList == null || itemData.RandomPropertyList.Count == 0)
                    continue;

                //装备品质全部显示
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
                    continue;

                //护手和暗器不显示
                if (itemInfo.SubType == (int)ItemSubType.Gloves || itemInfo.SubType == (int)ItemSubType.Hidden)
                    continue;

                itemDataList.Add(itemData);
            }

            //没有可以打磨的装备
            if (itemDataList.Count == 0)
            {
                // An empty list shows floating text instead of a record, and the Reforge panel is
                // not opened.
                string text = Singleton<LocalizationManager>.Instance.GetText("1775");
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                return;
            }

            // The Reforge panel receives the combined list as its only argument.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Reforge, new object[] { itemDataList });
        }
    }

    #endregion

    #region 华山易魂
    /// <summary>
    /// 华山易魂
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void Huashan_Yihun(SpecialInteractionContext context)
    {
        // Same two-gate pattern as Wudang_Qifu, but with alliance 0 and both thresholds at 500.
        // The callback later spends 500 favor.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

        //太岳对我们的态度还不够好
        SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation("0", out var realtion);
        if (realtion.GetActualValue() < 500)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1430", taishouEntity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        //站队太低
        var allianceData = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData("0");
        if (allianceData.OwnFavor < 500)
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1430", taishouEntity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            return;
        }

        // The target is the character given by context.SelectedID, not the leader.
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(context.SelectedID);

        //第一个回调,选择性格
        System.Action<int> callback = (int id) =>
        {
            // Button indices equal nature values 0 to 4, and 5 is the let-it-go button, so any id
            // of 5 or more changes nothing.
            if (id >= 5)
                return;

            Huashan_Yihun_Callback(chr, id);
        };

        //对话界面参数
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog,
            new object[] {new DialogData()
            {
                Content = Singleton<LocalizationManager>.Instance.FormatTextID("1437", chr.GetName()),
                 DialogID = "huashan_yihun",
                 Type = DialogType.Custom,
                 Callback = callback,
            }
        });

        // Natures 0 to 4 are listed except the target's current one. For example, a character with
        // nature 2 gets buttons 0, 1, 3 and 4, then the let-it-go button 5.
        using (ListPool<int>.Block(out var list))
        {
            for (int i = 0; i < 5; i++)
            {
                if (chr.Nature == i)
                    continue;

                list.Add(i);
            }

            for (int i = 0; i < list.Count; i++)
            {
                //枚举所有五种性格,排除目标角色已有的那种
                int nature = list[i];
                //获得性格的表格
                var natureConfig = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable[nature];
                // The button index passed is the nature value itself, not its position in the
                // list. That is why the callback can use it directly as a nature.
                EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "huashan_yihun", nature, natureConfig.GetName());
            }
        }
        EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", 0UL, "huashan_yihun", 5, Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
    }

    /// <summary>
    /// 华山易魂
    /// </summary>
    /// <param name="selectedChr">被易魂的角色</param>
    /// <param name="nature">性格删选的结果</param>
    private void Huashan_Yihun_Callback(Character selectedChr, int nature)
    {
        //获得性格的表格
        var natureConfig = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable[nature];

        // Three records are written first, then 500 favor with alliance 0 is removed, then the
        // nature is changed, once per confirmed choice.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

        string text = Singleton<LocalizationManager>.Instance.FormatTextID("1438", taishouEntity.GetName(), selectedChr.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Cyan, text);

        text = Singleton<LocalizationManager>.Instance.FormatTextID("1439", taishouEntity.GetName(), selectedChr.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Cyan, text);
        text = Singleton<LocalizationManager>.Instance.FormatTextID("1440", selectedChr.GetName(), natureConfig.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);

        SingletonMonoBehaviour<AllianceModel>.Instance.ChangeAllianceOwnFavor("0", 500, ValueAlterMode.Decrease, MsgShowType.Record);

        //改变角色性格
        selectedChr.Nature = nature;
        // UpdateAllStat is called after Nature is assigned, so it sees the new value.
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(selectedChr);
    }
    #endregion

    #region 五毒
    /// <summary>
    /// 五毒含沙射影
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void Wudu_Hanshasheying(SpecialInteractionContext context)
    {
        // There are no checks or costs here. The progress panel runs with two texts, and when it
        // finishes, the callback acts on the interacting entity.
        var taishouEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;

        using (ListPool<string>.Block(out var textList))
        {
            System.Action callback = () =>
            {
                // AttemptToKillPlayer is called with false before the modifier is added. The
                // debuff goes on the interacting character, not on the leader.
                taishouEntity.AttemptToKillPlayer(false);
                taishouEntity.GetTarget<Character>().AddModifier("debuff-hanshasheying", -1, 1);
            };
            textList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1452", taishouEntity.GetName()));
            textList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1453", taishouEntity.GetName()));
            // As in Wudang_Qifu_Callback, SetArgs comes before OpenUnique because the panel is
            // opened without arguments.
            PanelInteractionProgress.SetArgs(3f, 2, textList, null, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }
    #endregion

    #region 人口买卖
    /// <summary>
    /// 把人质卖给人贩子
    /// </summary>
    /// <param name="context">互动上下文数据</param>
    private void HumanTraffic(SpecialInteractionContext context)
    {
        // The hostage is found through the HostageID stored in MapEntityModel user data. If there
        // is no entity, record 1506 is written and nothing else happens.
        var hostageEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID);

        //没有人质
        if (hostageEntity == null)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1506");
            return;
        }

        var traffickerEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity as CharacterEntity;
        // The trafficker must have a random quest tied to its entity ID. Without one, the handler
        // returns without any record.
        var randomQuest = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestDataByEntityID(traffickerEntity.ID);
        if (randomQuest == null)
            return;

        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        var hostageChr = hostageEntity.GetTarget<Character>();
        // GetRealAge gives the age that both buyers' ranges are tested against.
        int age = hostageChr.GetRealAge();

        // The quest InfoID picks the buyer. trafficker0 wants gender 0 aged 16 to 35 inclusive,
        // and any other InfoID wants gender 1 aged 16 to 30 inclusive. For example, age 31 passes
        // the first range and fails the second.
        if (randomQuest.InfoID == "trafficker0")
        {
            //性别或年龄不符合
            if (hostageChr.GetGender() != 0 || age < 16 || age > 35)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1507", traffickerEntity.GetName());
                return;
            }

            // Payment and removal happen only in OnFinish, after the four quest messages have been
            // shown.
            System.Action callback = () =>
            {
                // The price is 5000 plus 2000 per rank. For example, rank 3 gives 11000.
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(5000 + 2000 * hostageChr.GetRank(), MsgShowType.All);
                // The hostage entity is queued for destruction, the leader loses 5 moral, and the
                // random quest is removed by its ID.
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(hostageEntity.ID, false);
                leader.ChangeMoral(-5, true, MsgShowType.Record);
                SingletonMonoBehaviour<RandomQuestModel>.Instance.RemoveQuest(randomQuest.ID);
            };

            // The messages alternate between the trafficker's ID as speaker and an empty ID. Both
            // branches use the same texts 1508, 1509, 1511 and 1512.
            var messageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            messageData.OnFinish = callback;
            messageData.AddMessage(traffickerEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1508", traffickerEntity.GetName()));
            messageData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1509", traffickerEntity.GetName()));
            messageData.AddMessage(traffickerEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1511", traffickerEntity.GetName()));
            messageData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1512", traffickerEntity.GetName()));
            SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(messageData);
        }
        else
        {
            //性别或年龄不符合
            if (hostageChr.GetGender() != 1 || age < 16 || age > 30)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1515", traffickerEntity.GetName());
                return;
            }

            // Appearance is read when the deal starts and captured by the callback, so the price
            // uses this value even if appearance changes before the messages finish.
            int appearance = hostageChr.GetCurrentValue(CharacterPropertyType.Appearance);
            System.Action callback = () =>
            {
                //容貌越高价钱越高
                int price = 5000;
                // Only appearance above 30 raises the price, by 250 per point, with 5000 more at
                // exactly 50. For example, 30 pays 5000, 40 pays 7500 and 50 pays 15000.
                if (appearance > 30)
                {
                    price += 250 * (appearance - 30);
                    if (appearance == 50)
                        price += 5000;
                }

                // After payment, this branch ends the same way as trafficker0: destruction, minus
                // 5 moral and quest removal.
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(price, MsgShowType.All);
                SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(hostageEntity.ID, false);
                leader.ChangeMoral(-5, true, MsgShowType.Record);
                SingletonMonoBehaviour<RandomQuestModel>.Instance.RemoveQuest(randomQuest.ID);
            };

            var messageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
            messageData.OnFinish = callback;
            messageData.AddMessage(traffickerEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1508", traffickerEntity.GetName()));
            messageData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1509", traffickerEntity.GetName()));
            messageData.AddMessage(traffickerEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1511", traffickerEntity.GetName()));
            messageData.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1512", traffickerEntity.GetName()));
            SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(messageData);
        }
    }
    #endregion

    #region 选择供小镇挑战对方的
    /// <summary>
    /// The player picks one dispatched character to fight, in a Compete battle, a mirror image of
    /// the interacting entity's target. Each use spends one from trigger variable 3.
    /// </summary>
    private void StartRobot(SpecialInteractionContext context)
    {
        // Runs only after the selection panel returns. The first ID in the list is the fighter,
        // and MaxCount limits the choice to one.
        System.Action<List<int>> callback = (List<int> chrIDList) =>
        {
            // This fixed entity only supplies the name for record 1563.
            var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("zhenxinzhen-xielaotou_0_20200106152035");
            var variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("3");
            // The variable is reduced and both records are written before TryPrepareBattle is
            // called, so the count drops whether or not the battle is prepared.
            variable.IntValue--;

            string entityName = mapEntity.GetName();
            string quantity = variable.IntValue.ToString();

            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1563", entityName);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1564", quantity);

            using (ListPool<int>.Block(out var chrIDList1))
            {
                using (ListPool<int>.Block(out var entityIDList))
                {
                    // Each pooled list holds one ID, the chosen character or the interacting
                    // entity's TargetID, because TryPrepareBattle takes lists.
                    chrIDList1.Add(chrIDList[0]);
                    entityIDList.Add(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.TargetID);

                    if (BattleManager.Instance.TryPrepareBattle(BattleType.Compete, BattleSettings.None, chrIDList1, entityIDList))
                    {
                        // The multipliers are set only after a successful prepare. This version
                        // uses 6 for experience and 20 for potential.
                        BattleManager.Instance.ExpMultiple = 6;
                        BattleManager.Instance.PotentialMultiple = 20;
                        // SetMirrorImage receives the opponent's TargetID, the chosen character ID
                        // and false.
                        BattleManager.Instance.SetMirrorImage(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.TargetID, chrIDList1[0], false);
                    }
                }
            }
        };

        var args = new SelectCharacterArgs
        {
            SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonID,
            Callback = callback,
            CanCancel = true,
            MaxCount = 1,
            ChrIDList = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList,
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] { args });
    }
    #endregion

    #region 选择供小镇挑战对方的，超负荷芯片
    /// <summary>
    /// Like StartRobot, except the player first picks how many chips to spend and then the fighter.
    /// The amount scales the battle multipliers.
    /// </summary>
    private void StartOverloadRobot(SpecialInteractionContext context)
    {
        var variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable("3");
        // The amount is capped at both 10 and the current value of variable 3. For example, a
        // value of 7 allows 3 to 7.
        int amountMax = Mathf.Min(variable.IntValue, 10);
        string title = Singleton<LocalizationManager>.Instance.GetText("1560"); // 请输入超负荷芯片的数量

        // The nested selection callback captures the chosen amount, so the variable is only
        // reduced once a character has been picked.
        System.Action<int> callback = (int amount) =>
        {
            System.Action<List<int>> callback2 = (List<int> chrIDList) =>
            {
                var mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData("zhenxinzhen-xielaotou_0_20200106152035");
                // The whole amount is subtracted at once, whereas StartRobot subtracts one.
                variable.IntValue -= amount;

                string entityName = mapEntity.GetName();
                string quantity = variable.IntValue.ToString();

                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1563", entityName);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1564", quantity);

                using (ListPool<int>.Block(out var chrIDList1))
                {
                    using (ListPool<int>.Block(out var entityIDList))
                    {
                        chrIDList1.Add(chrIDList[0]);
                        entityIDList.Add(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.TargetID);

                        if (BattleManager.Instance.TryPrepareBattle(BattleType.Compete, BattleSettings.None, chrIDList1, entityIDList))
                        {
                            // The multipliers scale with the amount: 3 chips give 9 and 30, and 10
                            // chips give 30 and 100.
                            BattleManager.Instance.ExpMultiple = 3 * amount;
                            BattleManager.Instance.PotentialMultiple = 10 * amount;
                            BattleManager.Instance.SetMirrorImage(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.TargetID, chrIDList1[0], false);
                        }
                    }
                }
            };

            var args2 = new SelectCharacterArgs
            {
                SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonID,
                Callback = callback2,
                CanCancel = true,
                MaxCount = 1,
                ChrIDList = SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList,
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, new object[] { args2 });
        };

        // The args from PanelEditAmount.GetArgs are filled in before OpenUnique, which passes no
        // arguments of its own.
        var args = PanelEditAmount.GetArgs();
        // The starting value and the minimum are both 3.
        args.CurValue = 3;
        args.MinValue = 3;
        args.MaxValue = amountMax;
        args.Title = title;
        args.AmountLabel = Singleton<LocalizationManager>.Instance.GetText("1726");//次数
        args.Callback = callback;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }
    #endregion

}
