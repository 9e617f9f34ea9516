/*
 * Expands placeholder tags embedded in game text into display strings, and strips markup from
 * text. FormatText finds [Name=arg] tags with a compiled regex. It first tries the handlers that
 * Init registers by reflection from CommonReplaceArg, then falls back to a handler chosen by
 * InputTextType, which reads the context objects passed as arg0–arg2. FormatDialogueText and
 * FormatRandomQuestText run similar scans for [KEY] dialogue keys and for <Name=digit> or
 * [Variable=ID] quest tags. Every builder comes from Util.GetStringBuilder and goes back through
 * Util.RecycleStringBuiler after ToString. Init must run before FormatText for common tags to
 * resolve.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using System.Text;
using System.Reflection;
using System;
using System.Collections.Generic;
using Custom;

public class TextFormater
{
    /// <summary>
    /// Each member name is both a tag name matched in Groups[1] and the name of a private static
    /// handler below. Init looks handlers up by ToString(), so renaming a member without renaming
    /// its method leaves that tag unhandled, with no error.
    /// </summary>
    public enum CommonReplaceArg
    {
        State = 0,
        Modifier = 1,
        ModifierDesc = 2,
        ModifierDetails = 3,
        Martial = 4,
        Knowledge = 5,
        Item = 6,
        Variable = 7,
    }

    /// <summary>
    /// Chooses the fallback handler FormatText uses for tags no common handler claims, and so how
    /// arg0–arg2 are cast. Normal has no fallback case, so an unclaimed tag in Normal text is
    /// dropped from the output.
    /// </summary>
    public enum InputTextType
    {
        Normal = 0,
        Modifier = 1,
        TerrainEffect = 2,
        MartialMove = 3,
        CombatEffect = 4,
    }
    
    /// <summary>
    /// 静态正则表达式：匹配 [标记=参数] 形式的替换标签（参数部分可为空）
    /// 使用 RegexOptions.Compiled 预编译，在大量调用时显著提升运行效率。
    /// </summary>
    private static readonly Regex m_CommonRegex = new Regex(@"\[([A-Za-z]+)=*([A-Za-z0-9_-]*)\]", RegexOptions.Compiled);
    
    /// <summary>
    /// 专门用来匹配 (<PartnerX=数字>) 或 ([Variable=ID])
    /// </summary>
    private static readonly Regex m_RandomQuestRegex =
        new Regex(@"(?:<([A-Za-z]+)=([0-9])>|\[Variable=([A-Za-z0-9_-]+)\])", RegexOptions.Compiled);
    
    /// <summary>
    /// 代替巨型 if-else 链：key = 标记名，value = 对应的处理方法。
    /// 由 Init 通过反射查找同名的静态私有方法注册。
    /// </summary>
    private static Dictionary<string, Action<StringBuilder, Match>> m_AppendActionMap = new Dictionary<string, Action<StringBuilder, Match>>();
    
    /// <summary>
    /// 通过反射预先构建 m_CommonRegex Match 字符串标签 -> 处理方法 映射。
    /// 需要扩展的话：在 CommonReplaceArg 中添加同名项，并在下面的方法集合补充 static private void &lt;TName&gt;(StringBuilder, Match) 即可。
    /// </summary>
    public static void Init()
    {
        // Only the member names are used. Each name becomes both the dictionary key and the method
        // name to look up.
        var names = Enum.GetValues(typeof(CommonReplaceArg));
        Type  type = typeof(TextFormater);
        foreach (CommonReplaceArg name in names)
        {
            string key = name.ToString();

            // Static | NonPublic finds the private static handler of the same name. Names without
            // a matching method give null and are skipped.
            MethodInfo method = type.GetMethod(key, BindingFlags.Static | BindingFlags.NonPublic);
            if (method != null)
            {
                // A null target binds the static method directly. CreateDelegate throws if the
                // handler's signature is not exactly void (StringBuilder, Match).
                Action<StringBuilder, Match> act = (Action<StringBuilder, Match>)Delegate.CreateDelegate(typeof(Action<StringBuilder, Match>), null, method);
                // Assignment through the indexer rather than Add, so a second Init call overwrites
                // the same entries instead of throwing.
                m_AppendActionMap[key] = act;
            }
        }
    }

    /// <summary>
    /// 由 m_CommonRegex 匹配到的内容尝试射到对应的处理方法。未匹配到则返回 false。
    /// </summary>
    public static bool TryToAppend(StringBuilder sb, Match match)
    {
        // Groups[1] is the tag name. The lookup uses the default string comparer, so it is
        // case-sensitive: [item=x] does not reach Item. Before Init runs, the map is empty and
        // every call returns false.
        if (m_AppendActionMap.TryGetValue(match.Groups[1].Value, out var act))
        {
            act(sb, match);
            return true;
        }
        return false;
    }

    static private void State(StringBuilder sb, Match match)
    {
        // A failed parse leaves num at 0, so [State] and [State=abc] both describe ModifierState
        // 0, while [State=3] describes (ModifierState)3.
        int.TryParse(match.Groups[2].Value, out int num);
        ModifierState state = (ModifierState)num;
        sb.Append(SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierStateDesc(state));
    }

    static private void Modifier(StringBuilder sb, Match match)
    {
        // Groups[2] holds the ID after '='. An unknown ID appends the whole matched tag
        // (Groups[0]) so the unresolved reference stays visible. The other lookup handlers below
        // follow the same convention.
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(match.Groups[2].Value);
        if (modifier != null)
        {
            sb.Append("<color=#ff00a5>").Append(modifier.GetText("Name")).Append("</color>");
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void ModifierDesc(StringBuilder sb, Match match)
    {
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(match.Groups[2].Value);
        if (modifier != null)
        {
            // The description can contain tags of its own, so it is run back through FormatText as
            // Modifier text. No Modifier object is passed, so Modifier-only tags such as
            // [Custom=x] stay literal while common tags resolve.
            var text = modifier.GetText("Desc");
            if (string.IsNullOrEmpty(text) == false)
            {
                text = TextFormater.FormatText(TextFormater.InputTextType.Modifier, text);
            }
            sb.Append(text);
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void ModifierDetails(StringBuilder sb, Match match)
    {
        var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(match.Groups[2].Value);
        if (modifier != null)
        {
            // Writes the modifier's details straight into sb. It passes false here, whereas the
            // ENTRY tags further down pass true.
            modifier.GetDetails(sb, false);
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void Martial(StringBuilder sb, Match match)
    {
        var skill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(match.Groups[2].Value);
        if (skill != null)
        {
            // The colored skill name is wrapped in 「」 corner brackets. Knowledge and Item below
            // use the same brackets, but Modifier uses only a color tag.
            sb.Append("「").Append(skill.GetColorName()).Append("」");
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void Knowledge(StringBuilder sb, Match match)
    {
        var knowledge = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(match.Groups[2].Value);
        if (knowledge != null)
        {
            sb.Append("「<color=#00CCFF>").Append(knowledge.GetName()).Append("</color>」");
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void Item(StringBuilder sb, Match match)
    {
        // TryGetItemInfo reports success through its return value, so no null check is needed on
        // itemInfo.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(match.Groups[2].Value, out var itemInfo))
        {
            sb.Append("「").Append(itemInfo.GetText("Name")).Append("」");
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    static private void Variable(StringBuilder sb, Match match)
    {
        // In editor mode the tag stays literal, so authored text shows the variable ID rather than
        // a runtime value. FormatRandomQuestText applies the same rule.
        if (GameTempValue.EditorMode)
        {
            sb.Append(match.Groups[0].Value);
        }
        else
        {
            var variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable(match.Groups[2].Value);
            AppendVariable(sb, variable);
        }
    }
    
    /// <summary>
    /// Shared by the Variable handler and FormatRandomQuestText. A missing variable or a missing
    /// variable definition both render as "0", never as the raw tag.
    /// </summary>
    static private void AppendVariable(StringBuilder sb, TriggerVariableData variable)
    {
        if (variable != null)
        {
            var variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(variable.ID);
            if (variableInfo != null)
            {
                // The definition's Type chooses the stored field: 0 appends IntValue, 1 appends
                // FloatValue and 2 appends StringValue. Any other type appends nothing.
                if (variableInfo.Type == 0)
                {
                    sb.Append(variable.IntValue.ToString());
                }
                else if (variableInfo.Type == 1)
                {
                    sb.Append(variable.FloatValue.ToString());
                }
                else if (variableInfo.Type == 2)
                {
                    sb.Append(variable.StringValue);
                }
                else
                {
                    sb.Append(string.Empty);
                }
            }
            else
            {
                sb.Append("0");
            }
        }
        else
        {
            sb.Append("0");
        }
    }

    /// <summary>
    /// 解析文本，将其中的 [标记=参数] 替换为对应的内容。
    /// </summary>
    /// <param name="input">原始包含替换标签的字符串</param>
    /// <returns>替换之后的文本</returns>
    public static string FormatText(InputTextType textType, string input, object arg0 = null, object arg1 = null, object arg2 = null)
    {
        // The pattern allows any number of '=' and an empty argument. So "[DURATION]" gives
        // Groups[1] "DURATION" with an empty Groups[2], and "[Custom=hit_rate]" gives "Custom" and
        // "hit_rate".
        MatchCollection matches = m_CommonRegex.Matches(input);
        
        if (matches.Count > 0)
        {
            // The builder is borrowed only when at least one tag matched. The no-match path
            // allocates nothing.
            var sb       = Util.GetStringBuilder();
            int lastEnd = 0;
            foreach (Match match in matches)
            {
                // 1. 将上一个匹配项的末尾到当前匹配项开头的常规文本，直接追加入 sb（零内存分配）
                sb.Append(input, lastEnd, match.Index - lastEnd);
                // Common tags always take priority. A fallback handler never sees a name such as
                // Modifier or Item, even when the context object could resolve it.
                if (!TryToAppend(sb, match))
                {
                    // For Normal no case matches, so an unclaimed tag produces no output at all.
                    switch (textType)
                    {
                        case InputTextType.Modifier:
                            AppendModifierText(sb, match, arg0 as Modifier);
                            break;
                        case InputTextType.TerrainEffect:
                            AppendTerrainEffectText(sb, match, arg0 as TerrainEffectTemplate, arg1 as TerrainEffectInstance);
                            break;
                        case InputTextType.MartialMove:
                            AppendMartialMoveText(sb, match, arg0 as MartialSkillData, arg1 as MartialMoveInfo, arg2 as Character);
                            break;
                        case InputTextType.CombatEffect:
                            AppendCombatEffectText(sb, match, arg0 as ICombatEffect);
                            break;
                    }
                }
                // lastEnd marks the first character after the current tag. For "Deal [DURATION]
                // turns", the match starts at 5 with length 10, so lastEnd becomes 15 and the tail
                // " turns" is appended after the loop.
                lastEnd = match.Index + match.Length;
            }
            // 2. 追加、拼接最后一段剩余的尾部文本 （其实亦可使用 input.Substring(lastEnd) 代替，但当最后匹配项末尾即是字符串的末尾时，这行代码不会导致创建新字符串对象）
            sb.Append(input, lastEnd, input.Length - lastEnd);
            var finalResult = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return finalResult;
        }
        
        // With no tags, the very same string instance is returned.
        return input;
    }
    
    /// <summary>
    /// Handles tags in modifier descriptions. Without a Modifier, every tag is kept literal.
    /// </summary>
    static private void AppendModifierText(StringBuilder sb, Match match, Modifier modifier)
    {
        if (modifier == null)
        {
            sb.Append(match.Groups[0].Value);
        }
        else
        {
            switch (match.Groups[1].Value)
            {
                case "Custom":
                {
                    string key = match.Groups[2].Value;
                    // The custom value is looked up by the argument text and formatted with
                    // double.ToString, which follows the current culture.
                    double value = modifier.GetCustomValue(key);
                    sb.Append(value.ToString());
                    break;
                }
                case "NAME":
                {
                    // NAME resolves the modifier's owner by OwnerID. If the owner is not found,
                    // the tag stays literal.
                    var owner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(modifier.OwnerID);
                    if (owner != null)
                    {
                        sb.Append(owner.GetName());
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "Target":
                {
                    // Target resolves modifier.CasterID, not the owner, and prints that
                    // character's name.
                    var caster = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(modifier.CasterID);
                    if (caster != null)
                    {
                        sb.Append(caster.GetName());
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "IT":
                {
                    var owner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(modifier.OwnerID);
                    if (owner != null)
                    {
                        // IT prints the owner's localized pronoun text, found through the gender
                        // info's PersonID.
                        var genderTyp = owner.GetGenderInfo();
                        var text = Singleton<LocalizationManager>.Instance.GetText(genderTyp.PersonID);
                        sb.Append(text);
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "DURATION":
                {
                    // DURATION ignores any argument and prints modifier.Duration.
                    sb.Append(modifier.Duration.ToString());
                    break;
                }
                default:
                {
                    sb.Append(match.Groups[0].Value);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Only Custom is handled here. Every other tag stays literal.
    /// </summary>
    static private void AppendTerrainEffectText(StringBuilder sb, Match match, TerrainEffectTemplate template, TerrainEffectInstance effectInstance)
    {
        switch (match.Groups[1].Value)
        {
            case "Custom":
            {
                if(effectInstance != null)
                {
                    string key = match.Groups[2].Value;
                    // The value lookup is keyed by the template's ModID together with the tag
                    // argument. Without an effect instance, the tag stays literal.
                    double value = effectInstance.GetCustomValue(template.ID.ModID, key);
                    sb.Append(value);
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            default:
            {
                sb.Append(match.Groups[0].Value);
                break;
            }
        }
    }
    
    static private void AppendMartialMoveText(StringBuilder sb, Match match, MartialSkillData martialData, MartialMoveInfo moveInfo, Character character)
    {
        // Without moveInfo, every tag stays literal, including the damage tags.
        if (moveInfo != null)
        {
            switch (match.Groups[1].Value)
            {
                case "PD":
                {
                    // PD shows a live damage preview: damage type 0 with the given skill data,
                    // character and a pooled Context, rounded up. For example, 12.2 becomes 13,
                    // giving "<color=code>13</color>点外功伤害".
                    if (moveInfo.IsDamageMove() && character != null)
                    {
                        var battleValue = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueInfo(BattleValueType.WaigongDmg);
                        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        int damage =(int)Mathf.CeilToInt(moveInfo.CalcDamage(0, martialData, character, ctx));
                        sb.Append("<color=").Append(battleValue.ColorCode).Append(">").Append(damage.ToString()).Append("</color>点外功伤害");
                        // The Context is handed back only after CalcDamage has used it.
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "FD":
                {
                    // FD mirrors PD, but passes damage type 1 and the NeigongDmg color.
                    if (moveInfo.IsDamageMove() && character != null)
                    {
                        var battleValue = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueInfo(BattleValueType.NeigongDmg);
                        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        int damage = (int)Mathf.CeilToInt(moveInfo.CalcDamage(1, martialData, character, ctx));
                        sb.Append("<color=").Append(battleValue.ColorCode).Append(">").Append(damage.ToString()).Append("</color>点内功伤害");
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "HV":
                {
                    // HV requires a heal effect on the move and a character. The heal value is
                    // rounded up like the damage values.
                    if (moveInfo.CheckEffectType(MoveEffectType.Heal) && character != null)
                    {
                        var battleValue = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueInfo(BattleValueType.HealthRecovery);
                        Context ctx = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        int recovery = (int)Mathf.CeilToInt((float)moveInfo.CalcHealValue(martialData, character, ctx));
                        sb.Append("<color=").Append(battleValue.ColorCode).Append(">").Append(recovery.ToString()).Append("</color>点气血");
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(ctx);
                        break;
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "DURATION":
                {
                    // The argument selects a perform modifier by position. A missing or
                    // non-numeric argument parses as 0, so [DURATION] reads the first entry and
                    // [DURATION=1] the second. The entry is read only when Count exceeds the
                    // index.
                    int.TryParse(match.Groups[2].Value, out int index);
                    if (moveInfo.PerformInfo?.PerformModifiers != null)
                    {
                        if (moveInfo.PerformInfo.PerformModifiers.Count > index)
                        {
                            var performModifierInfo = moveInfo.PerformInfo.PerformModifiers[index];
                            // Only a plain value duration is printed. Any other VariableValueType
                            // keeps the tag literal.
                            if (performModifierInfo.Duration.Type == VariableValueType.Value)
                            {
                                sb.Append(performModifierInfo.Duration.GetValue().ToString());
                                break;
                            }
                        }
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "MODIFIER":
                {
                    int.TryParse(match.Groups[2].Value, out int index);
                    if (moveInfo.PerformInfo?.PerformModifiers != null)
                    {
                        if (moveInfo.PerformInfo.PerformModifiers.Count > index)
                        {
                            var performModifierInfo = moveInfo.PerformInfo.PerformModifiers[index];
                            // The perform entry stores only a modifier ID. The shared
                            // ModifierModel supplies the name, colored the same as the common
                            // Modifier tag.
                            var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(performModifierInfo.ModifierID);
                            if (modifier != null)
                            {
                                sb.Append("<color=#ff00a5>").Append(modifier.GetText("Name")).Append("</color>");
                                break;
                            }
                        }
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "ENTRY":
                {
                    int.TryParse(match.Groups[2].Value, out int index);
                    if (moveInfo.PerformInfo?.PerformModifiers != null)
                    {
                        if (moveInfo.PerformInfo.PerformModifiers.Count > index)
                        {
                            var performModifierInfo = moveInfo.PerformInfo.PerformModifiers[index];
                            var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(performModifierInfo.ModifierID);
                            if (modifier != null)
                            {
                                // ENTRY writes the modifier's details with true, unlike the common
                                // ModifierDetails tag.
                                modifier.GetDetails(sb, true);
                                break;
                            }
                        }
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                case "SUBEFFECT":
                {
                    int.TryParse(match.Groups[2].Value, out int index);
                    if (moveInfo.PerformInfo?.PerformModifiers != null)
                    {
                        if (moveInfo.PerformInfo.PerformModifiers.Count > index)
                        {
                            var performModifierInfo = moveInfo.PerformInfo.PerformModifiers[index];
                            var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(performModifierInfo.ModifierID);
                            if (modifier != null)
                            {
                                // SUBEFFECT lets the modifier write its combat-effect descriptions
                                // directly into sb.
                                modifier.GetCombatEffectsDesc(sb);
                                break;
                            }
                        }
                    }
                    sb.Append(match.Groups[0].Value);
                    break;
                }
                default:
                {
                    sb.Append(match.Groups[0].Value);
                    break;
                }
            }
        }
        else
        {
            sb.Append(match.Groups[0].Value);
        }
    }
    
    /// <summary>
    /// Serves text attached to an ICombatEffect. Unlike the other fallbacks, it has no null guard
    /// before calling combatEffect.
    /// </summary>
    static private void AppendCombatEffectText(StringBuilder sb, Match match, ICombatEffect combatEffect)
    {
        switch (match.Groups[1].Value)
        {
            case "Custom":
            {
                string key = match.Groups[2].Value;
                // Custom reads from a modifier fetched with GetModifier by the integer ID, whereas
                // MODIFIER, ENTRY and SUBEFFECT look up modifier info by GetModifierInfoId.
                int modifierId = combatEffect.GetModifierId();
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierId);
                if (modifier != null)
                {
                    double value = modifier.GetCustomValue(key);
                    sb.Append(value.ToString());
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "DURATION":
            {
                var value = combatEffect.GetEffectValue();
                // The value is printed only when it exists and is a plain value. Otherwise the tag
                // stays literal.
                if (value != null && value.Type == VariableValueType.Value)
                {
                    sb.Append(value.GetValue().ToString());
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "COOLDOWN":
            {
                if (combatEffect.TryGetCooldownRound(out int cooldownRound))
                {
                    // The round count is shown one higher than TryGetCooldownRound reports: 2 is
                    // passed as "3" into localized text "1837".
                    sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1837", (cooldownRound + 1).ToString()));
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "MODIFIER":
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(combatEffect.GetModifierInfoId());
                if (modifier != null)
                {
                    sb.Append("<color=#ff00a5>").Append(modifier.GetText("Name")).Append("</color>");
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "ENTRY":
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(combatEffect.GetModifierInfoId());
                if (modifier != null)
                {
                    modifier.GetDetails(sb, true);
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "SUBEFFECT":
            {
                var modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(combatEffect.GetModifierInfoId());
                if (modifier != null)
                {
                    modifier.GetCombatEffectsDesc(sb);
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "Probability":
            {
                // Probability and EffectValue always print a float, with no fallback to the
                // literal tag.
                float value = combatEffect.GetDisplayTempProbability();
                sb.Append(value.ToString());
                break;
            }
            case "EffectValue":
            {
                float value = combatEffect.GetDisplayTempEffectValue();
                sb.Append(value.ToString());
                break;
            }
            case "RangePercent":
            {
                // RangePercent prints a gray range. For example, (10, 20) becomes
                // "<color=#808080>[10-20]%</color>".
                var (min, max) = combatEffect.GetRageValue();
                sb.Append("<color=#808080>[").Append(min).Append("-").Append(max).Append("]%</color>");
                break;
            }
            default:
            {
                sb.Append(match.Groups[0].Value);
                break;
            }
        }
    }
    
    /// <summary>
    /// 移除所有位置索引格式 {0}, {1}, {2} 等从输入字符串中
    /// </summary>
    /// <param name="input">原始包含占位符的字符串</param>
    /// <returns>过滤并格式化之后的无占位符字符串</returns>
    public static string StripIndexPlaceholders(string input)
    {
        // Null and empty input are returned as-is.
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        // 快速特征检查，避免无意义的扫描
        if (input.IndexOf('{') < 0)
        {
            // Without '{', the original instance comes back. Once '{' is present, a new string is
            // always built, even if nothing is removed.
            return input;
        }
        // 从池获取 StringBuilder
        var sb = Util.GetStringBuilder();
        int length = input.Length;
        int index = 0;
        // cleanStart marks where the not-yet-copied plain text begins. Each placeholder or copied
        // '{' moves it past the consumed characters.
        int cleanStart = 0;
        while (index < length)
        {
            if (input[index] != '{')
            {
                index++;
                continue;
            }
            // 发现标识符 '{'
            // 将不含占位符的当前段缓存至 sb，此段为原位字符级别的 Append（内存操作）
            if (index > cleanStart)
            {
                sb.Append(input, cleanStart, index - cleanStart);
            }
            int numStart = index + 1;
            int numEnd = numStart;
            // char.IsDigit accepts any Unicode decimal digit, not just 0–9.
            while (numEnd < length && char.IsDigit(input[numEnd]))
            {
                numEnd++;
            }
            // 判断是否是合法的 {数字} 格式：长度大于0，第一位是数字， 且之后直接连接 '}'
            if (numEnd > numStart && char.IsDigit(input[numStart]) && numEnd < length && input[numEnd] == '}')
            {
                // 成功匹配到标准的格式化占位符 {0}, {10}, {155} ...
                // 跳过占位符长度（不进入 sb 追加序列）
                index = numEnd + 1;
                // Example: "Hit {0} for {12}{x}" becomes "Hit  for {x}". Both numeric placeholders
                // vanish, while "{x}" fails the check and is copied through.
                cleanStart = index;
            }
            else
            {
                // 不是占位符，仅仅是转义形式或孤立的 '{'，直接拷贝单字符并继续
                sb.Append('{');
                // A '{' that does not start a placeholder is copied alone and scanning resumes
                // right after it. So "{{0}}" becomes "{}": the outer braces survive and the inner
                // "{0}" is removed.
                index++;
                cleanStart = index;
            }
        }
        // 将剩余的尾部干净部分追加
        if (cleanStart < length)
        {
            sb.Append(input, cleanStart, length - cleanStart);
        }

        var result = sb.ToString();
        // 归还池化对象
        Util.RecycleStringBuiler(sb);

        return result;
    }

    /// <summary>
    /// 移除字符串中所有颜色标签，如 <color=#RRGGBB>, <color=red>, </color>
    /// 此方法完全基于底层的 StringBuilder 和字符对比完成，不创建任何干扰数据。 
    /// </summary>
    public static string StripColorTags(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        var sb = Util.GetStringBuilder();
        int i = 0;
        int n = input.Length;
        // hadTag tracks whether anything was removed. If nothing was, the builder is still
        // recycled but the original instance is returned.
        bool hadTag = false;
        while (i < n)
        {
            char c = input[i];
            if (c == '<' && IsColorTag(input, i))
            {
                hadTag = true;
                int end = input.IndexOf('>', i + 1);
                // The tag is skipped up to and including the next '>'. With no '>' after it, only
                // the '<' is dropped and the rest is kept as text.
                i = (end >= 0) ? (end + 1) : (i + 1);
            }
            else
            {
                sb.Append(c);
                i++;
            }
        }
        if (hadTag)
        {
            var result = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return result;
        }
        Util.RecycleStringBuiler(sb);
        return input;
    }
    
    /// <summary>
    /// Same walk as StripColorTags, but also drops every '\r' and '\n'. For example, "a\r\nb"
    /// becomes "ab".
    /// </summary>
    public static string StripColorTagsAndLineBreaks(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        var sb = Util.GetStringBuilder();
        int i = 0;
        int n = input.Length;
        bool hadTag = false;
        while (i < n)
        {
            char c = input[i];
            if (c == '\r' || c == '\n')
            {
                // A line break counts as a removal, so input with only line breaks still returns
                // the rebuilt string.
                hadTag = true;
                i++;
                continue;
            }
            if (c == '<' && IsColorTag(input, i))
            {
                hadTag = true;
                int end = input.IndexOf('>', i + 1);
                i = (end >= 0) ? (end + 1) : (i + 1);
            }
            else
            {
                sb.Append(c);
                i++;
            }
        }
        if (hadTag)
        {
            var result = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return result;
        }
        Util.RecycleStringBuiler(sb);
        return input;
    }
    
    /// <summary>
    /// Accepts "&lt;color" or "&lt;/color" followed by '=', '&gt;' or a space. The match is
    /// ordinal, so "&lt;Color=...&gt;" and "&lt;colorful&gt;" are rejected. For "&lt;/color&gt;" at
    /// 0, nameStart is 2, "color" spans 2–6, and position 7 is '&gt;', giving true.
    /// </summary>
    private static bool IsColorTag(string input, int start)
    {
        int nameStart = (start + 1 < input.Length && input[start + 1] == '/')
            ? start + 2
            : start + 1;
        // This bound check keeps CompareOrdinal from reading past the end on short input such as
        // "<col".
        if (nameStart + 5 > input.Length) return false;
        if (string.CompareOrdinal(input, nameStart, "color", 0, 5) != 0)
            return false;
        int pos = nameStart + 5;
        return pos < input.Length && (input[pos] == '=' || input[pos] == '>' || input[pos] == ' ');
    }
    
    /// <summary>
    /// 剥离所有旧式富文本标签（如 <color=#RRGGBB>、</color>、<b>、<i> 等），
    /// 只保留纯文本内容。处理时不会依赖正则表达式，以防产生过多GC。
    /// </summary>
    /// <param name="input">含富文本标签的原始字符串</param>
    /// <returns>去除标签后的纯文本</returns>
    public static string StripRichText(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }
        var sb = Util.GetStringBuilder();
        bool hadTag = false;
        int n = input.Length;
        int i = 0;
        while (i < n)
        {
            char c = input[i];
            // Any '<' that does not start a valid tag, as in "a < b" or "x<3>", is kept as
            // ordinary text.
            if (c == '<' && TryGetRichTagLength(input, i, out int tagLength))
            {
                hadTag = true;
                i += tagLength;      // 跳过整个标签
                continue;
            }
            // 常规字符直接拼接
            sb.Append(c);
            i++;
        }
        // 如果未检测到任何标签，直接返回原字符串，避免不必要的分配
        if (hadTag)
        {
            var result = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return result;
        }
        Util.RecycleStringBuiler(sb);
        return input;
    }
    
    /// <summary>
    /// 尝试从 <paramref name="input"/> 的 <paramref name="start"/> 位置开始读取一个富文本标签。
    /// 若找到，则输出标签的总长度（包括开括号和闭括号）并返回 true，否则输出 0 并返回 false。
    /// 标签格式要求：
    ///   - 以 '<' 开头，以 '>' 结束
    ///   - 标签名以英文字母开头，内容仅含 ASCII 字符
    ///   - 允许出现 '/' 用于闭合标签，如 </color>
    /// </summary>
    /// <param name="input">原始字符串</param>
    /// <param name="start">'<' 的索引位置</param>
    /// <param name="tagLength">输出参数：标签的长度（含两个尖括号）</param>
    public static bool TryGetRichTagLength(string input, int start, out int tagLength)
    {
        // The caller is expected to have checked that input[start] is '<'; this method does not
        // check it.
        tagLength = 0;
        int end = input.IndexOf('>', start + 1);
        // The tag ends at the first '>' after start. "<>" has no content and is rejected, as is
        // "</>" below.
        if (end < 0 || end == start + 1)
        {
            return false;
        }
        int p = start + 1;
        if (input[p] == '/')
        {
            p++;
            if (p == end)
            {
                return false;
            }
        }
        char first = input[p];
        // The name must start with an ASCII letter, so "<3>" and "< b>" are not tags.
        if (first < 'a' || first > 'z')
        {
            if (first < 'A' || first > 'Z')
            {
                return false;
            }
        }
        // Every character up to '>' must be ASCII. "<a 中>" is rejected, while "<a<b>" counts as
        // one 5-character tag.
        for (int i = p; i < end; i++)
        {
            if (input[i] > 127)
            {
                return false;
            }
        }
        // For example, "<b>" at 0 ends at 2, so the length is 3.
        tagLength = end - start + 1;
        return true;
    }
    
    public static string FormatDialogueText(string input, Character speaker = null, Character targetChr = null, int playerID = -1)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // Without '[' the input is returned unchanged, before any character lookup.
        if (input.IndexOf('[') < 0)
        {
            return input;
        }
        Character player;
        // -1 means the current leader. Any other value is looked up by ID and may give null.
        if (playerID == -1)
        {
            player = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        }
        else
        {
            player = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(playerID);
        }

        var sb = Util.GetStringBuilder();
        int n = input.Length;
        int index = 0;
        int cleanStart = 0;
        while (index < n)
        {
            if (input[index] != '[')
            {
                index++;
                continue;
            }
            if (index > cleanStart)
            {
                sb.Append(input, cleanStart, index - cleanStart);
            }
            int keyStart = index + 1;
            int keyEnd = keyStart;
            // Only ASCII letters can form a key. "[PLAYER]" qualifies, while "[Variable=x]" fails
            // at '=' and is copied through as text.
            while (keyEnd < n && IsLetter(input[keyEnd]))
            {
                keyEnd++;
            }
            if (keyEnd > keyStart && IsLetter(input[keyStart]) && keyEnd < n && input[keyEnd] == ']')
            {
                string replacement = GetReplacement(input, keyStart, keyEnd - keyStart, speaker, targetChr, player);
                // GetReplacement returns an empty string for unknown keys and for keys it cannot
                // resolve. Such tags are removed from the output rather than kept.
                if (!string.IsNullOrEmpty(replacement))
                {
                    sb.Append(replacement);
                }
                index = keyEnd + 1;
                cleanStart = index;
            }
            else
            {
                // A '[' that does not start a valid key is copied alone, and scanning resumes
                // right after it.
                sb.Append('[');
                index++;
                cleanStart = index;
            }
        }
        if (cleanStart < n) sb.Append(input, cleanStart, n - cleanStart);
        var result = sb.ToString();
        Util.RecycleStringBuiler(sb);
        return result;
    }
    
    static private bool IsLetter(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
    
    /// <summary>
    /// Keys are compared in order, exactly and case-sensitively. A key whose lookup fails, such as
    /// Alliance with no alliance or IT with no player, falls through to the remaining checks and
    /// ends at string.Empty.
    /// </summary>
    static private string GetReplacement(string source, int start, int length, Character speaker, Character targetChr, Character player)
    {
        if (CompareSubstring(source, start, length, "Alliance"))
        {
            // The speaker's Alliance is passed through the null-conditional, so a null speaker
            // still reaches GetAllianceInfo.
            var alliance = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(speaker?.Alliance);
            if (alliance != null)
            {
                return alliance.GetName();
            }
        }

        if (CompareSubstring(source, start, length, "RESPECT"))
        {
            return Singleton<LocalizationManager>.Instance.GetRespect(speaker, targetChr);
        }
        if (CompareSubstring(source, start, length, "SELF"))
        {
            return Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(speaker);
        }
        if (CompareSubstring(source, start, length, "SELFRUDE"))
        {
            return Singleton<LocalizationManager>.Instance.GetSelfRudeAppellation(speaker);
        }
        if (CompareSubstring(source, start, length, "APPELLATION"))
        {
            return Singleton<LocalizationManager>.Instance.GetRespectAppellation(speaker, targetChr);
        }
        if (CompareSubstring(source, start, length, "SIBLING"))
        {
            return Singleton<LocalizationManager>.Instance.GetSibling(speaker, targetChr);
        }
        if (CompareSubstring(source, start, length, "RUDE"))
        {
            return Singleton<LocalizationManager>.Instance.GetRudeAppellation(speaker, targetChr);
        }

        if (CompareSubstring(source, start, length, "ENTITY"))
        {
            return speaker?.GetName();
        }

        if (CompareSubstring(source, start, length, "PLAYER"))
        {
            return player?.GetName();
        }

        if (CompareSubstring(source, start, length, "IT"))
        {
            if (player != null)
            {
                var genderType = player.GetGenderInfo();
                return Singleton<LocalizationManager>.Instance.GetText(genderType.PersonID);
            }
        }
            
        if (CompareSubstring(source, start, length, "EntityIT"))
        {
            if (speaker != null)
            {
                var genderType = speaker.GetGenderInfo();
                return Singleton<LocalizationManager>.Instance.GetText(genderType.PersonID);
            }
        }
            
        if (CompareSubstring(source, start, length, "PlayerName"))
        {
            return Singleton<LocalizationManager>.Instance.GetSurnameRespectAppellation(speaker, player);
        }

        if (CompareSubstring(source, start, length, "SURNAME"))
        {
            return SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderSurname;
        }

        if (CompareSubstring(source, start, length, "PetName"))
        {
            // A personal name of exactly two characters is used as-is. Any other length gets "儿"
            // appended, so a one-character name "X" becomes "X儿".
            if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderPersonalName.Length == 2)
            {
                return SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderPersonalName;
            }
            else
            {
                return SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.LeaderPersonalName + "儿";
            }
        }
        if (CompareSubstring(source, start, length, "School"))
        {
            return SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName;
        }
        
        return string.Empty;
    }

    /// <summary>判断子串是否等于目标（O(n) 且不分配）</summary>
    static private bool CompareSubstring(string source, int start, int length, string target)
    {
        // Lengths are compared first. The loop then compares chars ordinally without creating a
        // substring.
        if (length != target.Length) return false;
        for (int i = 0; i < length; i++)
            if (source[start + i] != target[i]) return false;
        return true;
    }
    
    /// <summary>
    /// 替换文本中由 RandomQuestModel 生成的特定标签。
    /// 会把类似 <PartnerX=Y> 替换为真实的随机任务数据。
    /// </summary>
    public static string FormatRandomQuestText(string input, RandomQuestData questData)
    {
        // The first alternative captures a name and a single digit into groups 1 and 2. The second
        // captures a variable ID into group 3. So "<ENTITY=12>" does not match at all and stays
        // literal.
        MatchCollection matches = m_RandomQuestRegex.Matches(input);
        if (matches.Count > 0)
        {
            var sb = Util.GetStringBuilder();
            int lastEnd = 0;
            foreach (Match match in matches)
            {
                // 1. 将上一个匹配项的末尾到当前匹配项开头的常规文本，直接追加入 sb（零内存分配）
                sb.Append(input, lastEnd, match.Index - lastEnd);
                // Group 3 succeeds only for [Variable=ID]. These follow the same editor-mode and
                // AppendVariable rules as the common Variable tag.
                if (match.Groups[3].Success)
                {
                    if (GameTempValue.EditorMode)
                    {
                        sb.Append(match.Groups[0].Value);
                    }
                    else
                    {
                        var variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable(match.Groups[3].Value);
                        AppendVariable(sb, variable);
                    }
                }
                else
                {
                    AppendRandomQuestText(sb, match, questData);
                }
                lastEnd = match.Index + match.Length;
            }
            // 2. 追加、拼接最后一段剩余的尾部文本 （其实亦可使用 input.Substring(lastEnd) 代替，但当最后匹配项末尾即是字符串的末尾时，这行代码不会导致创建新字符串对象）
            sb.Append(input, lastEnd, input.Length - lastEnd);
            var finalResult = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return finalResult;
        }
        
        return input;
    }
    
    static private void AppendRandomQuestText(StringBuilder sb, Match match, RandomQuestData questData)
    {
        // The argument is one digit, so index falls in 0–9. Each case appends the literal tag when
        // index is past the end of its list.
        int.TryParse(match.Groups[2].Value, out int index);
        switch (match.Groups[1].Value)
        {
            case "Alliance":
            {
                if (index >= 0 && index < questData.AllianceIDList.Count)
                {
                    var allianceID = questData.AllianceIDList[index];
                    var info       = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
                    // An in-range alliance that cannot be resolved appends nothing, rather than
                    // the tag.
                    sb.Append(info?.GetName());
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "ENTITY":
            {
                if (index >= 0 && index < questData.EntityIDList.Count)
                {
                    var entityID = questData.EntityIDList[index];
                    // The quest's own entity data is preferred. The map entity's name is used only
                    // when no quest entity exists for that ID.
                    var info     = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestEntityData(entityID);
                    if (info != null)
                    {
                        sb.Append(info.Name);
                    }
                    else
                    {
                        var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        sb.Append(entity?.GetName());
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "ENTITYPOS":
            {
                if (index >= 0 && index < questData.EntityIDList.Count)
                {
                    var entityID = questData.EntityIDList[index];
                    var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                    if (entity != null)
                    {
                        // The map name and region name are concatenated, and either part is
                        // omitted if not found. A missing entity yields empty output.
                        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(entity.LocationID);
                        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(entity.LocationID, entity.RegionID);
                        string name = string.Empty;
                        if (mapInfo != null)
                        {
                            name = mapInfo.GetName();
                        }
                        if (regionInfo != null)
                        {
                            name += regionInfo.GetName();
                        }
                        sb.Append(name);
                    }
                    else
                    {
                        sb.Append(string.Empty);
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "MAP":
            {
                if (index >= 0 && index < questData.MapRegionList.Count)
                {
                    var mapRegion = questData.MapRegionList[index];
                    var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapRegion.MapID);
                    if (mapInfo != null)
                    {
                        sb.Append(mapInfo.GetName());
                    }
                    else
                    {
                        sb.Append(string.Empty);
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "REGION":
            {
                if (index >= 0 && index < questData.MapRegionList.Count)
                {
                    var mapRegion = questData.MapRegionList[index];
                    var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapRegion.MapID, mapRegion.RegionID);
                    if (regionInfo != null)
                    {
                        sb.Append(regionInfo.GetName());
                    }
                    else
                    {
                        sb.Append(string.Empty);
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "IT":
            {
                if (index >= 0 && index < questData.EntityIDList.Count)
                {
                    var entityID = questData.EntityIDList[index];
                    // Uses the quest entity's GenderName when available. Otherwise it uses the
                    // localized pronoun of the Character behind a CharacterEntity, and appends
                    // nothing if either is missing.
                    var info     = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetQuestEntityData(entityID);
                    if (info != null)
                    {
                        sb.Append(info.GenderName);
                    }
                    else
                    {
                        var entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID) as CharacterEntity;
                        if (entity != null)
                        {
                            var chr = entity.GetTarget<Character>();
                            if (chr != null)
                            {
                                var genderTyp = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(chr.GetGender());
                                sb.Append(Singleton<LocalizationManager>.Instance.GetText(genderTyp.PersonID));
                            }
                            else
                            {
                                sb.Append(string.Empty);
                            }
                        }
                        else
                        {
                            sb.Append(string.Empty);
                        }
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            case "ITEM":
            {
                if (index >= 0 && index < questData.QuestItemDataList.Count)
                {
                    var itemDef = questData.QuestItemDataList[index];
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemDef.ItemDataID);
                    // Everything depends on the item info. If it is missing, nothing is appended,
                    // even when itemData exists.
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDef.ItemInfoID, out var itemInfo))
                    {
                        // A concrete item instance (ItemDataID > 0 and found) takes precedence
                        // over the definition's own amount.
                        if (itemDef.ItemDataID > 0 && itemData != null)
                        {
                            // Stacked amounts (MaxStack > 1 and amount > 1) use the full name with
                            // its color tags stripped. Single items use the colorless name.
                            if (itemInfo.MaxStack > 1 && itemData.Amount > 1)
                            {
                                sb.Append(TextFormater.StripColorTags(itemData.GetFullName()));
                            }
                            else
                            {
                                sb.Append(itemData.GetColorlessName());
                            }
                        }
                        else
                        {
                            if (itemInfo.MaxStack > 1 && itemDef.Amount > 1)
                            {
                                sb.Append(TextFormater.StripColorTags(itemInfo.GetFullName(itemDef.Amount)));
                            }
                            else
                            {
                                sb.Append(itemInfo.ColorlessName);
                            }
                        }
                    }
                    else
                    {
                        sb.Append(string.Empty);
                    }
                    break;
                }
                sb.Append(match.Groups[0].Value);
                break;
            }
            default:
            {
                sb.Append(match.Groups[0].Value);
                break;
            }
        }
    }
}
