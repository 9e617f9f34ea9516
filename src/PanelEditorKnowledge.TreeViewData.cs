/*
 * Root node of the knowledge editor tree. Convert builds a node that accepts children and attaches
 * one converted node for each ID in KnowledgeIDList, in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EditorKnowledgeRoot : ITreeViewData
{
    public string Name;
    public List<string> KnowledgeIDList;

    public TreeViewData Convert()
    {
        var result = TreeViewData.Get(this, attributes: TreeViewAttributes.AddChild);

        foreach(string id in KnowledgeIDList)
        {
            var knowledgeInfo = KnowledgeModel.Instance.GetKnowledgeInfoByID(id);
            knowledgeInfo.Convert().SetParent(result);
        }

        return result;
    }

    public string GetText()
    {
        return Name;
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    /// <summary>
    /// The root has no record of its own, so its ID is empty.
    /// </summary>
    public string GetID()
    {
        return string.Empty;
    }
}
