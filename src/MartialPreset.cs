/*
 * MartialPreset stores a snapshot of the main and secondary equipped martial skills, keyed by int.
 * MartialPresetGroup holds numbered presets and a current index. GetPreset creates a preset on
 * first request and makes sure both maps exist, so the Set methods called on it do not meet null
 * maps.
 */
using System.Collections.Generic;
using UnityEngine;


public class MartialPreset
{
    public Dictionary<int, string> MainMartialMap;
    public Dictionary<int, string> SecondMartialMap;

    public void Set(Character character)
    {
        // Each map is cleared before copying, so a character with no equipped martials leaves that
        // side of the preset empty.
        MainMartialMap.Clear();
        if (character.EquipMartials != null)
        {
            foreach (var kvp in character.EquipMartials)
            {
                MainMartialMap[kvp.Key] = kvp.Value;
            }
        }

        SecondMartialMap.Clear();
        if (character.SecondEquipMartials != null)
        {
            foreach (var kvp in character.SecondEquipMartials)
            {
                SecondMartialMap[kvp.Key] = kvp.Value;
            }
        }
    }

    public void Set(MartialPreset other)
    {
        MainMartialMap.Clear();
        SecondMartialMap.Clear();
        // Both source maps must be non-null. Add cannot hit a duplicate key because the targets
        // were just cleared and the source keys are unique.
        foreach(var kvp in other.MainMartialMap)
        {
            MainMartialMap.Add(kvp.Key, kvp.Value);
        }
        foreach (var kvp in other.SecondMartialMap)
        {
            SecondMartialMap.Add(kvp.Key, kvp.Value);
        }
    }
}

public class MartialPresetGroup
{
    // 类型对应的预设下标
    public int CurrentIdx;
    // 预设
    public Dictionary<int, MartialPreset> Presets;
    public MartialPreset GetPreset(int index)
    {
        // A missing index creates and stores an empty preset, so asking for any index, such as 5,
        // adds it to Presets.
        if (!Presets.TryGetValue(index, out var preset))
        {
            preset = new MartialPreset();
            Presets[index] = preset;
        }
        if(preset.MainMartialMap == null)
        {
            preset.MainMartialMap = new Dictionary<int, string>();
        }
        if (preset.SecondMartialMap == null)
        {
            preset.SecondMartialMap = new Dictionary<int, string>();
        }
        return preset;
    }
}
