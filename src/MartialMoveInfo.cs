/*
 * Holds the data for one martial move and runs its battle logic, building its tooltip text and
 * checking whether it can be used. Numeric settings live in the string-keyed Properties map, and
 * most logic reads them through GetProperty. Perform is the core path for an attack: it decides
 * dodge, parry and force resistance through CanHit, computes damage or healing through CalcDamage
 * or CalcHealValue, rolls a critical hit, then fires effects, modifiers and trigger events in a
 * fixed order around a pooled Context. GetActiveDesc and GetPassiveDesc turn the same properties
 * and the character's chokepoint progress into lines of rich text.
 */
using System.Collections.Generic;
using Custom;
using TMPro;
using UnityEngine;

public class MartialMoveInfo : IFormularIDCheck, IModifierIDCheck
{
    /// <summary>
    /// Used as a key in several places: the move's language-data entry (as a string), cooldown and
    /// deactivation lookups, and ParentMoveID when child moves start.
    /// </summary>
    public int ID;
    /// <summary>
    /// Cast to MartialSkillType for the heal factor, used as the key into Character.EquipMartials,
    /// and passed to the skill-type lookup that decides whether damage uses CalcAtk/CalcForceAtk.
    /// </summary>
    public int SkillType;
    public MartialMoveType MovesType;
    /// <summary>
    /// Bit flags tested with CheckEffectType; Common or Special makes the move a damage move, and
    /// Heal sends Perform down the healing branch.
    /// </summary>
    public MoveEffectType MoveEffectType;
    public int RequiredChoke;
    public int DamageType;
    public int AnimInfoID;
    public string Icon;
    /// <summary>
    /// Move properties keyed by the MartialMoveProperty enum name, stored as floats; a missing key
    /// reads as 0.
    /// </summary>
    public Dictionary<string, float> Properties;
    public PerformInfo PerformInfo;
    public string TrailPreset;
    /// <summary>
    /// Indices into CharacterModel's BodyPartList; when empty, Perform picks a random body part
    /// instead.
    /// </summary>
    public List<int> BodyParts;
    /// <summary>
    /// Stat that scales damage through GetExertionFactor; a value of None skips the scaling in
    /// CalcDamage, and GetActiveDesc shows the impact line only when the value is zero or more.
    /// </summary>
    public CharacterPropertyType ImpactProperty;
    public int Priority;
    [System.Obsolete] public List<int> SubMoveList;
    /// <summary>
    /// A non-empty list makes Perform switch the current action into multi-move mode the first time
    /// this move is performed.
    /// </summary>
    public List<ChildMove> ChildMoveList;
    public bool HideInBattle;
    public bool UseOnce;
    public bool HideDetail;
    public bool HideHitEffect;
    public Projectile Projectile;
    /// <summary>
    /// Keyed by event name; TriggerEvent runs the matching trigger, and missing keys are ignored.
    /// </summary>
    public Dictionary<string, Trigger> TriggerMap;

    /// <summary>
    /// Optional gate for automatic use; it is null until SetAutoPerformCheckFunc sets it.
    /// </summary>
    [NonClonedField] private System.Func<BattleEntity, List<BattleEntity>, bool> AutoPerformCheckFunc;

    public void SetAutoPerformCheckFunc(System.Func<BattleEntity, List<BattleEntity>, bool> func)
    {
        AutoPerformCheckFunc = func;
    }

    public bool CanAutoPerform(BattleEntity self, List<BattleEntity> targets)
    {
        // With no check function installed, automatic use is always allowed.
        return AutoPerformCheckFunc == null ? true : AutoPerformCheckFunc(self, targets);
    }

