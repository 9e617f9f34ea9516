/*
 * On each Show, passes args[0] as a KnowledgeSkillInfo to its KnowledgeDetailUI; the other
 * lifecycle methods are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelKnowledgeInfo : PanelBase
{
    public KnowledgeDetailUI KnowledgeDetailUI;

    public override void Init(params object[] args)
    {
        
    }

    public override void Show(params object[] args)
    {
        this.KnowledgeDetailUI.ShowInfo(args[0] as KnowledgeSkillInfo);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    public override void UnInit()
    {
    }
}
