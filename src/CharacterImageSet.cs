using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A character portrait: either one custom picture (CustomSP) or a set of image parts keyed by
/// (int)CharacterImagePartType, drawn for a gender. A shadow set stands for an unknown face. A
/// temporary set comes from CharacterModel's pool and goes back there when it is replaced.
/// </summary>
public class CharacterImageSet
{
    public Dictionary<int, CharacterImagePart> PartDict;
    public string CustomSP;
    public int Gender;
    public bool IsShadow;
    public bool PlayerImported;

    private bool mTemporary;

    public void SetTemporary()
    {
        mTemporary = true;
    }

    public bool IsTemporary()
    {
        return mTemporary;
    }

    /// <summary>
    /// Every part of the standard config gets a random sprite, size and offset as its part config
    /// allows; the middle and back hair then follow the fore hair.
    /// </summary>
    public static CharacterImageSet GetRandom(int gender)
    {
        var set = CreateParts(gender);
        set.Random();
        return set;
    }

    /// <summary>
    /// Every part gets a random sprite at its standard size and position.
    /// </summary>
    public static CharacterImageSet GetStandard(int gender)
    {
        var set = CreateParts(gender);
        foreach (var part in set.PartDict.Values)
        {
            part.RandomSP(gender);
        }
        set.ApplyHairData();
        return set;
    }

    /// <summary>
    /// Every part gets the first sprite of its list for the gender (none for the beard).
    /// </summary>
    public static CharacterImageSet GetDefault(int gender)
    {
        var set = CreateParts(gender);
        foreach (var part in set.PartDict.Values)
        {
            part.SetDefaultSP(gender);
        }
        set.ApplyHairData();
        return set;
    }

    private static CharacterImageSet CreateParts(int gender)
    {
        var set = new CharacterImageSet
        {
            Gender = gender,
            PartDict = new Dictionary<int, CharacterImagePart>()
        };
        foreach (var kv in CharacterImageManager.StandardConfig.PartConfigDict)
        {
            set.PartDict[(int)kv.Key] = new CharacterImagePart
            {
                PartType = kv.Key,
                SizeRatio = 1f,
            };
        }
        return set;
    }

    /// <summary>
    /// Rolls every part again for the set's gender.
    /// </summary>
    public void Random()
    {
        if (PartDict == null)
            return;
        foreach (var part in PartDict.Values)
        {
            part.RandomData(Gender);
        }
        ApplyHairData();
    }

    /// <summary>
    /// Rolls the fore hair again; the middle and back hair follow it.
    /// </summary>
    public void RandomHair()
    {
        if (PartDict == null)
            return;
        if (PartDict.TryGetValue((int)CharacterImagePartType.ForeHair, out var foreHair))
        {
            foreHair.RandomData(Gender);
        }
        ApplyHairData();
    }

    /// <summary>
    /// Sets the middle and back hair sprites that the config pairs with the fore hair sprite.
    /// </summary>
    private void ApplyHairData()
    {
        if (!PartDict.TryGetValue((int)CharacterImagePartType.ForeHair, out var foreHair) || foreHair.SPName == null)
            return;
        var hairDataMap = CharacterImageManager.StandardConfig.HairDataMap;
        if (hairDataMap == null || !hairDataMap.TryGetValue(foreHair.SPName, out var hairData))
            return;
        if (PartDict.TryGetValue((int)CharacterImagePartType.MiddleHair, out var middleHair))
        {
            middleHair.SetSP(hairData.Mhair, true);
        }
        if (PartDict.TryGetValue((int)CharacterImagePartType.BackHair, out var backHair))
        {
            backHair.SetSP(hairData.Bhair, true);
        }
    }

    /// <summary>
    /// A copy whose parts are copies too, so editing it leaves this set unchanged. The copy is not
    /// temporary.
    /// </summary>
    public CharacterImageSet Clone()
    {
        var set = new CharacterImageSet
        {
            CustomSP = CustomSP,
            Gender = Gender,
            IsShadow = IsShadow,
            PlayerImported = PlayerImported,
        };
        if (PartDict != null)
        {
            set.PartDict = new Dictionary<int, CharacterImagePart>();
            foreach (var kv in PartDict)
            {
                set.PartDict[kv.Key] = new CharacterImagePart
                {
                    PartType = kv.Value.PartType,
                    SPName = kv.Value.SPName,
                    SizeRatio = kv.Value.SizeRatio,
                    PosOffset = kv.Value.PosOffset,
                };
            }
        }
        return set;
    }

    /// <summary>
    /// Reads what Export writes: the parts as an array of CharacterImagePart arrays, keyed again by
    /// their part type. Missing fields keep their defaults.
    /// </summary>
    public static CharacterImageSet Convert(IJsonWrapper input)
    {
        var set = new CharacterImageSet();
        if (input.TryGetData(nameof(PartDict), out var data) && data is IList list)
        {
            set.PartDict = new Dictionary<int, CharacterImagePart>();
            foreach (IJsonWrapper partJson in list)
            {
                var part = CharacterImagePart.Convert(partJson);
                set.PartDict[(int)part.PartType] = part;
            }
        }
        if (input.TryGetData(nameof(CustomSP), out data))
            set.CustomSP = data?.GetString();
        if (input.TryGetData(nameof(Gender), out data))
            set.Gender = data.GetInt();
        if (input.TryGetData(nameof(IsShadow), out data))
            set.IsShadow = data.GetBoolean();
        if (input.TryGetData(nameof(PlayerImported), out data))
            set.PlayerImported = data.GetBoolean();
        return set;
    }

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        if (PartDict != null)
        {
            writer.WritePropertyName(nameof(PartDict));
            writer.WriteArrayStart();
            foreach (var part in PartDict.Values)
            {
                CharacterImagePart.Exporter(part, writer);
            }
            writer.WriteArrayEnd();
        }
        if (CustomSP != null)
        {
            writer.WritePropertyName(nameof(CustomSP));
            writer.Write(CustomSP);
        }
        writer.WritePropertyName(nameof(Gender));
        writer.Write(Gender);
        writer.WritePropertyName(nameof(IsShadow));
        writer.Write(IsShadow);
        writer.WritePropertyName(nameof(PlayerImported));
        writer.Write(PlayerImported);
        writer.WriteObjectEnd();
    }
}
