/// <summary>
/// Ids of the custom buttons a dialog creates through "Dialog.CreateNoTooltipButton"; the id is
/// what the dialog's callback receives when the button is pressed (0 for the first button).
/// </summary>
public enum DialogButtonType
{
    CustomBtn0,
    CustomBtn1,
}
