/// <summary>
/// Holds a schedule's NameText number and its default switch flag.
/// </summary>
public class ScheduleInfo
{
    public int NameText;
    public bool DefaultSwitchValue;
}
