/*
 * Runs special map interactions and the give, wash, steal and put-in flows against
 * MapModel.InteractingEntity and the party leader. Many handlers call another model directly.
 * Others fill arguments and open a panel, whose callback does the real work later. The compete,
 * give and put-in paths share one pattern: fill a pooled Context with an event code, the entity,
 * the player and the item or money, fire AnyEntityEvent and SpecificEntityEvent, then recycle the
 * context. If either trigger reports it handled the event, the method stops, so the built-in
 * reaction (battle, NPC reply, item move) runs only when no trigger takes over.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Custom;

public partial class MapInteractionModel : ModelBase<MapInteractionModel>, IModel
{
    /// <summary>
    /// Nothing changes in the inventory until the progress panel's end callback runs. Money, and
    /// items with no RoastMap entry, only log record 1573 and return before any panel opens.
    /// </summary>
    private void Roast(SpecialInteractionContext context)
    {
        //如果选择的食材是银票，那么不做任何事情
        if (context.IsMoney)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1573"); //由于未知原因，无法进行
            return;
        }

        //选择的食材
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(context.SelectedID);
        // RoastMap is keyed by the raw item's InfoID and gives the InfoID of the food it becomes.
        // A miss means the item can't be roasted.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.mGameData.RoastMap.TryGetValue(item.InfoID, out string foodID))
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1573"); //由于未知原因，无法进行
            return;
        }

        // The closure captures item, context and foodID. It therefore consumes and produces the
        // amount chosen when the panel opened, one food per raw item (SelectedAmount of each).
        Action action = delegate ()//冷却时间结束时调用的委托
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1575", item.GetName());

            //消耗掉食材
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, context.SelectedID, context.SelectedAmount, MsgShowType.FloatText);

            //生成对应食物,信息ID存储在RoastMap中
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, foodID, context.SelectedAmount, 0, MsgShowType.All);

            // After roasting, if the player stands at region 25 of weishanhu_valley and trigger
            // weishanhu_monkey2 is enabled, trigger weishanhu_monkey0 is run through
            // ExecuteIgnoreEvent.
            if (
                SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition("weishanhu_valley", "25")
                && SingletonMonoBehaviour<TriggerModel>.Instance.IsTriggerEnabled("weishanhu_monkey2"))
            {
                // A pooled context must go back through Recycle once the trigger has run. The same
                // get/recycle pairing is kept by every trigger call in this file.
                Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger("weishanhu_monkey0");
                SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, ctx);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
            }
        };

        //弹出交互操作界面
        using (ListPool<string>.Block(out var dataList))
        {
            dataList.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1574", item.GetName()));//烤{ITEM}
            // SetArgs must come before OpenUnique so the panel finds its text list and end
            // callback when it opens.
            PanelInteractionProgress.SetArgs(1.5f, 1, dataList, null, action);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    //练悬崖功
    private void Xuanyuan_ThinkWall(SpecialInteractionContext context)
    {
        //依据编号，获取册页
        if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.SpecialGameData.XuanyuanEnvSpecialMap.TryGetValue(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID, out int specialID))
        {
            // The interacting entity's InfoID picks a special ID from XuanyuanEnvSpecialMap. An
            // entity with no entry only logs record 1620.
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1620");
            return;
        }

        //如果首席已经解锁了，那么弹出讯息
        if (SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.UnlockedMartialSpecialList.Contains(specialID))
        {
            // A special already in the leader's UnlockedMartialSpecialList stops here, before any
            // cost is paid.
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1681"); //你已经记住了现有的字句
            return;
        }

        //首席的潜能-20000
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // Costs are paid at once, before the panel opens: 20000 potential off the leader and one
        // TokenID item from the backpack. The battle only begins when the panel's callback fires.
        leader.AddPotential(-20000f, false);

        //玄令道令减少一个
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, SingletonMonoBehaviour<WulinCompetitionModel>.Instance.mGameData.TokenID, 1, false, MsgShowType.FloatText);

        using (ListPool<string>.Block(out var dataList))
        {
            dataList.Add(Singleton<LocalizationManager>.Instance.GetText("1748")); //悬崖功
            dataList.Add(Singleton<LocalizationManager>.Instance.GetText("1719")); //「n」感悟中…

            Action action = delegate ()//冷却时间结束时调用的委托
            {
                Xuanyuan_ThinkWall_Battle();
            };

            // Two text lines are passed here, unlike the single line in Roast. The end callback
            // starts Xuanyuan_ThinkWall_Battle.
            PanelInteractionProgress.SetArgs(2, 2, dataList, null, action);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Spawns one entity from template "46" at the player's current location and region and renames
    /// its character. It then registers that character as a mirror image of the leader and starts a
    /// Compete battle of the leader against it, under the xuanyuandong_battle flag.
    /// </summary>
    private void Xuanyuan_ThinkWall_Battle()
    {
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        //创建对应角色的镜像怪NPC

        //召唤自己
        List<MapEntityData> entityList;
        using (ListPool<MapEntityData>.Block(out entityList))
        {
            //生成
            SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData("46", 1, entityList);

            // Only the first created entity is used. It is cast to CharacterEntity so its
            // Character target and TargetID can be reached.
            CharacterEntity CompeteEntity = entityList[0] as CharacterEntity;
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, CompeteEntity);

            Character CompeteChr = CompeteEntity.GetTarget<Character>();

            //设置为战斗事件的实体
            SingletonMonoBehaviour<TriggerModel>.Instance.SetEntityFlag(CompeteEntity.ID, "xuanyuandong_battle");

            //改名
            CompeteChr.Name = "虚影";
            // SetMirrorImage links the spawned character's ID to the leader's ID inside
            // BattleManager. It is done before the battle is prepared.
            BattleManager.Instance.SetMirrorImage(CompeteChr.ID, leader.ID);

            CompeteChr.AddModifier("147", -1, 1);

            // Both teams are pooled lists of one ID each. team1 holds the leader's character ID;
            // team2 holds the entity's TargetID rather than its entity ID.
            using (ListPool<int>.Block(out var team1))
            {
                using (ListPool<int>.Block(out var team2))
                {
                    team1.Add(leader.ID);
                    team2.Add(CompeteEntity.TargetID);
                    BattleManager.Instance.TryPrepareBattle(BattleType.Compete, 0, "xuanyuandong_battle", BattleSettings.None, team1, team2);
                }
            }
        }
    }

    //查看比剑台排行
    private void Xuanyuan_ViewRanking(SpecialInteractionContext context)
    {
        // An empty ranking list is filled on demand by Ranking(0) before printing, so the first
        // view builds it.
        if (SingletonMonoBehaviour<WulinCompetitionModel>.Instance.mUserData.RankingList.Count == 0)
        {
            SingletonMonoBehaviour<WulinCompetitionModel>.Instance.Ranking(0);
        }

        SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1734"); //比剑台排名：
        //排行数据
        int i = 1;
        // Alliance IDs are printed in list order with a Chinese numeral counted from one. For
        // example, the third entry is formatted with GetChineseNumber(3).
        foreach (string id in SingletonMonoBehaviour<WulinCompetitionModel>.Instance.mUserData.RankingList)
        {
            AllianceInfo alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(id);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.FormatTextID("1735", Singleton<LocalizationManager>.Instance.GetChineseNumber(i++), alliance.GetName())); //第{0}龙虎:{1}
        }
    }

    //兑换酒
    private void ExchangeXuanyuanWine(SpecialInteractionContext context)
    {
        // Lists three fixed item info IDs in the entity detail panel. Picking one opens an amount
        // editor that trades that many of the item one-for-one for alcohol-baiguoxianniang.
        using (ListPool<object>.Block(out var dataList))
        {
            dataList.Add("zhuguo");//助果
            dataList.Add("haotianguo");//昊天果
            dataList.Add("yeshanshen0"); //野山参

            // Builds each row's label from the item name and the current backpack count of that
            // info ID.
            Func<object, string> OnGetText = delegate (object item)
            {
                ItemInfo info;
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item as string, out info);
                string text = info.GetText("Name");
                int itemCount = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetItemAmount(info.ID, false); //持有的物品数量
                string result = Singleton<LocalizationManager>.Instance.FormatTextID("1986", text, itemCount.ToString());//{0}（共有{1}）
                return result;
            };
            Action<object> OnItemClick = delegate (object item)
            {
                ItemInfo info;
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item as string, out info);
                int availbleAmount = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetItemAmount(info.ID, false);
                // Holding none of the picked item shows a float text and opens no editor.
                if (availbleAmount == 0) //物品数量不足
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1987"));
                    return;
                }
                ItemInfo wineInfo;
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo("alcohol-baiguoxianniang", out wineInfo);
                // Runs with the amount the player confirmed. It consumes that many of the picked
                // item, adds the same number of wine, then broadcasts EntityDetail.ShowCustomList
                // so the row counts can refresh.
                Action<int> callBack = delegate (int value)
                {
                    //扣除对应的数量
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, item as string, value, false, MsgShowType.All);
                    //添加酒
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, "alcohol-baiguoxianniang", value, 0, MsgShowType.All);
                    EventDispatcher.Broadcast("EntityDetail.ShowCustomList");
                };
                PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
                args.CurValue = 1;
                args.MinValue = 1;
                // The range is 1 to min(held, 100). Holding 250 allows at most 100; holding 7
                // allows 7.
                args.MaxValue = Mathf.Min(availbleAmount, 100);
                args.Title = Singleton<LocalizationManager>.Instance.GetText("1988"); //「n」兑换
                args.AmountLabel = wineInfo.GetText("Name");
                args.Cost = 1;
                args.CostLabel = Singleton<LocalizationManager>.Instance.FormatTextID("1989", info.GetText("Name")); //每1个{ITEM}
                args.Callback = callBack;
                // All args are filled before OpenUnique opens the EditAmount panel.
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
            };
            PanelEntityDetail.SetArgs(null, dataList, OnGetText, OnItemClick);
        }
    }

    private void WudaoJingzuo(SpecialInteractionContext context)
    {
        SingletonMonoBehaviour<WudaoModel>.Instance.StartBattle(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
    }

    private void PutInWudaoStone(SpecialInteractionContext context)
    {
        SingletonMonoBehaviour<WudaoModel>.Instance.EnterTower();
    }

    /// <summary>
    /// Asks for confirmation first. NextStage runs only when the prompt returns true, and cancel
    /// does nothing.
    /// </summary>
    private void ClimbWudaoStair(SpecialInteractionContext context)
    {
        Action<bool> callBack = delegate (bool confirm)
        {
            if (confirm)
                SingletonMonoBehaviour<WudaoModel>.Instance.NextStage();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Buttons = PromptButton.Cancel | PromptButton.Confirm,
            Content = "是否确定离开本层？",
            Callback = callBack
        });
    }

    /// <summary>
    /// Same confirm pattern as ClimbWudaoStair, but confirm calls LeaveTower.
    /// </summary>
    private void LeaveWudaoTower(SpecialInteractionContext context)
    {
        Action<bool> callBack = delegate (bool confirm)
        {
            if (confirm)
                SingletonMonoBehaviour<WudaoModel>.Instance.LeaveTower();
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
        {
            Buttons = PromptButton.Cancel | PromptButton.Confirm,
            Content = "是否确定离开悟道塔？",
            Callback = callBack
        });
    }

    private void OpenWudaoBox(SpecialInteractionContext context)
    {
        SingletonMonoBehaviour<WudaoModel>.Instance.OpenBox(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
    }

    private void TouchTuteng(SpecialInteractionContext context)
    {
        SingletonMonoBehaviour<WudaoModel>.Instance.TouchTuteng(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity);
    }

    /// <summary>
    /// Opens the go board on the kifu that the weiqi editor gave this entity's info.
    /// </summary>
    private void PlayWeiqi(SpecialInteractionContext context)
    {
        int kifuID = SingletonMonoBehaviour<WeiqiModel>.Instance.GetMapEntityKifu(SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.InfoID);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Weiqi, SingletonMonoBehaviour<WeiqiModel>.Instance.GetKifu(kifuID));
    }

    /// <summary>
    /// Handles a spar request from character chrID against the interacting entity. The entity must
    /// exist, be in Normal state and share the player's position. Triggers then get first refusal
    /// with event code 5. Otherwise the target's reply is picked in this order: rank 0, any
    /// CompeteFlag temp value, any poison, else acceptance. Only acceptance starts a battle.
    /// </summary>
    private void CompeteAction(int chrID)
    {
        MapEntityData entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        if (entity == null)
        {
            return;
        }
        if (!entity.CheckState(EntityState.Normal) || !SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            return;
        }
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        // Event code 5 together with the entity and the player ID is what triggers match against.
        ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 5);
        ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
        ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        bool bAnyEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
        bool bSpecificEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        if (bAnyEntityEvent || bSpecificEntityEvent)
        {
            return;
        }

        Character target = entity.GetTarget<Character>();
        if (leader != null)
        {
            StringBuilder sb = Util.GetStringBuilder();
            string entityName = target.GetName();
            // Gender values 2 and 4 count as non-person. Such targets get no invitation line, and
            // every refusal for them uses NonHumanUnableCompete.
            bool isPerson = target.GetGender() != 2 && target.GetGender() != 4;
            if (isPerson)
            {
                string playerName = leader.GetName();
                string leaderRespect = Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(leader);
                // The invitation text is CompeteInvite[0] when chrID is the party leader and
                // CompeteInvite[1] for any other member.
                if (leader.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteInvite[0]));
                }
                else
                {
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteInvite[1]));
                }

                // Placeholders PLAYER, ENTITY and SELF in the chosen template are filled in place
                // on the pooled builder.
                sb.ReplaceParam("PLAYER", playerName);
                sb.ReplaceParam("ENTITY", entityName);
                sb.ReplaceParam("SELF", leaderRespect);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, sb.ToString());
            }

            if (target.GetRank() == 0)//武功等级为0
            {
                if (isPerson)
                {
                    // The builder is cleared before each reply so the invitation already logged
                    // isn't printed again.
                    sb.Clear();
                    string playerRespect = Singleton<LocalizationManager>.Instance.GetRespect(target, leader);
                    string entityRespect = Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(target);
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.UnableCompete));
                    sb.ReplaceParam("ENTITY", entityName);
                    sb.ReplaceParam("RESPECT", playerRespect);
                    sb.ReplaceParam("SELF", entityRespect);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
                else
                {
                    sb.Clear();
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.NonHumanUnableCompete));
                    sb.ReplaceParam("ENTITY", entityName);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
            }
            else if (entity.TryGetTempValue(EntityTempValue.CompeteFlag, out int flag))//拒绝切磋
            {
                // Any stored CompeteFlag value means refusal; the value itself isn't read.
                if(isPerson)
                {
                    sb.Clear();
                    string playerRespect = Singleton<LocalizationManager>.Instance.GetRespect(target, leader);
                    string entityRespect = Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(target);
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteRefused));
                    sb.ReplaceParam("ENTITY", entityName);
                    sb.ReplaceParam("RESPECT", playerRespect);
                    sb.ReplaceParam("SELF", entityRespect);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
                else
                {
                    sb.Clear();
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.NonHumanUnableCompete));
                    sb.ReplaceParam("ENTITY", entityName);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
            }
            else if (target.PoisonList != null && target.PoisonList.Count > 0)
            {
                // A non-empty PoisonList on the target is a refusal with text 164.
                if (isPerson)
                {
                    sb.Clear();
                    string playerRespect = Singleton<LocalizationManager>.Instance.GetRespect(target, leader);
                    string entityRespect = Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(target);
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText("164"));
                    sb.ReplaceParam("ENTITY", entityName);
                    sb.ReplaceParam("RESPECT", playerRespect);
                    sb.ReplaceParam("SELF", entityRespect);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
                else
                {
                    sb.Clear();
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.NonHumanUnableCompete));
                    sb.ReplaceParam("ENTITY", entityName);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
            }
            else
            {
                if (isPerson)
                {
                    sb.Clear();
                    string playerRespect = Singleton<LocalizationManager>.Instance.GetRespect(target, leader);
                    string entityRespect = Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(target);
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.CompeteAccepted));
                    sb.ReplaceParam("ENTITY", entityName);
                    sb.ReplaceParam("RESPECT", playerRespect);
                    sb.ReplaceParam("SELF", entityRespect);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, sb.ToString());
                }
                // The battle starts only if the entity is a CharacterEntity. For any other type
                // the method ends after the accept message.
                CharacterEntity characterEntity = entity as CharacterEntity;
                characterEntity?.CompetePlayer(BattleType.Compete, leader.ID);
            }
            // The pooled builder is returned on every branch that got past the leader check.
            Util.RecycleStringBuiler(sb);
        }
    }

    /// <summary>
    /// Sends a give to the money path or the item path. itemData is only passed along when isMoney
    /// is false.
    /// </summary>
    private void GiveItem(ItemData itemData, int amount, bool isMoney)
    {
        if (isMoney)
        {
            OnMoneyGiven(amount);
        }
        else
        {
            OnItemGiven(itemData, amount);
        }
    }

    /// <summary>
    /// Requires an entity in Normal state at the player's position and a valid MoneyID info. The
    /// give message is logged before triggers and RandomQuestModel.TryInteraction run, so it
    /// appears even when one of them takes over. Only when both decline does the entity react.
    /// </summary>
    private void OnMoneyGiven(int amount)
    {
        MapEntityData entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        if (entity == null)
        {
            return;
        }
        if (!entity.CheckState(EntityState.Normal) || !SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            return;
        }
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID, out ItemInfo moneyInfo))
        {
            return;
        }

        string moneyStr = moneyInfo.GetFullName(amount);
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        string entityName = entity.GetName();
        string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.GiveItemDesc, moneyStr, entityName);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);

        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        // Event code 2 with ManipulatedMoney set lets triggers tell a money give apart from an
        // item give, which sets ManipulatedItem instead.
        ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 2);
        ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
        ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        ctx.SetIntArg(ContextArgType.ManipulatedMoney, amount);
        bool bAnyEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
        bool bSpecificEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        if (bAnyEntityEvent || bSpecificEntityEvent)
        {
            return;
        }
        if (SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.Give, entity.ID, amount))
        {
            return;
        }

        // An entity without NoContact always takes the gift. A NoContact entity still takes it if
        // its character has joined a school; otherwise NPCRejectItem is logged.
        if (!entity.HasProperty(EntityProperty.NoContact) || entity.GetTarget<Character>().IsJoinedSchool())
        {
            CharacterEntity characterEntity = entity as CharacterEntity;
            characterEntity.OnMoneyGiven(amount);
        }
        else
        {
            msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.NPCRejectItem);
            msg = msg.ReplaceParam("ENTITY", entity.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
        }
    }

    /// <summary>
    /// Uses the same gates and trigger order as OnMoneyGiven, with ManipulatedItem and
    /// ManipulatedItemAmount set instead. Unlike the money path, the give message is logged only
    /// after triggers and quests decline and the item passes the giftable check.
    /// </summary>
    private void OnItemGiven(ItemData itemData, int amount)
    {
        MapEntityData entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        if (entity == null)
        {
            return;
        }
        if (!entity.CheckState(EntityState.Normal) || !SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            return;
        }
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
        {
            return;
        }

        string itemStr = itemData.GetFullName(amount);
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 2);
        ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
        ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
        ctx.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
        ctx.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
        bool bAnyEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
        bool bSpecificEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        if (bAnyEntityEvent || bSpecificEntityEvent)
        {
            return;
        }
        if (SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.Give, entity.ID, itemData))
        {
            return;
        }

        string msg;
        // WudaoStone items and items flagged UnableToGive are refused with text 1964, before the
        // entity's NoContact rule is checked.
        if (itemInfo.SubType == (int)ItemSubType.WudaoStone || itemInfo.CheckAttributes(ItemInfoAttributes.UnableToGive))
        {
            msg = Singleton<LocalizationManager>.Instance.GetText("1964");
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
        }
        else
        {
            string entityName = entity.GetName();
            msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.GiveItemDesc, itemStr, entityName);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);

            // Same acceptance rule as money: no NoContact, or a character who has joined a school.
            if (!entity.HasProperty(EntityProperty.NoContact) || entity.GetTarget<Character>().IsJoinedSchool())
            {
                CharacterEntity characterEntity = entity as CharacterEntity;
                characterEntity.OnItemGiven(itemInfo, itemData, amount);
            }
            else
            {
                msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.NPCRejectItem);
                msg = msg.ReplaceParam("ENTITY", entity.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
            }
        }
    }

    /// <summary>
    /// Money can't be washed and logs 1769. For items, ItemWashEvent triggers get first refusal.
    /// After that, the item's sub type decides through Washable. A washable item logs 1770 and, if
    /// poisoned, has ContainPoison cleared; the item itself is not moved.
    /// </summary>
    private void OnItemWash(ItemData itemData, int amount, bool isMoney)
    {
        if (isMoney)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1769"));
            return;
        }

        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        ctx.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
        ctx.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
        // TriggerPlayer here is always the party leader's ID, not a chosen member's.
        ctx.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
        bool bEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.ItemWashEvent, ctx);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        if (bEvent)
        {
            return;
        }

        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
        {
            return;
        }
        SubItemTypeInfo subItemInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(itemInfo.SubType);
        if (!subItemInfo.Washable)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText("1769"));
            return;
        }
        // The wash message is logged for every washable item, poisoned or not.
        string msg = Singleton<LocalizationManager>.Instance.FormatTextID("1770", itemData.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
        if (itemData.IsPoisoned())
        {
            itemData.ContainPoison = null;
        }
    }

    /// <summary>
    /// Builds the start message, charges the thief 2 moral right away, and leaves the outcome to
    /// OnStealComplete. That call comes from the progress panel's callback, with all arguments
    /// passed through unchanged.
    /// </summary>
    private void OnStealConfirm(Character thief, string entityID, ItemData itemData, float successRate, bool isEquiped)
    {
        StringBuilder sb = Util.GetStringBuilder();
        // The leader uses StartStealing[0]. Other members use [1], which also fills PLAYER with
        // the thief's name.
        if (thief.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
        {
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.StartStealing[0]));
        }
        else
        {
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.StartStealing[1]));
            sb.ReplaceParam("PLAYER", thief.GetName());
        }
        sb.ReplaceParam("ENTITY", SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.GetName());
        string msg = sb.ToString();
        // The message is copied out with ToString before the pooled builder is recycled and
        // possibly reused.
        Util.RecycleStringBuiler(sb);

        // The moral cost is paid on confirmation, before the steal's success is known.
        thief.ChangeMoral(-2, true, MsgShowType.Record);

        //弹出交互
        using (ListPool<string>.Block(out var dataList))
        {
            Action action = delegate ()//冷却时间结束时调用的委托
            {
                OnStealComplete(thief, entityID, itemData, successRate, isEquiped);
            };

            dataList.Add(msg);
            PanelInteractionProgress.SetArgs(1, 1, dataList, null, action);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Puts one backpack item, or an amount of money, into the interacting entity's container. A
    /// failed item or money lookup returns silently. A missing or non-Normal entity logs
    /// PutInTargetMissed. Unlike giving, no position check is made. Triggers get event code 19
    /// first.
    /// </summary>
    public void OnPutInItem(int itemID, int amount, bool isMoney)
    {
        ItemData itemData = null;
        ItemInfo itemInfo;
        if (!isMoney)
        {
            itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            if (itemData == null || !SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo))
            {
                return;
            }
        }
        else
        {
            if(!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID, out itemInfo))
            {
                return;
            }
        }
        MapEntityData entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        if (entity == null || !entity.CheckState(EntityState.Normal))
        {
            string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.PutInTargetMissed);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, msg);
            return;
        }

        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();

        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        // Both branches set event 19, entity and player. They differ only in item ID and amount
        // versus ManipulatedMoney.
        if (!isMoney)
        {
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 19);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            ctx.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
            ctx.SetIntArg(ContextArgType.ManipulatedItemAmount, amount);
        }
        else
        {
            ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 19);
            ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
            ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
            ctx.SetIntArg(ContextArgType.ManipulatedMoney, amount);
        }
        bool bAnyEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
        bool bSpecificEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
        if (bAnyEntityEvent || bSpecificEntityEvent)
        {
            return;
        }

        if (!isMoney)
        {
            // For items, a null backpack list skips the move, but the update broadcast below still
            // fires.
            List<int> target = entity.GetBackpackList(false);
            if (target != null)
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItemTo(itemData, amount, InventoryType.Backpack, target, true);
            }
        }
        else
        {
            // A container with no backpack takes no money. Otherwise money is taken from the
            // player first, then turned into a money item of the same amount and moved into the
            // container.
            List<int> target = entity.GetBackpackList(false);
            if (target == null)
            {
                return;
            }
            SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-amount, MsgShowType.All);
            List<ItemData> result;
            using (ListPool<ItemData>.Block(out result))
            {
                SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(SingletonMonoBehaviour<ItemModel>.Instance.mGameData.MoneyID, result, amount, 0);
                itemData = result[0];
            }
            SingletonMonoBehaviour<ItemModel>.Instance.MoveItem(itemData, amount, null, target, true);
        }
        // Reached after every item attempt and every money move, so put-in list listeners refresh.
        EventDispatcher.Broadcast(Events.EventType.PutInItem_UpdateList);
    }

    /// <summary>
    /// Batch form for items only, with no null or state check on the entity. Each item is offered
    /// to triggers with event 19 and its full Amount. Items that a trigger handles, or that can't
    /// be resolved, stay in the backpack; the rest move in full after the loop.
    /// </summary>
    public void OnPutItems(List<int> itemIDList)
    {
        MapEntityData entity = SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity;
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        List<int> finalMoveList;
        // Only IDs are collected; each ItemData is looked up again when moving.
        using (ListPool<int>.Block(out finalMoveList))
        {
            foreach (int itemDataID in itemIDList)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
                if (itemData == null || !SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
                {
                    continue;
                }

                Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                ctx.SetIntArg(ContextArgType.TriggerMapEntityEvent, 19);
                ctx.SetObjectArg(ContextArgType.TriggerMapEntity, entity);
                ctx.SetIntArg(ContextArgType.TriggerPlayer, leader.ID);
                ctx.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
                ctx.SetIntArg(ContextArgType.ManipulatedItemAmount, itemData.Amount);
                bool bAnyEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityEvent, ctx);
                bool bSpecificEntityEvent = SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityEvent, ctx);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                if (bAnyEntityEvent || bSpecificEntityEvent)
                {
                    continue;
                }

                finalMoveList.Add(itemDataID);
            }

            if (finalMoveList.Count > 0)
            {
                List<int> target = entity.GetBackpackList(false);
                if (target != null)
                {
                    foreach (int itemDataID in finalMoveList)
                    {
                        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDataID);
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItemTo(itemData, itemData.Amount, InventoryType.Backpack, target, false);
                    }
                    // Sorting and the single broadcast happen only when at least one item passed
                    // and the container list exists.
                    ItemSorter.Sort(target, null);
                    EventDispatcher.Broadcast(Events.EventType.PutInItem_UpdateList);
                }
            }
        }
    }
}