    /// <summary>
    /// Special-effect moves can never crit; otherwise any positive NoCriticalHit property turns
    /// crits off.
    /// </summary>
    public bool AllowCriticalHit()
    {
        if (CheckEffectType(MoveEffectType.Special))
            return false;
        else
        {
            if (GetProperty(MartialMoveProperty.NoCriticalHit) > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reads a property as an int: a missing key leaves the default 0, and the float is truncated
    /// toward zero, so 2.7 reads as 2 and -1.5 as -1.
    /// </summary>
    public int GetProperty(MartialMoveProperty propType)
    {
        var valueStr = propType.FastToString((int)propType);
        Properties.TryGetValue(valueStr, out var value);
        var intvalue = (int)value;
        return intvalue;
    }

    /// <summary>
    /// Same lookup as GetProperty but keeps the float, so a stored 0.5 reads as 0.5 rather than 0.
    /// </summary>
    public float GetFloatProperty(MartialMoveProperty propType)
    {
        var valueStr = EnumExtension.FastToString(propType, (int)propType);
        Properties.TryGetValue(valueStr, out var value);
        return value;
    }

    public int GetProperty(int propType)
    {
        return GetProperty((MartialMoveProperty)propType);
    }

    public float GetFloatProperty(int propType)
    {
        return GetFloatProperty((MartialMoveProperty)propType);
    }

    /// <summary>
    /// Keys are written with the enum's ToString name, so writes land under the same string key
    /// that the getters read through FastToString.
    /// </summary>
    public void SetProperty(MartialMoveProperty propType, int value)
    {
        var valueStr = propType.ToString();
        Properties[valueStr] = value;
    }

    public void SetProperty(MartialMoveProperty propType, float value)
    {
        var valueStr = propType.ToString();
        Properties[valueStr] = value;
    }

    public void SetProperty(int propType, int value)
    {
        SetProperty((MartialMoveProperty)propType, value);
    }

    /// <summary>
    /// Fills three UI labels with the target, area and range of the move. Self-targeted moves show
    /// a fixed target text, a point area and "none" for distance. Moves that target everyone show
    /// the team filter, a fixed area text and "none" for distance. Every other move shows its team
    /// filter, an area text formatted with its radius unless the area is a point, and its distance.
    /// </summary>
    public void SetCastAreaTexts(TextMeshProUGUI targetText, TextMeshProUGUI areaText, TextMeshProUGUI distanceText)
    {
        var targetType = GetProperty(MartialMoveProperty.TargetType);
        var teamType = GetProperty(MartialMoveProperty.CastTeamFilter);
        if (targetType == (int)BattleActionTargetType.Self)
        {
            targetText.text = Singleton<LocalizationManager>.Instance.GetText("222");
            areaText.text = SingletonMonoBehaviour<BattleModel>.Instance.GetCastAreaText((int)BattleCastAreaType.Point);
            distanceText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
        }
        else if (targetType == (int)BattleActionTargetType.All)
        {
            targetText.text = SingletonMonoBehaviour<BattleModel>.Instance.GetTeamFilterText(teamType);
            areaText.text = Singleton<LocalizationManager>.Instance.GetText("223");
            distanceText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
        }
        else
        {
            var areaType = GetProperty(MartialMoveProperty.CastAreaType);
            var distanceMin = GetProperty(MartialMoveProperty.CastDistanceMin);
            var distanceMax = GetProperty(MartialMoveProperty.CastDistanceMax);
            targetText.text = SingletonMonoBehaviour<BattleModel>.Instance.GetTeamFilterText(teamType);
            // Point areas have no radius, so the area text is used as is; other shapes pass the
            // radius in as the {0} argument.
            if (areaType != (int)BattleCastAreaType.Point)
            {
                var radius = GetProperty(MartialMoveProperty.CastAreaRadius);
                areaText.SetText(SingletonMonoBehaviour<BattleModel>.Instance.GetCastAreaText(areaType), radius);
            }
            else
            {
                areaText.text = SingletonMonoBehaviour<BattleModel>.Instance.GetCastAreaText(areaType);
            }

            // Distance display: min 0 and max 0 gives the "none" text, 2 and 2 gives "2", and 1
            // and 3 gives "1~3".
            if (distanceMax == distanceMin)
            {
                if (distanceMax == 0)
                {
                    distanceText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
                }
                else
                {
                    distanceText.SetText("{0}", distanceMin);
                }
            }
            else
            {
                distanceText.SetText("{0}~{1}", distanceMin, distanceMax);
            }
        }
    }

    public int GetAnimInfoID()
    {
        return AnimInfoID;
    }

    /// <summary>
    /// Flag test: true only when every bit of the argument is set on this move. Passing a combined
    /// mask therefore requires all of its flags, and passing 0 always returns true.
    /// </summary>
    public bool CheckEffectType(MoveEffectType moevEffectType)
    {
        return (MoveEffectType & moevEffectType) == moevEffectType;
    }

    /// <summary>
    /// Picks the perform modifier with the highest ChokeRequirement that the given chokepoint
    /// reaches. For example, chokepoint 2 with requirements 0, 1 and 3 selects the one needing 1.
    /// Ties keep the first one in the list. Returns an empty string when nothing qualifies or there
    /// are no modifiers. If modifierSet is given, every modifier ID is added to it, whether or not
    /// it qualifies.
    /// </summary>
    public string GetPassiveModifierID(int chokePoint, HashSet<string> modifierSet = null)
    {
        var maxChokepoint = -1;
        var modifierID = string.Empty;
        if (PerformInfo != null && PerformInfo.PerformModifiers != null)
        {
            foreach (var modifier in PerformInfo.PerformModifiers)
            {
                if (modifierSet != null)
                {
                    modifierSet.Add(modifier.ModifierID);
                }

                // maxChokepoint starts at -1, so a requirement of 0 qualifies at chokepoint 0,
                // while a negative requirement never can.
                if (chokePoint >= modifier.ChokeRequirement && modifier.ChokeRequirement > maxChokepoint)
                {
                    maxChokepoint = modifier.ChokeRequirement;
                    modifierID = modifier.ModifierID;
                }
            }
        }

        return modifierID;
    }

    /// <summary>
    /// Appends the tooltip lines for an active move to texts, in order: formatted description,
    /// impact range, heal, crit bonus, one combined line for hit, parry-break and force stats,
    /// current-HP cost, then one line per chokepoint. A null character, or one without data for
    /// this skill, falls back to default skill data, so every chokepoint line shows as locked.
    /// </summary>
    public void GetActiveDesc(MartialSkillInfo martialInfo, Character character, List<string> texts)
    {
        // Throws if the skill's language data has no entry under this move's ID.
        var langData = martialInfo.GetLanguageData()[this.ID.ToString()];
        var maxChokepoint = 0;
        var martialData = character?.GetMartialSkillDataByID(martialInfo.ID);
        if (martialData != null)
        {
            maxChokepoint = martialData.Chokepoint;
        }
        else
        {
            martialData = MartialSkillData.GetDefaultData();
            martialData.ID = martialInfo.ID;
        }

        var desc = langData.GetText("Desc");
        desc = TextFormater.FormatText(TextFormater.InputTextType.MartialMove, desc, martialData, this, character);
        texts.Add(desc);

        var sb = Custom.Util.GetStringBuilder();

        // Impact
        if (ImpactProperty >= 0)
        {
            // Shows the exertion range as percents. For grade 2 with an impact stat of 15, the
            // factor is 15/30 = 0.5 and the max is 1.6, so the line shows 50 and 160.
            var (minFactor, maxFactor) = GetExertionFactor(martialInfo.Grade, character);
            int minValue = System.Convert.ToInt32(minFactor * 100),
                maxValue = System.Convert.ToInt32(maxFactor * 100);
            var impactText = Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveImpactFactorText);
            sb.AppendFormat(impactText,
                SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyName(ImpactProperty),
                minValue.ToString(), maxValue.ToString());
            texts.Add(sb.ToString());
            sb.Clear();
        }

        // HP Heal
        var healMST = GetProperty(MartialMoveProperty.HPRecover);
        if (healMST > 0)
        {
            var healText = Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveHealText);
            sb.AppendFormat(healText, healMST.ToString());
            texts.Add(sb.ToString());
            sb.Clear();
        }

        // Other Buff
        var critBonus = GetProperty(MartialMoveProperty.CriticalBonus);
        if (critBonus > 0)
        {
            var critText = Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCritBonus);
            sb.AppendFormat(critText, critBonus.ToString());
            texts.Add(sb.ToString());
            sb.Clear();
        }

        // In each of the next three pairs the Bonus property wins, and the base value is shown
        // only when the bonus is not positive, matching the order CanHit uses. The pieces are
        // joined with "，" into one colored line.
        var hitBonus = GetProperty(MartialMoveProperty.HitBonus);
        if (hitBonus > 0)
        {
            sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("793", hitBonus.ToString()));
        }
        else
        {
            var hitChance = GetProperty(MartialMoveProperty.HitChance);
            if (hitChance > 0)
            {
                sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1060", hitChance.ToString()));
            }
        }

