/*
 * Opens the shared ToolTip panel with this component's text. The text is used as is, or, for
 * TextID, looked up as a localization key. The panel's ID is then stored in the inherited PanelID
 * and the panel is placed with ShowAtFixedPosition. Awake marks the component initialized and sets
 * the panel type.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 简单tool tips实现方式，每次打开界面时均生成新的UIPanel
/// 按钮身上挂载该脚本，显示的内容要根据按下的按钮来决定（比如功能开启条件提示）：
/// 1、如果每个按钮显示的是不同的文本话，那直接调用UIManager的OpenUnique来打开不同的ToolTips界面，将文本传入，比如这种：
///    public void ClickEvent()
///    {
///        UIManager.Instance.OpenUnique(PanelEnum.ToolTip, "当前文本");
///    }
/// 2、如果每个按钮显示的文本都相同的话，那么可以按钮上补上脚本，带上要显示的文本即可，如果有不同的话，也需要重新在脚本内修改。
/// </summary>
public class SimpleToolTip : ToolTip
{
    public ContentType contentType;

    [TextArea(4, 10)]
    public string Content;
    
    private void Awake()
    {
        isInitialized = true;
        mPanelEnum = PanelEnum.ToolTip;
    }

    public override void ShowPanel()
    {
        string content;
        if(contentType == ContentType.Text)
        {
            content = Content;
        }
        else
        {
            content = LocalizationManager.Instance.GetText(Content);
        }

        var panel = UIManager.Instance.OpenUnique(PanelEnum.ToolTip, content);

        PanelID = panel.PanelID;

        ShowAtFixedPosition(panel);
    }

    public enum ContentType 
    {
        Text,
        TextID,
    }
}
