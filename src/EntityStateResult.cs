/// <summary>
/// Bundles an EntityState with Reset and ShowDesc flags as one result value.
/// </summary>
public struct EntityStateResult
{
    public EntityState State;
    public bool Reset;
    public bool ShowDesc;
}
