/// <summary>
/// A stage choice: text id, the stage it links to and a condition string.
/// </summary>
public class QuestOption
{
    public string TextID;
    public int LinkStage;
    public string Condition;
} 
