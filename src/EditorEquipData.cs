/*
 * Holds an editor-defined equipment entry that can be saved, read back and turned into a game
 * item. Export writes an object whose key "0" is an array of ID, InfoID, Amount and
 * NoRandomProperty, plus an optional key "p" mapping property IDs to values. Convert reads that
 * layout, a variant whose key "1" holds properties by name, and a plain object layout whose
 * name-keyed Properties are translated into PropertyMap. CreateItem copies stored properties into
 * a newly generated ItemData and may roll random ones. GetProperty looks in PropertyMap first,
 * then the item info, then per-property defaults, and for equipment derives value and max
 * durability.
 */
using Custom;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using System.Text;

public class EditorEquipData
{
    /// <summary>
    /// 装备id
    /// </summary>
    public int ID;

    /// <summary>
    /// 逻辑信息id
    /// </summary>
    public string InfoID;

    /// <summary>
	/// 个数
    /// </summary>
    public int Amount;

    /// <summary>
    /// 没有随机属性
    /// </summary>
    public bool NoRandomProperty;

    /// <summary>
    /// 属性 PropertyID:value
    /// </summary>
    public Dictionary<int, int> PropertyMap;

    /// <summary>
    /// 属性的名字ID -- 旧存档兼容
    /// </summary>
    public Dictionary<string, int> Properties;

    public static void Export(EditorEquipData itemData, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("0");
        writer.WriteArrayStart();
        writer.Write(itemData.ID);
        writer.Write(itemData.InfoID);

        // Export also normalizes the object: an Amount of zero or less is rewritten to 1 before
        // writing.
        if (itemData.Amount <= 0) { itemData.Amount = 1; }
        writer.Write(itemData.Amount);
        writer.Write(itemData.NoRandomProperty);
        writer.WriteArrayEnd(true);

        // Key "p" is omitted when there are no properties; Convert then leaves PropertyMap empty.
        if (itemData.PropertyMap != null && itemData.PropertyMap.Count > 0)
        {
            writer.WritePropertyName("p");
            writer.WriteObjectStart();
            foreach(var pair in itemData.PropertyMap)
            {
                writer.WritePropertyName(pair.Key.ToString());
                writer.Write(pair.Value);
            }
            writer.WriteObjectEnd(true);
        }
        
        writer.WriteObjectEnd(true);
    }

    public static EditorEquipData Convert(IJsonWrapper input)
    {
        // No "0" key means the plain object layout, mapped field by field by name.
        if (!input.TryGetData("0", out IJsonWrapper data))
        {
            EditorEquipData retValue = input.ToObject<EditorEquipData>();
            retValue.PropertyMap = new Dictionary<int, int>();
            if (retValue.Properties != null)
            {
                foreach(var pair in retValue.Properties)
                {
                    // Property names that do not resolve to a property info are dropped.
                    if(ItemModel.Instance.TryGetPropertyInfo(pair.Key, out var propertyInfo))
                    {
                        retValue.PropertyMap.Add(propertyInfo.ID, pair.Value);
                    }
                }
                // Properties is cleared after conversion so only PropertyMap is used from then on.
                retValue.Properties = null;
            }
            return retValue;
        }
        else
        {
            EditorEquipData retValue = new EditorEquipData();
            retValue.PropertyMap = new Dictionary<int, int>();
            IList array = data;
            retValue.ID = ((IJsonWrapper)array[0]).GetInt();
            retValue.InfoID = ((IJsonWrapper)array[1])?.GetString();
            retValue.Amount = ((IJsonWrapper)array[2]).GetInt();

            // Arrays with only three entries leave NoRandomProperty false.
            if (array.Count > 3)
            {
                retValue.NoRandomProperty = ((IJsonWrapper)array[3]).GetBoolean();
            }
            if (retValue.Amount <= 0) { retValue.Amount = 1; }

            // Key "1" holds properties by name and is checked before "p", which holds them by
            // numeric ID as Export writes them.
            if (input.TryGetData("1", out data))
            {
                foreach (DictionaryEntry pair in (IDictionary)data)
                {
                    string key = (string)pair.Key;
                    if(ItemModel.Instance.TryGetPropertyInfo(key, out var propertyInfo))
                    {
                        retValue.PropertyMap.Add(propertyInfo.ID, ((IJsonWrapper)pair.Value).GetInt());
                    }
                }
            }else if (input.TryGetData("p", out data)){
                foreach (DictionaryEntry pair in (IDictionary)data)
                {
                    // A key that fails to parse becomes property ID 0.
                    int.TryParse(pair.Key as string, out int propertyId);
                    retValue.PropertyMap.Add(propertyId, ((IJsonWrapper)pair.Value).GetInt());
                }
            }
            return retValue;
        }
    }

