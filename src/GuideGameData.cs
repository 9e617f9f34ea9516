/*
 * Data shapes for guides and help: GuideInfo ties a guide type to message text IDs, and
 * GameHelpInfo is a help entry shown in a tree view. The base and mod containers hold these
 * entries plus the next help ID.
 */
using System.Collections.Generic;
using UnityEngine;
using Custom;
public class GuideInfo
{
    public int Type;
    public List<int> MsgList;

}

public class GameHelpInfo : ITreeViewData
{
    public int ID;
    public string Name;
    public string TextID;
    public string Text;
    /// <summary>
    /// Prefers localized text when TextID is set; otherwise returns the raw Text.
    /// </summary>
    public string GetHelpText()
    {
        if (!string.IsNullOrEmpty(TextID))
        {
            return LocalizationManager.Instance.GetText(TextID);
        }
        return Text;
    }

    public string Catalog;


    public bool CanAddData(TreeViewData treeViewData) => true;

    public TreeViewData Convert() => TreeViewData.Get(this);

    public string GetID() => ID.ToString();

    public string GetText() => Name;
}

public class GuideModGameData
{
    public int NextHelpInfoID;
    public List<GameHelpInfo> HelpInfos;

}

public class GuideGameData : BaseGameData
{
    public Dictionary<int, GuideInfo> GuideInfoMap;

    public int NextHelpInfoID;
    public Dictionary<int, GameHelpInfo> HelpInfoMap;

}
