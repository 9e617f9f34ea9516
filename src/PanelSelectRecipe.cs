/*
 * Shows a tree of collected recipes. Selecting a recipe node asks the caller's Func whether to
 * accept it, and the panel closes only when the Func returns true. Selecting any other node flips
 * its expansion and clears the selection. Show also tries to start the Produce guide each time.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;

public class PanelSelectRecipe : PanelBase
{
    [SerializeField]
    private TreeViewCustom m_RecipeTreeView;
    [SerializeField]
    private TreeViewCustomData m_TreeViewData;
    /// <summary>
    /// Returns true to accept a recipe and close the panel, or false to keep the panel open for
    /// another pick.
    /// </summary>
    private System.Func<RecipeInfo, bool> m_Callback;

    public override void Init(params object[] args)
    {
        m_RecipeTreeView.NodeSelected.AddListener((selectedNode) =>
        {
            if (selectedNode.Item is TreeViewCustomItem treeNode)
            {
                RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(treeNode.StringID);
                // Nodes whose ID matches no recipe are ignored.
                if (recipeInfo != null)
                {
                    if (m_Callback.Invoke(recipeInfo))
                    {
                        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
                    }
                }
            }
            else
            {
                // Flipping expansion and deselecting makes a folder click behave as an open or
                // close action, so no folder stays selected.
                selectedNode.IsExpanded = !selectedNode.IsExpanded;
                m_RecipeTreeView.DeselectAll();
            }
        });
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // This is an unboxing cast, so args[0] must be a boxed int.
        int curRecipeID = (int)args[0];
        m_Callback = args[1] as System.Func<RecipeInfo, bool>;
        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide((int)GuideType.Produce);
        m_TreeViewData.UpdateData(TreeViewCustomItemType.CollectedRecipe, curRecipeID, false, false);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        m_TreeViewData.Clear();
        m_Callback = null;
    }
}
