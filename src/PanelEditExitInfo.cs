/*
 * A map-editor dialog that edits one exit: its type, the flag it needs, whether it needs light,
 * and the trigger that controls passage. Init fills the type dropdown from the ExitType values in
 * order, so a dropdown index and an exit type are cast into each other. Show copies the exit's
 * fields into the controls, and the trigger is picked in a separate panel and kept in mTriggerID.
 * Only OnConfirm writes the controls back to the exit and then runs the callback, while cancel
 * closes the panel and drops the edits.
 */
using System;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Map editor dialog for one exit of a region: its type, the flag it depends on, whether it needs
/// light and the trigger that decides passage. Edits go to the exit on confirm only.
/// </summary>
public class PanelEditExitInfo : PanelBase
{
    public TMP_Dropdown TypeDropdown;
    public TMP_InputField FlagInput;
    public Toggle LightToggle;
    public TextMeshProUGUI TriggerText;
    public Button TriggerBtn;
    public Button OKBtn;
    public Button CloseBtn;

    private ExitInfo mExitInfo;
    private Action mCallback;
    private string mTriggerID;

    public override void Init(params object[] args)
    {
        TypeDropdown.ClearOptions();
        // Option i stands for the ExitType with value i, so the casts in Show and OnConfirm need
        // the enum values to run in order from Normal.
        for (ExitType type = ExitType.Normal; type <= ExitType.HideDependsFlag; type++)
        {
            TypeDropdown.options.Add(new TMP_Dropdown.OptionData(type.ToChinese()));
        }
        TypeDropdown.onValueChanged.AddListener((int value) =>
        {
            // A normal exit needs no flag, so the flag input is locked while Normal is chosen.
            FlagInput.interactable = (ExitType)value != ExitType.Normal;
        });
        TriggerBtn.onClick.AddListener(() =>
        {
            Action<string> done = (string triggerID) =>
            {
                // The choice only goes into mTriggerID here; the exit itself changes only on
                // confirm.
                mTriggerID = triggerID;
                // This placeholder is shown whenever no trigger is set, the same as in Show.
                TriggerText.text = string.IsNullOrEmpty(triggerID) ? "无" : triggerID;
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTrigger, mTriggerID, done);
        });
        OKBtn.onClick.AddListener(OnConfirm);
        CloseBtn.onClick.AddListener(OnCancel);
    }

    /// <summary>
    /// Expects args: the ExitInfo to edit and an Action run after the edit is kept.
    /// </summary>
    public override void Show(params object[] args)
    {
        mExitInfo = args[0] as ExitInfo;
        mCallback = args[1] as Action;
        mTriggerID = mExitInfo.TriggerID;

        TypeDropdown.SetValueWithoutNotify((int)mExitInfo.Type);
        FlagInput.interactable = mExitInfo.Type != ExitType.Normal;
        FlagInput.SetTextWithoutNotify(mExitInfo.RequiredFlag ?? string.Empty);
        LightToggle.SetIsOnWithoutNotify(mExitInfo.RequireLight);
        TriggerText.text = string.IsNullOrEmpty(mTriggerID) ? "无" : mTriggerID;
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mExitInfo = null;
        mCallback = null;
    }

    public override void UnInit()
    {
    }

    public override void OnConfirm()
    {
        mExitInfo.Type = (ExitType)TypeDropdown.value;
        // A normal type or an empty input both clear the flag to null, so a stale flag is never
        // kept on a normal exit.
        mExitInfo.RequiredFlag = mExitInfo.Type == ExitType.Normal || string.IsNullOrEmpty(FlagInput.text) ? null : FlagInput.text;
        mExitInfo.RequireLight = LightToggle.isOn;
        mExitInfo.TriggerID = string.IsNullOrEmpty(mTriggerID) ? null : mTriggerID;
        // Hide clears mCallback, so a local copy lets the callback still run if closing the panel
        // hides it.
        var callback = mCallback;
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        callback?.Invoke();
    }

    public override void OnCancel()
    {
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
