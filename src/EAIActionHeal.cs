/*
 * Behavior-tree action in which an AI character that needs treatment starts treating every
 * untreated injury and poison it carries. On its alliance's family map treatment is free at
 * medicine level 500. Elsewhere it costs SeeDoctorCost and uses a random level from 200 to 300.
 * Each treated entry gets its effect from that level and the first medicine ID, then the fee is
 * charged and a heal record is added. The task always returns Success, including when money is
 * short.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class EAIActionHeal : Action
{
    public SharedAIData mAIData;

    public override TaskStatus OnUpdate()
    {
        var entity = mAIData.Value.AIEntity;
        var chr = mAIData.Value.AIChr;

        if (chr.NeedTreat())
        {
            var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(chr.Alliance);
            var consume = 0;
            var medicineLevel = 500;
            // A character without alliance info pays for a doctor, as off the family map.
            if (allianceInfo == null || allianceInfo.FamilyMapID != entity.LocationID)
            {
                consume = SingletonMonoBehaviour<InjuryModel>.Instance.mGameData.SeeDoctorCost;
                // Int Random.Range excludes 301, so the level is 200 to 300.
                medicineLevel = Random.Range(200, 301);
            }

            var money = entity.GetMoney();
            // With too little money, treatment is skipped entirely and no record is written.
            if (money < consume)
            {
                return TaskStatus.Success;
            }

            if (chr.InjuryMap != null)
            {
                foreach (var pair in chr.InjuryMap)
                {
                    // Only entries with Status 0 are treated. Progress is halved with truncation,
                    // so 7 becomes 3, and the status becomes Treating.
                    if (pair.Value.Status != 0) continue;
                    pair.Value.Progress = (int)(pair.Value.Progress * 0.5f);
                    pair.Value.Status = (int)InjuryStatus.Treating;
                    pair.Value.TreatEffect = SingletonMonoBehaviour<ClinicModel>.Instance.CalcTreatEffect(medicineLevel,
                        SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.MedicineID[0]);
                }
            }

            if (chr.PoisonList != null)
            {
                foreach (var poisonID in chr.PoisonList)
                {
                    var poisonData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
                    // Poison IDs that resolve to no data are skipped.
                    if (poisonData == null || poisonData.Status != 0) continue;
                    poisonData.Progress = (int)(poisonData.Progress * 0.5f);
                    poisonData.Status = (int)InjuryStatus.Treating;
                    poisonData.TreatEffect = SingletonMonoBehaviour<ClinicModel>.Instance.CalcTreatEffect(
                        medicineLevel, SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.MedicineID[0]);
                }
            }

            // The fee is charged once, after both lists, whether or not any entry was treated.
            entity.CostMoney(consume);
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
            SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, ConstText.EntityActionHeal,
                mapInfo.GetName(),
                regionInfo.GetName());
        }

        return TaskStatus.Success;
    }
}
