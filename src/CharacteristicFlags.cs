/*
 * Character traits as single-bit values from 1 to 512, each with a Description label and ToolTip
 * text. A set of traits fits in one int, for example LikeTalking | Loyal is 132. There is no zero
 * member for having no traits.
 */
using System.ComponentModel;

public enum CharacteristicFlags {
    [Description("好胜")]
    [ToolTip("根据切磋结果影响切磋时获得的好感，同时好胜的人切磋胜利时会提高心情，否则降低心情")]
    Emulative = 1,
    [Description("善妒")]
    [ToolTip("与人交流时容易产生妒忌情绪")]
    Envy = 2,
    [Description("健谈")]
    [ToolTip("影响交谈获得的好感")]
    LikeTalking = 4,
    /// <summary>
    /// HateTalking (8) opposes LikeTalking (4) and shares its tooltip text; HateCompete and
    /// LikeCompete pair the same way.
    /// </summary>
    [Description("木讷")]
    [ToolTip("影响交谈获得的好感")]
    HateTalking = 8,
    [Description("喜欢切磋")]
    [ToolTip("影响切磋获得的好感")]
    LikeCompete = 16,
    [Description("讨厌切磋")]
    [ToolTip("影响切磋获得的好感")]
    HateCompete = 32,
    [Description("喜欢人头")]
    [ToolTip("食用人头不会降低心情而是提高心情")]
    LikeHead = 64,
    [Description("忠贞")]
    [ToolTip("拥有伴侣时不会追求他人，不会接受他人爱意，不会主动分手和离婚")]
    Loyal = 128,
    [Description("冷漠")]
    [ToolTip("提高好感变得困难")]
    Cold = 256,
    [Description("热情")]
    [ToolTip("提高好感变得容易")]
    Ebullient = 512
}
