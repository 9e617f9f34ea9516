using System;

/// <summary>
/// Says where an item property is used (base data, material, optional in the editor); the bits
/// are combined with |. Extension.CheckUsage reads it.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class ItemPropertyAttribute : Attribute
{
    public ItemPropertyType PropertyType;

    public ItemPropertyAttribute(ItemPropertyType propertyType)
    {
        PropertyType = propertyType;
    }
}
