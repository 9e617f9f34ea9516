/// <summary>
/// Lists grid cell states from Normal (0) to Selectable (6), with Count at 7, one past the last.
/// </summary>
public enum BattleGridCellState {
    Normal,
    Reachable,
    InCastScope,
    InCastArea,
    Editable,
    Editing,
    Selectable,
    Count
}
