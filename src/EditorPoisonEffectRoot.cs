/*
 * Builds a tree view node for a named group of poison effects, with one child node for each stored
 * effect ID as looked up in the poison model.
 */
using System.Collections.Generic;

public class EditorPoisonEffectRoot : ITreeViewData
{
    public string Name;
    public List<string> EffectIDList;//存储效果ID

    public TreeViewData Convert()
    {
        // The root node is created first so each converted effect node can be attached under it.
        var parent = TreeViewData.Get(this, false, TreeViewAttributes.AddChild);
        foreach(var effectID in EffectIDList)
        {
            var effect = PoisonModel.Instance.GetPoisonEffect(effectID);
            var data = effect.Convert();
            data.SetParent(parent);

        }
        return parent;
    }

    /// <summary>
    /// 获取显示名称
    /// </summary>
    public string GetText() =>Name;

    public bool CanAddData(TreeViewData treeViewData)=> true;

    public string GetID() => string.Empty;
}
