/// <summary>
/// A quest requirement entry: its id, text id and MaxValue.
/// </summary>
public class QuestRequirement
{
    public int ID;
    public string TextID;
    public int MaxValue; // 要求目标数
} 
