/*
 * Runs a timed martial display as a behaviour-tree action. OnStart marks the AI as performing and
 * sets an end time 120 game minutes ahead. OnUpdate keeps the task running and posts flavour lines
 * while the player is in the same region. The task ends when stamina drops below the rest
 * threshold or the end time passes; on that path it starts the interaction cooldown and pays the
 * performer. OnEnd then returns the AI to normal status. All character and AI state comes from
 * mAIData, which must be assigned before the tree runs.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using System.Text;


public class EAIActionPerformMartial : Action
{
    public SharedAIData mAIData = null;

    private int StartTime = 0;
    private int EndTime = 0;


    public override void OnStart()
    {
        StartTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes;
        // The end time uses the same total-minute clock that OnUpdate checks, so a display started
        // at minute 600 stops at minute 720 or later.
        EndTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 120;

        mAIData.Value.AI.SwitchStatus(AIStatus.PerformMartial);

        // The player-facing record is written only when the performer is in the player's current
        // location and region; the social log below is written regardless of where the player is.
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mAIData.Value.AIEntity.LocationID, mAIData.Value.AIEntity.RegionID))
        {
            Character chr = mAIData.Value.AIChr;

            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1205", chr.GetName(), Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(chr));
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
        }

        // 记录日志
        CharacterEntity mChrData = mAIData.Value.AIEntity;
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mChrData.LocationID);
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mChrData.LocationID, mChrData.RegionID);
        // The social log entry is skipped if either the map lookup or the region lookup returns
        // null, because both names go into the entry.
        if (mapInfo != null && regionInfo != null)
        {
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(mChrData.TargetID, "60075", mapInfo.GetName(), regionInfo.GetName());
        }        
    }

    public override void OnEnd()
    {
        // While the AI is being released, the status reset and the leaving message are both
        // skipped.
        if (mAIData.Value.AI.Releasing) return;

        mAIData.Value.AI.SwitchStatus(AIStatus.Normal);

        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(mAIData.Value.AIEntity.LocationID, mAIData.Value.AIEntity.RegionID))
        {
            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1207", mAIData.Value.AIChr.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
        }
    }

    public override TaskStatus OnUpdate()
    {
        CharacterEntity entity = mAIData.Value.AIEntity;
        Character chr = mAIData.Value.AIChr;

        // Either condition ends the display. The cooldown and the payment happen only on this
        // path, not in OnEnd.
        if (chr.GetCurrentValue(CharacterPropertyType.Stamina) < SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.RestStaminaThreshold ||
            SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= EndTime)
        {
            ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
            socialData.SetTime(SocialTimeEnum.NextInteraction, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.InteractionCDTime);

            // Int Random.Range excludes its upper bound, so the payout is 50 to 99.
            entity.AddMoney(Random.Range(50, 100));

            return TaskStatus.Success;
        }

        // 播报
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
        {
            // About one tick in five posts a generic line. The other ticks describe a random
            // normal move from the character's attack skill.
            if (Random.value < 0.2f)
            {
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1206", mAIData.Value.AIChr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text);
            }
            else
            {
                int atkWeaponID = chr.GetAtkMartialSkillType();
                MartialSkillData atkSkill = chr.GetAtkMartialSkill();
                MartialMoveInfo move = atkSkill.GetRandomNormalMove(atkWeaponID);
                if (move != null)
                {
                    MartialSkillInfo atkSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(atkSkill.ID);
                    string moveText = atkSkillInfo.GetMovesText(move.ID, "CastDesc");
                    // A move with an empty cast description produces no record.
                    if (moveText.Length != 0)
                    {
                        StringBuilder text = Custom.Util.GetStringBuilder();
                        text.Append(moveText);

                        Extension.ReplaceParam(text, "Attacker", chr?.GetName());
                        // There is no real opponent, so the defender gets a fixed name and the
                        // defender weapon is replaced with an empty string.
                        Extension.ReplaceParam(text, "Defender", "假想敌");

                        // 武器
                        Extension.ReplaceParam(text, "AtkWeapon", chr.GetWeaponName());
                        Extension.ReplaceParam(text, "DefWeapon", string.Empty);

                        // 部位
                        Extension.ReplaceParam(text, "BodyPart", SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomBodyPart().GetName());

                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, text.ToString());

                        // The pooled builder is handed back only after its text has been copied
                        // into the record.
                        Custom.Util.RecycleStringBuiler(text);
                    }
                }
            }        
        }

        return TaskStatus.Running;
    }

}
