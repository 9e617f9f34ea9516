using System.Collections.Generic;

/// <summary>
/// The sprites that one character image part can use, as sprite long names listed per gender:
/// SpLongNameLists[gender].
/// </summary>
public class CharacterPartImageList
{
    public List<string>[] SpLongNameLists;
}
