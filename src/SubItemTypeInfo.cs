/// <summary>
/// One item sub type under a top-level type (ParentType), with its display order, names, icon and
/// what the items of this sub type allow (washing, empoisoning, being worn as a weapon, the
/// equipment slot).
/// </summary>
public class SubItemTypeInfo
{
    public int ID;
    public int ParentType;
    public int SortId;
    public int NameID;
    /// <summary>
    /// Text ID of a longer name; null when the sub type has none.
    /// </summary>
    public string DetailNameID;
    public string Icon;
    public bool Washable;
    public bool EnableEmpoison;
    public bool IsWeapon;
    public int EquipType;
    /// <summary>
    /// Modifier every item of this sub type adds when used; null for none.
    /// </summary>
    public string AddModifierID;
    /// <summary>
    /// Offered as an optional item when preparing a journey.
    /// </summary>
    public bool isOptionalInPreparation;

    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }
}
