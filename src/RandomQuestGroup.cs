/// <summary>
/// One quest group with its generation interval and generation cap.
/// </summary>
public class RandomQuestGroup
{
    public int GroupId;
    public string Name;
    public int GenerateInterval;
    public int MaxGenerateCount;
}
