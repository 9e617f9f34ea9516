/// <summary>
/// Child move entry holding an ID and a Show flag; the default is ID 0 with Show false.
/// </summary>
public struct ChildMove {
    public int ID;

    public bool Show;
}
