/*
 * Builds a tree-view node for a group of random properties, with one child node per ID in
 * RandomPropertyIDList. Each child comes from converting the property looked up by that ID in the
 * game data's RandomPropertyMap.
 */
using System.Collections.Generic;
using System.Text;

public class EditorRandomPropertyRoot : ITreeViewData
{
    public RandomPropertyType Type;
    public List<string> RandomPropertyIDList;
    public TreeViewData Convert()
    {
        // The root node is created with the AddChild attribute, and CanAddData accepts any data.
        TreeViewData treeView = TreeViewData.Get(this, false, TreeViewAttributes.AddChild);
        foreach (string RandomPropertyID in RandomPropertyIDList)
        {
            // Each ID in the list is used directly as a key into RandomPropertyMap.
            BaseRandomProperty RandomPropertyInfo = ItemModel.Instance.mGameData.RandomPropertyMap[RandomPropertyID];
            RandomPropertyInfo.Convert().SetParent(treeView, -1);
        }
        return treeView;
    }

    public string GetText()
    {
        return Type.ToChinese();
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    public string GetID()
    {
        // The root carries no ID of its own.
        return string.Empty;
    }
}
