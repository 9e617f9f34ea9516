/*
 * Holds one character's progress in one knowledge: ID, stored exp and level, with Rank recomputed
 * on every level assignment. GainExp levels up against GetRequireExp thresholds and asks the
 * character whether each level is allowed. Export and Convert handle the positional save format.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KnowledgeSkillData
{
    public string ID;
    public int Exp;
    private int lvl;
    public int Lvl
    {
        get { return lvl; }
        set
        {
            // For example, setting 520 stores 500 and Rank becomes 10.
            lvl = Mathf.Clamp(value, 0, KnowledgeModel.MaxLevel);
            Rank = KnowledgeModel.GetKnowledgeRankByLevel(Lvl);
        }
    }
    public int Rank { get; private set; }

    public int GetRequireExp()
    {
        // Lvl 0: 6160 + 0 + (1/25 - 1)*3300 = 2860; Lvl 24: 6160 + 5280 + 0 = 11440.
        var exp = KnowledgeModel.MinExp + Lvl * 220 + ((Lvl + 1) / 25 - 1) * 3300;
        return exp;
    }

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteArrayStart();
        writer.Write(ID);
        writer.Write(Exp);
        // Order ID, Exp, Lvl must match the index reads in Convert.
        writer.Write(lvl);
        writer.WriteArrayEnd(true);
    }

    // 旧版存档数据格式转换
    public static KnowledgeSkillData Convert(IJsonWrapper input)
    {
        KnowledgeSkillData output = new KnowledgeSkillData();

        // Older archives stored named fields; later ones use the array written by Export.
        if (GlobalManager.CurrentArchiveVersion < 3039)
        {
            if (input.TryGetData("ID", out var tmpInput))
                output.ID = tmpInput?.GetString();
            if (input.TryGetData("Exp", out tmpInput))
                output.Exp = tmpInput.GetInt();
            if (input.TryGetData("Lvl", out tmpInput))
                output.Lvl = tmpInput.GetInt();
        }
        else
        {
            IList ilist = input;
            output.ID = (ilist[0] as IJsonWrapper)?.GetString();
            output.Exp = (ilist[1] as IJsonWrapper).GetInt();
            output.Lvl = (ilist[2] as IJsonWrapper).GetInt();
        }

        return output;
    }

    /// <summary>
    /// 获得知识点经验值，若满足要求则升级
    /// </summary>
    /// <param name="ignoreLimit">是否无视知识限制（比如通过突破增加的知识，应该无视知识限制）</param>
    public bool GainExp(Character character, int amount, int maxIncreaseLvl = int.MaxValue, bool needBook = false, bool ignoreLimit = false)
    {
        int levelAmount = 0;
        Exp += amount;
        var reqExp = GetRequireExp();

        bool hasMore = true;

        while (Exp >= reqExp)
        {
            levelAmount++;
            Lvl++;
            Exp -= reqExp;

            // 所需经验足够升级，但不满足升级条件
            if (!ignoreLimit && !character.IsKnowledgeUpgradable(ID, needBook, false) || levelAmount == maxIncreaseLvl)
            {
                hasMore = false;
                break;
            }

            reqExp = GetRequireExp();
        }

        if (levelAmount > 0)
        {
            if (Lvl == KnowledgeModel.MaxLevel) Exp = 0;
            character.OnKnowledgeLevelChanged(ID);
        }
        else
        {
            EventDispatcher.Broadcast("Character.OnKnowlegeExpChanged", character.ID);
        }

        return hasMore;
    }

    public int GetMaxTeachableLevel(int impression)
    {
        var knowledgeBase = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(ID);
        if (impression < knowledgeBase.RequiredFavor)
        {
            return 0;
        }
        if (knowledgeBase.FavorFactor > 0)
        {
            // Defaults 20000/10000/300 with impression 45000: 25000/10000 = 2, so 2*50+100 = 200.
            var lvl = (impression - knowledgeBase.RequiredFavor) / knowledgeBase.FavorFactor * 50 + 100;
            lvl = Mathf.Min(lvl, knowledgeBase.MaxTeachLevel);
            lvl = Mathf.Min(lvl, Lvl);
            return lvl;
        }
        return Mathf.Min(knowledgeBase.MaxTeachLevel, Lvl);
    }
}
