/// <summary>
/// Contact outcomes ordered from Insulted (0) to Hot (4), with Nothing (2) in the middle; Count is
/// 5.
/// </summary>
public enum ChrContactResult {
    Insulted,
    Slighted,
    Nothing,
    Interested,
    Hot,
    Count
}
