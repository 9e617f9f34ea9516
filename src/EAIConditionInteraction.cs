/*
 * A behavior-tree condition that, once the character's next interaction time has come, picks an
 * interaction type and stores it on the AI for the type-specific conditions to test. Before that
 * time it fails.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Custom;

public class EAIConditionInteraction : Conditional
{
	public SharedAIData mAIData;

	public override TaskStatus OnUpdate()
	{
		MapEntityAI ai = mAIData.Value.AI;
		Character chr = mAIData.Value.AIChr;

		TaskStatus status = TaskStatus.Failure;
		ChrSocialData socialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
		if (SingletonMonoBehaviour<TimeModel>.Instance.TotalMinutes >= socialData.GetTime(SocialTimeEnum.NextInteraction))
		{
			// One time in four the choice follows nature: Frank and Honest always get Social,
			// Sinister and Cruel always DoEvil, and the rest get either with even odds. Otherwise
			// the weighted table decides.
			if (UnityEngine.Random.value <= 0.25f)
			{
				float weight = 0.5f;
				int nature = chr.GetNature();
				switch ((ChrNature)nature)
				{
					case ChrNature.Frank: case ChrNature.Honest: weight = 0f; break;
					case ChrNature.Sinister: case ChrNature.Cruel: weight = 1f; break;
					default: break;
				}
				if (weight > 0f && UnityEngine.Random.value <= weight)
				{
					ai.InteractionType = (int)AIInteractionType.DoEvil;
				}
				else
				{
					ai.InteractionType = (int)AIInteractionType.Social;
				}
			}
			else
			{
				ai.InteractionType = Util.GetRandomByWeight(SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.EntityInteractionWeightMap, 60);
			}
			
			status = TaskStatus.Success;
		}
		return status;
	}
}
