/*
 * Declares an observable custom tree-view entry. It raises OnValidate, draws itself and its
 * warnings into a component, reports catalog kind, orders itself against other entries, and gives
 * its type and name.
 */
using UIWidgets;

public interface ITreeViewCustomItem : IObservable
{
    event OnValidate OnValidate;
    void Display(TreeViewCustomComponent component);
    void UpdateWarning(TreeViewCustomComponent component);
    bool IsModCatalog();
    bool IsDefaultCatalog();
    int CompareTo(ITreeViewCustomItem other);
    TreeViewCustomItemType GetItemType();
    string GetName();
}
