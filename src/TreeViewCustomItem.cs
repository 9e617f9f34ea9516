/*
 * A tree view entry that refers to a game data record by mod ID plus a string or integer ID, with
 * a display name. Display writes the entry's label into a TreeViewCustomComponent, looking up
 * modifier and martial skill records for colouring. UpdateWarning shows the component's warning
 * icon when the looked-up record fails its trigger or function validation. CompareTo orders
 * entries by delegating to the sort routine of the model matching this entry's type, falling back
 * to Util.numericComparer on string IDs. Only a real change of Name raises OnChange, while
 * Validate raises OnValidate whenever it is called.
 */
using System;
using Custom;
using Steamworks;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[Serializable]
public class TreeViewCustomItem : ITreeViewCustomItem, IObservable
{
    /// <summary>
    /// This field has no SerializeField, so Unity serialization leaves it at the enum's default
    /// value. Only the constructors set it.
    /// </summary>
    private TreeViewCustomItemType ItemType;

    [SerializeField]
    private ulong modID;

    [SerializeField]
    private string stringID;

    [SerializeField]
    private int intID;

    [SerializeField]
    private string name;

    public string StringID
    {
        get
        {
            return stringID;
        }
        set
        {
            // The ID setters change the value without raising OnChange, unlike Name.
            if (stringID != value)
            {
                stringID = value;
            }
        }
    }

    public ulong ModID
    {
        get
        {
            return modID;
        }
        set
        {
            if (modID != value)
            {
                modID = value;
            }
        }
    }

    public int IntID
    {
        get
        {
            return intID;
        }
        set
        {
            if (intID != value)
            {
                intID = value;
            }
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            if (name != value)
            {
                name = value;
                // OnChange fires only when the name actually differs, so assigning the same string
                // raises nothing.
                OnChange?.Invoke();
            }
        }
    }

    /// <summary>
    /// The string-ID constructor leaves intID at 0. The int-ID constructor leaves stringID null, so
    /// lookups by StringID for such an entry receive null.
    /// </summary>
    public TreeViewCustomItem(TreeViewCustomItemType type, ulong itemModID, string itemID, string itemName)
    {
        ItemType = type;
        modID = itemModID;
        stringID = itemID;
        name = itemName;
    }

    public TreeViewCustomItem(TreeViewCustomItemType type, ulong itemModID, int itemID, string itemName)
    {
        ItemType = type;
        modID = itemModID;
        intID = itemID;
        name = itemName;
    }

    public event UIWidgets.OnChange OnChange;
    public event OnValidate OnValidate;

    public void Display(TreeViewCustomComponent component)
    {
        component.Icon.gameObject.SetActive(value: false);
        component.name = Name;
        switch (ItemType)
        {
            case TreeViewCustomItemType.Modifier:
                {
                    ModifierInfo modifierInfo5 = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(StringID);
                    // When no modifier is found, the label keeps whatever text it had before.
                    if (modifierInfo5 != null)
                    {
                        // Buffs use one colour code and all other modifiers another. Either way
                        // the ID follows in parentheses: Name "Haste" with StringID "m1" gives the
                        // coloured name followed by " (m1)".
                        if (modifierInfo5.HasFlag(ModifierFlags.IsBuff))
                        {
                            component.TextAdapter.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", Util.SetTextColor("#00C8C8", Name), StringID);
                        }
                        else
                        {
                            component.TextAdapter.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", Util.SetTextColor("#ff0000", Name), StringID);
                        }
                    }
                    break;
                }
            // These types show only the name, with no ID.
            case TreeViewCustomItemType.Quest:
            case TreeViewCustomItemType.Formula:
            case TreeViewCustomItemType.Recipe:
            case TreeViewCustomItemType.RandomQuest:
            case TreeViewCustomItemType.CollectedRecipe:
                component.TextAdapter.text = Name;
                break;
            case TreeViewCustomItemType.Martial:
                {
                    MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(StringID);
                    if (martialSkillInfo != null)
                    {
                        component.TextAdapter.text = martialSkillInfo.GetColorName();
                    }
                    break;
                }
            default:
                // The string ID is shown when it is non-empty, otherwise the integer ID. For
                // example, Name "Wheat" with StringID null and IntID 12 gives "Wheat (12)".
                if (!string.IsNullOrEmpty(StringID))
                {
                    component.TextAdapter.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", Name, StringID);
                }
                else
                {
                    component.TextAdapter.text = Singleton<LocalizationManager>.Instance.Format("{0} ({1})", Name, IntID.ToString());
                }
                break;
        }
    }

