/*
 * A behavior-tree action that scans the character's backpack and learns the first martial skill
 * held by an item that the character lacks and is allowed to learn. It logs a social record for
 * the character. When the entity is at the player's location and region, it also adds a visible
 * record. It returns Success whether or not anything was learned.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.UI;
using Custom;

public class EAIActionLearnMartialFromBook : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		CharacterEntity entity = mAIData.Value.AIEntity;
		Character chr = mAIData.Value.AIChr;

		if (chr.Backpack != null)
		{
			foreach (int itemID in chr.Backpack)
			{
				ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
				{
					if (itemInfo.TryGetStringField(ItemInfoStringField.ContainMartial, out string skillID))
					{
						if (chr.MartialSkills != null && chr.MartialSkills.ContainsKey(skillID))
						{
							continue;
						}

						if (!chr.CanLearnMartial(skillID))
						{
							continue;
						}

						// Only one skill is learned per tick: the break below ends the scan even
						// when the skill info lookup returns null.
						chr.LearnMartialSkill(skillID, false);
						MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(skillID);
						if (skillInfo != null)
						{
							SingletonMonoBehaviour<SocialContactModel>.Instance.AddRecord(chr.ID, "642", chr.GetName(), itemData.GetName(), skillInfo.GetColorName());

							if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entity.LocationID, entity.RegionID))
							{
								string desc = Singleton<LocalizationManager>.Instance.FormatTextID("630", chr.GetName(), itemData.GetName());
								SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, desc);
							}
						}
						break;
					}
				}
			}
		}
		return TaskStatus.Success;
	}
}
