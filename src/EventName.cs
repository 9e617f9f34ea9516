/// <summary>
/// Smithy event keys; each carries the same string as its counterpart in Events.Smithy, so the
/// forge panels that listen to the Events strings hear them.
/// </summary>
public static class EventName
{
    public const string SmithyDisplayMessage = Events.Smithy.DisplayMessage;
    public const string SmithyDisplayHyperLinkMessage = Events.Smithy.DisplayHyperLinkMessage;
    public const string SmithyShowEditRoot = Events.Smithy.ShowEditRoot;
    public const string SmithyStartQuickForge = Events.Smithy.StartQuickForge;
    public const string UpdateSmithyCriticalLabel = Events.Smithy.UpdateCriticalLabel;
    public const string UpdateSmithyPart = Events.Smithy.UpdatePart;
    public const string UpdateSmithyStamina = Events.Smithy.UpdateStamina;
    public const string UpdateSmithyTemperature = Events.Smithy.UpdateTemperature;
}
