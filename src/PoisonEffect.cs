/*
 * PoisonEffect is the configuration for one kind of poison effect, identified by ID and belonging
 * to a mod. Its texts come from PoisonModel language data keyed by ModID and ID, and empty text
 * means absent. It implements ITreeViewData so effects can be shown as tree entries.
 * CalcEnhanceFactor is the shared scaling that Poison uses for live values and that
 * GetEffectValueDetail uses for displayed values.
 */
using LitJson;
using UnityEngine;
using Custom;

/// <summary>
/// 毒效果
/// </summary>
public class PoisonEffect : ITreeViewData
{
    /// <summary>
    /// ID
    /// </summary>
    public string ID;
    /// <summary>
    /// 创建的mod Id
    /// </summary>
    public ulong ModID;
    /// <summary>
    /// 显示图标
    /// </summary>
    public string TextureName;
    /// <summary>
    /// 效果类型 0-修改角色属性， 1-掉血损伤， 2-内力损耗
    /// </summary>
    public PoisonEffectType Type;
    /// <summary>
    /// 触发类型
    /// </summary>
    public PoisonTriggerType TriggerType;
    /// <summary>
    /// 效果值
    /// </summary>
    public int Value;
    /// <summary>
    /// 是否置命
    /// </summary>
    public bool Deadly;
    /// <summary>
    /// 受技能等级影响
    /// </summary>
    public bool SkillEffectValue;
    /// <summary>
    /// 受进度影响
    /// </summary>
    public bool ProgressEffectValue;
    /// <summary>
    /// 每次触发增加的进度
    /// </summary>
    public int AddProgress;
    /// <summary>
    /// 角色受影响的属性
    /// </summary>
    public AdditionalProperty EffectProperty;
    /// <summary>
    /// 基础效果值
    /// </summary>
    public float BaseEffectValue;

    public string GetID()
    {
        return ID;
    }

    public TreeViewData Convert()
    {
        return TreeViewData.Get(this);
    }

    public string GetText()
    {
        // The label is the localized name followed by the ID in full-width parentheses; with no
        // language data, only the parentheses and ID appear.
        return Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", GetText("Name"), ID);
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    public string GetText(string key)
    {
        // Missing language data yields an empty string, and the description methods below treat
        // that as "no text configured".
        LanguageData languageData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffectLanguageData(ModID, ID);
        if (languageData != null)
        {
            return languageData.GetText(key);
        }
        return string.Empty;
    }

    public void SetText(string key, string value)
    {
        // When no language data exists for this effect, the value is silently not stored.
        LanguageData languageData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffectLanguageData(ModID, ID);
        if (languageData != null)
        {
            languageData.SetText(key, value);
        }
    }

    /// <summary>
    /// 获取死亡描述
    /// </summary>
    public string GetDeathDesc(Character targetChr)
    {
        System.Text.StringBuilder sb = Util.GetStringBuilder();
        // A configured death template has its NAME and IT placeholders replaced by the character's
        // name and pronoun; otherwise the generic text "238" is formatted with the name.
        string text = GetText("DeadDesc");
        if (text.Length > 0)
        {
            sb.Append(text);
            sb.ReplaceParam("NAME", targetChr.GetName());
            string personpronouns = Singleton<LocalizationManager>.Instance.GetText(targetChr.GetGenderInfo().PersonID);
            sb.ReplaceParam("IT", personpronouns);
        }
        else
        {
            sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("238", targetChr.GetName()));
        }
        string content = sb.ToString();
        // The pooled builder is returned only after ToString, so the result string does not depend
        // on it.
        Util.RecycleStringBuiler(sb);

        return content;
    }
    /// <summary>
    /// 获取毒效果触发描述
    /// </summary>
    public string GetEffectDesc(Character targetChr)
    {
        // With no EffectDesc configured, an empty string is returned, and the callers in Poison
        // skip recording it.
        string text = GetText("EffectDesc");
        if (text.Length > 0)
        {
            System.Text.StringBuilder sb = Util.GetStringBuilder();
            sb.Append(text);
            sb.ReplaceParam("NAME", targetChr.GetName());
            string personpronouns = Singleton<LocalizationManager>.Instance.GetText(targetChr.GetGenderInfo().PersonID);
            sb.ReplaceParam("IT", personpronouns);
            string content = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return content;
        }
        return string.Empty;
    }

    /// <summary>
    /// 计算毒等级效果系数
    /// </summary>
    public float CalcEnhanceFactor(int skillLevel, int progress)
    {
        // Starting from 1, skill adds 0.003 per level and progress adds 0.000015 per point, each
        // only if enabled. Level 100 adds 0.3 and progress 100000 adds 1.5, so both together give
        // 2.8.
        float enhanceFactor = 1f;
        if (SkillEffectValue)
        {
            enhanceFactor += skillLevel * 0.003f;
        }
        if (ProgressEffectValue)
        {
            enhanceFactor += progress * 1.5E-05f;
        }
        return enhanceFactor;
    }

    /// <summary>
    /// 获取毒效果详情
    /// </summary>
    public string GetEffectValueDetail(int skillLevel, int progress, float factor)
    {
        float enhanceFactor = CalcEnhanceFactor(skillLevel, progress) * factor;

        // Stat effects show the scaled property value; other types show the trigger text followed
        // by the effect text filled with ceil(BaseEffectValue × enhanceFactor), the same rounding
        // Poison uses.
        if (Type == PoisonEffectType.None)
        {
            float value = EffectProperty.Value.GetFloatValue(null) * enhanceFactor;
            return EffectProperty.GetDetailWithDot(value);
        }
        else
        {
            System.Text.StringBuilder sb = Util.GetStringBuilder();
            sb.Append("·<indent=1em>").Append(SingletonMonoBehaviour<PoisonModel>.Instance.GetTriggerTypeText((int)TriggerType));
            string text = SingletonMonoBehaviour<PoisonModel>.Instance.GetEffectTypeText((int)Type);
            int value = Mathf.CeilToInt(BaseEffectValue * enhanceFactor);  
            sb.AppendFormat(text, value.ToString());
            string content = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return content;
        }
    }
}
