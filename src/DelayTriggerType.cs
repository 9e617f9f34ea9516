/// <summary>
/// Two kinds of delayed trigger: Execute or Switch.
/// </summary>
public enum DelayTriggerType
{
    Execute,
    Switch
}
