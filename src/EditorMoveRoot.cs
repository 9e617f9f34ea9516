/*
 * Acts as the tree root for one skill type, allowing children to be added; its ID is empty.
 */
using UnityEngine;

public class EditorMoveRoot: ITreeViewData
{
    public int SkillType;
    public string GetID()
    {
        return string.Empty;
    }

    public TreeViewData Convert()
    {
        TreeViewData treeViewData = TreeViewData.Get(this, true, TreeViewAttributes.AddChild);
        return treeViewData;
    }

    public string GetText()
    {
        var skill = MartialSkillModel.Instance.GetSkillTypeInfo(SkillType);
        // The suffix is appended after localization, so it is never translated.
        return LocalizationManager.Instance.GetText(skill.NameID) + "类";
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;      
    }
}
