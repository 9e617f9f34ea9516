/// <summary>
/// Event keys used by the function-argument editor; each carries the same string as its
/// counterpart in Events, so its listeners hear it.
/// </summary>
public static class EventEnum
{
    public const string UpdateArgInfo = Events.Editor.EditFunction.UpdateArgInfo;
}
