/// <summary>
/// Converts an entry to TreeViewData, gives its ID and text, and decides whether another
/// TreeViewData may be added.
/// </summary>
public interface ITreeViewData
{
    TreeViewData Convert();
    string GetID();
    string GetText();
    bool CanAddData(TreeViewData treeViewData);
}
