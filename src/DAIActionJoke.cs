/*
 * A behavior-tree action in which the AI's character tells a joke to a random eligible character
 * in its region, and each side's impression of the other changes. OnUpdate first asks
 * TryGetTargetEntity for a target and returns Failure without changing any state when none is
 * found. Otherwise it sets the teller's next-interaction time and grants contact experience. It
 * then computes one impression amount, scales it per side by personality flags, writes social
 * records for both, posts log lines when the player is at that spot, and adds a modifier to the
 * target.
 */
using BehaviorDesigner.Runtime.Tasks;

public class DAIActionJoke : Action
{
    /// <summary>
    /// Shared behavior-tree variable that supplies the acting entity and its Character; both are
    /// read again on every update.
    /// </summary>
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;
        CharacterEntity targetEntity = null;

        if (TryGetTargetEntity(out targetEntity))
        {
            ChrSocialData chrSDdata = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
            // The cooldown is written as soon as a target is found, so it applies even when the
            // impression amount later turns out to be zero.
            chrSDdata.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime); //设定时间内不可再交谈
            Character targetChr = targetEntity.GetTarget<Character>();

            chr.UpdateSchoolKnowledgeExp("contact", 0.5f);//自身获得交际知识经验

            EnrollAction enrollActionInfo = SingletonMonoBehaviour<SchoolModel>.Instance.mGameData.EnrollActionList[0]; //Talk
            int myContactLevel = chr.GetKnowledgeLevel("contact");
            int myAppearanceValue = chr.GetCurrentValue(CharacterPropertyType.Appearance); //自身外貌
            CharacterNature chrNature = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable[chr.Nature]; //自身性格

            // natureFactor multiplies the whole impression amount, so a factor of 0 makes it zero
            // and skips both ChangeImpression calls, and a negative factor turns the joke into a
            // loss of impression.
            int natureFactor = chrNature.FactorMap[targetChr.Nature];
            // Example of the amount below: with BaseFavor 10, Factor 0.5, contact level 0,
            // appearance 3 and natureFactor 1, a LikeTalking target gives (10 + ceil(150*0.5) +
            // 12) * 1 * 2 = 194, a neutral one (10 + 50 + 12) * 2 = 144, and a HateTalking one (10
            // + 25 + 12) * 2 = 94; each contact level adds 0.2% to the talk term.
            int likeTalk = 100;
            CharacteristicFlags targetTalktype = targetChr.GetCharacteristicFlags();

            // LikeTalking is tested first, so a target carrying both talking flags counts as 150.
            if ((targetTalktype & CharacteristicFlags.LikeTalking) == CharacteristicFlags.LikeTalking)
            {
                likeTalk = 150;
            }
            else if ((targetTalktype & CharacteristicFlags.HateTalking) == CharacteristicFlags.HateTalking)
            {
                likeTalk = 50;
            }

            //笑话的交际加分
            int impressionAdd = ((enrollActionInfo.BaseFavor + UnityEngine.Mathf.CeilToInt(likeTalk * enrollActionInfo.Factor * (1 + (myContactLevel * 0.002f))) + myAppearanceValue * 4)) * natureFactor * 2;

            // The halving below depends on the sign of the teller's Moral value times the target
            // alliance's Moral; the product is negative only when one is positive and the other
            // negative, so a zero on either side leaves the amount as it is.
            AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(targetChr.Alliance); //目标势力信息

            //负方特性判断 邪恶减半
            if (chr.GetCurrentValue(CharacterPropertyType.Moral) * allianceInfo.Moral < 0)
            {
                // Integer division truncates toward zero: 194 becomes 97 and -7 becomes -3.
                impressionAdd /= 2;
            }

            //地点名
            MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            // Both names come from the teller's position and are used in the records of both
            // sides.
            string locationName = mapInfo.GetName();
            //区域名
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            string regionName = regionInfo.GetName();