    public bool IsModCatalog()
    {
        return false;
    }

    public bool IsDefaultCatalog()
    {
        return false;
    }

    public TreeViewCustomItemType GetItemType()
    {
        return ItemType;
    }

    public void UpdateWarning(TreeViewCustomComponent component)
    {
        // Components without a warning icon are left untouched.
        if (component.WarningIcon == null)
        {
            return;
        }
        // A missing record, or a type with no validation, hides the icon.
        switch (ItemType)
        {
            case TreeViewCustomItemType.Modifier:
                {
                    ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(StringID);
                    if (modifierInfo != null)
                    {
                        component.WarningIcon.gameObject.SetActive(!modifierInfo.ValidateTriggers());
                    }
                    else
                    {
                        component.WarningIcon.gameObject.SetActive(false);
                    }
                    break;
                }
            case TreeViewCustomItemType.TerrainEffect:
                {
                    // Terrain effects are looked up by mod ID and integer ID rather than by
                    // StringID.
                    if (SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(ModID, IntID, out var value))
                    {
                        component.WarningIcon.gameObject.SetActive(!value.ValidateTriggers());
                    }
                    else
                    {
                        component.WarningIcon.gameObject.SetActive(false);
                    }
                    break;
                }
            case TreeViewCustomItemType.Martial:
                {
                    MartialSkillInfo skillInfoByID = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(StringID);
                    if (skillInfoByID != null)
                    {
                        component.WarningIcon.gameObject.SetActive(!skillInfoByID.ValidateTriggers());
                    }
                    else
                    {
                        component.WarningIcon.gameObject.SetActive(false);
                    }
                    break;
                }
            case TreeViewCustomItemType.Formula:
                {
                    Formular formula = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(StringID);
                    if (formula != null)
                    {
                        component.WarningIcon.gameObject.SetActive(!formula.ValidateFunction());
                    }
                    else
                    {
                        component.WarningIcon.gameObject.SetActive(false);
                    }
                    break;
                }
            default:
                component.WarningIcon.gameObject.SetActive(false);
                break;
        }
    }

    public void Validate()
    {
        OnValidate?.Invoke();
    }

    public int CompareTo(ITreeViewCustomItem other)
    {
        // IsModCatalog is fixed at false in this class, so this branch splits only against another
        // implementation reporting true. In that case this item returns 1 and sorts after it.
        bool flag = IsModCatalog();
        bool flag2 = other.IsModCatalog();
        if (flag != flag2)
        {
            return flag ? (-1) : 1;
        }
        // Every branch casts other to TreeViewCustomItem, so both entries are expected to be this
        // class and the same type of item.
        switch (ItemType)
        {
            case TreeViewCustomItemType.Modifier:
                return SingletonMonoBehaviour<ModifierModel>.Instance.SortModifierList(StringID, (other as TreeViewCustomItem).StringID);
            case TreeViewCustomItemType.Martial:
                return SingletonMonoBehaviour<MartialSkillModel>.Instance.SortMartialList(StringID, (other as TreeViewCustomItem).StringID);
            case TreeViewCustomItemType.Recipe:
            case TreeViewCustomItemType.CollectedRecipe:
                return SingletonMonoBehaviour<RecipeModel>.Instance.SortRecipe(StringID, (other as TreeViewCustomItem).StringID);
            case TreeViewCustomItemType.Crop:
            case TreeViewCustomItemType.TerrainEffect:
                // Integer IDs compare directly, so 3 sorts before 12.
                return IntID.CompareTo((other as TreeViewCustomItem).IntID);
            case TreeViewCustomItemType.Formula:
                {
                    // Both formulas must be found by GetFormula, since their SortID and ID are
                    // read without a null check.
                    Formular formula = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(StringID);
                    Formular formula2 = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula((other as TreeViewCustomItem).StringID);
                    // SortID takes precedence when set, otherwise the formula's ID is used as the
                    // sort key.
                    string i1 = formula.SortID ?? formula.ID;
                    string i2 = formula2.SortID ?? formula2.ID;
                    return Util.numericComparer.Compare(i1, i2);
                }
            default:
                // Types without their own rule compare string IDs with Util.numericComparer.
                return Util.numericComparer.Compare(StringID, (other as TreeViewCustomItem).StringID);
        }
    }

    public string GetName()
    {
        return Name;
    }
}
