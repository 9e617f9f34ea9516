/*
 * Declares an observable trigger tree-view entry that raises OnValidate, draws itself and
 * warnings, and supplies sort text.
 */
using UIWidgets;

public interface ITreeViewTriggerItem : IObservable
{
    event OnValidate OnValidate;
    void Display(TreeViewTriggerComponent component);
    void UpdateWarning(TreeViewTriggerComponent component);
    string GetSortText();
}