            // A zero amount skips only the impression changes; the records, log lines and modifier
            // below still happen.
            if (impressionAdd != 0)
            {
                //改变自身好感
                CharacteristicFlags myTalkType = chr.GetCharacteristicFlags();
                // Each direction scales by the Cold or Ebullient flag of the side whose impression
                // changes; Cold wins when both are set. CeilToInt rounds a negative half upward,
                // so -5 * 0.5 gives -2.
                if ((myTalkType & CharacteristicFlags.Cold) == CharacteristicFlags.Cold) //冷漠
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(chr.ID, targetChr.ID, UnityEngine.Mathf.CeilToInt(impressionAdd * 0.5f));
                }
                else if ((myTalkType & CharacteristicFlags.Ebullient) == CharacteristicFlags.Ebullient) //爱讲话
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(chr.ID, targetChr.ID, UnityEngine.Mathf.CeilToInt(impressionAdd * 1.5f));
                }
                else
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(chr.ID, targetChr.ID, impressionAdd);
                }

                //改变对方好感
                myTalkType = targetChr.GetCharacteristicFlags();
                if ((myTalkType & CharacteristicFlags.Cold) == CharacteristicFlags.Cold) //冷漠
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(targetChr.ID, chr.ID, UnityEngine.Mathf.CeilToInt(impressionAdd * 0.5f));
                }
                else if ((myTalkType & CharacteristicFlags.Ebullient) == CharacteristicFlags.Ebullient) //爱讲话
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(targetChr.ID, chr.ID, UnityEngine.Mathf.CeilToInt(impressionAdd * 1.5f));
                }
                else
                {
                    SingletonMonoBehaviour<SocialContactModel>.Instance.ChangeImpression(targetChr.ID, chr.ID, impressionAdd);
                }
            }

            //自身自定义记录
            chrSDdata.AddRecord("60088", locationName, regionName, targetEntity.GetName());

            //对方在社交数据中添加自定义记录
            ChrSocialData targetSDdata = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(targetChr.ID);
            // The target's record uses its own text ID and names the teller, so each side's
            // history names the other.
            targetSDdata.AddRecord("60089", locationName, regionName, entity.GetName());

            //如果玩家视野内:
            if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
            {
                // Holds the target's name, or the localized You text when the target is the
                // player's leader, so the log addresses the player directly.
                string targetStr;

                if (targetChr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    targetStr = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
                }
                else
                {
                    targetStr = targetChr.GetName();
                }

                // Two log lines are posted, the first formatted with the teller's name and the
                // target text, the second with the target text only, each in its own color.
                string recordStr = Singleton<LocalizationManager>.Instance.FormatTextID("60090", chr.GetName(), targetStr);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, recordStr);

                //对方记录
                recordStr = Singleton<LocalizationManager>.Instance.FormatTextID("60091", targetStr);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, recordStr);
            }

            //CD
            targetChr.AddModifier("school-contact-douxiao", 720, 1);

            // Success is returned whenever a target was found, whatever the impression result was.
            return TaskStatus.Success;
        }
        else
        {
            return TaskStatus.Failure;
        }
    }


    /// <summary>
    /// Gathers every other CharacterEntity in the teller's current region that passes the filters
    /// and picks one at random; returns false with targetEntity null when nothing passes, which
    /// includes an empty region.
    /// </summary>
    private bool TryGetTargetEntity(out CharacterEntity targetEntity)
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        targetEntity = null;
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);

        // The pooled list is used only inside this using scope; the chosen entity is written to
        // the out parameter before the scope ends.
        using (ListPool<CharacterEntity>.Block(out var charEntityList))
        {
            //与主角交互时,需要主角处于静止状态
            bool condition = SingletonMonoBehaviour<MapModel>.Instance.IsMoving || SingletonMonoBehaviour<MapModel>.Instance.IsUpdating || SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting;

            // condition is evaluated once before the loop; while it holds, only the entity whose
            // TargetID equals the leader's character ID is excluded.
            foreach (string id in regionInfo.EntityIDList)
            {
                // Skipping the teller's own ID keeps it from choosing itself.
                if (id != entity.ID)
                {
                    // Entities that are not CharacterEntity become null through the as cast and
                    // are skipped.
                    CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id) as CharacterEntity;
                    if (characterEntity != null)
                    {
                        //如果是玩家,则加入队伍状态下不可搭话
                        if (characterEntity.TargetID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID && condition)
                        {
                            continue;
                        }

                        //如果不可作为目标
                        if (!SingletonMonoBehaviour<MapEntityAIModel>.Instance.CanBeDiscipleAITarget(characterEntity.TargetID))
                        {
                            continue;
                        }

                        charEntityList.Add(characterEntity);
                    }
                }
            }

            if (charEntityList.Count > 0)
            {
                // Every entity that reached the list has the same chance of being chosen.
                targetEntity = charEntityList.GetRandomValue();
                return true;
            }
        }

        return false;
    }
}