    /* object: ItemData (GameLogic object)*/
    public ItemData CreateItem(int equipPos, Character character, bool randomProperty)
    {
        ItemData retValue = ItemModel.Instance.GenerateItem(InfoID);
        retValue.Amount = Amount;
        // Stored values overwrite the generated item's values key by key; properties absent from
        // PropertyMap keep the generated values.
        foreach (var pair in PropertyMap)
        {
            retValue.PropertyMap[pair.Key] = pair.Value;
        }

        // Random properties are rolled only when the entry allows it and the caller asks, and
        // durability is then reset on the new item.
        if (!NoRandomProperty)
        {
            if (randomProperty)
            {
                if(equipPos == (int)EquipmentPosition.Weapon)
                {
                    var matchedId = character.GetMatchedMartialID(InfoID);
                    retValue.GenerateRandomProperty(matchedId);
                }
                else
                {
                    // For non-weapon slots the match comes from the character's equipped weapon;
                    // with no weapon equipped a null InfoID is passed.
                    character.TryGetEquipItem((int)EquipmentPosition.Weapon, out var tmp);
                    var matchedId = character.GetMatchedMartialID(tmp?.InfoID);
                    retValue.GenerateRandomProperty(matchedId);
                }

                retValue.UpdateDurability();
            }
        }
        
        return retValue;
    }

    public int GetProperty(ItemProperty property, bool getActualValue = true)
    {
        // Without item info every property reads 0 except MaxDurability, which reads 1.
        if (!ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo))//装备数据
        {
            if (property == ItemProperty.MaxDurability)
            {
                return 1;
            }
            return 0;
        }
        // A value stored in PropertyMap takes precedence over the item info and is still passed
        // through ValidValue.
        if (PropertyMap.TryGetValue((int)property, out int retValue))
        {
            return ValidValue(property, retValue);
        }
        string tempProperty = property.FastToString((int)property);
        // A missing or negative info value falls back: listed properties return 0, PaperMaxGrade
        // returns 2, MaxDurability becomes 1, and others continue with the value left in retValue.
        if (!itemInfo.TryGetProperty(tempProperty, out retValue) || retValue < 0)
        {
            switch (property)
            {
                case ItemProperty.ItemUnit:
                case ItemProperty.Value:    //出售价格
                case ItemProperty.Weight:   //负重
                case ItemProperty.Hardness: //硬度
                case ItemProperty.Tenacity: //韧性
                case ItemProperty.Durability:   //耐久
                case ItemProperty.Quality:  //品质（未鉴定默认上下文返回0，以保证不会因为属性变化导致无法修改与卸下）
                case ItemProperty.PaperExp:
                case ItemProperty.UseLimitCount:
                case ItemProperty.Potential:
                case ItemProperty.Zhenqi:
                case ItemProperty.RestLevel:
                case ItemProperty.AvailableTimes:
                    return 0;
                case ItemProperty.PaperMaxGrade:
                    return 2;
                case ItemProperty.MaxDurability:
                    retValue = 1;
                    break;
                default:
                    break;
            }
        }

