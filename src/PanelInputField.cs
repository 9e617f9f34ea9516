/*
 * Input dialog in plain-text, integer or decimal mode, set up by one of the static SetArgs
 * overloads before opening. Show sets the content type and adds end-of-edit listeners that enable
 * OK and clamp numbers into range. When InputID is non-empty, confirm and cancel raise
 * InputConfirmEvent or InputCancelEvent through a pooled Context with the mod id, input id and, on
 * confirm, the text. Otherwise confirm passes the parsed number to the int or float callback. Both
 * paths close the dialog.
 */
using Custom;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 输入界面
/// </summary>
public class PanelInputField : PanelBase
{
    public class UIArgs
    {
        public ulong ModId;
        public string InputID;
        public InputField.ContentType ContentType;
        public string Title;
        public int IntMinValue;
        public int IntMaxValue;
        public float FloatMinValue;
        public float FloatMaxValue;
        public System.Action<int> IntCallback;
        public System.Action<float> FloatCallback;
        public void Reset()
        {
            Title = null;
            IntCallback = null;
            FloatCallback = null;
        }
    }

    private static UIArgs Args;

    public TMPro.TextMeshProUGUI Title;
    public InputField InputField;
    
    /// <summary>
    /// Plain-text mode. InputID must not be null, because OnConfirm and OnCancel read its Length.
    /// Reset also clears any number callbacks left from an earlier opening.
    /// </summary>
    public static void SetArgs(ulong modId, string inputID, string title)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.Reset();
        Args.ModId = modId;
        Args.InputID = inputID;
        Args.Title = title;
        Args.ContentType = InputField.ContentType.Standard;
    }

    /// <summary>
    /// Integer mode. The callback is used only when inputID is empty, because trigger inputs take
    /// precedence in OnConfirm.
    /// </summary>
    public static void SetArgs(ulong modId, string inputID, string title, int minValue, int maxValue, System.Action<int> callback = null)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.Reset();
        Args.ModId = modId;
        Args.InputID = inputID;
        Args.Title = title;
        Args.ContentType = InputField.ContentType.IntegerNumber;
        Args.IntMinValue = minValue;
        Args.IntMaxValue = maxValue;
        Args.IntCallback = callback;
    }
    
    public static void SetArgs(ulong modId, string inputID, string title, float minValue, float maxValue, System.Action<float> callback = null)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }
        Args.Reset();
        Args.ModId = modId;
        Args.InputID = inputID;
        Args.Title = title;
        Args.ContentType = InputField.ContentType.DecimalNumber;
        Args.FloatMinValue = minValue;
        Args.FloatMaxValue = maxValue;
        Args.FloatCallback = callback;
    }

    public override void Init(params object[] args)
    {
        mContainer["bg/BottomRoot/OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["bg/BottomRoot/CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // Removing the old listeners first keeps them from piling up over repeated openings.
        InputField.onEndEdit.RemoveAllListeners();
        InputField.onEndEdit.AddListener((value =>
        {
            mContainer["bg/BottomRoot/OKBtn"].Button.interactable = value.Length > 0;
        }));
        
        this.Title.text = Args.Title;
        InputField.contentType = Args.ContentType;
        // The integer and decimal listeners run after the OK check. A failed parse gives 0, which
        // is then clamped: with a range of 1 to 10, typing 25 becomes 10, and unparsable text
        // becomes 1.
        if(InputField.contentType == InputField.ContentType.IntegerNumber)
            InputField.onEndEdit.AddListener((value =>
            {
                int.TryParse(value, out int num);
                num = Mathf.Clamp(num, Args.IntMinValue, Args.IntMaxValue);
                InputField.text = num.ToString();
            }));
        else if (InputField.contentType == InputField.ContentType.DecimalNumber)
            InputField.onEndEdit.AddListener((value =>
            {
                float.TryParse(value, out float num);
                num = Mathf.Clamp(num, Args.FloatMinValue, Args.FloatMaxValue);
                InputField.text = num.ToString();
            }));
        
        // The field starts empty with OK disabled, so the user must finish an edit with some text
        // before confirming.
        InputField.text = string.Empty;
        InputField.ActivateInputField();
        mContainer["bg/BottomRoot/OKBtn"].Button.interactable = false;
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

    public override void OnConfirm()
    {
        if (InputField.text.Length == 0)
        {
            return;
        }
        // Trigger inputs take precedence. Their Context is returned to the pool after the event
        // has been dispatched.
        if (Args.InputID.Length > 0)
        {
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerInputID, new CompoundData<ulong,string>(Args.ModId,Args.InputID));
            context.SetObjectArg(ContextArgType.InputContent,this.InputField.text);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.InputConfirmEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }else if (Args.IntCallback != null)
        {
            // The text has already been clamped by the end-of-edit listener. A failed parse passes
            // 0.
            int.TryParse(InputField.text, out int num);
            Args.IntCallback.Invoke(num);
        }else if (Args.FloatCallback != null)
        {
            float.TryParse(InputField.text, out float num);
            Args.FloatCallback.Invoke(num);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    public override void OnCancel()
    {
        // Cancelling a trigger input raises its cancel event without any text. Callback inputs
        // just close.
        if (Args.InputID.Length > 0)
        {
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.TriggerInputID, new CompoundData<ulong,string>(Args.ModId,Args.InputID));
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.InputCancelEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
