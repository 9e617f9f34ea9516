/*
 * Declares an observable entity tree-view entry that draws into a component and supplies sort
 * text.
 */
using UIWidgets;

public interface ITreeViewEntityItem : IObservable
{
    void Display(TreeViewEntityComponent component);
    string GetSortText();
    bool IsModCatalog();
}
