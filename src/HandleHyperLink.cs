/*
 * Turns pointer events on a TextMeshPro text into link callbacks that the owner sets. A click
 * finds the link under the mouse and reports the button and the link ID. While the pointer is
 * inside, Update checks the link under the mouse every frame; when it changes, it calls onExitLink
 * for the old link and onEnterLink for the new one. OnPointerEnter resets the tracked link, and
 * OnPointerExit reports leaving it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// 处理超链接 PointerClick不看键鼠按键
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class HandleHyperLink : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler
{
    TextMeshProUGUI textMeshProUGUI;
    private void Awake()
    {
        textMeshProUGUI = GetComponent<TextMeshProUGUI>();
    }

    public UnityAction<PointerEventData.InputButton, string> onClick;
    public UnityAction<PointerEventData> onScroll;
    public UnityAction<string> onEnterLink;
    public UnityAction<string> onExitLink;
    public UnityAction onDisable;
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
        {
            // Hit-tests the current mouse position rather than eventData.position and passes no
            // camera; -1 means no link was hit.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshProUGUI, Input.mousePosition, null);
            if (linkIndex != -1)
            { // was a link clicked?
                TMP_LinkInfo linkInfo = textMeshProUGUI.textInfo.linkInfo[linkIndex];

                onClick(eventData.button,linkInfo.GetLinkID() );
            }
        }
    }

    bool PointerEntered;
    /// <summary>
    /// Index into textInfo.linkInfo of the link that was under the mouse last frame; -1 means none.
    /// </summary>
    int LastLinkIndex;//上一帧
    private void Update()
    {
        // Polling is skipped unless an enter or exit callback is set.
        if (PointerEntered && (onEnterLink != null || onExitLink != null))
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshProUGUI, Input.mousePosition, null);
            if (linkIndex != LastLinkIndex)
            {
                if (LastLinkIndex != -1)
                {
                    TMP_LinkInfo linkInfoLast = textMeshProUGUI.textInfo.linkInfo[LastLinkIndex];
                    onExitLink?.Invoke(linkInfoLast.GetLinkID());
                }
                // Stored before the enter call, so OnPointerExit can later report this link.
                LastLinkIndex = linkIndex;
                if (linkIndex != -1)
                {
                    TMP_LinkInfo linkInfo = textMeshProUGUI.textInfo.linkInfo[linkIndex];
                    onEnterLink?.Invoke(linkInfo.GetLinkID());
                }
            }
        }
    }

    //OnMouseHover用PointerEnter和PointerExit代替。其函数无效
    //OnMouseOut用PointerExit代替
    //OnMouseOver用PointerEnter代替。     请避免使用这个函数。  
    //鼠标移入
    public void OnPointerEnter(PointerEventData eventData)
    {
        PointerEntered = true;
        LastLinkIndex = -1;
    }
    //鼠标移出
    public void OnPointerExit(PointerEventData eventData)
    {
        PointerEntered = false;
        if(onExitLink!=null)
        {
            if(LastLinkIndex!=-1)
            {
                // LastLinkIndex is left as it is; OnPointerEnter resets it the next time the
                // pointer comes in.
                TMP_LinkInfo linkInfoLast = textMeshProUGUI.textInfo.linkInfo[LastLinkIndex];
                onExitLink(linkInfoLast.GetLinkID());
            }
        }
    }
    /// <summary>
    /// Empty, but having a pointer-down handler makes this object the press target, so the event is
    /// not passed up to parent objects.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        
    }
    /// <summary>
    /// Handling scroll here stops it from reaching parent objects, so onScroll is the way to pass
    /// it on.
    /// </summary>
    public void OnScroll(PointerEventData eventData)
    {
        onScroll?.Invoke(eventData);
    }

    /// <summary>
    /// Lets the owner react when this component or its object is disabled.
    /// </summary>
    void OnDisable()
    {
        onDisable?.Invoke();
    }

}
