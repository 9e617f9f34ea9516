/// <summary>
/// Half-open integer range [start, end) with end = start + length; for example, start 3 and length
/// 2 contains 3 and 4 but not 5.
/// </summary>
public struct CustomRangeInt
{
    public int start;
    public int length;

    public int end
    {
        get
        {
            return start + length;
        }
    }

    public CustomRangeInt(int start, int length)
    {
        this.start = start;
        this.length = length;
    }

    public bool Contains(int value)
    {
        return value >= start && value < end;
    }
}
