/// <summary>
/// Kinds of entity chat lines, from replies and greetings to attack text; Count closes the list.
/// </summary>
public enum EntityChatType
{
    Reply,
    Greeting,
    RandomTalk,
    ConditionalTalk,
    AttackText,
    ConditionalGreeting,
    SchoolTalk,
    Count
}
