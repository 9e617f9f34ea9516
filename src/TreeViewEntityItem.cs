using UIWidgets;

/// <summary>
/// Leaf of the entity tree: one map entity info, shown by its name.
/// </summary>
public class TreeViewEntityItem : ITreeViewEntityItem
{
    private string id;
    private string name;
    private bool isMod;

    public string ID => id;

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

    public TreeViewEntityItem(string itemID, string itemName, bool itemIsMod)
    {
        id = itemID;
        name = itemName;
        isMod = itemIsMod;
    }

    public event OnChange OnChange;

    public void Display(TreeViewEntityComponent component)
    {
        // Entities hide the icon that catalogs show, which is how the two kinds are told apart.
        if (component.Icon.gameObject.activeSelf)
            component.Icon.gameObject.SetActive(false);
        component.TextAdapter.text = Name;
        component.name = Name;
    }

    public string GetSortText()
    {
        return ID;
    }

    public bool IsModCatalog()
    {
        return isMod;
    }
}