        var poZhaoBonus = GetProperty(MartialMoveProperty.PoZhaoBonus);
        if (poZhaoBonus > 0)
        {
            if (sb.Length > 0)
                sb.Append("，");
            sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("809", poZhaoBonus.ToString()));
        }
        else
        {
            var poZhao = GetProperty(MartialMoveProperty.PoZhao);
            if (poZhao > 0)
            {
                if (sb.Length > 0)
                    sb.Append("，");
                sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1061", poZhao.ToString()));
            }
        }

        var poQiBonus = GetProperty(MartialMoveProperty.PoQiBonus);
        if (poQiBonus > 0)
        {
            if (sb.Length > 0)
                sb.Append("，");
            sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("835", poQiBonus.ToString()));
        }
        else
        {
            var forcePenetration = GetProperty(MartialMoveProperty.ForcePenetration);
            if (forcePenetration > 0)
            {
                if (sb.Length > 0)
                    sb.Append("，");
                sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1062", forcePenetration.ToString()));
            }
        }

        // The combined line is added only if at least one of the three stats produced text.
        if (sb.Length > 0)
        {
            texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#A4D2BA>·{0}", sb.ToString()));
            sb.Clear();
        }

        // 额外消耗
        var curHPCost = GetProperty(MartialMoveProperty.CurHPCost);
        if (curHPCost > 0)
        {
            var costText = Singleton<LocalizationManager>.Instance.GetText(ConstText.MoveCurHPCost);
            sb.AppendFormat(costText, curHPCost.ToString());
            texts.Add(sb.ToString());
            sb.Clear();
        }

        // Chokepoint descriptions use language keys "0", "1", … for chokepoints 1, 2, …. Missing
        // or empty keys are skipped. Reached chokepoints use the first color style; unreached ones
        // use a second color and include their number.
        if (martialInfo.ChokepointInfos != null)
        {
            for (var chokepoint = 1; chokepoint <= martialInfo.ChokepointInfos.Count; chokepoint++)
            {
                var langKey = (chokepoint - 1).ToString();
                if (langData.Map.TryGetValue(langKey, out var chokepointDesc) && chokepointDesc.Length > 0)
                {
                    chokepointDesc = TextFormater.FormatText(TextFormater.InputTextType.MartialMove, chokepointDesc, null,
                        this, null);
                    if (chokepoint <= maxChokepoint)
                    {
                        texts.Add(
                            Singleton<LocalizationManager>.Instance.Format(
                                "<color=#A4D2BA>·<indent=1em>{0}</indent></color>",
                                chokepointDesc));
                    }
                    else
                    {
                        texts.Add(
                            Singleton<LocalizationManager>.Instance.Format(
                                "<color=#808080>·<indent=1em>突破瓶颈{0}：{1}</indent></color>",
                                chokepoint.ToString(),
                                chokepointDesc));
                    }
                }
            }
        }

        // Returns the pooled builder; sb must not be used after this.
        Custom.Util.RecycleStringBuiler(sb);
    }

    /// <summary>
    /// Appends tooltip lines for a passive move. The first line joins the details of the modifier
    /// selected for the character's chokepoint, then "。", then the formatted description, and
    /// prefixes it with the skill type's name. The body is drawn in a dimmer color unless the
    /// move's martial is the one equipped in this skill type's slot. One line per chokepoint
    /// follows.
    /// </summary>
    public void GetPassiveDesc(MartialSkillInfo martialInfo, Character character, List<string> texts)
    {
        var langData = martialInfo.GetLanguageData()[this.ID.ToString()];
        var chokepoint = 0;
        var isEquip = false;
        var martialData = character?.GetMartialSkillDataByID(martialInfo.ID);
        if (martialData != null)
        {
            chokepoint = martialData.Chokepoint;
            // Equipped means the character's equipped martial for this SkillType is this martial;
            // a null EquipMartials map or a missing slot counts as not equipped.
            isEquip = (character.EquipMartials != null) &&
                      (character.EquipMartials.TryGetValue(this.SkillType, out var equipID)) &&
                      (equipID == martialInfo.ID);
        }

        var sb = Custom.Util.GetStringBuilder();
        var modifierID = GetPassiveModifierID(chokepoint);
        var modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifierID);
        modifierInfo?.GetDetails(sb, false);
        var desc = langData.GetText("Desc");
        desc = TextFormater.FormatText(TextFormater.InputTextType.MartialMove, desc, null, this, character);
        // The separator is added only after non-empty modifier details, so a move without modifier
        // details starts directly with its description.
        if (sb.Length > 0)
        {
            sb.Append("。");
        }

        if (desc.Length > 0)
            sb.Append(desc);
        var infoObj = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(this.SkillType);
        if (isEquip)
        {
            var activeMoverStr = Singleton<LocalizationManager>.Instance.Format("<color=#00FFFF>{0}</color>：{1}",
                Singleton<LocalizationManager>.Instance.GetText(infoObj.NameID),
                sb.ToString());
            texts.Add(activeMoverStr);
        }
        else
        {
            var passiveMoverStr = Singleton<LocalizationManager>.Instance.Format(
                "<color=#00FFFF>{0}</color>：<color=#808080>{1}</color>",
                Singleton<LocalizationManager>.Instance.GetText(infoObj.NameID),
                sb.ToString());
            texts.Add(passiveMoverStr);
        }

        // The builder goes back to the pool here; the chokepoint loop below builds its strings
        // without it.
        Custom.Util.RecycleStringBuiler(sb);

        if (martialInfo.ChokepointInfos != null)
        {
            for (var chokepointIndex = 1; chokepointIndex <= martialInfo.ChokepointInfos.Count; chokepointIndex++)
            {
                var langKey = (chokepointIndex - 1).ToString();
                if (langData.Map.TryGetValue(langKey, out var chokepointDesc) && chokepointDesc.Length > 0)
                {
                    chokepointDesc = TextFormater.FormatText(TextFormater.InputTextType.MartialMove, chokepointDesc, null,
                        this, null);
                    // Unlike the active description, a chokepoint line counts as reached only when
                    // it is both reached and equipped.
                    if (chokepoint >= chokepointIndex && isEquip)
                    {
                        texts.Add(
                            Singleton<LocalizationManager>.Instance.Format(
                                "<color=#A4D2BA>·<indent=1em>{0}</indent></color>",
                                chokepointDesc));
                    }
                    else
                    {
                        texts.Add(
                            Singleton<LocalizationManager>.Instance.Format(
                                "<color=#808080>·<indent=1em>突破瓶颈{0}：{1}</indent></color>",
                                chokepointIndex.ToString(),
                                chokepointDesc));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls whether the attacker beats one defensive stat. The move's base property, scaled ×10,
    /// replaces the attacker's stat; when the base is 0, the attacker's stat plus the ×10 bonus
    /// property is used. Each back-stab level adds 75. The defender's value, raised by
    /// ExtraDodge×1000 for dodge checks and floored at 0, has the attack value subtracted and is
    /// clamped to 10–950, then scaled to 0.01–0.95 as a miss chance. For example, avoid 300 against
    /// 100 gives 0.2, so a hit happens 80% of the time. A hit chance never drops below 5% and never
    /// reaches 100%.
    /// </summary>
    private bool CanHit(BattleEntity self, BattleEntity target, CharacterPropertyType hitProperty,
        CharacterPropertyType avoidProperty, BattleActionResultData resultData)
    {
        var backStabLevel = resultData.BackStabLevel;
        var propBonus = 0f;
        var propBase = 0f;
        var avoidMove = 0f;
        if (hitProperty == CharacterPropertyType.HitChance)
        {
            propBase = GetProperty(MartialMoveProperty.HitChance) * 10;
            if(propBase == 0) propBonus = GetProperty(MartialMoveProperty.HitBonus) * 10;
            avoidMove = resultData.ExtraDodge * 1000;
        }
        else if (hitProperty == CharacterPropertyType.PoZhao)
        {
            propBase = GetProperty(MartialMoveProperty.PoZhao) * 10;
            if(propBase == 0) propBonus = GetProperty(MartialMoveProperty.PoZhaoBonus) * 10;
        }
        else if (hitProperty == CharacterPropertyType.ForcePenetration)
        {
            propBase = GetProperty(MartialMoveProperty.ForcePenetration) * 10;
            if(propBase == 0) propBonus = GetProperty(MartialMoveProperty.PoQiBonus) * 10;
        }

        // A positive base value ignores the attacker's own stat entirely, so a move with HitChance
        // 50 always attacks at 500.
        var propValue = propBase > 0 ? propBase : (self.Chr.GetCurrentValue(hitProperty) + propBonus);
        // 侧击算法
        propValue += backStabLevel * 75;
        var avoidValue = Mathf.Max(0, target.Chr.GetCurrentValue(avoidProperty) + avoidMove); // 武功产生的闪避
        var hitChance = Mathf.Clamp(avoidValue - propValue, 10, 950) * 0.001f;
        var hit = UnityEngine.Random.value >= hitChance;
        return hit;
    }

    /// <summary>
    /// Returns damage for damageType 0 (physical, waigong formula) or 1 (force, neigong formula).
    /// If PerformInfo names a formula that exists, its result is floored at 0 and returned.
    /// Otherwise the fallback takes the attack stat (recomputed through CalcAtk or CalcForceAtk for
    /// attack-type skills, or the current stat for others), the AtkFactor or ForceFactor percent,
    /// and the grade entry from DamageFactorTable, and passes them to CalcMoveDamage.
    /// </summary>
    public float CalcDamage(int damageType, MartialSkillData atkMartial, Character character, Context context)
    {
        if (damageType == 0 && PerformInfo?.WaigongFormular != null)
        {
            var formular = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(PerformInfo.WaigongFormular);
            if (formular != null)
            {
                var damage = formular.Calculate(context);
                if (damage < 0)
                    damage = 0;
                return damage;
            }
        }
        else if (damageType == 1 && PerformInfo?.NeigongFormular != null)
        {
            var formular = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(PerformInfo.NeigongFormular);
            if (formular != null)
            {
                var damage = formular.Calculate(context);
                if (damage < 0)
                    damage = 0;
                return damage;
            }
        }

        var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(atkMartial.ID);
        var gradeContribute = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.DamageFactorTable[skillInfo.Grade];
        var skillInfoType = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(SkillType);
        int atkValue;
        float atkFactor;
        if (damageType == 0)
        {
            if (skillInfoType.IsAttackType)
            {
                var newValue =
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcAtk(character, SkillType, atkMartial);
                var stat = character.GetStat(CharacterPropertyType.Atk);
                atkValue = stat.GetValue(newValue);
            }
            else
            {
                atkValue = character.GetCurrentValue(CharacterPropertyType.Atk);
            }

            // Factors are stored as percents, so AtkFactor 150 means ×1.5.
            atkFactor = GetProperty(MartialMoveProperty.AtkFactor) * 0.01f;
        }
        else
        {
            if (skillInfoType.IsAttackType)
            {
                var newValue =
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcForceAtk(character, SkillType, atkMartial);
                var stat = character.GetStat(CharacterPropertyType.ForceAtk);
                atkValue = stat.GetValue(newValue);
            }
            else
            {
                atkValue = character.GetCurrentValue(CharacterPropertyType.ForceAtk);
            }

            atkFactor = GetProperty(MartialMoveProperty.ForceFactor) * 0.01f;
        }

        // Only the clamped factor (Item1) scales damage. For grade 1 with an impact stat of 10,
        // 10/20 = 0.5, so ×1.5 becomes ×0.75.
        if (PerformInfo != null)
        {
            if (ImpactProperty != CharacterPropertyType.None)
            {
                atkFactor *= GetExertionFactor(skillInfo.Grade, character).Item1;
            }
        }

        var moveDamage =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.CalcMoveDamage(atkValue, atkFactor, gradeContribute);
        return moveDamage;
    }

    /// <summary>
    /// Returns a heal of at least 0, rounded up. A heal formula is used when PerformInfo names one
    /// that exists. Otherwise the skill-type-specific martial factor is multiplied by the level of
    /// the character's basic skill of this type, if any, and by the attacking martial's level, and
    /// the two are summed. GenGu and medicine knowledge then scale this into a base, which
    /// CalcMoveHealValue combines with ForceFactor and the grade's HealFactorTable entry.
    /// </summary>
    public int CalcHealValue(MartialSkillData atkMartial, Character character, Context context)
    {
        if (PerformInfo?.HealFormular != null)
        {
            var formular = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(PerformInfo.HealFormular);
            if (formular != null)
            {
                var healValue = Mathf.CeilToInt(formular.Calculate(context));
                if (healValue < 0)
                    healValue = 0;
                return healValue;
            }
        }

        var useMP = 0f;
        var atkValue = character.GetCurrentValue(CharacterPropertyType.GenGu);
        MartialProperty factor;
        switch ((MartialSkillType)SkillType)
        {
            case MartialSkillType.Force:
                factor = MartialProperty.MPFactor;
                break;
            case MartialSkillType.Dodge:
                factor = MartialProperty.DodgeFactor;
                break;
            case MartialSkillType.Parry:
                factor = MartialProperty.ParryFactor;
                break;
            default:
                factor = MartialProperty.ForceAtkFactor;
                break;
        }

        var basicSKill = character.GetBasicMartialSkillByType(SkillType);
        if (basicSKill != null)
        {
            var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(basicSKill.ID);
            useMP += (basicSKill.Lvl * skillInfo.GetProperty(factor));
        }

        var moveMK = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(atkMartial.ID);
        useMP += (atkMartial.Lvl * moveMK.GetProperty(factor));
        var atkFactor = GetProperty(MartialMoveProperty.ForceFactor) * 0.01f;
        var physician = character.GetKnowledgeLevel("medicine"); // 神农
        var phyFactor = 1.0f + physician * 0.003f;
        // Example: GenGu 50, summed value 1000 and medicine 100 give 1.5 × 1000 × 0.02 × 1.3 = 39,
        // which is rounded up before use.
        var maxMP = (1.0f + atkValue * 0.01f) * useMP * 0.02f * phyFactor;
        var gradeContribute =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.HealFactorTable[moveMK.Grade];
        var moveHealValue =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.CalcMoveHealValue(Mathf.CeilToInt(maxMP), atkFactor,
                gradeContribute);
        return Mathf.CeilToInt(moveHealValue);
    }

    /// <summary>
    /// Returns (clamped factor, max factor). The divisor and cap depend on grade: 20/1.4 for any
    /// grade other than 2–4, 30/1.6 for grade 2, 40/1.8 for grade 3, and 50/1.8 for grade 4. The
    /// character's ImpactProperty divided by the divisor is clamped to [0.2, max]. A null character
    /// reads as 0, so it gets the 0.2 floor.
    /// </summary>
    private (float, float) GetExertionFactor(int martialGrade, Character character)
    {
        var exertionValue = 20;
        var maxFactor = 1.4f;
        switch (martialGrade)
        {
            case 2:
                exertionValue = 30;
                maxFactor = 1.6f;
                break;
            case 3:
                exertionValue = 40;
                maxFactor = 1.8f;
                break;
            case 4:
                exertionValue = 50;
                maxFactor = 1.8f;
                break;
        }

        var impactValue = 0;
        if (character != null)
        {
            impactValue = character.GetCurrentValue(ImpactProperty);
        }

        var factor = Mathf.Clamp(impactValue * 1.0f / exertionValue, 0.2f, maxFactor);
        return (factor, maxFactor);
    }

    /// <summary>
    /// Resolves this move against one target and stores the outcome in the attacker's result data
    /// for that target. Order matters: BeforceMoveCast effects and modifiers run first and may
    /// change the result data before the rolls; the OnMoveCast triggers run after damage and crit
    /// are known. The pooled context is recycled at the end, so nothing may keep it.
    /// </summary>
    public void Perform(BattleEntity self, BattleEntity target)
    {
        var resultData = self.GetResultData(target.ID);
        resultData.BackStabLevel = BattleManager.Instance.GetBackStabLevel(self.GridPos, target);
        // Listed body parts are picked at random by index; an empty list falls back to any body
        // part.
        if (BodyParts.Count > 0)
        {
            resultData.AttackBodyPart = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.BodyPartList[BodyParts.GetRandomValue()];
        }
        else
        {
            resultData.AttackBodyPart = SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomBodyPart();
        }

        // These context arguments are what the formulas and triggers below read, so they must be
        // set before the BeforceMoveCast hooks run.
        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBattleEntity, self);
        context.SetObjectArg(ContextArgType.CasterBattleEntity, self);
        context.SetObjectArg(ContextArgType.TargetBattleEntity, target);
        context.SetObjectArg(ContextArgType.BattleActionResult, resultData);
        TakeEffect(self, target, resultData, AttackEffectTriggerType.BeforceMoveCast);
        ApplyModifiers(self, resultData, AttackEffectTriggerType.BeforceMoveCast, context);
        self.TriggerAttackEffect(target, context, AttackEffectTriggerType.BeforceMoveCast, CombatEffectTriggerFlag.None);
        // Defence hooks fire only for damage moves: first with BeforeDodge, then with no flag.
        if (IsDamageMove())
        {
            target.TriggerDefenceEffect(self, DefenceEffectTriggerType.BeforePerform, CombatEffectTriggerFlag.BeforeDodge);
            target.TriggerDefenceEffect(self, DefenceEffectTriggerType.BeforePerform, CombatEffectTriggerFlag.None);
        }

        // The martial's damage factor is a percent bonus: 20 means every damage multiplier below
        // starts at 1.2.
        var factor = self.Chr.GetMartialDamageFactor(self.CurrentAction.AtkMartialInfo.ID) * 0.01f;
        // Moves without PerformInfo use a fixed routine. The dodge check is always on unless a
        // flag skips it. Physical damage runs only when AtkFactor is positive and is halved on a
        // parry. Force damage runs only when ForceFactor is positive and current MP covers
        // BaseManaCost, and is halved when resisted. Counter attacks multiply both damage types by
        // CounterDamage.
        if (this.PerformInfo == null)
        {
            resultData.IsBadEffect = true;
            // A dodge already flagged by earlier hooks stands; HitWithoutFail or CannotDodge on
            // the target skips the roll.
            if (resultData.Result.CheckFlag(BattleActionResult.Dodge) || (!resultData.HitWithoutFail && !target.Chr.IsStateEffective(ModifierState.CannotDodge) && !CanHit(self, target, CharacterPropertyType.HitChance, CharacterPropertyType.DodgeChance, resultData)))
            {
                resultData.Result = BattleActionResult.Dodge;
            }
            else
            {
                resultData.Result = BattleActionResult.Hit;
                var phyDamage = self.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.AtkFactor);
                if (phyDamage > 0)
                {
                    var totalDamageFactor = 1f + factor;
                    if (self.CurrentAction.ActionType == BattleActionType.CounterAttack)
                    {
                        totalDamageFactor *= self.CurrentAction.CounterDamage;
                    }

                    if (!resultData.HitWithoutFail && !target.Chr.IsStateEffective(ModifierState.CannotParry) && !CanHit(self, target, CharacterPropertyType.PoZhao, CharacterPropertyType.ParryChance, resultData))
                    {
                        resultData.Result |= BattleActionResult.Parry;
                        totalDamageFactor *= 0.5f;
                    }
                    else
                    {
                        resultData.Result |= BattleActionResult.PoZhao;
                    }

                    resultData.PhysicalDamage = CalcDamage(0,
                        self.CurrentAction.AtkMartialData, self.Chr,
                        null) * totalDamageFactor;
                }

                var fenDamage = self.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.ForceFactor);
                if (fenDamage > 0)
                {
                    var currentMP = self.Chr.GetCurrentValue(CharacterPropertyType.MP);
                    var baseManaCost = self.Chr.GetCurrentValue(CharacterPropertyType.BaseManaCost);
                    if (currentMP >= baseManaCost)
                    {
                        var totalDamageFactor = 1f + factor;
                        if (self.CurrentAction.ActionType == BattleActionType.CounterAttack)
                        {
                            totalDamageFactor *= self.CurrentAction.CounterDamage;
                        }

                        if (!target.Chr.IsStateEffective(ModifierState.CannotForceResist) && !CanHit(self, target, CharacterPropertyType.ForcePenetration, CharacterPropertyType.ForceResistance, resultData))
                        {
                            resultData.Result |= BattleActionResult.ForceResist;
                            totalDamageFactor *= 0.5f;
                        }
                        else
                        {
                            resultData.Result |= BattleActionResult.ForceEffect;
                        }

                        // MP is spent whether the force attack lands or is resisted.
                        self.ReduceMP(baseManaCost, false, false);
                        resultData.ForceDamage = CalcDamage(1,
                            self.CurrentAction.AtkMartialData, self.Chr,
                            null) * totalDamageFactor;
                        // 引气打气机制
                        SingletonMonoBehaviour<MartialSkillModel>.Instance.ApplyForceReturn(self, target, resultData.Result.CheckFlag(BattleActionResult.PoZhao));
                    }
                }
                else
                {
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.ApplyForceReturn(self, target,
                        resultData.Result.CheckFlag(BattleActionResult.PoZhao));
                }
            }
        }
        else
        {
            // The first perform of a move with child moves marks the action as multi-move at index
            // 0, so this is skipped while a multi-move sequence is already running.
            if (!self.CurrentAction.MultiMove && ChildMoveList != null && ChildMoveList.Count > 0)
            {
                self.CurrentAction.MultiMove = true;
                self.CurrentAction.MultiMoveIndex = 0;
                self.CurrentAction.ParentMoveID = ID;
            }

            // Heal moves skip every hit roll and only set HealHP.
            if (!CheckEffectType(MoveEffectType.Heal))
            {
                if (!resultData.Result.CheckFlag(BattleActionResult.Dodge))
                {
                    // Each roll runs only when PerformInfo enables that check; otherwise the
                    // attack counts as a Hit or PoZhao or ForceEffect without rolling.
                    if (PerformInfo.HitCheck(HitCheckType.Dodge) && !resultData.HitWithoutFail && !target.Chr.IsStateEffective(ModifierState.CannotDodge))
                    {
                        if (!CanHit(self, target, CharacterPropertyType.HitChance, CharacterPropertyType.DodgeChance, resultData))
                        {
                            resultData.Result = BattleActionResult.Dodge;
                        }
                        else
                        {
                            resultData.Result = BattleActionResult.Hit;
                        }
                    }
                    else
                    {
                        resultData.Result = BattleActionResult.Hit;
                    }

                    if (!resultData.Result.CheckFlag(BattleActionResult.Dodge))
                    {
                        // Physical damage needs a waigong formula or a positive AtkFactor; force
                        // damage below needs a neigong formula or a positive ForceFactor. Unlike
                        // the fixed routine, force damage here costs no MP.
                        if (IsDamageMove() && (PerformInfo.WaigongFormular != null || self.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.AtkFactor) > 0))
                        {
                            if (!resultData.HitWithoutFail && PerformInfo.HitCheck(HitCheckType.Parry) && !target.Chr.IsStateEffective(ModifierState.CannotParry))
                            {
                                if (!CanHit(self, target, CharacterPropertyType.PoZhao, CharacterPropertyType.ParryChance, resultData))
                                {
                                    resultData.Result |= BattleActionResult.Parry;
                                }
                                else
                                {
                                    resultData.Result |= BattleActionResult.PoZhao;
                                }
                            }
                            else
                            {
                                resultData.Result |= BattleActionResult.PoZhao;
                            }

                            var totalDamageFactor = 1f + factor;

                            if (resultData.Result.CheckFlag(BattleActionResult.Parry))
                            {
                                totalDamageFactor *= 0.5f;
                            }

                            resultData.PhysicalDamage = CalcDamage(0,
                                self.CurrentAction.AtkMartialData, self.Chr,
                                context) * totalDamageFactor;
                        }

                        if (IsDamageMove() && (PerformInfo.NeigongFormular != null || self.CurrentAction.AtkMoveInfo.GetProperty(MartialMoveProperty.ForceFactor) > 0))
                        {
                            if (PerformInfo.HitCheck(HitCheckType.ForceResist) && !target.Chr.IsStateEffective(ModifierState.CannotForceResist))
                            {
                                if (!CanHit(self, target, CharacterPropertyType.ForcePenetration, CharacterPropertyType.ForceResistance, resultData))
                                {
                                    resultData.Result |= BattleActionResult.ForceResist;
                                }
                                else
                                {
                                    resultData.Result |= BattleActionResult.ForceEffect;
                                }
                            }
                            else
                            {
                                resultData.Result |= BattleActionResult.ForceEffect;
                            }

                            var totalDamageFactor = 1f + factor;

                            if (resultData.Result.CheckFlag(BattleActionResult.ForceResist))
                            {
                                totalDamageFactor *= 0.5f;
                            }

                            resultData.ForceDamage = CalcDamage(1,
                                self.CurrentAction.AtkMartialData, self.Chr,
                                context) * totalDamageFactor;
                        }
                    }
                }

                // IsBadEffect is set only after the damage values exist.
                if (resultData.MoveDamage > 0)
                {
                    resultData.IsBadEffect = true;
                }
            }
            else
            {
                resultData.HealHP = CalcHealValue(self.CurrentAction.AtkMartialData, self.Chr, context);
            }
        }

        // Crit needs damage above 0, permission from both the martial data and the move, and no
        // CannotCrit state. MustCrit always crits. Otherwise AvoidCrit on the target blocks the
        // roll.
        if (resultData.MoveDamage > 0 && self.CurrentAction.AtkMartialData.AllowCriticalHit() && self.CurrentAction.AtkMoveInfo.AllowCriticalHit() && !self.Chr.IsStateEffective(ModifierState.CannotCrit))
        {
            if (self.Chr.IsStateEffective(ModifierState.MustCrit))
            {
                resultData.ForceCrit = true;
                resultData.Result |= BattleActionResult.Critical;
            }
            else if (!target.Chr.IsStateEffective(ModifierState.AvoidCrit))
            {
                // Example: crit stat 20 + CriticalBonus 10 gives 0.3, back-stab level 1 brings it
                // to 0.36, BurstSeam doubles it to 0.72, and 25 anti-crit leaves 0.72 × 0.75 =
                // 0.54.
                var critRate = (self.Chr.GetCurrentValue(CharacterPropertyType.CritHitChance) +
                                GetProperty(MartialMoveProperty.CriticalBonus)) * 0.01f;
                critRate += resultData.ExtraCritRate;
                var backStabLevel = resultData.BackStabLevel;
                critRate += backStabLevel * 0.06f;
                if (target.Chr.IsStateEffective(ModifierState.BurstSeam))
                {
                    critRate *= 2;
                }

                critRate = Mathf.Clamp(critRate, 0f, 1f);
                var antiCritRate = target.Chr.GetCurrentValue(CharacterPropertyType.AntiCriHitChance) * 0.01f;
                critRate *= 1f - antiCritRate;
                if (UnityEngine.Random.value < critRate)
                {
                    resultData.Result |= BattleActionResult.Critical;
                }
            }
        }

        // OnMoveCast order: attack effects with the Critical flag, then move effects, modifiers
        // and both move-performed trigger events, then attack effects with no flag. TriggerMartial
        // is set only for the trigger events.
        self.TriggerAttackEffect(target, context, AttackEffectTriggerType.OnMoveCast, CombatEffectTriggerFlag.Critical);
        TakeEffect(self, target, resultData, AttackEffectTriggerType.OnMoveCast);
        if (this.PerformInfo != null)
        {
            ApplyModifiers(self, resultData, AttackEffectTriggerType.OnMoveCast, context);
            context.SetObjectArg(ContextArgType.TriggerMartial, self.CurrentAction.AtkMartialData);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.GenericEntitySpecificMovesPerformed,
                context);
            TriggerEvent("GenericEntitySpecificMovesPerformed",
                context);
            context.RemoveObjectArg(ContextArgType.TriggerMartial);
        }

        self.TriggerAttackEffect(target, context, AttackEffectTriggerType.OnMoveCast, CombatEffectTriggerFlag.None);
        if (IsDamageMove())
        {
            if (resultData.Result.CheckFlag(BattleActionResult.Critical))
            {
                int critDamage =
                    Mathf.CeilToInt(self.GetCritHitDamage(resultData) * 100);
                BattleManager.Instance.AppendBattleDesc(Singleton<LocalizationManager>.Instance.Format(
                    Singleton<LocalizationManager>.Instance.GetText(ConstText.CriticalText),
                    critDamage.ToString()));
            }

            // Damage moves have a 25% chance to add 10 SP, capped at SPMax, unless the attacker
            // has NotGainSP.
            if (!self.Chr.IsStateEffective(ModifierState.NotGainSP) && UnityEngine.Random.value < 0.25f)
            {
                self.SP += 10;
                if (self.SP >= SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax)
                {
                    self.SP = SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax;
                }
            }
        }

        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
    }

    /// <summary>
    /// Common or Special marks a damage move; Heal alone does not.
    /// </summary>
    public bool IsDamageMove()
    {
        return CheckEffectType(MoveEffectType.Common) || CheckEffectType(MoveEffectType.Special);
    }

    /// <summary>
    /// Runs every perform effect whose TriggerType matches, in list order; it does nothing without
    /// PerformInfo or effects.
    /// </summary>
    public void TakeEffect(BattleEntity self, BattleEntity target, BattleActionResultData resultData,
        AttackEffectTriggerType triggerType)
    {
        if (this.PerformInfo != null && this.PerformInfo.PerformEffects != null)
        {
            foreach (var perfEffect in this.PerformInfo.PerformEffects)
            {
                if (perfEffect.TriggerType == triggerType)
                {
                    perfEffect.TakeEffect(self, target, resultData);
                }
            }
        }
    }

    /// <summary>
    /// Applies every matching perform modifier in list order, clearing the context cache after each
    /// so the next one does not read cached values.
    /// </summary>
    public void ApplyModifiers(BattleEntity self, BattleActionResultData resultData,
        AttackEffectTriggerType triggerType, Context context)
    {
        if (PerformInfo?.PerformModifiers != null)
        {
            foreach (var performModifier in PerformInfo.PerformModifiers)
            {
                if (performModifier.TriggerType == triggerType)
                {
                    performModifier.Apply(self, resultData, triggerType, context);
                    context.ClearCache();
                }
            }
        }
    }

    /// <summary>
    /// Flushes modifiers queued during the action: the attacker's PostModifierList goes onto the
    /// attacker, and the result data's target list goes onto the target with the attacker as
    /// source. Each entry is recycled and both lists are cleared, so calling this twice adds
    /// nothing more.
    /// </summary>
    public void AddModifier(BattleEntity self, BattleEntity target, BattleActionResultData resultData)
    {
        for (var index = 0; index < self.PostModifierList.Count; index++)
        {
            var perfModifier = self.PostModifierList[index];
            self.Chr.AddModifier(self.Chr.ID, perfModifier.InfoID, self.CurrentTurn, perfModifier.Duration,
                perfModifier.Stack);
            BattleManager.Instance.RecyclePerformModifier(perfModifier);
        }

        self.PostModifierList.Clear();
        for (var index = 0; index < resultData.PostTargetModifierList.Count; index++)
        {
            var perfModifier = resultData.PostTargetModifierList[index];
            target.Chr.AddModifier(self.Chr.ID, perfModifier.InfoID, target.CurrentTurn, perfModifier.Duration,
                perfModifier.Stack, resultData);
            BattleManager.Instance.RecyclePerformModifier(perfModifier);
        }

        resultData.PostTargetModifierList.Clear();
    }

    /// <summary>
    /// Checks availability in order: not deactivated, the PerformInfo trigger condition passes (if
    /// the trigger exists), cooldown at or below 0, SP at least SPCost, and current MP at least the
    /// final MP cost. Any failure returns false.
    /// </summary>
    public bool CanPerformMove(BattleEntity battleEntity, string martialID)
    {
        if (battleEntity.IsMoveDeactive(martialID, ID))
        {
            return false;
        }

        if (this.PerformInfo != null && this.PerformInfo.TriggerID != null)
        {
            var trigger =
                SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(this.PerformInfo.TriggerID);
            if (trigger != null)
            {
                // The borrowed context is recycled before canPerform is checked, so the early
                // return does not leak it.
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetObjectArg(ContextArgType.TriggerBattleEntity, battleEntity);
                bool canPerform = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(trigger,
                    false,
                    context);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                if (!canPerform)
                {
                    return false;
                }
            }
        }

        var cd = battleEntity.GetMartialMoveCDTime(martialID, ID);
        if (cd <= 0 && battleEntity.SP >= GetProperty(MartialMoveProperty.SPCost))
        {
            var currentMP = battleEntity.Chr.GetCurrentValue(CharacterPropertyType.MP);
            var manaCost = battleEntity.GetFinalMPCost(martialID, this);
            if (currentMP >= manaCost)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Renames every reference to formula oldID, in the three formula fields, each effect value,
    /// and each modifier's duration and stack, without stopping at the first match. Returns true if
    /// anything changed.
    /// </summary>
    public bool UpdateFormualrID(string oldID, string newID)
    {
        var result = false;
        if (this.PerformInfo != null)
        {
            if (this.PerformInfo.WaigongFormular == oldID)
            {
                result = true;
                this.PerformInfo.WaigongFormular = newID;
            }

            if (this.PerformInfo.NeigongFormular == oldID)
            {
                result = true;
                this.PerformInfo.NeigongFormular = newID;
            }

            if (this.PerformInfo.HealFormular == oldID)
            {
                result = true;
                this.PerformInfo.HealFormular = newID;
            }

            if (this.PerformInfo.PerformEffects != null)
            {
                foreach (var performEffect in this.PerformInfo.PerformEffects)
                {
                    if (performEffect.Value != null)
                    {
                        if (performEffect.Value.UpdateFormualrID(oldID, newID))
                        {
                            result = true;
                        }
                    }
                }
            }

            if (this.PerformInfo.PerformModifiers != null)
            {
                foreach (var perfModifier in this.PerformInfo.PerformModifiers)
                {
                    if (perfModifier.Duration != null)
                    {
                        if (perfModifier.Duration.UpdateFormualrID(oldID, newID))
                        {
                            result = true;
                        }
                    }

                    if (perfModifier.Stack != null)
                    {
                        if (perfModifier.Stack.UpdateFormualrID(oldID, newID))
                        {
                            result = true;
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Renames every perform modifier whose ID equals oldID; returns true if at least one changed.
    /// </summary>
    public bool UpdateModifierID(string oldID, string newID)
    {
        var result = false;
        if (this.PerformInfo != null)
        {
            if (this.PerformInfo.PerformModifiers != null)
            {
                foreach (var performModifier in this.PerformInfo.PerformModifiers)
                {
                    if (performModifier.ModifierID == oldID)
                    {
                        result = true;
                        performModifier.ModifierID = newID;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Runs the trigger stored under key and then clears the context cache; a null map or missing
    /// key does nothing.
    /// </summary>
    public void TriggerEvent(string key, Context context)
    {
        if (TriggerMap == null)
            return;
        if (TriggerMap.TryGetValue(key, out var trigger))
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context);
            context.ClearCache();
        }
    }
    
    /// <summary>
    /// Counts the cells covered by the cast area; the radius is raised to at least 1.
    /// </summary>
    public int GetCastArea()
    {
        var areaType = GetProperty(MartialMoveProperty.CastAreaType);
        var areaRadius = Mathf.Max(GetProperty(MartialMoveProperty.CastAreaRadius), 1);
        switch ((BattleCastAreaType)areaType)
        {
            case BattleCastAreaType.Point:
                return 1;
            case BattleCastAreaType.Line:
                return areaRadius;
            case BattleCastAreaType.Circle:
                // (6 + 6r)·r/2 + 1 = 3r(r+1) + 1, the centre plus rings of 6, 12, … cells; radius
                // 2 gives 18·2/2 + 1 = 19.
                int a = 6, d = 6 * areaRadius;
                return ((a + d) * areaRadius / 2) + 1;
            case BattleCastAreaType.Ring:
                return 6 * areaRadius;
            case BattleCastAreaType.Sector:
                // Radius 1 is a fixed 3 cells. For larger radii, rows of 2, 3, … cells are summed,
                // so radius 3 gives (2 + 4)·3/2 = 9.
                if (areaRadius == 1)
                {
                    return 3;
                }
                else
                {
                    var first = 2;
                    var last = first + (areaRadius - 1);
                    return (first + last) * areaRadius / 2;
                }
            default:
                return 1;
        }
    }
}
