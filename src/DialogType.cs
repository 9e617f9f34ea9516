/// <summary>
/// Kinds of dialogue: default, custom, intruder, or random commission.
/// </summary>
public enum DialogType
{
    Normal,//默认对话
    Custom,//自定义对话
    Criminal,//来犯对话
    RandomQuest,//随机委托对话
}
