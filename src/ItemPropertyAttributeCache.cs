using System.Collections.Generic;

/// <summary>
/// The ItemPropertyAttribute found on each ItemProperty member, filled on first use by
/// Extension.CheckUsage; a member without the attribute is stored as null.
/// </summary>
public static class ItemPropertyAttributeCache
{
    public static Dictionary<ItemProperty, ItemPropertyAttribute> AttributeCache = new Dictionary<ItemProperty, ItemPropertyAttribute>();
}
