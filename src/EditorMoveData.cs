/*
 * Represents one skill move as a tree node that can be removed, text-edited and copied, keyed by
 * its move number.
 */
using UnityEngine;

public class EditorMoveData: ITreeViewData
{
    public string SkillID;
    public int moveID;
    
    public string GetID()
    {
        return moveID.ToString();
    }

    public TreeViewData Convert()
    {
        TreeViewData treeViewData = TreeViewData.Get(this, false, TreeViewAttributes.Remove | TreeViewAttributes.EditText | TreeViewAttributes.Copy);
        return treeViewData;
    }

    public string GetText()
    {
        var skill = MartialSkillModel.Instance.GetSkillInfoByID(SkillID);
        // SkillID picks the skill whose move name is looked up; move 3 displays as that name
        // followed by (3).
        return LocalizationManager.Instance.Format("{0}({1})", skill.GetMovesText(moveID, "Name"), moveID.ToString());
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;      
    }
}
