/// <summary>
/// Exposes an asset's _Native flag, its _ModId and a LongName string.
/// </summary>
public interface IEditableAsset
{
    bool _Native { get; }
    ulong _ModId { get; }
    string LongName { get; }
}
