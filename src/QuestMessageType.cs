/// <summary>
/// Two message kinds: a common message and a quest message.
/// </summary>
public enum QuestMessageType
{
    Common,
    Quest,
}
