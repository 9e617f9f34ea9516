/*
 * A catalog node in the entity tree, showing a folder icon that differs for mod catalogs. Changing
 * Name raises OnChange only when the value actually changes, and the name is also used as the
 * node's sort text.
 */
using Custom;
using UIWidgets;

/// <summary>
/// Catalog node of the entity tree; its children are the entities of that catalog.
/// </summary>
public class TreeViewEntityCatalog : ITreeViewEntityItem
{
    public bool IsMod;
    private string name;

    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            // Setting the same name again raises no change event.
            if (name != value)
            {
                name = value;
                OnChange?.Invoke();
            }
        }
    }

    public TreeViewEntityCatalog(string itemName, bool isMod)
    {
        name = itemName;
        IsMod = isMod;
    }

    public event OnChange OnChange;

    public void Display(TreeViewEntityComponent component)
    {
        component.Icon.gameObject.SetActive(true);
        // Mod catalogs get their own folder icon, and other catalogs use the plain one.
        component.Icon.sprite = Util.GetSprite(IsMod ? "icon_folder_mod.png" : "icon_folder.png");
        component.TextAdapter.text = Name;
        component.name = Name;
    }

    public string GetSortText()
    {
        return Name;
    }

    public bool IsModCatalog()
    {
        return IsMod;
    }
}