        // For equipment, Value and MaxDurability are recomputed from other properties; passing
        // false returns the stored or info figure instead.
        if (getActualValue)
        {
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
                if (property == ItemProperty.Value)
                {
                    // Example: a base value of 100 at durability 50 of 100 becomes 50, is
                    // multiplied by the quality's value factor and rounded up.
                    retValue = CalcEquipmentValue(retValue);
                }
                else if (property == ItemProperty.MaxDurability)
                {
                    retValue = GetEquipmentMaxDurability();
                }
            }
        }

        return ValidValue(property, retValue);
    }

    /// <summary>
    /// 计算装备价格
    /// </summary>
    /// <returns></returns>
    private int CalcEquipmentValue(float baseValue, bool ignoreDurability = false)
    {
        if (!ignoreDurability)
        {
            (int curDurability, int maxDurability) = GetDurability();
            // maxDurability comes from GetProperty(MaxDurability), which for equipment is itself
            // derived from tenacity and quality.
            float durabilityRatio = curDurability * 1.0f / maxDurability;
            baseValue *= durabilityRatio;
        }

        ItemQualityInfo qualityInfo = ItemModel.Instance.GetQualityInfo(GetProperty(ItemProperty.Quality));
        baseValue *= qualityInfo.GetEffectFactor(QualityEffect.Value);

        int retValue = Mathf.CeilToInt(baseValue);

        return retValue;
    }

    //获取装备耐久
    private (int curDurability, int maxDurability) GetDurability()
    {
        int durability = GetProperty(ItemProperty.Durability);
        int maxDurability = GetProperty(ItemProperty.MaxDurability);
        // Durability above the maximum is clamped and written back to PropertyMap, so this getter
        // can change stored data.
        if (durability > maxDurability)
        {
            durability = maxDurability;
            PropertyMap[(int)ItemProperty.Durability] = durability;
        }
        return (durability, maxDurability);
    }

    //获取装备最大耐久
    private int GetEquipmentMaxDurability()
    {
        int tenacity = GetProperty(ItemProperty.Tenacity);//原来是质量
        int quality = GetProperty(ItemProperty.Quality);
        float durabilityFactor;
        // A negative quality uses the factor of quality 0.
        if (quality >= 0)
        {
            var qualityInfo = ItemModel.Instance.GetQualityInfo(quality);
            durabilityFactor = qualityInfo.GetEffectFactor(QualityEffect.Durability);
        }
        else//0
        {
            var qualityInfo = ItemModel.Instance.GetQualityInfo(0);
            durabilityFactor = qualityInfo.GetEffectFactor(QualityEffect.Durability);
        }

        int retValue = ItemModel.Instance.CalcMaxDurability(tenacity, durabilityFactor);
        return retValue;
    }

    private int ValidValue(ItemProperty property, int value)
    {
        switch (property)
        {
            case ItemProperty.Quality:
                // Quality is clamped to a valid index into QualityInfos, e.g. with 5 entries a
                // stored 7 becomes 4.
                value = Mathf.Clamp(value, 0, ItemModel.Instance.mGameData.QualityInfos.Length - 1);
                break;
        }
        return value;
    }

    public void EquipmentApply(Character character, CharacterStatUtility.StatAction action, bool updateRelateProperty)
    {
        // An unknown InfoID applies nothing; otherwise the info's AddProperties are applied with
        // the item quality, and action selects how they are applied.
        if (ItemModel.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            CharacterStatUtility.Instance.SetProperties(character, itemInfo.AddProperties, action, StatSource.Equip, GetProperty(ItemProperty.Quality), updateRelateProperty, null);
        }
    }

    /// <summary>
    /// 更新耐久
    /// </summary>
    public void UpdateDurability()
    {
        // Sets durability to the current maximum, which for equipment is the derived value from
        // GetEquipmentMaxDurability.
        int maxDurability = GetProperty(ItemProperty.MaxDurability);
        PropertyMap[(int)ItemProperty.Durability] = maxDurability;
    }

    public void SetProperty(ItemProperty property, int value) 
    {
        PropertyMap[(int)property] = value;
    }
}
