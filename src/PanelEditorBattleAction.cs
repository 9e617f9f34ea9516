/*
 * A PanelBase subclass whose five lifecycle overrides all have empty bodies, so opening,
 * refreshing, hiding or releasing it adds no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;



public class PanelEditorBattleAction : PanelBase
{
    #region 系统函数

    //在此写初始化代码
    public override void Init(params object[] args) { }

    //在此写显示逻辑
    public override void Show(params object[] args)
    {
    }

    //在此写刷新逻辑
    public override void Refresh(params object[] args) { }

    //在此写隐藏逻辑
    public override void Hide() { }

    //在此写释放数据内存的代码
    public override void UnInit() { }

    #endregion
}
