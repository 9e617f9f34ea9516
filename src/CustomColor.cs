/*
 * Shared colours in two matching sets: CustomColor holds Color values and ColorCode holds hex
 * strings with the same names. The file also has enum helpers. FastToString memoises an enum
 * value's name in a static dictionary per enum type, under a key the caller supplies.
 * HasAttributes reports whether the field behind an enum value carries a given attribute.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CustomColor
{
    #region 自定义的色盘

    /// <summary>
    /// These are assignable static fields, so a reassignment changes the colour for every reader.
    /// Normal is fully transparent black.
    /// </summary>
    public static Color Teal = new Color(0, 0.78431f, 0.78431f);//#00C8C8
    public static Color Cyan = Color.cyan;//#00ffff
    public static Color Maroon = new Color(128f / 255f, 0, 0);//#800000
    public static Color Red = Color.red;//#ff0000
    public static Color Olive = new Color(128f / 255f, 128f / 255f, 0);//#808000
    public static Color Yellow = Color.yellow;//#ffff00
    public static Color Purple = new Color(128f / 255f, 0, 128f / 255f);//#800080
    public static Color Magenta = Color.magenta;//#ff00ff
    public static Color Navy = new Color(0, 0, 128f / 255f);//#000080
    public static Color Blue = Color.blue;//#0000ff
    public static Color Grey = new Color(128f / 255f, 128f / 255f, 128f / 255f);//#808080
    public static Color Silver = new Color(192f / 255f, 192f / 255f, 192f / 255f);//#c0c0c0
    public static Color White = Color.white;//#ffffff
    public static Color Green = new Color(0, 128f / 255f, 0);//#008000
    public static Color Lime = Color.green;//#00ff00
    public static Color Orange = new Color(1, 165f / 255f, 0);//#ffa500
    public static Color Normal = Color.clear;
    #endregion
}

public class ColorCode
{
    #region 文本颜色代码

    /// <summary>
    /// Constants are copied into calling code when it is compiled, so changing a value takes effect
    /// only in code rebuilt against it.
    /// </summary>
    public const string Teal = "#00C8C8";//#00C8C8
    public const string Cyan = "#00ffff";//#00ffff
    public const string Maroon = "#800000";//#800000
    public const string Red = "#ff0000";//#ff0000
    public const string Olive = "#808000";//#808000
    public const string Yellow = "#ffff00";//#ffff00
    public const string Purple = "#800080";//#800080
    public const string Magenta = "#ff00ff";//#ff00ff
    public const string Navy = "#000080";//#000080
    public const string Blue = "#0000ff";//#0000ff
    public const string Grey = "#808080";//#808080
    public const string Silver = "#c0c0c0";//#c0c0c0
    public const string White = "#ffffff";//#ffffff
    public const string Green = "#008000";//#008000
    public const string Lime = "#00ff00";//#00ff00
    public const string Orange = "#ffa500";//#ffa500
    public const string Normal = "";
    #endregion
}

public static class EnumExtension
{
    public static string FastToString<T>(this T value, int key) where T : struct, IConvertible
    {
        string str;
        // The cache is keyed by the caller's int key, not by the value. The first name stored
        // under a key is returned for that key from then on, even if a different value is passed
        // later.
        if (!EnumCache<T>.NameCache.TryGetValue(key, out str))
        {
            str = value.ToString();
            EnumCache<T>.NameCache[key] = str;
        }

        return str;
    }

    public static bool HasAttributes<T>(this Enum value)
    {
        var type = value.GetType();
        // A value that is not a single named member, such as combined flags, has no matching
        // field. GetField then returns null and GetCustomAttribute throws.
        var fieldInfo = type.GetField(value.ToString());
        var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(T));
        return attribute != null;
    }
}
public static class EnumCache<T>
{
    static EnumCache()
    {
        // Each closed type EnumCache<T> has its own static dictionary, so keys never collide
        // across enum types.
        NameCache = new Dictionary<int, string>();
    }

    public static Dictionary<int, string> NameCache { get; set; }
}
