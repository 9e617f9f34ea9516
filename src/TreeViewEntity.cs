using System;
using Custom;
using UIWidgets;

/// <summary>
/// Tree of map entity catalogs with the entities of each catalog as children.
/// </summary>
public class TreeViewEntity : TreeViewCustom<TreeViewEntityComponent, ITreeViewEntityItem>
{
    /// <summary>
    /// Sorts every level with the numeric comparer: catalogs by their name and entities by their ID.
    /// </summary>
    public static readonly Comparison<TreeNode<ITreeViewEntityItem>> comparison = (x, y) => Util.numericComparer.Compare(x.Item.GetSortText(), y.Item.GetSortText());
}
