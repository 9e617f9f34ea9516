/*
 * Fills a modifier detail panel. Show takes a Modifier from its first argument and looks up its
 * ModifierInfo; when no info exists it hides the Root element, and otherwise it calls ShowDetail
 * to rebuild every text and list. ShowDetail clears the three item lists, then writes the name,
 * description, stacks, states, cached properties and per-turn values (adjusted for the owner's
 * stats and defences), plus avoided modifiers, attack and defence effects and several labels
 * driven by flags. Update refreshes the duration text once per second while the panel is open,
 * reading the same stored modifier. Hide drops both stored references, and UpdateTime reads
 * mModifier, so Show must have stored one first.
 */
using System.Collections.Generic;
using Custom;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelModifierInfo : PanelBase
{
    public Color PositiveEffectColor;
    public Color NegativeEffectColor;

    /// <summary>
    /// Set by Show and cleared by Hide; every read in ShowDetail and UpdateTime goes through it.
    /// </summary>
    private Modifier mModifier;
    private ModifierInfo mModifierInfo;

    /// <summary>
    /// Holds state lines, avoided-state lines, cached property details and per-turn effect lines
    /// together in one list, which is hidden when it ends up empty.
    /// </summary>
    public ItemList mEffectList;
    public ItemList AvoidModifierList;
    public ItemList SpecialEffectList;

    public TextMeshProUGUI DescText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI StackText;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI AdderText;
    public TextMeshProUGUI EffectCountText;
    public TextMeshProUGUI PurgeText;
    public TextMeshProUGUI AvoidText;
    public TextMeshProUGUI ShieldText;
    public TextMeshProUGUI ModNameText;

    public GameObject PoisonGO;
    public GameObject EquipGO;
    
    /// <summary>
    /// The three lists are initialised here, before ShowDetail clears and fills them.
    /// </summary>
    public override void Init(params object[] args)
    {
        mEffectList.Init();
        SpecialEffectList.Init();
        AvoidModifierList.Init();
    }

    public override void UnInit()
    {
    }

    public override void Refresh(params object[] args)
    {
    }


    public override void Hide()
    {
        mModifier = null;
        mModifierInfo = null;
    }

    public override void Show(params object[] args)
    {
        mModifier = args[0] as Modifier;
        mModifierInfo = ModifierModel.Instance.GetModifierInfoByID(mModifier.InfoID);
        // When no info matches InfoID, the whole Root is hidden and ShowDetail is skipped, so the
        // lists keep whatever items they already had.
        if (mModifierInfo == null)
        {
            mContainer["Root"].Active = false;
            return;
        }
        else
        {
            mContainer["Root"].Active = true;
            ShowDetail();
        }
    }

    private void ShowDetail()
    {
        // Clearing first means each Show rebuilds from scratch instead of stacking items left by a
        // previous modifier.
        mEffectList.Clear();
        AvoidModifierList.Clear();
        SpecialEffectList.Clear();

        var character = CharacterModel.Instance.GetChrByID(mModifier.OwnerID);
        var caster = CharacterModel.Instance.GetChrByID(mModifier.CasterID);

        NameText.text = mModifierInfo.GetText("Name");

        var _stringBuilder = Util.GetStringBuilder();

        // A non-empty CustomDesc on the modifier replaces the info's Desc text; either one is
        // passed through the modifier formatter.
        var desc = !string.IsNullOrEmpty(mModifier.CustomDesc) ? mModifier.CustomDesc : mModifierInfo.GetText("Desc");
        if(desc.Length > 0)
        {
            _stringBuilder.Append(TextFormater.FormatText(TextFormater.InputTextType.Modifier, desc, mModifier));
        }
        // The BattleDesc paragraph is added on a new line only when the owner is a battle entity
        // and the text is non-empty.
        if (BattleManager.Instance.IsBattleEntity(character.ID)) 
        {
            var battleDesc = mModifierInfo.GetText("BattleDesc");
            if (battleDesc.Length > 0)
            {
                _stringBuilder.Append("\n");
                _stringBuilder.Append(TextFormater.FormatText(TextFormater.InputTextType.Modifier, battleDesc, mModifier));
            }
        }

        DescText.SetText(_stringBuilder);

        // The builder goes back to the pool after SetText has used it and is not touched again
        // here.
        Util.RecycleStringBuiler(_stringBuilder);

        if (mModifierInfo.HasFlag(ModifierFlags.IsBuff))
            NameText.color = Color.cyan;
        else
            NameText.color = Color.red;

        // The stack count is the numeric argument of the localized format string.
        StackText.SetText(LocalizationManager.Instance.GetText("1456"), mModifier.Stack);

        UpdateTime();

        // Each state in ModifierStateInfoMap is tested against the info, so the lines appear in
        // that map's iteration order.
        if (mModifierInfo.ContainState != (ModifierState)0)
        {
            foreach (var kct in ModifierModel.Instance.mGameData.ModifierStateInfoMap)
            {
                if (mModifierInfo.ContainStates(kct.Value.Type))
                {
                    var mContainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                    mContainer.TextMeshProUGUI.SetText(ModifierModel.Instance.GetModifierStateDesc(kct.Value.Type));
                }
            }
        }

        // Avoided states go into the same mEffectList as contained states, wrapped in their own
        // format text.
        if (mModifierInfo.AvoidState != (ModifierState)0)
        {
            foreach (var kct in ModifierModel.Instance.mGameData.ModifierStateInfoMap)
            {
                if (mModifierInfo.IsStateAvoided(kct.Value.Type))
                {
                    var mContainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                    mContainer.TextMeshProUGUI.SetText(LocalizationManager.Instance.FormatTextID("1059", ModifierModel.Instance.GetModifierStateDesc(kct.Value.Type)));
                }
            }
        }

        if (mModifier.CacheValues != null && mModifier.CacheValues.Count > 0)
        {
            //cache property detail
            var propertyIndex = 0;
            // Values are paired with Properties by position, so the n-th cached value uses the
            // n-th property's GetDetail.
            foreach (var propertyValue in mModifier.CacheValues)
            {
                var ticontainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                ticontainer.TextMeshProUGUI.SetText(mModifierInfo.Properties[propertyIndex++].GetDetail(propertyValue));
            }
        }

        if (mModifierInfo.EffectOverTimes != null && mModifier.ValuesOverTime != null)
        {
            // Iterates up to the shorter of EffectOverTimes and ValuesOverTime; extra entries in
            // the longer list are ignored.
            for (int tIndex = 0; tIndex < mModifierInfo.EffectOverTimes.Count; tIndex++)
            {
                if (mModifier.ValuesOverTime.Count <= tIndex)
                    break;
                var effectOverTime = mModifierInfo.EffectOverTimes[tIndex];
                // Example: a stackable value of 4 with Stack 3 becomes 12 before any percentage
                // step.
                var tValue = mModifier.ValuesOverTime[tIndex];

                //if this effect is stackable, multiply effect value to stack count
                if (effectOverTime.IsStack)
                    tValue *= mModifier.Stack;

                // Percentages scale from the owner's max HP when EffectFlag is 0 and from max MP
                // otherwise, so 5 with max HP 800 gives 5 × 0.01 × 800 = 40.
                if (effectOverTime.IsPercentage)
                {
                    //value is percentage, made it into a real value with character status
                    if (effectOverTime.EffectFlag == 0)
                        tValue = tValue * 0.01f * character.GetMaxValue(CharacterPropertyType.HP);
                    else
                        tValue = tValue * 0.01f * character.GetMaxValue(CharacterPropertyType.MP);
                }

                string descKey;
                // EffectFlag 0 picks the HP texts and any other value picks the MP texts. Each
                // branch then splits by IsNegative and EffectOnTurnEnd, and negative HP texts also
                // append the damage type name.
                if (effectOverTime.EffectFlag == 0)
                {
                    //is hp effect
                    if (!effectOverTime.IsNegative)
                    {
                        //positive effect
                        if (!effectOverTime.EffectOnTurnEnd)
                            descKey = LocalizationManager.Instance.GetText(788);
                        else
                            descKey = LocalizationManager.Instance.GetText(1992);
                    }
                    else
                    {
                        //negative effect
                        if (!effectOverTime.EffectOnTurnEnd)
                            descKey = LocalizationManager.Instance.GetText(786) + effectOverTime.DamageType.ToChinese();
                        else
                            descKey = LocalizationManager.Instance.GetText(1990) + effectOverTime.DamageType.ToChinese();

                        //reduce damage
                        switch (effectOverTime.DamageType)
                        {
                            // The WaiGong and NeiGong cases multiply the value by one minus
                            // CalcDefDamageReduction of the owner's current Def or ForceDef
                            // respectively.
                            case BattleDamageType.WaiGong:
                                int defValue = character.GetCurrentValue(CharacterPropertyType.Def);
                                tValue *= (1f - MartialSkillModel.Instance.CalcDefDamageReduction(defValue));
                                break;
                            case BattleDamageType.NeiGong:
                                int forceDefValue = character.GetCurrentValue(CharacterPropertyType.ForceDef);
                                tValue *= (1f - MartialSkillModel.Instance.CalcDefDamageReduction(forceDefValue));
                                break;
                            default:
                                // Other damage types are reduced only for poison, by 0.1% per
                                // point of PoisonResist; for example, 40 with resist 250 becomes
                                // 40 × (1 − 0.25) = 30.
                                if (mModifierInfo.HasFlag(ModifierFlags.Poison) || effectOverTime.DamageType == BattleDamageType.Poison)
                                {
                                    var resist = character.GetCurrentValue(CharacterPropertyType.PoisonResist);
                                    tValue = tValue * (1f - (resist * 0.001f));
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //is mp effect
                    if (!effectOverTime.IsNegative)
                    {
                        //positive effect
                        if (!effectOverTime.EffectOnTurnEnd)
                            descKey = LocalizationManager.Instance.GetText(789);
                        else
                            descKey = LocalizationManager.Instance.GetText(1993);
                    }
                    else
                    {
                        //negative effect
                        if (!effectOverTime.EffectOnTurnEnd)
                            descKey = LocalizationManager.Instance.GetText(787);
                        else
                            descKey = LocalizationManager.Instance.GetText(1991);

                        // Negative MP values use the same poison reduction, but only when the info
                        // carries the Poison flag; the damage type is not checked here.
                        if (mModifierInfo.HasFlag(ModifierFlags.Poison))
                        {
                            var resist = character.GetCurrentValue(CharacterPropertyType.PoisonResist);
                            tValue = tValue * (1f - (resist * 0.001f));
                        }

                    }
                }
                // The final value is rounded up, so 29.2 displays as 30.
                var mContainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                mContainer.TextMeshProUGUI.SetText(descKey, Mathf.CeilToInt(tValue));
            }
        }

        // Each list's object is shown only when that list produced at least one item.
        mEffectList.transform.gameObject.SetActive(mEffectList.Count > 0);

        if (mModifierInfo.AvoidModifierList != null)
        {
            // The pooled dictionary drops repeated names, so two avoided modifiers that share a
            // name give one line. IDs with no info or an empty name are skipped.
            using (DictionaryPool<string, bool>.Block(out var nameDict))
            {
                foreach (var modifierID in mModifierInfo.AvoidModifierList)
                {
                    var modifierInfo = ModifierModel.Instance.GetModifierInfoByID(modifierID);
                    if (modifierInfo == null)
                        continue;

                    var modifierName = modifierInfo.GetText("Name");
                    if (string.IsNullOrEmpty(modifierName))
                        continue;

                    if (!nameDict.ContainsKey(modifierName))
                    {
                        nameDict[modifierName] = true;
                        var mContainer = this.mContainer[AvoidModifierList.InstantiateItem(-1)];
                        mContainer.TextMeshProUGUI.text = "·" + modifierName;
                    }
                }
            }
        }

        AvoidModifierList.transform.gameObject.SetActive(AvoidModifierList.Count > 0);

        // The adder line appears only when the caster ID resolves to a character.
        if (caster != null)
        {
            AdderText.text = LocalizationManager.Instance.FormatTextID("1455", caster.GetName());
            AdderText.gameObject.SetActive(true);
        }
        else
            AdderText.gameObject.SetActive(false);

        if (mModifierInfo.AttackEffectList != null)
        {
            foreach (var attackEffect in mModifierInfo.AttackEffectList)
            {
                if (string.IsNullOrEmpty(attackEffect.Name))
                    continue;

                var mContainer = this.mContainer[SpecialEffectList.InstantiateItem(-1)];
                // The effect receives this modifier's ID before GetDesc is called on it.
                attackEffect.SetModifierId(mModifier.ID);
                mContainer.TextMeshProUGUI.SetText(LocalizationManager.Instance.FormatTextID("1411", attackEffect.Name, attackEffect.GetDesc()));
            }
        }
        
        if (mModifierInfo.DefenceEffectList != null)
        {
            foreach (var defenceEffect in mModifierInfo.DefenceEffectList)
            {
                // Defence effects without a name are not listed, matching the attack effects
                // above.
                if (string.IsNullOrEmpty(defenceEffect.Name))
                    continue;

                var mContainer = this.mContainer[SpecialEffectList.InstantiateItem(-1)];
                defenceEffect.SetModifierId(mModifier.ID);
                mContainer.TextMeshProUGUI.SetText(LocalizationManager.Instance.FormatTextID("1412", defenceEffect.Name, defenceEffect.GetDesc()));
            }
        }
        
        SpecialEffectList.transform.gameObject.SetActive(SpecialEffectList.Count > 0);

        // Modifiers flagged for battle use show one count text when EffectCount is above 1 and a
        // different text otherwise.
        if (mModifierInfo.HasFlag(ModifierFlags.UseInBattle))
        {
            EffectCountText.gameObject.SetActive(true);
            if (mModifier.EffectCount > 1)
                EffectCountText.SetText(LocalizationManager.Instance.GetText("1555"), mModifier.EffectCount);
            else
                EffectCountText.SetText(LocalizationManager.Instance.GetText("1556"));
        }
        else
            EffectCountText.gameObject.SetActive(false);

        // Each branch uses its own format ID together with the Yes or No text.
        if (mModifierInfo.HasFlag(ModifierFlags.Purgeable))
            PurgeText.text = LocalizationManager.Instance.FormatTextID("1557", LocalizationManager.Instance.GetText(ConstText.Yes));
        else
            PurgeText.text = LocalizationManager.Instance.FormatTextID("1558", LocalizationManager.Instance.GetText(ConstText.No));

        if (mModifierInfo.HasFlag(ModifierFlags.CannotAvoid))
            AvoidText.text = LocalizationManager.Instance.FormatTextID("1749", LocalizationManager.Instance.GetText(ConstText.No));
        else
            AvoidText.text = LocalizationManager.Instance.FormatTextID("1750", LocalizationManager.Instance.GetText(ConstText.Yes));

        // The shield line is hidden for zero or negative values.
        if (mModifier.ShieldValue > 0)
        {
            ShieldText.gameObject.SetActive(true);
            ShieldText.SetText(LocalizationManager.Instance.GetText("50059"), mModifier.ShieldValue);
        }
        else
        {
            ShieldText.gameObject.SetActive(false);
        }

        PoisonGO.SetActive(mModifierInfo.HasFlag(ModifierFlags.Poison));
        EquipGO.SetActive(mModifierInfo.HasFlag(ModifierFlags.MartialActive));

        // ModID 0 hides the ModName element. An unknown ModID still shows the element, with the
        // Unknown text as its name.
        if (mModifierInfo.ModID != 0)
        {
            var modinfo = ModManager.GetModInfo(mModifierInfo.ModID);
            var name = modinfo != null ? modinfo.GetName() : LocalizationManager.Instance.GetText(ConstText.Unknown);
            ModNameText.text = LocalizationManager.Instance.FormatTextID("1938", name);
            this.mContainer["ModName"].Active = true;
        }
        else
            this.mContainer["ModName"].Active = false;

    }

    /// <summary>
    /// Duration -1 hides the time text. Any other value shows a turn count in Turn mode, and
    /// otherwise a duration string built by TimeModel from minutes. SetActive is called only when
    /// the visibility actually changes.
    /// </summary>
    private void UpdateTime()
    {
        if(mModifier.Duration == -1)
        {
            if (TimeText.gameObject.activeSelf)
            {
                TimeText.gameObject.SetActive(false);
            }
            return;
        }
        if (!TimeText.gameObject.activeSelf)
        {
            TimeText.gameObject.SetActive(true);
        }

        if (mModifier.TimerMode == ModifierTimerMode.Turn)
        {
            TimeText.SetText(LocalizationManager.Instance.GetText("1457"), mModifier.Duration);
        }
        else
        {
            TimeText.text = LocalizationManager.Instance.FormatTextID("1458", TimeModel.Instance.GetDurationChineseDate(mModifier.Duration, TimeUnit.Minute, TimeUnit.Quater));
        }
    }


    /// <summary>
    /// Seconds accumulated since the last time refresh.
    /// </summary>
    private float mTime;

    /// <summary>
    /// While isOpen, the timer text refreshes once per accumulated second. The reset to 0 drops any
    /// leftover fraction, so 1.02 seconds loses its 0.02.
    /// </summary>
    private void Update()
    {
        if(isOpen)
        {
            mTime += Time.deltaTime;
            if (mTime >= 1f)
            {
                UpdateTime();
                mTime = 0f;
            }
        }
    }
}
