/// <summary>
/// One message in a quest stage: speaker name, entity, text and trigger ids, display flags,
/// condition and sprite, plus a private index set through SetIndex.
/// </summary>
public class QuestMessage
{
    public string Name;
    public string EntityID;
    public string TextID;
    public string TriggerID;
    public bool ShowShadow;
    public bool FadeTransition;
    public string Condition;
    /// <summary>
    /// 会话立绘
    /// </summary>
    public string Sprite;

    int Index;
    public void SetIndex(int index) { Index = index; }

    public int GetIndex()
    {
        return Index;
    }
} 
