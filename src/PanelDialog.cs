/*
 * Shows queued dialogs one at a time, each with up to two character portraits, a set of option
 * buttons and an optional countdown. Show and Refresh enqueue the data and display it only if the
 * queue was empty. The displayed dialog stays at the head of the queue until a button is clicked.
 * OnButtonClick sends the click to a handler chosen by dialog type, dequeues the dialog and shows
 * the next one, or closes the panel when none remain. Buttons can also be added through dispatcher
 * events for a dialog that is already shown or still queued, and an expired countdown clicks the
 * default button.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static UIAccess;

/// <summary>
/// A ChrID or SecondChrID of zero or less hides that portrait, and a Countdown of zero or less
/// shows no timer. Callback is used only for the Custom type.
/// </summary>
public class DialogData
{
    public DialogType Type;
    public ulong ModId;
    public string DialogID;
    public string Content;
    public int ChrID;
    public int SecondChrID;
    public int DefaultBtnID;
    public float Countdown;
    public Dictionary<int, string> ButtonTextMap;
    public Dictionary<int, string> ButtonTooltipMap;
    public Action<int> Callback;
}

public class PanelDialog : PanelBase
{
    /// <summary>
    /// The head of the queue is the dialog on screen; it is removed only after one of its buttons
    /// is clicked.
    /// </summary>
    private Queue<DialogData> DialogQueue = new Queue<DialogData>();
    private DialogData CurData;
    /// <summary>
    /// Full countdown length; Remain counts down from it and their ratio drives the slider.
    /// </summary>
    private float Countdown;
    public float Remain;
    
    private CharacterImageItem LeftImageItem;
    private CharacterImageItem RightImageItem;
    
    public GameObject CountdownGO;
    public Image CountdownSlider;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI LeftNameText;
    public TextMeshProUGUI RightNameText;
    public ItemList ButtonList;
    public RectTransform ContentRectTrans;
    public LayoutElement ScrollLayoutElement;
    
    public override void Init(params object[] args)
    {
        ButtonList.Init();
        // These three listeners are removed again in UnInit.
        EventDispatcher.AddListener<ulong, string, int, string>("Dialog.CreateNoTooltipButton", CreateNoTooltipButton);
        EventDispatcher.AddListener<ulong, string, int, string, string>("Dialog.CreateButton", CreateButton);
        EventDispatcher.AddListener<int>("Dialog.OnSelectOption", OnSelectOption);
        
        // CurData is read when the portrait is clicked, so the detail panel opens for the
        // character currently shown.
        var leftClickCB = new Action(() =>
        {
            using (ListPool<int>.Block(out var list))
            {
                list.Add(CurData.ChrID);
                
                SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.CharacterDetailWithList, RuntimeLayer, list, CurData.ChrID, ReadOnly);
            }
        });
        var rightClickCB = new Action(() =>
        {
            using (ListPool<int>.Block(out var list))
            {
                list.Add(CurData.SecondChrID);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUniqueInLayer(PanelEnum.CharacterDetailWithList, RuntimeLayer, list, CurData.SecondChrID, ReadOnly);
            }
        });
        LeftImageItem = CharacterImageItem.Get(transform.Find("root/LeftCharacterImageRoot/CharacterImage"), 1, leftClickCB);
        RightImageItem = CharacterImageItem.Get(transform.Find("root/RightCharacterImageRoot/CharacterImage"), 1.0f, rightClickCB);
    }

    public override void Show(params object[] args)
    {
        // Resets the scroll area's minimum height so LateUpdate can grow it again to fit the new
        // content.
        ScrollLayoutElement.minHeight = 100f;
        var dialogData = args[0] as DialogData;
        DialogQueue.Enqueue(dialogData);
        
        // A count of one means nothing else was showing; otherwise the new dialog waits behind the
        // current one.
        if(DialogQueue.Count == 1)
        {
            ShowDialogData();
        }
    }

    public override void Refresh(params object[] args)
    {
        var dialogData = args[0] as DialogData;
        DialogQueue.Enqueue(dialogData);

        if(DialogQueue.Count == 1)
        {
            ShowDialogData();
        }
    }
    
    public override void Hide()
    {
        // Drops the shown dialog and every pending one. CurData still points to the last shown
        // dialog.
        DialogQueue.Clear();
    }

    void ShowDialogData()
    {
        if(DialogQueue.Count > 0)
        {
            CurData = DialogQueue.Peek();

            // With no left character, the content is shown as is, without the dialogue formatting.
            if(CurData.ChrID <= 0)
            {
                TitleText.text = CurData.Content;
                mContainer["root/LeftCharacterImageRoot"].Active = false;
            }
            else
            {
                var leftChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(CurData.ChrID);

                if(leftChr != null)
                {
                    LeftImageItem.SetCharacterImageSet(leftChr);
                    mContainer["root/LeftCharacterImageRoot"].Active = true;
                    LeftNameText.text = leftChr.GetName();
                }
                else
                {
                    mContainer["root/LeftCharacterImageRoot"].Active = false;
                }
                
                // leftChr may be null here when the ID was not found.
                TitleText.text = TextFormater.FormatDialogueText(CurData.Content, leftChr, SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader());
            }
            
            if(CurData.SecondChrID <= 0)
            {
                mContainer["root/RightCharacterImageRoot"].Active = false;
            }
            else
            {
                var rightChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(CurData.SecondChrID);

                if(rightChr != null)
                {
                    RightImageItem.SetCharacterImageSet(rightChr);
                    mContainer["root/RightCharacterImageRoot"].Active = true;
                    RightNameText.text = rightChr.GetName();
                }
                else
                {
                    mContainer["root/RightCharacterImageRoot"].Active = false;
                }
            }

            // Removes the previous dialog's buttons before building this one's.
            ButtonList.Clear(true);
            if(CurData.ButtonTextMap != null)
            {
                foreach(var pair in CurData.ButtonTextMap)
                {
                    var id = pair.Key;
                    var content = pair.Value;
                    var container = mContainer[ButtonList.InstantiateItem(-1, true)];
                    string tooltip = null;
                    // tooltip stays null when there is no tooltip map or no entry for this id.
                    CurData.ButtonTooltipMap?.TryGetValue(id, out tooltip);
                    ShowButton(container, id, content, tooltip);
                }
            }
            Remain = Countdown = CurData.Countdown;
            if(CurData.Countdown > 0)
            {
                CountdownSlider.fillAmount = 1;
                CountdownGO.SetActive(true);
            }
            else
            {
                CountdownGO.SetActive(false);
            }
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    /// <summary>
    /// A null or empty tooltip uninitializes the container's tooltip, so a reused button does not
    /// keep an earlier one.
    /// </summary>
    void ShowButton(TransformContainer container, int id, string content, string tooltip)
    {
        container["Text"].TextMeshProUGUI.text = content;
        if(!string.IsNullOrEmpty(tooltip))
        {
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, tooltip);
        }
        else
        {
            container.ToolTip.UnInit();
        }
        container.SetButtonOnClick(() => OnButtonClick(id));
    }

    public override void UnInit()
    {
        EventDispatcher.RemoveListener<ulong, string, int, string>("Dialog.CreateNoTooltipButton", CreateNoTooltipButton);
        EventDispatcher.RemoveListener<ulong, string, int, string, string>("Dialog.CreateButton", CreateButton);
        EventDispatcher.RemoveListener<int>("Dialog.OnSelectOption", OnSelectOption);
        LeftImageItem.Dispose();
        RightImageItem.Dispose();
    }

    void CreateNoTooltipButton(ulong modId, string dialogID, int id, string content)
    {
        CreateButton(modId, dialogID, id, content, null);
    }

    /// <summary>
    /// When the target is the dialog on screen, the button is added at once. Otherwise it is stored
    /// in the first queued dialog with the same mod and dialog ID, so it appears when that dialog
    /// is shown. With no match the call is ignored.
    /// </summary>
    void CreateButton(ulong modId, string dialogID, int id, string content, string tooltip)
    {
        if (CurData != null && CurData.ModId == modId && CurData.DialogID.Equals(dialogID))
        {
            var container = mContainer[ButtonList.InstantiateItem(-1, true)];
            ShowButton(container, id, content, tooltip);
        }
        else
        {
            foreach (var data in DialogQueue)
            {
                if (data.ModId == modId && data.DialogID.Equals(dialogID))
                {
                    if (data.ButtonTextMap == null)
                    {
                        data.ButtonTextMap = new Dictionary<int, string>();
                    }
                    // Reusing an id overwrites that button's text. Its tooltip is overwritten only
                    // when a new non-empty one is given.
                    data.ButtonTextMap[id] = content; 
                    if (!string.IsNullOrEmpty(tooltip))
                    {
                        if (data.ButtonTooltipMap == null)
                        {
                            data.ButtonTooltipMap = new Dictionary<int, string>();
                        }
                        data.ButtonTooltipMap[id] = tooltip;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A type not listed runs no handler, but the dialog is still dequeued below.
    /// </summary>
    void OnButtonClick(int id)
    {
        switch (CurData.Type)
        {
            case DialogType.Normal:
            {
                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetObjectArg(ContextArgType.ClickedDialogData, CurData);
                context.SetIntArg(ContextArgType.ClickedButtonID, id);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.DialogClickEvent, context);
                // The context is recycled right after the trigger runs, so handlers must not keep
                // it.
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                break;
            }
            case DialogType.Criminal:
            {
                SingletonMonoBehaviour<CriminalModel>.Instance.OnClickDialogBtn(CurData.DialogID, id);
                break;
            }
            case DialogType.RandomQuest:
            {
                SingletonMonoBehaviour<RandomQuestModel>.Instance.TryInteraction(RandomQuestInteractionType.Dialog, null, CurData.DialogID, id);
                break;
            }
            case DialogType.Custom:
            {
                CurData.Callback?.Invoke(id);
                break;
            }
        }

        // A handler that closed the panel (a battle's preparation closes the popups) emptied the queue in Hide.
        DialogQueue.TryDequeue(out _);
        // Shows the next dialog, or closes the panel if the queue is now empty.
        ShowDialogData();
    }

    /// <summary>
    /// An index at or beyond the button count is ignored. Otherwise the button's click is invoked
    /// as if it had been pressed.
    /// </summary>
    void OnSelectOption(int index)
    {
        if (ButtonList.Count > index)
        {
            mContainer[ButtonList.GetItem(index)].Button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Left empty, so the cancel input does nothing for this panel.
    /// </summary>
    public override void OnCancel()
    {
    }
    
    /// <summary>
    /// The countdown pauses while another panel covers this one. With Countdown 5, after 2.5
    /// uncovered seconds the fill is 0.5. Once Remain reaches zero or below, the Image clamps the
    /// fill to 0, which clicks the default button.
    /// </summary>
    void Update()
    {
        if(isOpen)
        {
            if (Countdown > 0 && !SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _))
            {
                Remain -= Time.deltaTime;
                CountdownSlider.fillAmount = Remain / Countdown;
                if (CountdownSlider.fillAmount == 0)
                {
                    OnButtonClick(CurData.DefaultBtnID);
                }
            }
        }
    }

    /// <summary>
    /// Lets the minimum height follow the content height, capped at 320. Content 250 tall sets it
    /// to 250, and content 400 tall sets it to 320, after which it is no longer adjusted until Show
    /// resets it.
    /// </summary>
    private void LateUpdate()
    {
        if(isOpen)
        {
            if (ScrollLayoutElement.minHeight < 320f &&
                ScrollLayoutElement.minHeight != ContentRectTrans.rect.height)
            {
                ScrollLayoutElement.minHeight = Mathf.Clamp(ContentRectTrans.rect.height, 0, 320f);
            }
        }
    }
}
