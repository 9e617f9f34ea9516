/*
 * A behavior-tree condition that succeeds when the chosen interaction type is Social. At most once
 * every 2880 game minutes it also decays plain relations. A relation is plain when it has no
 * relation list entries and points to an existing character who has not joined a school. Each such
 * relation loses one hatred and 1000 impression, and it is dropped once both reach zero.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class EAIConditionInteractionSocial : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		TaskStatus status = TaskStatus.Failure;
		if (mAIData.Value.AI.InteractionType == (int)AIInteractionType.Social)
		{
			status = TaskStatus.Success;
			ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(mAIData.Value.AIChr.ID);
			if (socialData.GetTime(SocialTimeEnum.NextChangeRelationValue) <= SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes)
			{
				socialData.SetTime(SocialTimeEnum.NextChangeRelationValue, SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes + 2880);
				using (ListPool<int>.Block(out List<int> removeList))
				{
					foreach (var pair in socialData.RelationMap)
					{
						if (pair.Value.RelationList == null || pair.Value.RelationList.Count == 0)
						{
							var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(pair.Key);
							if (chr != null && !chr.IsJoinedSchool())
							{
								pair.Value.Hatred = Mathf.Clamp(pair.Value.Hatred - 1, 0, 100);
								pair.Value.Impression = Mathf.Clamp(pair.Value.Impression - 1000, 0, 100000);
								if (pair.Value.Hatred == 0 && pair.Value.Impression == 0)
								{
									removeList.Add(pair.Key);
								}
							}
						}
					}

					// Removal waits until after the loop because a dictionary cannot change while
					// it is being enumerated. For example, impression 2500 and hatred 1 reach zero
					// together on the third decay.
					foreach (int chrID in removeList)
					{
						socialData.RelationMap.Remove(chrID);
					}
				}
			}
		}
		return status;
	}
}
