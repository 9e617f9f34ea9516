/*
 * Represents a group node in a custom tree view. It holds a type, a name and default and mod
 * flags, draws itself into a TreeViewCustomComponent, and orders itself among sibling items.
 * Setting Name raises OnChange, and Validate raises OnValidate. A bound component subscribes to
 * both events, so a rename redraws the row and a validation recomputes its warning icon. The
 * warning state comes from the node's children: each child's ID is looked up in the model that
 * matches the catalog's type, and its NeedFix flag is checked.
 */
using System;
using UIWidgets;
using Custom;
using UnityEngine;

public class TreeViewCustomCatalog : ITreeViewCustomItem, IObservable
{
    public bool IsMod;//是否是Mod内容
    public bool IsDefault;//是否是默认内容

    /// <summary>
    /// Raised by the Name setter only when the new value differs, so assigning the same name does
    /// not redraw the row; with no subscribers the null-conditional invoke does nothing.
    /// </summary>
    public event OnChange OnChange;
    private TreeViewCustomItemType ItemType;
    private string name;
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
                OnChange?.Invoke();
            }
        }
    }

    public event OnValidate OnValidate;

    public TreeViewCustomCatalog(TreeViewCustomItemType type, string itemName, bool isDefault, bool isMod)
    {
        this.ItemType = type;
        name = itemName;
        IsDefault = isDefault;
        IsMod = isMod;
    }
    /// <summary>
    /// Collected-recipe catalogs show only their text, with the icon hidden. Every other type shows
    /// a folder icon, with a separate sprite for mod catalogs. The name is written both to the
    /// label and to the component's object name.
    /// </summary>
    public void Display(TreeViewCustomComponent component)
    {
        if (ItemType != TreeViewCustomItemType.CollectedRecipe)
        {
            component.Icon.gameObject.SetActive(true);
            if (!IsMod)
            {
                component.Icon.sprite = Util.GetSprite("icon_folder.png");
            }
            else
            {
                component.Icon.sprite = Util.GetSprite("icon_folder_mod.png");
            }

        }
        else
        {
            component.Icon.gameObject.SetActive(false);
        }
        
        component.TextAdapter.text = Name;
        component.name = Name;
    }

    /// <summary>
    /// Default catalogs come before non-default ones. Among catalogs with the same default flag,
    /// mod catalogs come before non-mod ones. Remaining ties fall back to Util.numericComparer on
    /// the two names. For example, a non-default mod catalog compared with a non-default non-mod
    /// catalog returns -1, so the mod catalog sorts first.
    /// </summary>
    public int CompareTo(ITreeViewCustomItem other)
    {
        //先按默认组放前面，再按mod组，最后按无mod的组排列。
        var defaultCatalog = IsDefault;
        var otherDefaultCatalog = other.IsDefaultCatalog();
        if (defaultCatalog == otherDefaultCatalog)
        {
            var modCatalog = IsModCatalog();
            var otherModCatalog = other.IsModCatalog();
            if (modCatalog == otherModCatalog)
                return Util.numericComparer.Compare(Name, other.GetName());
            return modCatalog ? -1 : 1;
        }
        return defaultCatalog ? -1 : 1;
    }
    public bool IsModCatalog()
    {
        return IsMod;
    }
    public bool IsDefaultCatalog()
    {
        return IsDefault;
    }
    public TreeViewCustomItemType GetItemType()
    {
        return ItemType;
    }
    public string GetName()
    {
        return Name;
    }

    /// <summary>
    /// Shows the warning icon when at least one child entry has NeedFix set, and stops scanning at
    /// the first such child. Rows without a WarningIcon are left untouched.
    /// </summary>
    public void UpdateWarning(TreeViewCustomComponent component)
    {
        if (component.WarningIcon == null)
        {
            return;
        }
        bool haveWarning = false;
        // Only Modifier, TerrainEffect, Martial and Formula look anything up. Any other type
        // leaves haveWarning false, so the icon ends up hidden.
        switch (ItemType)
        {
            case TreeViewCustomItemType.Modifier:
                {
                    foreach (TreeNode<ITreeViewCustomItem> node in component.Node.Nodes)
                    {
                        TreeViewCustomItem s = node.Item as TreeViewCustomItem;
                        ModifierInfo modifierInfo = ModifierModel.Instance.GetModifierInfoByID(s.StringID);
                        if (modifierInfo != null && modifierInfo.NeedFix)
                        {
                            haveWarning = true;
                            // This break leaves only the foreach; the break after the block then
                            // leaves the switch.
                            break;
                        }
                    }
                }
                break;
            case TreeViewCustomItemType.TerrainEffect:
                {
                    foreach (TreeNode<ITreeViewCustomItem> node in component.Node.Nodes)
                    {
                        TreeViewCustomItem s = node.Item as TreeViewCustomItem;
                        TerrainEffectTemplate template;
                        // Terrain effects are keyed by mod ID plus integer ID, while the other
                        // types use the string ID. A failed lookup counts as no warning.
                        if (BattleModel.Instance.TryGetTerrainEffectTemplate(s.ModID, s.IntID, out template))
                        {
                            if (template.NeedFix)
                            {
                                haveWarning = true;
                                break;
                            }
                        }
                    }

                }
                break;
            case TreeViewCustomItemType.Martial:
                {
                    foreach (TreeNode<ITreeViewCustomItem> node in component.Node.Nodes)
                    {
                        TreeViewCustomItem s = node.Item as TreeViewCustomItem;
                        MartialSkillInfo template = MartialSkillModel.Instance.GetSkillInfoByID(s.StringID);
                        // A child whose ID no longer resolves is not treated as needing a fix.
                        if (template != null)
                        {
                            if (template.NeedFix)
                            {
                                haveWarning = true;
                                break;
                            }
                        }
                    }
                }
                break;
            case TreeViewCustomItemType.Formula:
                {
                    foreach (TreeNode<ITreeViewCustomItem> node in component.Node.Nodes)
                    {
                        TreeViewCustomItem s = node.Item as TreeViewCustomItem;
                        Formular template = FormularModel.Instance.GetFormula(s.StringID);
                        if(template != null)
                        {
                            if (template.NeedFix)
                            {
                                haveWarning = true;
                                break;
                            }
                        }
                    }
                }
                break;
            case TreeViewCustomItemType.Quest:
                {

                }
                break;
            case TreeViewCustomItemType.Character:
                {

                }
                break;
        }

        component.WarningIcon.gameObject.SetActive(haveWarning);
    }

    /// <summary>
    /// A bound component responds by running UpdateWarning, so calling this after child data
    /// changes refreshes the icon.
    /// </summary>
    public void Validate()
    {
       OnValidate?.Invoke();
    }

}
