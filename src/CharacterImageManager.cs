using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Character portrait assets: the standard image config (part layout, shadow and quest-message
/// sets, the empty sprite) and, for every image part, the built-in sprites it can use per gender.
/// A part sprite is named "{PartType}_{gender}_..." (for example "Face_1_03.png"); its aged
/// variant, when there is one, carries "_old" before the extension ("Face_1_03_old.png").
/// </summary>
public static class CharacterImageManager
{
    public const int GenderCount = 5;
    private const string OldAgeSuffix = "_old";

    public static CharacterImageConfig StandardConfig;

    public static Dictionary<CharacterImagePartType, CharacterPartImageList> ListDict = new Dictionary<CharacterImagePartType, CharacterPartImageList>();

    /// <summary>
    /// Reads the standard config and sorts the built-in sprites into the part lists. The editable
    /// assets must be loaded first.
    /// </summary>
    public static void Init()
    {
        CharacterImageConfig.LoadConfig();

        ListDict.Clear();
        for (CharacterImagePartType partType = 0; partType < CharacterImagePartType.Count; partType++)
        {
            CharacterPartImageList list = new CharacterPartImageList();
            list.SpLongNameLists = new List<string>[GenderCount];
            for (int gender = 0; gender < GenderCount; gender++)
            {
                list.SpLongNameLists[gender] = new List<string>();
            }
            ListDict[partType] = list;
        }

        foreach (AnimSprite sprite in EditableAssetsManager.NativeSprites.Values)
        {
            string name = Path.GetFileNameWithoutExtension(sprite.LongName);
            if (name.EndsWith(OldAgeSuffix, StringComparison.Ordinal))
            {
                continue;
            }
            string[] parts = name.Split('_');
            if (parts.Length < 3
                || !Enum.TryParse(parts[0], out CharacterImagePartType partType)
                || !ListDict.TryGetValue(partType, out CharacterPartImageList list)
                || !int.TryParse(parts[1], out int gender)
                || gender < 0 || gender >= GenderCount)
            {
                continue;
            }
            list.SpLongNameLists[gender].Add(sprite.LongName);
        }
        foreach (CharacterPartImageList list in ListDict.Values)
        {
            foreach (List<string> names in list.SpLongNameLists)
            {
                names.Sort(Custom.Util.numericComparer);
            }
        }
    }

    /// <summary>
    /// The aged variant of a part sprite, or null when it has none.
    /// </summary>
    public static string GetOldAgeSpName(string spName)
    {
        if (string.IsNullOrEmpty(spName))
        {
            return null;
        }
        string extension = Path.GetExtension(spName);
        string oldAgeName = spName.Substring(0, spName.Length - extension.Length) + OldAgeSuffix + extension;
        return EditableAssetsManager.IsSpriteExists(oldAgeName) ? oldAgeName : null;
    }

    public static CharacterImageSet GetShadowSet(int gender)
    {
        StandardConfig.ShadowSetMap.TryGetValue(gender, out CharacterImageSet set);
        return set;
    }

    public static string GetShadowImage(int gender)
    {
        StandardConfig.ShadowImageMap.TryGetValue(gender, out string image);
        return image;
    }

    public static CharacterImageSet GetQuestMessageSet()
    {
        return StandardConfig.QuestMessageSet;
    }

    public static string GetEmptyPng()
    {
        return StandardConfig.EmptyPng;
    }
}
