/*
 * Constants and enums for mod distribution: achievement-sync states, mod folder and file names,
 * combinable content tags and visibility levels.
 */
using System.ComponentModel;

namespace Custom.Distribution
{
    public enum AchievementStatus
    {
        NotInit,
        InRequiring,
        InitOK,
        InStoring
    }

    /// <summary>
    /// Folder names and file suffixes for mod content. The suffixes include the leading dot, so
    /// "Run" + AnimSuffix gives "Run.canim".
    /// </summary>
    public static class ModConsts
    {
        public const uint AppId = 0u; // placeholder for the store app id
        public const ulong TestModId = 1UL;
        public const string ModFolderName = "Mods";
        public const string FileListName = "ModFileList";
        public const string TextureImporterName = "TextureImporter";
        public const string SpriteDir = "Pic";
        public const string AudioDir = "Audio";
        public const string AnimDir = "Anim";
        public const string FXDir = "FX";
        public const string GameData = "GameData";
        public const string AnimSuffix = ".canim";
        public const string FXSuffix = ".cfx";
        public const string UnknownName = "[unknown]";
    }

    /// <summary>
    /// Values are distinct powers of two, so several tags combine with bitwise OR, e.g. Character |
    /// Quest = 1 + 16 = 17. No member is 0, so an empty tag set has no name.
    /// </summary>
    public enum Tags
    {
        [Description("角色")]
        Character = 1,
        [Description("武学")]
        Martial = 2,
        [Description("物品")]
        Item = 4,
        [Description("功能")]
        Function = 8,
        [Description("任务")]
        Quest = 16,
        [Description("综合")]
        Comprehensive = 32
    }

    /// <summary>
    /// Count is 4, one past Public at 3.
    /// </summary>
    public enum VisibleType
    {
        [Description("非公开")]
        Hidden,
        [Description("隐藏")]
        Private,
        [Description("仅限好友")]
        FriendOnly,
        [Description("公开")]
        Public,

        Count
    }
}
