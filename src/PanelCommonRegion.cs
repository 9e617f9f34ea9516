/*
 * A panel whose lifecycle overrides are all empty, so opening, refreshing, hiding or tearing it
 * down does no work of its own.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static QuestData;

public class PanelCommonRegion : PanelBase {
    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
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
