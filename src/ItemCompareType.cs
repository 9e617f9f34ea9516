/// <summary>
/// Holds one comparison mode, ChooseFood, which is also the default at 0.
/// </summary>
public enum ItemCompareType
{
    ChooseFood
}
