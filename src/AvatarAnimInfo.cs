/*
 * Describes one avatar animation: its clip name, integer properties keyed by enum name, and a list
 * of effect configs. AddEffect creates that list on first use, and RemoveEffect removes entries by
 * index.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 缓存新建的持久化数据并没什么卵用
/// 如此 做唯一个好处是在实例之间区分了开来
/// 现在是 一个AssetFile周期内 有且只有一份内存数据
/// 
/// </summary>
public class AvatarAnimInfo 
{
    public int ID;
    public string Name;
    public string ClipName;
    public Dictionary< string , int> Properties;
    public List<BattleEffectConfig> EffectList;

    public int GetProperty(AvatarAnimProperty propType)
    {
        int value = 0;
        // A missing key yields 0 because TryGetValue writes the default on failure; Properties
        // must already exist.
        Properties.TryGetValue( propType.ToString() , out value);
        return value;
    }

    public float GetAnimDuration()
    {
        EditableAssetsManager.GetAnim(ClipName, out var clip);

        // A clip that cannot be found gives a duration of 0.1 rather than zero.
        return clip != null ? clip.Length : 0.1f;
    }

    public void SetProperty(string propKey , int value)
    {
        Properties[ propKey ] = value;
    }

    public void AddEffect(string effectName , int duration, int delay = 0, int type = 0)
    {
        if (EffectList == null)
            EffectList = new List<BattleEffectConfig>();

        BattleEffectConfig config = new BattleEffectConfig();
        config.Name = effectName;
        config.Duration = duration;
        config.Type = type;
        config.Delay = delay;

        EffectList.Add( config );
    }

    public void RemoveEffect( int idx )
    {
        // Indices at or past Count are ignored; EffectList must already exist.
        if (EffectList.Count > idx)
        {
            EffectList.RemoveAt( idx );
        }
    }
}
