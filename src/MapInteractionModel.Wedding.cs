/*
 * Plays out the leader's wedding to the given lover as one Unity coroutine, in stages: a dialogue,
 * timed narration, gathering guests to the wedding hall, the ceremony dialogue, the move to the
 * banquet, up to eight drinking interruptions, and gifts placed in the backpack. Each dialogue's
 * OnFinish callback advances a shared local step counter, and the coroutine checks that counter
 * every frame before going on, so the stages run strictly in order. Guests are picked once into
 * two pooled lists, relatives and students, which the later stages reuse for movement, drinks and
 * gifts. Time stays stopped and move events stay blocked for the whole sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 大地图交互模型
/// </summary>
public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Must be started as a coroutine while the entity being married by is the map's current
    /// InteractingEntity, because that entity is read once at the start and speaks every dialogue
    /// line.
    /// </summary>
    public IEnumerator GiveWedding(int loverID)
    {
        // These two changes are undone only at the very end, so the counter increment and
        // decrement must stay paired across every stage.
        GameTempValue.PreventTriggerMoveEvent = true;
        SingletonMonoBehaviour<TimeModel>.Instance.TimeStop++;

        // 剧情演出
        MapEntityData marriedEntity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        Character marriedChr = marriedEntity.GetTarget<Character>();
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        CharacterEntity leaderEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(leader.ID) as CharacterEntity;
        Character loverChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(loverID);
        CharacterEntity loverEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(loverID) as CharacterEntity;
        // Both social records are needed only for the drinking stage, where they are passed to
        // each StartInterrupt call.
        ChrSocialData leaderSocial = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(leader.ID);
        ChrSocialData loverSocial = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(loverID);
        // Stage counter shared with the OnFinish lambdas: each dialogue moves it one step further
        // (0 to 1, 2, 3, 4), and each wait loop spins while it still holds the previous value.
        int step = 0;
        Action nextStepCallback = () =>
        {
            step = 1;
        };
        var questMessage = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessage.OnFinish = nextStepCallback;
        // Lines with an empty speaker ID are narration; lines with marriedEntity.ID are spoken by
        // that entity.
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1261"));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1262", Singleton<LocalizationManager>.Instance.GetRespect(marriedChr, leader)));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1263"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1264"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1266"));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1267", Singleton<LocalizationManager>.Instance.GetRespect(marriedChr, leader)));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1268", loverChr.GetName()));
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessage);
        while (step == 0)
        {
            // Yielding a plain value makes Unity resume the coroutine on the next frame, so this
            // polls once per frame until the dialogue is closed.
            yield return 1;
        }

        // 旁白
        EventDispatcher.Broadcast("Record.ShowMask", true);
        // One WaitForSeconds instance is reused, so each narration line is followed by a
        // two-second pause.
        WaitForSeconds waitForSeconds = new WaitForSeconds(2);
        foreach (var text in ConstText.PrepareWeddingTexts)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText(text));
            yield return waitForSeconds;
        }

        // 开始结婚
        var weddingInfo = SingletonMonoBehaviour<SocialContactModel>.Instance.GetWeddingInfo(marriedEntity.ID);
        // The player's view and the lover go to the wedding hall region before guests are
        // gathered, so the guests arrive where the couple already is.
        SingletonMonoBehaviour<MapModel>.Instance.MoveTo(weddingInfo.LocationID, weddingInfo.WeddingHallRegion);
        loverEntity.MoveTo(-1, weddingInfo.LocationID, weddingInfo.WeddingHallRegion, false);

        // 拉近相关NPC，排序婚礼举行地点
        var schoolNpcEntities = ListPool<CharacterEntity>.Get();
        var relativesEntities = ListPool<CharacterEntity>.Get();
        foreach (var pair in Singleton<MapEntityAIManager>.Instance.AIDataMap)
        {
            // The couple are excluded here because they are moved on their own, and quest entities
            // are skipped so their quests are not disturbed.
            if (pair.Key == leaderEntity.ID || pair.Key == loverEntity.ID) continue;
            if (SingletonMonoBehaviour<RandomQuestModel>.Instance.IsQuestEntity(pair.Key)) continue;
            var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(pair.Key) as CharacterEntity;
            // Only entities in the Normal state without a PauseAI temp value are taken.
            if (entity != null && entity.State == EntityState.Normal && !entity.TryGetTempValue(EntityTempValue.PauseAI, out int _))
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.TargetID);
                if (chr == null) continue;
                // 学生打断AI，让他们去婚礼现场
                if (chr.IsJoinedSchool())
                {
                    // Students inside the school have their schedule cleared and their behavior
                    // tree restarted before being listed; students out on Travel dispatch are
                    // listed without touching their AI.
                    if (chr.IsInSchool())
                    {
                        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chr.ID);
                        BehaviorDesigner.Runtime.BehaviorManager.instance.RestartBehavior(pair.Value.AITree);
                        schoolNpcEntities.Add(entity);
                    }
                    else
                    {
                        // 外出工作的学生
                        var work = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
                        if (work != null && work.Dispatch == DispatchType.Travel)
                            schoolNpcEntities.Add(entity);
                    }
                }
                else
                {
                    // 与主角或恋人好感高且无仇恨的社会人
                    var social = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
                    // A non-student qualifies through the leader first, or else through the lover,
                    // needing at least MinRelativeImpression and zero hatred; the else-if keeps
                    // anyone from being added twice.
                    if (social.GetImpression(leader.ID) >= SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression &&
                        social.GetHatred(leader.ID) == 0)
                    {
                        BehaviorDesigner.Runtime.BehaviorManager.instance.RestartBehavior(pair.Value.AITree);
                        relativesEntities.Add(entity);
                    }
                    else if (social.GetImpression(loverID) >= SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression &&
                        social.GetHatred(loverID) == 0)
                    {
                        BehaviorDesigner.Runtime.BehaviorManager.instance.RestartBehavior(pair.Value.AITree);
                        relativesEntities.Add(entity);
                    }
                }
            }
        }
        // 随机和优先修改
        if (relativesEntities.Count > 0)
        {
            // The shuffle makes the cut random: with 45 relatives, indices 44 down to 30 are
            // removed, leaving 30. Removing from the end avoids shifting the remaining elements.
            relativesEntities.RandomSort();
            if (relativesEntities.Count > 30)
            {
                for (int i = relativesEntities.Count - 1; i >= 30; i--)
                    relativesEntities.RemoveAt(i);
            }
            for (int i = 0; i < relativesEntities.Count; i++)
            {
                // Guests set off one by one with a random 0.05 to 0.2 second gap, so their arrival
                // is spread out; students are not capped like relatives.
                relativesEntities[i].MoveTo(-1, weddingInfo.LocationID, weddingInfo.WeddingHallRegion, false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.2f));
            }
        }
        if (schoolNpcEntities.Count > 0)
        {
            schoolNpcEntities.RandomSort();
            for (int i = 0; i < schoolNpcEntities.Count; i++)
            {
                schoolNpcEntities[i].MoveTo(-1, weddingInfo.LocationID, weddingInfo.WeddingHallRegion, false);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.2f));
            }
        }

        // 婚礼开始
        nextStepCallback = () =>
        {
            step = 2;
        };
        // The OnFinish lambda is replaced on each new message, so this dialogue moves the counter
        // from 1 to 2.
        questMessage = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessage.OnFinish = nextStepCallback;
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1275"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1276", loverChr.GetName()));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1277"));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1278"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1279", loverChr.GetName()));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1280"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1281", loverChr.GetName()));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1282"));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1283", loverChr.GetName()));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1284", leader.GetName(), loverChr.GetName()));
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.GetText("1300"));
        // This lookup uses BanquetRegion, and its name is shown in messages 1285 and 1286.
        var banquetHallRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(weddingInfo.LocationID, weddingInfo.BanquetRegion);
        questMessage.AddMessage(marriedEntity.ID, Singleton<LocalizationManager>.Instance.FormatTextID("1285", banquetHallRegion.GetName()));
        // The mask shown for the narration is hidden before the ceremony dialogue appears.
        EventDispatcher.Broadcast("Record.ShowMask", false);
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessage);

        while (step == 1)
        {
            yield return 1;
        }

        // 玩家拉走混在宴会场的演员
        var banquetRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(weddingInfo.LocationID, weddingInfo.BanquetHallRegion);
        using (ListPool<string>.Block(out var ids))
        {
            // The IDs are copied into a pooled list first, so the loop does not enumerate
            // EntityIDList itself while MoveEntity relocates those entities.
            ids.AddRange(banquetRegion.EntityIDList);
            foreach (var id in ids)
            {
                var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id) as CharacterEntity;
                if(entity != null)
                    SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(weddingInfo.LocationID, weddingInfo.BanquetRegion, entity);
            }
        }
        // The view moves to the banquet hall after it has been cleared, and the lover is placed
        // there directly rather than walking.
        SingletonMonoBehaviour<MapModel>.Instance.MoveTo(weddingInfo.LocationID, weddingInfo.BanquetHallRegion);
        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(weddingInfo.LocationID, weddingInfo.BanquetHallRegion, loverEntity);
        
        // 在宴会场景补上友情演出的相关人物
        foreach (var entity in relativesEntities)
        {
            // Guests are placed straight into the banquet hall even if they have not finished
            // walking to the wedding hall, and their hunger is changed by its maximum value.
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(weddingInfo.LocationID, weddingInfo.BanquetHallRegion, entity);
            var chr = entity.GetTarget<Character>();
            chr.ChangeStatRawValue(CharacterPropertyType.Hunger, chr.GetMaxValue(CharacterPropertyType.Hunger));
        }
        // 在宴会场景补上学生的相关人物
        foreach (var entity in schoolNpcEntities)
        {
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(weddingInfo.LocationID, weddingInfo.BanquetHallRegion, entity);
            var chr = entity.GetTarget<Character>();
            chr.ChangeStatRawValue(CharacterPropertyType.Hunger, chr.GetMaxValue(CharacterPropertyType.Hunger));
        }

        // 开始宴会
        nextStepCallback = () =>
        {
            step = 3;
        };
        questMessage = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessage.OnFinish = nextStepCallback;
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.FormatTextID("1286", loverChr.GetName(), banquetHallRegion.GetName()));
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1287"));
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessage);

        // Waits for the counter to move from 2 to 3.
        while (step == 2)
        {
            yield return 1;
        }
        // 酒宴试喝 亲友优先，学生补足，最多8杯
        EventDispatcher.Broadcast("Record.ShowMask", true);
        int drinkTime = 0;
        // Relatives come first: with 5 relatives, drinkTime ends at 5 and the student loop below
        // runs at most 3 times; with 12 relatives all 8 drinks go to relatives and students get
        // none.
        for (int i = 0; i < relativesEntities.Count && i < 8; i++)
        {
            drinkTime++;
            // Each interruption is yielded, so one guest's drink finishes before the next guest's
            // begins.
            yield return StartInterrupt(relativesEntities[i], leaderSocial, loverSocial, loverChr, leader);
        }
        if(drinkTime < 8)
        {
            for (int i = 0; i < schoolNpcEntities.Count && i < 8 - drinkTime; i++)
            {
                yield return StartInterrupt(schoolNpcEntities[i], leaderSocial, loverSocial, loverChr, leader);
            }
        }
        EventDispatcher.Broadcast("Record.ShowMask", false);

        // 酒过三巡 礼物得到20~40个随机选择的亲友和学生送的礼物
        nextStepCallback = () =>
        {
            step = 4;
        };
        questMessage = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
        questMessage.OnFinish = nextStepCallback;
        questMessage.AddMessage(string.Empty, Singleton<LocalizationManager>.Instance.GetText("1288"));
        SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessage);

        while (step == 3)
        {
            yield return 1;
        }
        // 随机20~40份礼物
        int prepareTime = 0;
        // The integer Random.Range excludes its maximum: with 50 guests the target is 20 to 40,
        // with 25 guests it is 20 to 24. When the target exceeds the guest count, every guest
        // gives one gift and the loops end when the guests run out.
        int wantToPrepareTime = UnityEngine.Random.Range(20, Mathf.Min(relativesEntities.Count + schoolNpcEntities.Count, 41));
        foreach (var entity in relativesEntities)
        {
            var chr = entity.GetTarget<Character>();
            // Integer division sets how many gift tiers a guest can draw from: rank 7 gives 7 / 3
            // + 1 = 3, so index 0, 1 or 2; rank 0 to 2 can only draw tier 0.
            int rank = chr.GetRank() / 3 + 1;
            var giftID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftList[UnityEngine.Random.Range(0, rank)].GetRandomValue();
            using (ListPool<ItemData>.Block(out var items))
            {
                // One item is generated from the wedding gift info into the pooled list, then
                // marked with the drawn gift ID, an amount of 1, and a name and description built
                // from the giver's name.
                SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.WeddingGiftInfoID, items, 1, 0);
                items[0].SetCustomStringValue(ItemStringValueType.MarryGift, giftID);
                items[0].SetCustomIntValue(ItemIntValueType.MarryGiftAmount, 1);
                items[0].SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID("1296", chr.GetName()));
                items[0].SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.FormatTextID("1297", chr.GetName()));
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, items[0]);
            }
            // The counter is incremented before the check, so the loop stops right after the gift
            // that reaches the target.
            if (++prepareTime >= wantToPrepareTime) break;
        }
        // Students give only to make up the shortfall left by relatives, in the same shuffled
        // order used for moving them.
        if (prepareTime < wantToPrepareTime)
        {
            foreach (var entity in schoolNpcEntities)
            {
                var chr = entity.GetTarget<Character>();
                int rank = chr.GetRank() / 3 + 1;
                var giftID = SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.GiftList[UnityEngine.Random.Range(0, rank)].GetRandomValue();
                using (ListPool<ItemData>.Block(out var items))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.WeddingGiftInfoID, items, 1, 0);
                    items[0].SetCustomStringValue(ItemStringValueType.MarryGift, giftID);
                    items[0].SetCustomIntValue(ItemIntValueType.MarryGiftAmount, 1);
                    items[0].SetCustomStringValue(ItemStringValueType.CustomName, Singleton<LocalizationManager>.Instance.FormatTextID("1296", chr.GetName()));
                    items[0].SetCustomStringValue(ItemStringValueType.CustomDesc, Singleton<LocalizationManager>.Instance.FormatTextID("1297", chr.GetName()));
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, items[0]);
                }
                if (++prepareTime >= wantToPrepareTime) break;
            }
        }

        foreach (var entity in schoolNpcEntities)
        {
            var chr = entity.GetTarget<Character>();
            // Only students still in the school are sent back to the home map exit; students out
            // traveling and relatives stay where they are.
            if (chr.IsInSchool())
                entity.MoveTo(-1, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeExitRegionID, false);
        }
        // Reports prepareTime, the number of gifts actually given, which can be lower than the
        // target.
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.FormatTextID("1289", prepareTime.ToString()));

        // After recycling, neither list may be read again in this coroutine.
        ListPool<CharacterEntity>.Recycle(relativesEntities);
        ListPool<CharacterEntity>.Recycle(schoolNpcEntities);

        // 归队
        GameTempValue.PreventTriggerMoveEvent = false;
        // Releases the time stop taken at the start, once all stages are done.
        SingletonMonoBehaviour<TimeModel>.Instance.TimeStop--;
    }
}
