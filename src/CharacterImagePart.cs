/*
 * Describes one part of a character portrait: which sprite to draw, its scale and its offset.
 * Exporter and Convert write and read it as a five-element JSON array. The other methods pick the
 * sprite from CharacterImageManager's per-part, per-gender lists, either at random within the
 * part's configured limits or as the list's first entry.
 */
using System;
using Custom;
using LitJson;
using UnityEngine;

[Serializable]
public class CharacterImagePart
{
    public CharacterImagePartType PartType;
    public string SPName;
    public float SizeRatio;
    public Vector2 PosOffset;

    /// <summary>
    /// The order is PartType as an int, SPName, SizeRatio, PosOffset.x, PosOffset.y, for example
    /// [2, "a", 1.0, 0.1, -0.2]; Convert reads the same indices, so both must change together.
    /// </summary>
    public static void Exporter(CharacterImagePart part, JsonStreamWriter writer)
    {
        writer.WriteArrayStart();

        writer.Write((int)part.PartType);
        writer.Write(part.SPName);
        writer.Write(part.SizeRatio);
        writer.Write(part.PosOffset.x);
        writer.Write(part.PosOffset.y);

        writer.WriteArrayEnd();
    }

    public static CharacterImagePart Convert(IJsonWrapper input)
    {
        CharacterImagePart part = new CharacterImagePart();
        var arr = (System.Collections.IList)input;

        part.PartType = (CharacterImagePartType)((IJsonWrapper)arr[0]).GetInt();
        // SPName may be stored as JSON null, and the ?. turns that into a null name.
        part.SPName = ((IJsonWrapper)arr[1])?.GetString();
        part.SizeRatio = (float)((IJsonWrapper)arr[2]).GetDouble();
        part.PosOffset = new Vector2()
        {
            x = (float)((IJsonWrapper)arr[3]).GetDouble(),
            y = (float)((IJsonWrapper)arr[4]).GetDouble()
        };

        return part;
    }

    public void RandomData(int gender)
    {
        SPName = null;

        // SPName is cleared before this early return, but SizeRatio and PosOffset keep their old
        // values when the gender's list is empty.
        var spList = CharacterImageManager.ListDict[PartType].SpLongNameLists[gender];
        if (spList.Count == 0)
        {
            return;
        }
            
        SizeRatio = 1f;
        PosOffset = Vector2.zero;

        CharacterImageConfig config = CharacterImageManager.StandardConfig;
        // A part with no config entry, or one marked ForbidRandom, ends with no sprite and the
        // default scale and offset.
        if(config.PartConfigDict.TryGetValue(PartType, out var partConfig))
        {
            if (
            partConfig.ForbidRandom)
            {
                return;
            }

            // Half the time scale and offset are randomized, and each range is used only when its
            // min and max differ.
            if (UnityEngine.Random.value < 0.5f)
            {

                if (!Mathf.Approximately(partConfig.SizeRatioMin, partConfig.SizeRatioMax))
                {
                    SizeRatio = UnityEngine.Random.Range(partConfig.SizeRatioMin, partConfig.SizeRatioMax);
                }

                float xOffset = 0f;
                float yOffset = 0f;

                if (!Mathf.Approximately(partConfig.PosRatioXMin, partConfig.PosRatioXMax))
                {
                    xOffset = UnityEngine.Random.Range(partConfig.PosRatioXMin, partConfig.PosRatioXMax);
                }
                if (!Mathf.Approximately(partConfig.PosRatioYMin, partConfig.PosRatioYMax))
                {
                    yOffset = UnityEngine.Random.Range(partConfig.PosRatioYMin, partConfig.PosRatioYMax);
                }
                PosOffset = new Vector2(xOffset, yOffset);
            }

            if (partConfig.Nullable)
            {
                // The int overload excludes the upper bound, so the roll covers -1 to Count - 1,
                // and -1 leaves the part empty; with 3 sprites that is a 1 in 4 chance.
                int ran = UnityEngine.Random.Range(-1, spList.Count);
                if (ran >= 0)
                {
                    SPName = spList[ran];
                }
            }
            else
            {
                SPName = spList.GetRandomValue();
            }
        }

    }

    public string RandomSP(int gender, bool resetValue = true)
    {
        if (resetValue)
        {
            SizeRatio = 1f;
            PosOffset = Vector2.zero;
        }

        SPName = null;
        var spList = CharacterImageManager.ListDict[PartType].SpLongNameLists[gender];
        if (spList.Count == 0) return null;

        SPName = spList.GetRandomValue();
        return SPName;
    }

    public void SetSP(string spName, bool resetValue = true)
    {
        if (resetValue)
        {
            SizeRatio = 1f;
            PosOffset = Vector2.zero;
        }

        SPName = spName;
    }

    public string SetDefaultSP(int gender)
    {
        SizeRatio = 1f;
        PosOffset = Vector2.zero;
        SPName = null;

        // Beard has no default sprite and always resets to empty.
        if (PartType == CharacterImagePartType.Beard)
        {
            return null;
        }

        var spList = CharacterImageManager.ListDict[PartType].SpLongNameLists[gender];
        if (spList.Count == 0) return null;

        SPName = spList[0];
        return SPName;
    }
}
