/*
 * Turns a character's level in one knowledge into a multiplier: 1 plus Factor per level above
 * MinLvl, capped at MaxLvl. For example, MinLvl 2, MaxLvl 5, Factor 0.1 and level 7 give 1.3. A
 * level below MinLvl also returns 0.8.
 */
using UnityEngine;

public class MartialImpactKnowledge
{
    public string KnowledgeID;
    public int MinLvl;
    public int MaxLvl;
    public float Factor;

    public float GetAdditionalFactor(Character character)
    {
        if (character != null)
        {
            KnowledgeSkillData knowledgeData = character.GetKnowledgeData(this.KnowledgeID);
            if (knowledgeData != null && knowledgeData.Lvl >= this.MinLvl)
            {
                int adjustedLvl = Mathf.Clamp(knowledgeData.Lvl, this.MinLvl, this.MaxLvl) - this.MinLvl;
                return 1f + adjustedLvl * this.Factor;
            }
        }

        // 没有知识默认0.8
        return 0.8f;
    }
}
