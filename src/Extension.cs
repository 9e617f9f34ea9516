/*
 * Extension methods for enums, strings, lists, dictionaries and Unity components. Most enum
 * helpers find the member's field by the value's ToString name and read one attribute from it
 * through reflection on every call. Those that check for a missing field fall back to a default
 * when the value matches no single defined member, such as an undefined number or a combination of
 * flags. Only CheckUsage keeps its lookups, in ItemPropertyAttributeCache. The collection helpers
 * pick random items with UnityEngine.Random, shuffle, swap and compact lists in place. CloneObject
 * deep-copies by recursing through arrays, lists, dictionaries and reflected fields and
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = System.Object;

public static class  Extension
{
    /// <summary>
    /// Returns the LocalizationManager text for the member's LanguageTextAttribute.TextID. An
    /// undefined value or a member without the attribute gives an empty string.
    /// </summary>
    public static string GetLanguageText(this Enum value)
    {
        Type type = value.GetType();
        FieldInfo field = type.GetField(value.ToString());
        if (field != null && field.IsDefined(typeof(LanguageTextAttribute), true))
        {
            var attribute = field.GetCustomAttribute(typeof(LanguageTextAttribute), true) as LanguageTextAttribute;
            return Singleton<LocalizationManager>.Instance.GetText(attribute.TextID);
        }
        return string.Empty;
    }

    public static string ToChinese(this Enum value)
    {
        Type type = value.GetType();
        // For a [Flags] enum, every defined member whose bits are all set in value adds its
        // Description, or its name when it has none, joined by " | ". For example, value A|C gives
        // "descA | descC". HasFlag is true for a member equal to zero, so such a member is listed
        // for every value.
        if (type.IsDefined(typeof(FlagsAttribute)))
        {
            List<string> names = ListPool<string>.Get();
            Array values = Enum.GetValues(type);
            foreach (Enum flag in values)
            {
                if (!value.HasFlag(flag))
                    continue;

                FieldInfo flagField = type.GetField(flag.ToString());
                if (flagField.IsDefined(typeof(DescriptionAttribute), true))
                {
                    var description = flagField.GetCustomAttribute(typeof(DescriptionAttribute), true) as DescriptionAttribute;
                    names.Add(description.Description);
                }
                else
                {
                    names.Add(flag.ToString());
                }
            }
            string result = string.Join(" | ", names);
            // The pooled list is recycled only after string.Join has copied its items into the
            // result.
            ListPool<string>.Recycle(names);
            return result;
        }

        // On the non-flags path the result is the member's Description, or else its name. A number
        // with no defined member gets the fixed fallback text below.
        FieldInfo field = type.GetField(value.ToString());
        if (field != null)
        {
            var attribute = field.GetCustomAttribute(typeof(DescriptionAttribute), true);
            if (attribute != null)
                return (attribute as DescriptionAttribute).Description;
            return value.ToString();
        }
        return "无";
    }

    public static string GetCustomTooltip(this Enum value)
    {
        Type type = value.GetType();
        FieldInfo field = type.GetField(value.ToString());
        if (field != null && field.IsDefined(typeof(ToolTipAttribute), true))
        {
            var attribute = field.GetCustomAttribute(typeof(ToolTipAttribute), true) as ToolTipAttribute;
            return attribute.Tooltip;
        }
        return string.Empty;
    }

    /// <summary>
    /// Unlike the text helpers, the fallback here is null rather than an empty string, so callers
    /// can tell a missing attribute from an empty Flag.
    /// </summary>
    public static string GetCustomFlag(this Enum value)
    {
        Type type = value.GetType();
        FieldInfo field = type.GetField(value.ToString());
        if (field != null && field.IsDefined(typeof(CustomFlagAttribute), true))
        {
            var attribute = field.GetCustomAttribute(typeof(CustomFlagAttribute), true) as CustomFlagAttribute;
            return attribute.Flag;
        }
        return null;
    }

    /// <summary>
    /// A missing attribute and [Bool(false)] both give false, so the result cannot tell them apart.
    /// </summary>
    public static bool GetBoolValue(this Enum value)
    {
        Type type = value.GetType();
        FieldInfo field = type.GetField(value.ToString());
        if (field != null && field.IsDefined(typeof(BoolAttribute), true))
        {
            var attribute = field.GetCustomAttribute(typeof(BoolAttribute), true) as BoolAttribute;
            return attribute.Value;
        }
        return false;
    }

    /// <summary>
    /// The fallback (0, 0) looks the same as a declared RangeInt(0, 0).
    /// </summary>
    public static (int, int) GetRangeInt(this Enum value)
    {
        Type type = value.GetType();
        FieldInfo field = type.GetField(value.ToString());
        if (field != null && field.IsDefined(typeof(RangeIntAttribute), true))
        {
            var attribute = field.GetCustomAttribute(typeof(RangeIntAttribute), true) as RangeIntAttribute;
            return (attribute.Min, attribute.Max);
        }
        return (0, 0);
    }

    /// <summary>
    /// The first ItemPropertyAttribute found is cached per value, and an absent one is cached as
    /// null. Reflection therefore runs once per value, and later calls only test the bits.
    /// </summary>
    public static bool CheckUsage(this ItemProperty itemProperty, ItemPropertyType usage)
    {
        if (!ItemPropertyAttributeCache.AttributeCache.TryGetValue(itemProperty, out var attribute))
        {
            Type type = itemProperty.GetType();
            // The value must be a defined member, because the field found by its FastToString name
            // is used without a null check.
            FieldInfo field = type.GetField(itemProperty.FastToString((int)itemProperty));
            var attributes = field.GetCustomAttributes(typeof(ItemPropertyAttribute), true);

            if (attributes.Length > 0)
            {
                attribute = (ItemPropertyAttribute)attributes[0];
                ItemPropertyAttributeCache.AttributeCache[itemProperty] = attribute;
            }
            else
            {
                ItemPropertyAttributeCache.AttributeCache[itemProperty] = null;
            }
        }

        if (attribute != null)
        {
            // Every bit of usage must be set: PropertyType = A|B passes usage A but fails usage
            // A|C. A usage of zero passes for any value that has the attribute.
            return (attribute.PropertyType & usage) == usage;
        }
        return false;
    }
    /// <summary>
    /// True only when all bits of targetResult are set in result, so a zero targetResult always
    /// matches.
    /// </summary>
    public static bool CheckFlag(this BattleActionResult result, BattleActionResult targetResult)
    {
        return (result & targetResult) == targetResult;
    }
    public static bool CheckFlag(this ModifierFlags flag, ModifierFlags targetFlag)
    {
        return (flag & targetFlag) == targetFlag;
    }
    /// <summary>
    /// The MartialMoveProperty helpers reflect MartialMovesPropertyAttribute on each call and use
    /// the field without a null check, so property must be a defined member. Members without the
    /// attribute give false, or an empty string for the comment.
    /// </summary>
    public static bool CheckShowFlag(this MartialMoveProperty property)
    {
        Type type = property.GetType();
        FieldInfo field = type.GetField(property.ToString());
        var attributes = field.GetCustomAttributes(typeof(MartialMovesPropertyAttribute), true);
        if (attributes.Length > 0)
        {
            return (attributes[0] as MartialMovesPropertyAttribute).ShowOnEditor;
        }
        return false;
    }

    public static bool IsFloat(this MartialMoveProperty property)
    {
        Type type = property.GetType();
        FieldInfo field = type.GetField(property.ToString());
        var attributes = field.GetCustomAttributes(typeof(MartialMovesPropertyAttribute), true);
        if (attributes.Length > 0)
        {
            return (attributes[0] as MartialMovesPropertyAttribute).IsFloat;
        }
        return false;
    }

    public static bool CheckShowNormalFlag(this MartialMoveProperty property)
    {
        Type type = property.GetType();
        FieldInfo field = type.GetField(property.ToString());
        var attributes = field.GetCustomAttributes(typeof(MartialMovesPropertyAttribute), true);
        if (attributes.Length > 0)
        {
            return (attributes[0] as MartialMovesPropertyAttribute).ShowForNormal;
        }
        return false;
    }

    public static string GetMovesPropertyComment(this MartialMoveProperty property)
    {
        Type type = property.GetType();
        FieldInfo field = type.GetField(property.ToString());
        var attributes = field.GetCustomAttributes(typeof(MartialMovesPropertyAttribute), true);
        if (attributes.Length > 0)
        {
            return (attributes[0] as MartialMovesPropertyAttribute).Comment;
        }
        return string.Empty;
    }

    /// <summary>
    /// The int is read as a GenderType and matched against the corresponding GenderRequirement bit,
    /// since the two are separate enums. For example, Female passes a requirement of Male|Female. A
    /// number outside the five listed cases gives false.
    /// </summary>
    public static bool IsMatchGender(this GenderRequirement genderRequirement, int gender)
    {
        GenderType genderType = (GenderType)gender;
        switch (genderType)
        {
            case GenderType.Male:
                return (genderRequirement & GenderRequirement.Male) == GenderRequirement.Male;
            case GenderType.Female:
                return (genderRequirement & GenderRequirement.Female) == GenderRequirement.Female;
            case GenderType.Animal:
                return (genderRequirement & GenderRequirement.Animal) == GenderRequirement.Animal;
            case GenderType.Eunuch:
                return (genderRequirement & GenderRequirement.Eunuch) == GenderRequirement.Eunuch;
            case GenderType.Robot:
                return (genderRequirement & GenderRequirement.Robot) == GenderRequirement.Robot;
        }
        return false;
    }

    /// <summary>
    /// Same mapping from ChrNature to NatureRequirement bits; a number outside the listed cases
    /// gives false.
    /// </summary>
    public static bool IsMatchNature(this NatureRequirement natureRequirement, int nature)
    {
        ChrNature chrNature = (ChrNature)nature;
        switch (chrNature)
        {
            case ChrNature.Frank:
                return (natureRequirement & NatureRequirement.Frank) == NatureRequirement.Frank;
            case ChrNature.Sinister:
                return (natureRequirement & NatureRequirement.Sinister) == NatureRequirement.Sinister;
            case ChrNature.Cunning:
                return (natureRequirement & NatureRequirement.Cunning) == NatureRequirement.Cunning;
            case ChrNature.Cruel:
                return (natureRequirement & NatureRequirement.Cruel) == NatureRequirement.Cruel;
            case ChrNature.Honest:
                return (natureRequirement & NatureRequirement.Honest) == NatureRequirement.Honest;
        }
        return false;
    }

    /// <summary>
    /// Maps each comparison to a single symbol, using full-width forms for &lt;, &gt; and =. An
    /// unlisted value gives an empty string.
    /// </summary>
    public static string GetString(this CompareType compareType)
    {
        switch (compareType)
        {
            case CompareType.Less:
                return "＜";
            case CompareType.LessOrEqual:
                return "≤";
            case CompareType.Greater:
                return "＞";
            case CompareType.GreaterOrEqual:
                return "≥";
            case CompareType.Equal:
                return "＝";
            case CompareType.NotEqual:
                return "≠";
        }
        return string.Empty;
    }

    public static string ReplaceParam(this string origin, string key, string value)
    {
        // key selects the placeholder text from LocalizationManager.FormatParamMap, and every
        // occurrence of that placeholder in origin is replaced.
        return origin.Replace(Singleton<LocalizationManager>.Instance.FormatParamMap[key], value);
    }

    public static void ReplaceParam(this System.Text.StringBuilder stringBuilder, string key, string value)
    {
        // Same substitution, applied in place on the builder instead of returning a new string.
        stringBuilder.Replace(Singleton<LocalizationManager>.Instance.FormatParamMap[key], value);
    }

    /// <summary>
    /// The text without its color tags (see TextFormater.StripColorTags).
    /// </summary>
    public static string StripColorTags(this string input)
    {
        return TextFormater.StripColorTags(input);
    }

    /// <summary>
    /// The text without its {n} placeholders (see TextFormater.StripIndexPlaceholders).
    /// </summary>
    public static string StripIndexPlaceholders(this string input)
    {
        return TextFormater.StripIndexPlaceholders(input);
    }

    /// <summary>
    /// 返回随机值，如果列表数量为0，返回默认值
    /// </summary>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetRandomValue<T>(this List<T> list)
    {
        if (list.Count > 0)
        {
            // The int overload of Random.Range excludes its maximum, so id lies in 0..Count-1.
            int id = UnityEngine.Random.Range(0, list.Count);
            return list[id];
        }
        else
            return default;
    }
    
    /// <summary>
    /// Copies the keys into a list borrowed from ListPool for the using block and picks one with
    /// GetRandomValue. A null or empty map gives default.
    /// </summary>
    public static T1 GetRandomKey<T1,T2>(this Dictionary<T1, T2> map)
    {
        using (ListPool<T1>.Block(out List<T1> list))
        {
            if (map != null)
            {
                list.AddRange(map.Keys);
            }
            if (list.Count > 0)
            {
                return list.GetRandomValue();
            }
            return default;
        }
    }
    
    /// <summary>
    /// Same as GetRandomKey but draws from the values, so a value stored under several keys is
    /// proportionally more likely.
    /// </summary>
    public static T2 GetRandomValue<T1,T2>(this Dictionary<T1, T2> map)
    {
        using (ListPool<T2>.Block(out List<T2> list))
        {
            if (map != null)
            {
                list.AddRange(map.Values);
            }
            if (list.Count > 0)
            {
                return list.GetRandomValue();
            }
            return default;
        }
    }

    /// <summary>
    /// 随机排序
    /// </summary>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    public static void RandomSort<T>(this List<T> list)
    {
        // Fisher–Yates shuffle: slot i swaps with a random index in [i, Count), which may be i
        // itself. The last slot is skipped because it has only one choice, so for 3 items i takes
        // 0 and 1. Lists of 0 or 1 items are left unchanged.
        for (int i = 0; i < list.Count - 1; ++i)
        {
            var index = UnityEngine.Random.Range(i, list.Count);
            T tmp = list[i];
            list[i] = list[index];
            list[index] = tmp;
        }
    }

    /// <summary>
    /// Removes every item equal to value, using the default equality comparer, in one order-keeping
    /// O(n) pass and then trims the tail once. For example, [1,2,1,3] with value 1 writes 2 and 3
    /// into slots 0 and 1, then removes 2 items, leaving [2,3].
    /// </summary>
    public static void RemoveAll<T>(this List<T> list, T value)
    {
        if (list == null || list.Count == 0)
            return;

        var comparer = EqualityComparer<T>.Default;
        
        int writeIndex = 0;
        for (int i = 0; i < list.Count; i++)
        {
            T item = list[i];
            // 使用 comparer 比较当前元素是否与目标值一致
            if (!comparer.Equals(item, value))
            {
                list[writeIndex] = item; // i >= writeIndex，向原位置写入
                writeIndex++;
            }
        }

        int removeCount = list.Count - writeIndex;
        if (removeCount > 0)
        {
            list.RemoveRange(writeIndex, removeCount);
        }
    }
    
    /// <summary>
    /// Same compaction for a list of pairs: it removes pairs whose first item equals value,
    /// whatever the second item is.
    /// </summary>
    public static void RemoveAll<T,K>(this List<(T,K)> list, T value)
    {
        if (list == null || list.Count == 0)
            return;

        var comparer = EqualityComparer<T>.Default;
        
        int writeIndex = 0;
        for (int i = 0; i < list.Count; i++)
        {
            (T,K) item = list[i];
            // 使用 comparer 比较当前元素是否与目标值一致
            if (!comparer.Equals(item.Item1, value))
            {
                list[writeIndex] = item; // i >= writeIndex，向原位置写入
                writeIndex++;
            }
        }

        int removeCount = list.Count - writeIndex;
        if (removeCount > 0)
        {
            list.RemoveRange(writeIndex, removeCount);
        }
    }
    
    /// <summary>
    /// Deep copy by reflection. objSource must be non-null, and every class, list or dictionary
    /// type met must have a public parameterless constructor for Activator.CreateInstance.
    /// References shared inside the source become separate copies. Value types are copied as they
    /// are, so references held inside a struct are not cloned.
    /// </summary>
    public static T CloneObject<T>(this T objSource, bool clonePrivate = true)
    {
        //获取类型
        Type _type = objSource.GetType();
		
        //如果传入值类型或字符串则直接返回
        object objret;
        if (_type.IsValueType || objSource is string)
        {
            objret = objSource;
        }
        else if (_type.IsArray)
        {
            //如果传入对象是数组
            //创建新实例
            //遍历进行复制
            Type _elemType = _type.GetElementType();
            var fieldRef = objSource as Array;
            Array _thisObj = Array.CreateInstance(_elemType, fieldRef.Length);
            for (int i = 0; i < fieldRef.Length; i++)
            {
                if (fieldRef.GetValue(i) != null)
                {
                    // Null elements stay null. Other elements are cloned with T as object, so the
                    // recursion dispatches on each element's runtime type.
                    _thisObj.SetValue(CloneObject(fieldRef.GetValue(i)), i);
                }
            }
			
            // The new array already has the source type, so ChangeType only passes it through
            // before the cast.
            return (T)Convert.ChangeType(_thisObj, _type);
        }
        else if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>))
        {
            //如果传入的对象是列表
            //创建新实例
            //遍历进行复制
            var _thisObj = Activator.CreateInstance(_type) as IList;
            foreach (var item in objSource as IList)
            {
                _thisObj.Add(CloneObject(item));
            }
				
            return (T)_thisObj;
        }
        else if (_type.GetInterface("System.Collections.IDictionary") != null)
        {
            //如果传入的类型是字典
            //创建新实例
            //遍历赋值
            var _thisObj = Activator.CreateInstance(_type) as IDictionary;
            var fieldRef = objSource as IDictionary;
            // Keys are cloned as well as values, so a key of a class type becomes a new object in
            // the copy.
            foreach (var Key in fieldRef.Keys)
            {
                _thisObj.Add(CloneObject(Key), CloneObject(fieldRef[Key]));
            }
				
            return (T)_thisObj;
        }
        else
        {
            //如果判断不在以上三种情况则判断为一般类

            //判断是否克隆私有域
            BindingFlags bindingFlags;
            // clonePrivate is not passed to the recursive calls, so nested objects are always
            // cloned with their private members included.
            if (clonePrivate)
            {
                bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            }
            else
            {
                bindingFlags = BindingFlags.Public |  BindingFlags.Instance;
            }

            //创建新实例
            objret = Activator.CreateInstance(_type);
            //克隆域
            var memObj = _type.GetFields(bindingFlags);
            // GetFields with these flags omits private fields declared in base classes, so those
            // keep whatever the constructor set.
            foreach (var member in memObj)
            {
                // Fields marked NonClonedFieldAttribute, like null fields below, keep the value
                // the new instance's constructor gave them, which may differ from the source.
                if(member.IsDefined(typeof(NonClonedFieldAttribute), true))
                    continue;

                object fieldRef = member.GetValue(objSource);
                if (fieldRef == null)
                    continue;
                Type fieldRefType = fieldRef.GetType();
                // Value types (enums included) and strings are assigned directly; anything else is
                // cloned recursively.
                if (fieldRefType.IsValueType || fieldRefType.Equals(typeof(string)) || fieldRefType.IsEnum)
                {
                    member.SetValue(objret, fieldRef);
                }
                else
                {
                    member.SetValue(objret, CloneObject(fieldRef));
                }
            }

            //克隆属性
            var memProperties = _type.GetProperties(bindingFlags);
            // When clonePrivate includes an auto-property's private backing field, that value was
            // already cloned above. It is cloned again here and written over the first copy.
            foreach (var member in memProperties)
            {
                //只克隆可写属性
                if(!member.CanWrite)
                    continue;
				
                //跳过索引器
                if (member.GetIndexParameters().Length > 0)
                    continue;
				
                if(member.IsDefined(typeof(NonClonedPropertyAttribute), true))
                    continue;
                
                object fieldRef = member.GetValue(objSource);
                if (fieldRef==null)
                    continue;
				
                Type fieldRefType = fieldRef.GetType();
                if (fieldRefType.IsValueType || fieldRefType == typeof(string) || fieldRefType.IsEnum)
                {
                    member.SetValue(objret, fieldRef);
                }
                else
                {
                    member.SetValue(objret, CloneObject(fieldRef));
                }
            }
        }

        return (T)objret;
    }

    /// <summary>
    /// Returns true only when an exchange happened. A null list, an index outside 0..Count-1, or
    /// two equal indices leave the list untouched and return false.
    /// </summary>
    public static bool Swap<T>(this List<T> list, int index1, int index2)
    {
        if (list == null)
            return false;
        if (index1 < 0 || index1 >= list.Count)
            return false;
        if (index2 < 0 || index2 >= list.Count)
            return false;

        if (index1 == index2)
            return false;

        T temp = list[index2];
        list[index2] = list[index1];
        list[index1] = temp;
        return true;
    }

    public static bool ContainsAnyFilter(this string text, string[] filters)
    {
        // Empty text never matches, while a null or empty filter array matches any non-empty text.
        // Empty entries are skipped, and matching is ordinal and case-sensitive.
        if (string.IsNullOrEmpty(text)) return false;
        if (filters == null || filters.Length == 0) return true;

        for (int i = 0, count = filters.Length; i < count; i ++)
        {
            var filter = filters[i];
            if (string.IsNullOrEmpty(filter)) continue;
            if (text.Contains(filter))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 检测富文本可匹配字符串
    /// </summary>
    /// <param name="text"></param>
    /// <param name="filters"></param>
    /// <returns></returns>
    public static bool ContainsAnyFilterIgnoringTags(this string text, string[] filters)
    {
        // Filters are searched only inside plain-text runs between recognised tags, so a filter
        // never matches across a tag. For example, if TryGetRichTagLength recognises <b> and </b>
        // in "ab<b>cd</b>", "cd" matches but "bcd" does not. A '<' that starts no recognised tag
        // counts as plain text.
        if (string.IsNullOrEmpty(text))
            return false;

        if (filters == null || filters.Length == 0)
            return true;

        int i = 0;
        int len = text.Length;

        while (i < len)
        {
            // 检测富文本标签 (< ... >)
            if (text[i] == '<' && TextFormater.TryGetRichTagLength(text, i, out int tagLen))
            {
                // 跳过标签内所有字符
                i += tagLen;
                continue;
            }

            // 当前非标签区段，收集纯文本块
            int blockStart = i;
            // The run ends at the next recognised tag or at the end of the text, leaving i on the
            // tag so the outer loop skips it next.
            while (i < len)
            {
                // 遇到标签则结束当前文本块
                if (text[i] == '<' && TextFormater.TryGetRichTagLength(text, i, out _))
                    break;
                i++;
            }

            int blockEnd = i;
            // 针对这个文本块（blockStart..blockEnd-1）进行过滤检测
            int blockLen = blockEnd - blockStart;
            foreach (var filter in filters)
            {
                if (string.IsNullOrEmpty(filter))
                    continue;
                int filterLen = filter.Length;
                if (blockLen < filterLen)
                    continue; // 本段文本不够长，不可能包含

                // IndexOf 在不含 '<' 的区段内查找子串
                if (text.IndexOf(filter, blockStart, blockLen, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public static bool Contains(this BattleSettings settings, BattleSettings setting)
    {
        // True only when every bit of setting is present: settings A|B contains A but not A|C.
        return (settings & setting) == setting;
    }

    public static bool Contains(this ParamConfigAttributes attributes, ParamConfigAttributes attribute)
    {
        return (attributes & attribute) == attribute;
    }

    /// <summary>
    /// The enum member's number, e.g. for indexing a list laid out in enum order.
    /// </summary>
    public static int ToInt(this Enum value)
    {
        // Convert.ToInt32 throws OverflowException when the underlying number does not fit an int,
        // which can happen for long or uint enums.
        return Convert.ToInt32(value);
    }

    /// <summary>
    /// The component of type T on the object, added first when it has none.
    /// </summary>
    public static T GetOrAddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component
    {
        // AddComponent runs only when GetComponent finds no T on the same GameObject.
        T result = component.GetComponent<T>();
        if (result == null)
        {
            result = component.gameObject.AddComponent<T>();
        }
        return result;
    }
}
