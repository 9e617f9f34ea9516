/*
 * Ranks item quality with Chinese labels from Noraml (0) to God (4); Count is 5.
 */
using System.ComponentModel;

public enum ItemQuality
{
    [Description("略有瑕疵")]
    Noraml,
    [Description("完美无瑕")]
    NotBad,
    [Description("匠心独具")]
    Good,
    [Description("巧夺天工")]
    Perfect,
    [Description("无上神品")]
    God,
    Count
}
