/*
 * Shows a modifier template by itself, with no character behind it. Show takes a ModifierInfo and
 * toggles the Root container; for a valid template, ShowDetail fills the name, the description and
 * three reusable item lists from the template's text, flags, states, properties, per-turn effects,
 * avoided modifiers and attack and defence effects. The only state kept between calls is the held
 * template, which Hide drops. Init must run before any Show, because ShowDetail clears and appends
 * to the lists Init prepares, and each list's object is enabled only when that pass added an item
 * to it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Template-only preview: there is no owner or stacks, so stack shows 1 and per-turn values show 0.
/// </summary>
public class PanelModifierPreview : PanelBase
{
    public Color PositiveEffectColor;
    public Color NegativeEffectColor;

    /// <summary>
    /// Set by Show and read throughout ShowDetail; it is null after Hide, or after a Show whose
    /// argument was not a ModifierInfo.
    /// </summary>
    private ModifierInfo mModifierInfo;

    /// <summary>
    /// Receives contained-state lines, avoided-state lines, property lines and per-turn effect
    /// lines, in that order, all in one list.
    /// </summary>
    public ItemList mEffectList;
    public ItemList AvoidModifierList;
    /// <summary>
    /// Holds attack effect lines first, then defence effect lines.
    /// </summary>
    public ItemList SpecialEffectList;

    public TextMeshProUGUI DescText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI StackText;
    public TextMeshProUGUI EffectCountText;
    public TextMeshProUGUI PurgeText;
    public TextMeshProUGUI AvoidText;

    public GameObject PoisonGO;
    public GameObject EquipGO;

    /// <summary>
    /// Prepares the three item lists once; ShowDetail clears and fills them on every Show, so this
    /// must have run first.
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


    /// <summary>
    /// Only the template reference is dropped; the lists keep their items until the next ShowDetail
    /// clears them.
    /// </summary>
    public override void Hide()
    {
        mModifierInfo = null;
    }

    /// <summary>
    /// A null or non-ModifierInfo arg hides the root and stops.
    /// </summary>
    public override void Show(params object[] args)
    {
        // The as cast yields null for a wrong type, so such an argument takes the hidden branch
        // instead of throwing; an empty args array still throws at args[0].
        mModifierInfo = args[0] as ModifierInfo;
        if(mModifierInfo == null)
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

    /// <summary>
    /// Runs only with a non-null template and rebuilds everything on each call; the lists are
    /// emptied first because every step below only appends items.
    /// </summary>
    private void ShowDetail()
    {
        mEffectList.Clear();
        AvoidModifierList.Clear();
        SpecialEffectList.Clear();

        NameText.text = mModifierInfo.GetText("Name");

        // Taken from a pool and returned only after DescText.SetText has read it.
        var _stringBuilder = Custom.Util.GetStringBuilder();

        var descText = mModifierInfo.GetText("Desc");
        if (descText.Length > 0)
        {
            // Formatted without a Modifier instance, so placeholders that need instance data have
            // nothing to fill from.
            _stringBuilder.Append(TextFormater.FormatText(TextFormater.InputTextType.Modifier, descText));
        }

        // Unlike the live panel, the battle description is always appended here.
        var battleDescText = mModifierInfo.GetText("BattleDesc");
        if (battleDescText.Length > 0)
        {
            _stringBuilder.Append("\n");
            _stringBuilder.Append(TextFormater.FormatText(TextFormater.InputTextType.Modifier, battleDescText));
        }

        DescText.SetText(_stringBuilder);

        Custom.Util.RecycleStringBuiler(_stringBuilder);

        // Buff templates get a cyan name, and all others get a red one.
        if (mModifierInfo.HasFlag(ModifierFlags.IsBuff))
            NameText.color = Color.cyan;
        else
            NameText.color = Color.red;

        StackText.SetText(LocalizationManager.Instance.GetText("1456"), 1);

        // ContainState is a flag set; each entry in the state map whose type it contains adds one
        // line, in the map's iteration order.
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

        // Avoided states go to the same list as contained states, with their state description
        // wrapped by text ID 1059.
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

        // GetDetail without a value describes each property from the template alone.
        if (mModifierInfo.Properties != null && mModifierInfo.Properties.Count > 0)
        {
            // Each property adds one line, in template order.
            foreach (var addProt in mModifierInfo.Properties)
            {
                var ticontainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                ticontainer.TextMeshProUGUI.SetText(addProt.GetDetail());
            }
        }

        if (mModifierInfo.EffectOverTimes != null)
        {
            // Every template effect adds exactly one line, with no pairing against instance values
            // and no stack, percentage, defence or resist scaling.
            foreach (var effectOverTime in mModifierInfo.EffectOverTimes)
            {
                string descKey;
                // EffectFlag 0 picks the HP texts and any other value picks the MP texts. The
                // whole template's IsBuff flag, not each effect's IsNegative, chooses between the
                // positive and negative texts, and only negative HP lines append the damage type.
                if (effectOverTime.EffectFlag == 0)
                {
                    //is hp effect
                    if (mModifierInfo.HasFlag(ModifierFlags.IsBuff))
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
                    }
                }
                else
                {
                    //is mp effect
                    if (mModifierInfo.HasFlag(ModifierFlags.IsBuff))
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
                    }
                }

                // descKey acts as a format string whose single slot receives the value passed to
                // SetText.
                var mContainer = this.mContainer[mEffectList.InstantiateItem(-1)];
                // Values are always 0 since no character is known to scale them.
                mContainer.TextMeshProUGUI.SetText(descKey, 0);
            }
        }

        mEffectList.transform.gameObject.SetActive(mEffectList.Count > 0);

        // Repeated display names give a single line, because the pooled dictionary records each
        // name once; the using block returns the dictionary to its pool.
        if (mModifierInfo.AvoidModifierList != null)
        {
            using (DictionaryPool<string, bool>.Block(out var nameDict))
            {
                foreach (var modifierID in mModifierInfo.AvoidModifierList)
                {
                    // The template for each avoided ID is dereferenced directly, so an unknown ID
                    // throws here.
                    var modifierName = ModifierModel.Instance.GetModifierInfoByID(modifierID).GetText("Name");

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

        // Attack and defence effects share SpecialEffectList, and entries with no Name are
        // skipped. GetDesc runs without a SetModifierId call, since there is no modifier instance
        // to bind.
        if (mModifierInfo.AttackEffectList != null)
        {
            foreach (var attackEffect in mModifierInfo.AttackEffectList)
            {
                if (string.IsNullOrEmpty(attackEffect.Name))
                    continue;

                var mContainer = this.mContainer[SpecialEffectList.InstantiateItem(-1)];
                mContainer.TextMeshProUGUI.SetText(LocalizationManager.Instance.FormatTextID("1411", attackEffect.Name, attackEffect.GetDesc()));
            }
        }

        if (mModifierInfo.DefenceEffectList != null)
        {
            foreach (var defenceEffect in mModifierInfo.DefenceEffectList)
            {
                if (string.IsNullOrEmpty(defenceEffect.Name))
                    continue;

                var mContainer = this.mContainer[SpecialEffectList.InstantiateItem(-1)];
                mContainer.TextMeshProUGUI.SetText(LocalizationManager.Instance.FormatTextID("1412", defenceEffect.Name, defenceEffect.GetDesc()));
            }
        }

        SpecialEffectList.transform.gameObject.SetActive(SpecialEffectList.Count > 0);

        // The count comes from the template's EffectCount; a count of 1 or less shows the text
        // without a number.
        if (mModifierInfo.HasFlag(ModifierFlags.UseInBattle))
        {
            EffectCountText.gameObject.SetActive(true);
            // These two removal texts are literals, not localisation IDs as in the live panel.
            if (mModifierInfo.EffectCount > 1)
                EffectCountText.SetText("战斗{0}次后移除", mModifierInfo.EffectCount);
            else
                EffectCountText.SetText("战斗结束后移除");
        }
        else
            EffectCountText.gameObject.SetActive(false);

        // Purgeable pairs text 1557 with the Yes word and otherwise uses 1558 with No; the
        // CannotAvoid check below works the other way, pairing 1749 with No and 1750 with Yes.
        if (mModifierInfo.HasFlag(ModifierFlags.Purgeable))
            PurgeText.text = LocalizationManager.Instance.FormatTextID("1557", LocalizationManager.Instance.GetText(ConstText.Yes));
        else
            PurgeText.text = LocalizationManager.Instance.FormatTextID("1558", LocalizationManager.Instance.GetText(ConstText.No));

        if (mModifierInfo.HasFlag(ModifierFlags.CannotAvoid))
            AvoidText.text = LocalizationManager.Instance.FormatTextID("1749", LocalizationManager.Instance.GetText(ConstText.No));
        else
            AvoidText.text = LocalizationManager.Instance.FormatTextID("1750", LocalizationManager.Instance.GetText(ConstText.Yes));

        // Here the poison and equip icons are the only objects whose visibility follows template
        // flags.
        PoisonGO.SetActive(mModifierInfo.HasFlag(ModifierFlags.Poison));
        EquipGO.SetActive(mModifierInfo.HasFlag(ModifierFlags.MartialActive));
    }
}
