/// <summary>
/// Plain data pair of a message string and an impression value.
/// </summary>
public class ChrContactRecord
{
    public string Msg;
    public int Impression;
}
