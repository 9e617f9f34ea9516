/*
 * Shows a detail popup for one character property: its name, description, current value, allowed
 * range, and a breakdown of where the value's modifiers come from. Show expects args[0] to be a
 * Character or null and args[1] to be the property type. An optional third argument is a fixed
 * value to display instead of reading it from the character, as UIPropertyItem passes when it has
 * no character. The breakdown list is cleared and rebuilt on every Show, and its root is hidden
 * when no rows were added.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelPropertyDetail : PanelBase
{
    private Character mChr;
    private CharacterPropertyType ChrProperty;

    public TextMeshProUGUI PropertyNameText;
    public TextMeshProUGUI PropertyValueText;
    public TextMeshProUGUI MinText;
    public TextMeshProUGUI MaxText;
    public TextMeshProUGUI ExtraNameText;
    public TextMeshProUGUI ExtraValueText;
    public TextMeshProUGUI DescText;
    public ItemList ExtraList;

    public override void Init(params object[] args)
    {
        ExtraList.Init();
    }

    public override void Show(params object[] args)
    {
        mChr = args[0] as Character;
        ChrProperty = (CharacterPropertyType)args[1];
        // With three arguments the value is shown as given, so a null character works on this
        // path; with two arguments mChr must be non-null or the call below fails.
        if (args.Length == 3)
        {
            PropertyValueText.text = args[2].ToString();
        }
        else
        {
            mChr.GetStatText(ChrProperty, PropertyValueText);
        }
        var property = CharacterModel.Instance.GetPropertyInfo(ChrProperty);
        PropertyNameText.text = property.GetName();
        DescText.text = property.GetDesc();
        // Stored min and max are divided by ValueFactor to get display units; for example, a
        // minValue of 500 with a ValueFactor of 100 displays as 5, or 5% for percentage
        // properties.
        if(property.HasFlag(ChrPropertyFlags.Percentage))
        {
            MinText.SetText("{0}%", (float)(property.minValue / property.ValueFactor));
            MaxText.SetText("{0}%", (float)(property.maxValue / property.ValueFactor));
        }
        else
        {
            MinText.SetText("{0}", (float)(property.minValue / property.ValueFactor));
            MaxText.SetText("{0}", (float)(property.maxValue / property.ValueFactor));
        }
        ExtraList.Clear();
        // Only the two defence properties get an extra row, which converts the current value into
        // a damage-reduction ratio shown as a percent (ratio times 100).
        if(mChr != null && (ChrProperty == CharacterPropertyType.Def || ChrProperty == CharacterPropertyType.ForceDef))
        {
            var value = mChr.GetCurrentValue(ChrProperty);
            var ratio = MartialSkillModel.Instance.CalcDefDamageReduction(value);
            TransformContainer container = mContainer[ExtraList.InstantiateItem()];
            container["Name"].TextMeshProUGUI.text = "伤害降低：";
            container["Value"].TextMeshProUGUI.SetText("{0:2}%", ratio * 100);
        }
        if (mChr != null)
        {
            BaseCharacterStat stat = mChr.GetStat(ChrProperty) as BaseCharacterStat;
            // A pooled dictionary sums contributions per source index; the using block hands it
            // back to the pool when it ends.
            using (DictionaryPool<int, float>.Block(out var value))
            {
                var factorChangeMap = stat.GetFactorChangeMap();
                if (factorChangeMap != null && factorChangeMap.Count > 0)
                {
                    var rawValue = stat.RawValue;
                    foreach (var pair in factorChangeMap)
                    {
                        value.TryGetValue(pair.Key, out float v);
                        value[pair.Key] = v + rawValue * pair.Value * 0.01f;
                    }
                }
                // Constant changes add flat amounts into the same per-source totals, so a source
                // with both kinds of change ends up as one combined row.
                var constChangeMap = stat.GetConstantChangeMap();
                if (constChangeMap != null)
                {
                    foreach (var pair in constChangeMap)
                    {
                        value.TryGetValue(pair.Key, out float v);
                        value[pair.Key] = v + pair.Value;
                    }
                }
                // Only source keys 0 to 10 are listed, in that order. Keys outside this range are
                // summed but never shown, and totals that are approximately zero get no row.
                for (int i = 0; i < 11; ++i)
                {
                    if (value.TryGetValue(i, out float propValue) && !Mathf.Approximately(propValue, 0))
                    {
                        TransformContainer container = mContainer[ExtraList.InstantiateItem()];
                        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(CharacterModel.Instance.mGameData.StatSourceTextIDs[i]);
                        propValue /= property.ValueFactor;
                        // Rounds away from zero after scaling, so 2.3 becomes 3 and -2.3 becomes
                        // -3, and any non-zero contribution shows as at least 1 in magnitude.
                        if (propValue >= 0)
                        {
                            propValue = Mathf.CeilToInt(propValue);
                        }
                        else
                        {
                            propValue = Mathf.FloorToInt(propValue);
                        }
                        string format;
                        // For ordinary properties, negative contributions are red. For properties
                        // flagged Negative, the colours flip: positive contributions are red with
                        // a plus sign. The Percentage flag only appends a % sign.
                        if(!property.HasFlag(ChrPropertyFlags.Percentage))
                        {
                            if(!property.HasFlag(ChrPropertyFlags.Negative))
                            {
                                format = propValue >= 0 ? "+{0}" : "<color=#FF0000>{0}</color>";
                            }
                            else
                            {
                                format = propValue < 0 ? "{0}" : "<color=#FF0000>+{0}</color>";
                            }
                        }
                        else
                        {
                            if(!property.HasFlag(ChrPropertyFlags.Negative))
                            {
                                format = propValue >= 0 ? "+{0}%" : "<color=#FF0000>{0}%</color>";
                            }
                            else
                            {
                                format = propValue < 0 ? "{0}%" : "<color=#FF0000>+{0}%</color>";
                            }
                        }
                        container["Value"].TextMeshProUGUI.SetText(format, propValue);
                    }
                }
                // 受伤
                if (stat is ComplexCharacterStat complexCharacterStat)
                {
                    int injuryFactor = complexCharacterStat.GetInjuryFactor();
                    // Only a negative injury factor adds a row. It is shown directly as a red
                    // percent, without the ValueFactor scaling used for the rows above.
                    if (injuryFactor < 0)
                    {
                        TransformContainer container = mContainer[ExtraList.InstantiateItem()];
                        container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(CharacterModel.Instance.mGameData.StatSourceTextIDs[6]);
                        container["Value"].TextMeshProUGUI.SetText("<color=#FF0000>{0}%</color>", injuryFactor);
                    }
                }
            }
        }
        // The breakdown section is hidden entirely when no rows were instantiated, which also
        // covers the no-character case.
        mContainer["ExtraRoot"].Active = ExtraList.Count > 0;
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Only the character reference is dropped; the texts and rows stay as they are until the
        // next Show overwrites them.
        mChr = null;
    }

    public override void UnInit()
    {
    }
}
