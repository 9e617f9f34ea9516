/*
 * Holds one item definition read from JSON, writes it back to JSON, keeps its localized text and
 * builds the detail lines shown for it in the UI. Convert reads the known keys from an
 * IJsonWrapper and folds several older top-level string keys into StringFields; Export writes the
 * same shape back and skips null collections. SetLanguageData must run before any text call,
 * because GetText, GetModifierDesc and the effect-removal methods all use the stored LanguageData,
 * whose ChildMap holds one entry per trigger key and per modifier ID. Numeric stats live in
 * Properties as name-to-int pairs looked up by ItemProperty enum names, with fallbacks for a
 * missing Weight, MaxDurability or Quality. The detail methods combine this data with lookups on
 * the game's singleton models and append localized strings to a list the caller supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Custom;

using LitJson;

using UnityEngine;

/// <summary>
/// Implements the two ID-rename interfaces, so that renaming a modifier or a formula can be pushed
/// into every place where this item stores that ID (see UpdateModifierID and UpdateFormualrID).
/// </summary>
public class ItemInfo : IModifierIDCheck, IFormularIDCheck
{

    /// <summary>
    /// Item key. CheckCollected, Collect and the detail methods pass it to other models as this
    /// item's lookup key. GetCollectionExtraDetail matches it against knowledge book InfoIDs.
    /// </summary>
    public string ID;
    /// <summary> 所属Mod </summary>
    public ulong ModID;
    /// <summary>
    /// Compared by cast against ItemType values. GetExtraDetail switches on it, and GetBaseDetail
    /// resolves its type info from ItemModel.
    /// </summary>
    public int Type;
    /// <summary>
    /// Compared by cast against ItemSubType values, and also used as the key for
    /// ItemModel.GetSubItemTypeInfo in IsWeapon, GetEquipType and the detail methods.
    /// </summary>
    public int SubType;
    public int MaxStack;
    public bool Unavailable;

    /// <summary>
    /// Bit flags of allowed genders. GetBaseDetail prints a requirement line only when the value is
    /// not exactly the union of all five flags.
    /// </summary>
    public GenderRequirement GenderFlag;
    /// <summary>
    /// Bit flags that are read and changed only through CheckAttributes, AddAttributes and
    /// RemoveAttributes, or stored and read as a plain int in JSON.
    /// </summary>
    public ItemInfoAttributes Attributes;

    /// <summary> 物品属性 </summary>
    public Dictionary<string, int> Properties;

    /// <summary> 手动修改器数据 </summary>
    public Dictionary<string, int> Modifiers;

    /// <summary> 建筑属性 </summary>
    public Dictionary<string, int> BuildingProperties;

    /// <summary> 文本字段 </summary>
    public Dictionary<int, string> StringFields;

    /// <summary> 附加属性，常在装备、功法等物品里面配置</summary>
    public List<AdditionalProperty> AddProperties;

    /// <summary>攻击加成列表</summary>
    public List<AttackEffect> AttackEffectList;

    /// <summary>防御加成列表</summary>
    public List<DefenceEffect> DefenceEffectList;

    /// <summary> 中毒效果 </summary>
    public List<PoisonEffectData> PoisonEffects;

    /// <summary>可治疗的内伤信息</summary>
    public TreatableInjuryList TreatableInjuries;

    /// <summary>可解毒信息</summary>
    public TreatablePoison TreatablePoison;

    /// <summary>触发器表</summary>
    public Dictionary<string, Trigger> TriggerMap;

    /// <summary>
    /// Raw stored grade. The setter accepts any int and keeps it unchanged, so clamping happens
    /// only on read.
    /// </summary>
    int grade;
    /// <summary>
    /// Reads are clamped to the range 0..4. For example, a stored 7 reads as 4 and a stored -2
    /// reads as 0. Export writes the clamped value.
    /// </summary>
    public int Grade { get => Mathf.Clamp(grade, 0, 4); set => grade = value; }

    #region 初始化
    /// <summary> 将JSON转成物品数据 </summary>
    public static ItemInfo Convert(IJsonWrapper input)
    {
        // Each key below is optional. A key that is absent leaves its field at the default, which
        // is null for most of the collections.
        ItemInfo itemInfo = new ItemInfo();
        // Created up front so that the compatibility keys further down can write into it with the
        // indexer even when the JSON has no StringFields object.
        itemInfo.StringFields = new Dictionary<int, string>();

        // One out variable is reused by every TryGetData call below; each block reads it only
        // right after its own call.
        IJsonWrapper childJSON;
        // ID
        if (input.TryGetData("ID", out childJSON))
        {
            // A JSON null value yields a null ID instead of an exception, through the
            // null-conditional call.
            itemInfo.ID = childJSON?.GetString();
        }

        //ModID
        if (input.TryGetData("ModID", out childJSON))
        {
            // ModID is read as an int when the JSON node was typed Int and as a long otherwise, so
            // both small and large numeric IDs take the right getter before the cast to ulong.
            if (childJSON.GetJsonType() == JsonType.Int)
            {
                itemInfo.ModID = (ulong)childJSON.GetInt();
            }
            else
            {
                itemInfo.ModID = (ulong)childJSON.GetLong();
            }
        }

        // Unavailable
        if (input.TryGetData("Unavailable", out childJSON))
        {
            itemInfo.Unavailable = childJSON.GetBoolean();
        }

        // Type
        if (input.TryGetData("Type", out childJSON))
        {
            itemInfo.Type = childJSON.GetInt();
        }

        // Grade
        if (input.TryGetData("Grade", out childJSON))
        {
            itemInfo.Grade = childJSON.GetInt();
        }

        // SubType
        if (input.TryGetData("SubType", out childJSON))
        {
            itemInfo.SubType = childJSON.GetInt();
        }

        // MaxStack
        if (input.TryGetData("MaxStack", out childJSON))
        {
            itemInfo.MaxStack = childJSON.GetInt();
        }

        // GenderFlag
        if (input.TryGetData("GenderFlag", out childJSON))
        {
            itemInfo.GenderFlag = (GenderRequirement)childJSON.GetInt();
        }

        // Attributes
        if (input.TryGetData("Attributes", out childJSON))
        {
            itemInfo.Attributes = (ItemInfoAttributes)childJSON.GetInt();
        }

        // Grade
        if (input.TryGetData("Grade", out childJSON))
        {
            itemInfo.Grade = childJSON.GetInt();
        }

        // Properties
        if (input.TryGetData("Properties", out childJSON))
        {
            // Unlike the other maps, this one is created whenever the key exists, so a Properties
            // key with a null value still gives an empty dictionary. An absent key leaves
            // Properties null, and GetProperty, TryGetProperty and SetProperty dereference it.
            itemInfo.Properties = new Dictionary<string, int>();
            if (childJSON != null)
            {
                foreach (DictionaryEntry itemData in ((IDictionary)childJSON))
                {
                    // Each value goes through GetInt, so every entry must be a JSON integer. Keys
                    // are copied as they are, and GetProperty later finds them by ItemProperty
                    // enum names.
                    itemInfo.Properties.Add(itemData.Key as string, (itemData.Value as IJsonWrapper).GetInt());
                }
            }
        }

        // Modifiers
        if (input.TryGetData("Modifiers", out childJSON))
        {
            if (childJSON != null)
            {
                // The map is created only for a non-null value, so a null value and a missing key
                // both leave Modifiers null, and Export then omits the key.
                itemInfo.Modifiers = new Dictionary<string, int>();
                foreach (DictionaryEntry itemData in ((IDictionary)childJSON))
                {
                    itemInfo.Modifiers.Add(itemData.Key as string, (itemData.Value as IJsonWrapper).GetInt());
                }
            }
        }

        // TriggerMap
        if (input.TryGetData("TriggerMap", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.TriggerMap = new Dictionary<string, Trigger>();
                foreach (DictionaryEntry itemData in ((IDictionary)childJSON))
                {
                    // Each trigger is mapped by LitJson's ToObject. Its language data is attached
                    // later by SetLanguageData under the same key.
                    itemInfo.TriggerMap.Add(itemData.Key as string, (itemData.Value as IJsonWrapper).ToObject<Trigger>());
                }
            }
        }

        // BuildingProperties
        if (input.TryGetData("BuildingProperties", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.BuildingProperties = new Dictionary<string, int>();
                foreach (DictionaryEntry itemData in ((IDictionary)childJSON))
                {
                    itemInfo.BuildingProperties.Add(itemData.Key as string, (itemData.Value as IJsonWrapper).GetInt());
                }
            }
        }

        // StringFields
        if (input.TryGetData("StringFields", out childJSON))
        {
            if (childJSON != null)
            {
                foreach (DictionaryEntry itemData in ((IDictionary)childJSON))
                {
                    int id;
                    // A key that is not numeric leaves id at 0. If two keys parse to the same
                    // number, for example "1" and "01", Dictionary.Add throws on the second one.
                    int.TryParse(itemData.Key as string, out id);
                    itemInfo.StringFields.Add(id, (itemData.Value as IJsonWrapper)?.GetString());
                }
            }
        }
        // 以下是兼容
        // ContainMartial
        if (input.TryGetData("containMartial", out childJSON) && childJSON != null)
        {
            // The compatibility keys are read after StringFields and written with the indexer, so
            // each one replaces any entry of the same field parsed above. Note that this key is
            // looked up with a lowercase first letter.
            itemInfo.StringFields[(int)ItemInfoStringField.ContainMartial] = childJSON.GetString();
        }
        // ContainKnowledge
        if (input.TryGetData("ContainKnowledge", out childJSON) && childJSON != null)
        {
            // Same replacement rule for the knowledge field: the top-level value wins over a
            // StringFields entry with the same field number.
            itemInfo.StringFields[(int)ItemInfoStringField.ContainKnowledge] = childJSON.GetString();
        }
        // ContainRecipe
        if (input.TryGetData("ContainRecipe", out childJSON) && childJSON != null)
        {
            // Same replacement rule; the top-level key is stored under the ContainerRecipe field
            // number.
            itemInfo.StringFields[(int)ItemInfoStringField.ContainerRecipe] = childJSON.GetString();
        }

        // ClothSpName、MakeupSpName
        if (input.TryGetData("ClothSpName", out childJSON) && childJSON != null)
        {
            // A single ClothSpName value fills both the male and the female field, so either one
            // can be replaced later through SetStringField without touching the other.
            itemInfo.StringFields[(int)ItemInfoStringField.MaleClothSP] = childJSON.GetString();
            itemInfo.StringFields[(int)ItemInfoStringField.FemaleClothSP] = childJSON.GetString();
        }
        if (input.TryGetData("ProjectileSP", out childJSON) && childJSON != null)
        {
            // Same replacement rule for ProjectileSP.
            itemInfo.StringFields[(int)ItemInfoStringField.ProjectileSP] = childJSON.GetString();
        }

        // AddProperties
        if (input.TryGetData("AddProperties", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.AddProperties = new List<AdditionalProperty>();
                // The value must be a JSON array. Each element is built by the element type's own
                // Convert, and the order of the array is kept.
                foreach (IJsonWrapper jsonData in ((IEnumerable)childJSON))
                {
                    itemInfo.AddProperties.Add(AdditionalProperty.Convert(jsonData));
                }
            }
        }

        // AttackEffectList
        if (input.TryGetData("AttackEffectList", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.AttackEffectList = new List<AttackEffect>();
                foreach (IJsonWrapper jsonData in ((IEnumerable)childJSON))
                {
                    // Attack effects keep their JSON order. AddAttackEffect later derives new IDs
                    // from the last element of this list.
                    itemInfo.AttackEffectList.Add(AttackEffect.Convert(jsonData));
                }
            }
        }

        // DefenceEffectList
        if (input.TryGetData("DefenceEffectList", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.DefenceEffectList = new List<DefenceEffect>();
                foreach (IJsonWrapper jsonData in ((IEnumerable)childJSON))
                {
                    itemInfo.DefenceEffectList.Add(DefenceEffect.Convert(jsonData));
                }
            }
        }

        // PoisonEffects
        if (input.TryGetData("PoisonEffects", out childJSON))
        {
            if (childJSON != null)
            {
                itemInfo.PoisonEffects = new List<PoisonEffectData>();
                foreach (IJsonWrapper jsonData in ((IEnumerable)childJSON))
                {
                    // Poison entries are mapped by ToObject instead of a custom Convert, and
                    // Export writes them back through JsonMapper.
                    itemInfo.PoisonEffects.Add(jsonData.ToObject<PoisonEffectData>());
                }
            }
        }

        // TreatableInjuries
        if (input.TryGetData("TreatableInjuries", out childJSON))
        {
            if (childJSON != null)
            {
                // The whole object maps to one TreatableInjuryList, which GetCommonExtraDetail
                // reads for its InjuryList and CriticalValue.
                itemInfo.TreatableInjuries = childJSON.ToObject<TreatableInjuryList>();
            }
        }

        //  TreatablePoison
        if (input.TryGetData("TreatablePoison", out childJSON))
        {
            if (childJSON != null)
            {
                // Mapped the same way. GetCommonExtraDetail reads Value, MaxCount and
                // CriticalValue from it.
                itemInfo.TreatablePoison = childJSON.ToObject<TreatablePoison>();
            }
        }

        return itemInfo;
    }

    /// <summary> 将物品数据转成JSON </summary>
    public static void Export(ItemInfo itemInfo, JsonStreamWriter writer)
    {
        // The scalar fields are always written; the collections only when they are non-null, and
        // StringFields only when it also has entries. The compatibility keys are never written, so
        // re-exported data carries those strings inside StringFields.
        writer.WriteObjectStart();
        // ID
        writer.WritePropertyName("ID");
        writer.Write(itemInfo.ID);

        // ModID
        writer.WritePropertyName("ModID");
        writer.Write(itemInfo.ModID);

        // Type
        writer.WritePropertyName("Type");
        writer.Write(itemInfo.Type);
        // SubType
        writer.WritePropertyName("SubType");
        writer.Write(itemInfo.SubType);
        // MaxStack
        writer.WritePropertyName("MaxStack");
        writer.Write(itemInfo.MaxStack);
        // GenderFlag
        writer.WritePropertyName("GenderFlag");
        writer.Write((int)itemInfo.GenderFlag);
        // Attributes
        writer.WritePropertyName("Attributes");
        writer.Write((int)itemInfo.Attributes);
        // Grade
        writer.WritePropertyName("Grade");
        // Written through the getter, so a raw grade of 7 is exported as 4, and the next Convert
        // reads 4.
        writer.Write(itemInfo.Grade);

        // Unavailable
        writer.WritePropertyName("Unavailable");
        writer.Write(itemInfo.Unavailable);

        // Properties
        if (itemInfo.Properties != null)
        {
            writer.WritePropertyName("Properties");
            writer.WriteObjectStart();
            foreach (KeyValuePair<string, int> data in itemInfo.Properties)
            {
                writer.WritePropertyName(data.Key);
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd();
        }

        // Modifiers
        if (itemInfo.Modifiers != null)
        {
            writer.WritePropertyName("Modifiers");
            writer.WriteObjectStart();
            foreach (KeyValuePair<string, int> data in itemInfo.Modifiers)
            {
                writer.WritePropertyName(data.Key);
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd();
        }

        // TriggerMap
        if (itemInfo.TriggerMap != null)
        {
            writer.WritePropertyName("TriggerMap");
            writer.WriteObjectStart();
            foreach (KeyValuePair<string, Trigger> data in itemInfo.TriggerMap)
            {
                writer.WritePropertyName(data.Key);
                // Trigger.Export writes the value object right after its property name, in the
                // same order that Convert expects when it reads TriggerMap.
                Trigger.Export(data.Value, writer);
            }
            writer.WriteObjectEnd();
        }

        // AddProperties
        if (itemInfo.AddProperties != null)
        {
            writer.WritePropertyName("AddProperties");
            writer.WriteArrayStart();
            foreach (AdditionalProperty addProperty in itemInfo.AddProperties)
            {
                // Each additional property writes its own JSON object into the array, whereas the
                // effect lists below go through JsonMapper reflection.
                addProperty.Export(writer);
            }
            writer.WriteArrayEnd();
        }

        // AttackEffectList
        if (itemInfo.AttackEffectList != null)
        {
            writer.WritePropertyName("AttackEffectList");
            writer.WriteArrayStart();
            foreach (AttackEffect effect in itemInfo.AttackEffectList)
            {
                JsonMapper.WriteObject(effect, writer);
            }
            writer.WriteArrayEnd();
        }

        // DefenceEffectList
        if (itemInfo.DefenceEffectList != null)
        {
            writer.WritePropertyName("DefenceEffectList");
            writer.WriteArrayStart();
            foreach (DefenceEffect effect in itemInfo.DefenceEffectList)
            {
                JsonMapper.WriteObject(effect, writer);
            }
            writer.WriteArrayEnd();
        }

        // TreatableInjuries
        if (itemInfo.TreatableInjuries != null)
        {
            writer.WritePropertyName("TreatableInjuries");
            JsonMapper.WriteObject(itemInfo.TreatableInjuries, writer);
        }

        // TreatablePoison
        if (itemInfo.TreatablePoison != null)
        {
            writer.WritePropertyName("TreatablePoison");
            JsonMapper.WriteObject(itemInfo.TreatablePoison, writer);
        }

        // BuildingProperties
        if (itemInfo.BuildingProperties != null)
        {
            writer.WritePropertyName("BuildingProperties");
            writer.WriteObjectStart();
            foreach (KeyValuePair<string, int> data in itemInfo.BuildingProperties)
            {
                writer.WritePropertyName(data.Key);
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd();
        }

        // PoisonEffects;
        if (itemInfo.PoisonEffects != null)
        {
            writer.WritePropertyName("PoisonEffects");
            writer.WriteArrayStart();
            foreach (PoisonEffectData poisonEffect in itemInfo.PoisonEffects)
            {
                JsonMapper.WriteObject(poisonEffect, writer);
            }
            writer.WriteArrayEnd();
        }

        // StringFields
        if (itemInfo.StringFields != null && itemInfo.StringFields.Count > 0)
        {
            writer.WritePropertyName("StringFields");
            writer.WriteObjectStart();
            foreach (KeyValuePair<int, string> data in itemInfo.StringFields)
            {
                writer.WritePropertyName(data.Key.ToString());
                writer.Write(data.Value);
            }
            writer.WriteObjectEnd();
        }
        writer.WriteObjectEnd();
    }
    #endregion

    #region 文本
    /// <summary>
    /// Null until SetLanguageData runs. GetText, SetText, RemoveText, GetModifierDesc and the two
    /// Remove*Effect methods dereference it without a check.
    /// </summary>
    LanguageData mLanguageData;

    /// <summary>
    /// Stores the language data and makes sure each trigger in TriggerMap has a child entry under
    /// the same key, then hands that child to the trigger. Calling it again with the same data
    /// reuses the existing children, so translated text already in them is kept.
    /// </summary>
    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
        if (TriggerMap != null)
        {
            foreach (KeyValuePair<string, Trigger> item in TriggerMap)
            {
                // ChildMap is created lazily, and only when at least one trigger exists, so an
                // item without triggers leaves it as given.
                if (languageData.ChildMap == null)
                {
                    languageData.ChildMap = new Dictionary<string, LanguageData>();
                }
                if (!languageData.ChildMap.TryGetValue(item.Key, out LanguageData childData))
                {
                    // A missing child is created with the trigger's ID, the Trigger localization
                    // type and an empty Map, then stored under the trigger key before it is passed
                    // on.
                    childData = new LanguageData();
                    childData.ID = item.Value.ID;
                    childData.Type = (int)LocalizationType.Trigger;
                    childData.Map = new Dictionary<string, string>();
                    languageData.ChildMap[item.Key] = childData;
                }
                item.Value.SetLanguageData(childData);
            }
        }
    }

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    /// <summary>
    /// Cached copy of the name with color tags removed. It stays null until the first read.
    /// </summary>
    string m_ColorlessName;
    public string ColorlessName
    {
        get
        {
            if (m_ColorlessName == null)
            {
                // Computed once from the current Name text. A later SetText("Name") does not
                // refresh the cache, so assign null through the setter to force a new computation.
                m_ColorlessName = TextFormater.StripColorTags(GetText("Name"));
            }
            return m_ColorlessName;
        }
        set => m_ColorlessName = value;
    }

    /// <summary>获取物品文本</summary>
    public string GetText(string key)
    {
        // GetText, SetText and RemoveText all forward to the stored LanguageData, so each of them
        // needs SetLanguageData to have run first.
        return mLanguageData.GetText(key);
    }

    /// <summary>设置物品文本</summary>
    public void SetText(string key, string value)
    {
        mLanguageData.SetText(key, value);
    }

    /// <summary>移除物品文本</summary>
    public void RemoveText(string key)
    {
        mLanguageData.RemoveText(key);
    }


    /// <summary>获取物品全名</summary>
    public string GetFullName(int amount = 1)
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        // The count, unit name and item name are joined with no separators. For example, amount 3
        // with unit U and name N gives "3UN". The pooled builder goes back to the pool once the
        // string is taken.
        string fullName = stringBuilder.AppendFormat("{0}{1}{2}", amount.ToString(), GetUnitName(), GetText("Name")).ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return fullName;
    }

    /// <summary>获取物品的单位名称</summary>
    public string GetUnitName()
    {
        // The unit index comes from the ItemUnit property, so an item without that property passes
        // -1 to GetItemUnitInfo.
        ItemUnitInfo itemUnitInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemUnitInfo(GetProperty(ItemProperty.ItemUnit));
        return Singleton<LocalizationManager>.Instance.GetText(itemUnitInfo.NameID);
    }

    /// <summary> 获取修改器描述，如果是多语言的话是拿到多语言内容了 </summary>
    public string GetModifierDesc(string modifierID)
    {
        // Modifier descriptions live in the ChildMap entry keyed by the modifier ID, read through
        // LanguageData's indexer. UpdateModifierID moves these entries when an ID changes.
        return mLanguageData[modifierID].GetText("Desc");
    }
    #endregion

    #region 物品属性/字段
    /// <summary>
    /// Looks up the property by its enum name and falls back as follows when it is missing: Weight
    /// gives 0, MaxDurability is computed, and every other property gives -1. Quality is then
    /// clamped so that it never reads below 0.
    /// </summary>
    public int GetProperty(ItemProperty propType)
    {
        int propValue;
        // FastToString turns the enum into the key used in Properties, so JSON property names must
        // match the enum member names exactly.
        if (!TryGetProperty(propType.FastToString((int)propType), out propValue))
        {
            if (propType == ItemProperty.Weight)
            {
                return 0;
            }
            else if (propType == ItemProperty.MaxDurability)
            {// legecy save data
                // 根据品质和筋将算耐久度
                int quality = GetProperty(ItemProperty.Quality);
                int tenacity = GetProperty(ItemProperty.Tenacity);
                ItemQualityInfo itemQualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(quality);
                float factor = itemQualityInfo.GetEffectFactor(QualityEffect.Durability);
                return SingletonMonoBehaviour<ItemModel>.Instance.CalcMaxDurability(tenacity, factor);
            }
        }
        // Covers a missing Quality too: TryGetProperty leaves -1, which is returned as 0. A stored
        // -5 also reads as 0.
        if (propType == ItemProperty.Quality && propValue < 0)
        {
            return 0;
        }
        return propValue;
    }

    public bool TryGetProperty(string propName, out int value)
    {
        // A missing key yields -1 and false, and GetProperty relies on that -1 as its default for
        // most properties.
        if (!Properties.TryGetValue(propName, out value))
        {
            value = -1;
            return false;
        }
        return true;
    }

    public void SetProperty(string propName, int value)
    {
        // The indexer adds the key or overwrites an existing value.
        Properties[propName] = value;
    }

    public void SetStringField(ItemInfoStringField fieldType, string value)
    {
        if (StringFields == null)
        {
            // Creates the map on first use so that callers need no null check.
            StringFields = new Dictionary<int, string>();
        }
        StringFields[(int)fieldType] = value;
    }

    public void RemoveStringField(ItemInfoStringField fieldType)
    {
        // Does nothing when the map is null or the field is absent.
        StringFields?.Remove((int)fieldType);
    }

    public bool TryGetStringField(ItemInfoStringField fieldType, out string value)
    {
        // This read has a side effect: it creates an empty StringFields when none exists, so
        // Export's non-empty check still skips it afterwards.
        if (StringFields == null)
        {
            StringFields = new Dictionary<int, string>();
        }
        return StringFields.TryGetValue((int)fieldType, out value);
    }

    public int GetBuildingProperty(ItemProperty propType)
    {
        // Same name conversion as GetProperty, but against BuildingProperties.
        return GetBuildingProperty(propType.FastToString((int)propType));
    }

    public int GetBuildingProperty(string propName)
    {
        // Returns 0 when BuildingProperties is null or the key is absent. There is no -1 sentinel
        // here, unlike TryGetProperty.
        int result = 0;
        if (BuildingProperties != null)
        {
            BuildingProperties.TryGetValue(propName, out result);
        }
        return result;
    }
    #endregion

    #region 物品特殊标记
    public bool CheckAttributes(ItemInfoAttributes itemInfoAttributes)
    {
        // True only when every requested bit is set. For example, asking for A|B on an item that
        // has only A returns false. A request with no bits always returns true.
        return (Attributes & itemInfoAttributes) == itemInfoAttributes;
    }

    public void AddAttributes(ItemInfoAttributes itemInfoAttributes)
    {
        // OR sets the given bits and AND with the complement clears them; bits that are not named
        // are left as they are.
        Attributes |= itemInfoAttributes;
    }

    public void RemoveAttributes(ItemInfoAttributes itemInfoAttributes)
    {
        Attributes &= ~itemInfoAttributes;
    }
    #endregion


    #region 进度条增加/删除项
    /// <summary>增加攻防效果</summary>
    public void AddAttackEffect()
    {
        if (AttackEffectList == null)
        {
            AttackEffectList = new List<AttackEffect>();
        }
        // The new effect's ID is the last element's ID plus one, not the largest ID in the list.
        // With IDs 0,1,2, removing index 2 and adding again gives 2 once more, while removing
        // index 1 and adding gives 3.
        AttackEffect newEffect = AttackEffect.Get();
        if (AttackEffectList.Count == 0)
        {
            newEffect.ID = 0;
        }
        else
        {
            // This reads the ID of the last element only, so the IDs stay unique only while the
            // list keeps ascending order.
            newEffect.ID = AttackEffectList[AttackEffectList.Count - 1].ID + 1;
        }
        AttackEffectList.Add(newEffect);
    }

    /// <summary>增加攻防效果</summary>
    public void AddDefenceEffect()
    {
        if (DefenceEffectList == null)
        {
            DefenceEffectList = new List<DefenceEffect>();
        }
        // Same ID rule for defence effects: 0 for an empty list, otherwise the last element's ID
        // plus one.
        DefenceEffect newEffect = DefenceEffect.Get();
        if (DefenceEffectList.Count == 0)
        {
            newEffect.ID = 0;
        }
        else
        {
            newEffect.ID = DefenceEffectList[DefenceEffectList.Count - 1].ID + 1;
        }
        DefenceEffectList.Add(newEffect);
    }

    /// <summary>删除攻防效果</summary>
    public void RemoveAttackEffect(int idx)
    {
        // RemoveAt throws for an index outside the list. An emptied list is set to null so that
        // Export omits the key.
        AttackEffectList.RemoveAt(idx);

        //更新某些配置
        if (AttackEffectList.Count == 0)
        {
            AttackEffectList = null;
        }
        // Resets an empty ChildMap to null; this needs mLanguageData to be set even when no
        // language entry is touched.
        if (mLanguageData.ChildMap != null && mLanguageData.ChildMap.Count == 0)
        {
            mLanguageData.ChildMap = null;
        }
    }

    /// <summary>删除攻防效果</summary>
    public void RemoveDefenceEffect(int idx)
    {
        // Mirror of RemoveAttackEffect for the defence list, with the same null-on-empty rule and
        // the same ChildMap reset.
        DefenceEffectList.RemoveAt(idx);

        //更新某些配置
        if (DefenceEffectList.Count == 0)
        {
            DefenceEffectList = null;
        }
        if (mLanguageData.ChildMap != null && mLanguageData.ChildMap.Count == 0)
        {
            mLanguageData.ChildMap = null;
        }
    }
    #endregion

    #region 接口实现

    /// <summary>更新修改器ID</summary>
    public bool UpdateModifierID(string oldID, string newID)
    {
        // Renames a modifier ID everywhere on this item and returns true if any place changed. The
        // Modifiers key and its language entry move together, and effects that point at the old ID
        // are repointed.
        bool modified = false;
        if (Modifiers != null)
        {
            if (Modifiers.TryGetValue(oldID, out int value))
            {
                Modifiers[newID] = value;
                Modifiers.Remove(oldID);
                // When Modifiers holds oldID, ChildMap must be non-null and hold oldID too, or the
                // indexer throws. The moved entry also gets its own ID updated.
                mLanguageData.ChildMap[newID] = mLanguageData.ChildMap[oldID];
                mLanguageData.ChildMap[newID].ID = newID;
                mLanguageData.ChildMap.Remove(oldID);
                modified = true;
            }
        }
        if (AttackEffectList != null)
        {
            foreach (AttackEffect effect in AttackEffectList)
            {
                // Calling Equals on oldID means an effect whose ModifierID is null is simply not
                // matched.
                if (oldID.Equals(effect.ModifierID))
                {
                    effect.ModifierID = newID;
                    modified = true;
                }
            }
        }
        if (DefenceEffectList != null)
        {
            foreach (DefenceEffect effect in DefenceEffectList)
            {
                if (oldID.Equals(effect.ModifierID))
                {
                    effect.ModifierID = newID;
                    modified = true;
                }
            }
        }
        return modified;
    }

    /// <summary>更新计算公式ID</summary>
    public bool UpdateFormualrID(string oldID, string newID)
    {
        bool modified = false;

        // Every additional property is visited even after one has reported a change, so all
        // references to oldID get renamed.
        if (AddProperties != null)
        {
            foreach (AdditionalProperty additionalProp in AddProperties)
            {
                if (additionalProp.Value.UpdateFormualrID(oldID, newID))
                {
                    modified = true;
                }
            }
        }

        return modified;
    }
    #endregion

    #region 详细显示
    /// <summary>
    /// 检查收藏状态
    /// 1、如果物品包含功法，则检查功法收藏状态
    /// 2、如果物品包含图纸，则检查图纸收藏状态
    /// 3、如果物品是图谱类，则检查图谱收藏状态
    /// 4、如果物品是乐谱类，则检查乐谱的收藏状态
    /// </summary>
    public bool CheckCollected()
    {
        // Each check combines "has this content" with "already collected". If an item holds a
        // martial skill that has not been collected, the chain goes on to the recipe, knowledge
        // book and music checks.
        if (TryGetStringField(ItemInfoStringField.ContainMartial, out string martialInfoID) && SingletonMonoBehaviour<MartialSkillModel>.Instance.HasCollectMartial(martialInfoID))
        {
            return true;
        }
        else if (TryGetStringField(ItemInfoStringField.ContainerRecipe, out string recipeInfoID) && SingletonMonoBehaviour<RecipeModel>.Instance.HasCollected(recipeInfoID))
        {
            return true;
        }
        else if (SubType == (int)ItemSubType.KnowledgeBook && SingletonMonoBehaviour<KnowledgeModel>.Instance.HasCollectKnowledgeBook(ID))
        {
            return true;
        }
        else if (SubType == (int)ItemSubType.MusicScore && SingletonMonoBehaviour<MusicModel>.Instance.IsMusicCollected(ID))
        {
            return true;
        }
        return false;
    }

    /// <summary>是否是武器</summary>
    public bool IsWeapon()
    {
        SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(SubType);
        return subItemTypeInfo.IsWeapon;
    }

    public int GetEquipType()
    {
        SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(SubType);
        return subItemTypeInfo.EquipType;
    }

    /// <summary>获取基础详情</summary>
    public string GetBaseDetail()
    {
        // Builds the header block: a type line with an optional collection suffix, an optional
        // gender line, a Value line and an optional uses line, joined by newlines.
        StringBuilder stringBuilder = Util.GetStringBuilder();
        ItemTypeInfo itemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(Type);
        string typeStr = Singleton<LocalizationManager>.Instance.GetText(ConstText.ItemTypeText);
        string typeName = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
        SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(SubType);
        string subTypeName;
        if (subItemTypeInfo != null)
        {
            subTypeName = Singleton<LocalizationManager>.Instance.GetText(subItemTypeInfo.NameID);
        }
        else
        {
            // Used when SubType has no sub-type info; the type name itself has no such fallback.
            subTypeName = "无";
        }
        stringBuilder.AppendFormat("{0}：{1}※{2}", typeStr, typeName, subTypeName);
        // Only items flagged Collectable get one of the two fixed suffixes, chosen by
        // CheckCollected.
        if (CheckAttributes(ItemInfoAttributes.Collectable))
        {
            if (CheckCollected())
            {
                stringBuilder.Append("(已收藏)");
            }
            else
            {
                stringBuilder.Append("(未收藏)");
            }
        }
        stringBuilder.Append("\n");

        // The gender line is skipped only when the flag equals the union of all five genders, so
        // any other combination, including none, prints a line.
        if (GenderFlag != (GenderRequirement.Male | GenderRequirement.Female | GenderRequirement.Animal | GenderRequirement.Eunuch | GenderRequirement.Robot))
        {
            StringBuilder genderBuilder = Util.GetStringBuilder();
            // Gender indexes 0 to 4 are tested with IsMatchGender, and the matching names are
            // joined with "、" before they fill the requirement format.
            for (int i = 0; i < 5; i++)
            {
                if (GenderFlag.IsMatchGender(i))
                {
                    if (genderBuilder.Length > 0)
                    {
                        genderBuilder.Append("、");
                    }
                    GenderTypeInfo genderTypeInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(i);
                    genderBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(genderTypeInfo.NameID));
                }
            }
            stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.ItemGenderRequirement), genderBuilder.ToString());
            stringBuilder.Append("\n");
            Util.RecycleStringBuiler(genderBuilder);
        }
        int value = GetProperty(ItemProperty.Value);
        stringBuilder.AppendFormat("{0}：{1}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName("Value"), value.ToString());

        // A missing AvailableTimes reads as -1, and 0 also prints nothing. For a value of 3 the
        // format receives "3" in both of its arguments.
        int availableTimes = GetProperty(ItemProperty.AvailableTimes);
        if (availableTimes > 0)
        {
            stringBuilder.Append("\n");
            // 可使用次数
            stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.AvailableTimes), availableTimes.ToString(), availableTimes.ToString());
        }

        string baseDetail = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return baseDetail;
    }

    /// <summary>
    /// 获取材料详情
    /// 注意如果物品类型是材料，这里只是列出基础属性，附加属性由FormularModel统一计算
    /// </summary>
    public string GetMaterialDetail()
    {
        StringBuilder stringBuilder = Util.GetStringBuilder();
        if (Type == (int)ItemType.ProduceMaterial)
        {
            // 耐久
            ItemQualityInfo itemQualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(0);
            // Durability is computed with the factor for quality 0 and this item's tenacity, and
            // the result is shown as both the current and the maximum value.
            int maxDura = SingletonMonoBehaviour<ItemModel>.Instance.CalcMaxDurability(GetProperty(ItemProperty.Tenacity), itemQualityInfo.GetEffectFactor(QualityEffect.Durability));
            stringBuilder.AppendFormat("·{0}：{1}/{2}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName("Durability"), maxDura.ToString(), maxDura.ToString());
            stringBuilder.Append("\n");
        }

        // 只列出所有材料属性
        Array propValues = Enum.GetValues(typeof(ItemProperty));
        // Goes through every ItemProperty value in the order Enum.GetValues returns them, which is
        // by underlying value, and keeps those marked for material use.
        foreach (ItemProperty propType in propValues)
        {
            if (propType.CheckUsage(ItemPropertyType.Material))
            {
                string propName = propType.FastToString((int)propType);
                // Reads Properties directly instead of using GetProperty, so absent properties are
                // left out rather than shown as -1 or with a computed default.
                if (Properties.TryGetValue(propName, out int value))
                {
                    stringBuilder.AppendFormat("·{0}：{1}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName(propName), value.ToString());
                    stringBuilder.Append("\n");
                }
            }
        }

        string baseDetail = stringBuilder.ToString();
        Util.RecycleStringBuiler(stringBuilder);
        return baseDetail;
    }

    /// <summary>
    /// 获取额外信息
    /// </summary>
    public string GetExtraDetail(List<string> texts)
    {
        // Returns the localized detail title for the sub-type, or an empty string when it has
        // none, and appends lines to texts according to the item type.
        string detailName = string.Empty;

        SubItemTypeInfo subItemTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(SubType);
        if (subItemTypeInfo?.DetailNameID != null)
        {
            detailName = Singleton<LocalizationManager>.Instance.GetText(subItemTypeInfo.DetailNameID);
        }

        // 镶嵌物品
        if (CheckAttributes(ItemInfoAttributes.Enchase))
        {
            // Enchase items get one extra line before the type-specific lines.
            texts.Add(Singleton<LocalizationManager>.Instance.GetText("1916"));
        }

        // Type values that have no case here add nothing beyond the possible Enchase line.
        switch ((ItemType)Type)
        {
            case ItemType.Equipment:
                GetEquipmentExtraDetail(texts);
                break;
            case ItemType.CookedFood:
                // Cooked food gets an extra line unless its ResourceType property exists and
                // equals Food. A missing ResourceType also gets the line.
                if (!Properties.TryGetValue("ResourceType", out int resourceType) || resourceType != (int)ResourceType.Food)
                {
                    texts.Add(Singleton<LocalizationManager>.Instance.GetText("1929"));
                }
                // The -1 character ID is passed here, so the per-character remaining-use line only
                // appears when GetChrByID returns a character for it.
                GetCommonExtraDetail(-1, texts);
                break;
            case ItemType.ProduceMaterial://材料、杂项、药物
            case ItemType.Other:
            case ItemType.Medicine:
                GetCommonExtraDetail(-1, texts);
                break;
            case ItemType.Book:
                GetCollectionExtraDetail(texts);
                break;
            case ItemType.Decoration:
                GetDecorationExtraDetail(texts);
                break;
        }
        return detailName;
    }

    /// <summary>
    /// 获取通用额外信息
    /// 这里只描述基础属性以及触发器
    /// </summary>
    /// <param name="chrID">只有在查询角色物品时chrID 的作用才有效，查询物品数据的时候传入-1即可</param>
    public void GetCommonExtraDetail(int chrID, List<string> texts)
    {
        // 使用限制
        if (Properties.TryGetValue("UseLimitCount", out int limit))
        {
            // A use limit adds a red limit line, and for a resolved character also the remaining
            // count.
            texts.Add(Singleton<LocalizationManager>.Instance.Format("·<color=#FF0000>{0}：{1}</color>", Singleton<LocalizationManager>.Instance.GetText("257"), limit.ToString()));

            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (character != null)
            {
                int usedCount = 0;
                if (character.ItemUsedCountMap != null)
                {
                    character.ItemUsedCountMap.TryGetValue(ID, out usedCount);
                }
                // Remaining uses are clamped to 0..limit. For example, a limit of 3 with 1 use
                // gives 2, and a limit of 3 with 5 uses gives 0.
                int leftCount = Mathf.Clamp(limit - usedCount, 0, limit);
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("325", character.GetName(), leftCount.ToString()));
            }
        }

        // 治疗内伤信息
        if (TreatableInjuries != null)
        {
            foreach (TreatableInjury treatableInjury in TreatableInjuries.InjuryList)
            {
                InjuryInfo injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(treatableInjury.InjuryID);
                if (injuryInfo == null)
                {
                    continue;
                }

                // Treat values are stored scaled by 1000 and divided as integers. For example,
                // 2500 shows as 2%, while 999 gives 0 and the line is skipped.
                int value = treatableInjury.TreatValue / 1000;
                if (value > 0)
                {
                    texts.Add(Singleton<LocalizationManager>.Instance.Format("·<color=#A8E283>{0} -{1}%</color>", injuryInfo.GetName(), value.ToString()));
                }
            }
            if (TreatableInjuries.CriticalValue > 0)
            {
                int itemData = TreatableInjuries.CriticalValue / 1000;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("141", itemData.ToString()));
            }
        }

        // 解毒信息
        if (TreatablePoison != null)
        {
            int value = TreatablePoison.Value / 1000;

            // A MaxCount of -1 selects the text without a count; any other value is printed as the
            // count next to the scaled value.
            if (TreatablePoison.MaxCount != -1)
            {
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1021", TreatablePoison.MaxCount.ToString(), value.ToString()));
            }
            else
            {
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1022", value.ToString()));
            }

            if (TreatablePoison.CriticalValue > 0)
            {
                int itemData = TreatablePoison.CriticalValue / 1000;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1023", itemData.ToString()));
            }
        }

        // 附加属性
        if (AddProperties != null)
        {
            foreach (AdditionalProperty addProp in AddProperties)
            {
                // Each value is evaluated with a null argument and printed by the property's own
                // dotted detail format.
                float num = addProp.Value.GetFloatValue(null);
                texts.Add(addProp.GetDetailWithDot(num));
            }
        }

        // 历练
        int potential = GetProperty(ItemProperty.Potential);
        if (potential > 0)
        {
            texts.Add(Singleton<LocalizationManager>.Instance.Format("·<color=#A8E283>历练 +{0}</color>", potential.ToString()));
        }
        // 真气
        int zhenqi = GetProperty(ItemProperty.Zhenqi);
        if (zhenqi > 0)
        {
            texts.Add(Singleton<LocalizationManager>.Instance.Format("·<color=#A8E283>真气 +{0}</color>", zhenqi.ToString()));
        }

        // 项目自身对象带的修改器数据
        if (Modifiers != null)
        {
            foreach (KeyValuePair<string, int> item in Modifiers)
            {
                ModifierInfo modifierInfo = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(item.Key);
                if (modifierInfo == null)
                {
                    continue;
                }
                // The description text comes from the modifier's language entry, and the extra
                // flag is true only for the BattleMedicine sub-type.
                string desc = modifierInfo.GetPropertyDesc(GetModifierDesc(item.Key), item.Value, SubType == (int)ItemSubType.BattleMedicine);
                texts.Add(desc);
            }
        }

        // 攻击加成效果
        if (AttackEffectList != null)
        {
            var enumerator = AttackEffectList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AttackEffect effect = enumerator.Current;
                // Effects whose Name is empty are left out of the list.
                if (string.IsNullOrEmpty(effect.Name)) continue;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1760", effect.Name, effect.GetDesc()));
            }
        }
        // 防御加成效果
        if (DefenceEffectList != null)
        {
            var enumerator = DefenceEffectList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DefenceEffect effect = enumerator.Current;
                if (string.IsNullOrEmpty(effect.Name)) continue;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1761", effect.Name, effect.GetDesc()));
            }
        }

        if (PoisonEffects != null)
        {
            foreach (PoisonEffectData evetData in PoisonEffects)
            {
                PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(evetData.EffectID);
                if (poisonEffect != null && SingletonMonoBehaviour<ItemModel>.Instance.IsPoisonEffectUnlocked(ID, evetData.EffectID))
                {
                    // The factor is shown as a whole percent rounded up. For example, 0.125 gives
                    // 13.
                    string prob = Mathf.CeilToInt(evetData.Factor * 100).ToString();
                    texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("953", poisonEffect.GetText("Name"), prob));
                }
                else
                { // 有未知毒物
                    // A poison that cannot be resolved, or that has not been unlocked for this
                    // item, shows as a grey unknown line instead of its name.
                    texts.Add(Singleton<LocalizationManager>.Instance.Format("·<color=#808080>{0}</color>", Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown)));
                }
            }
        }

        // 乐器
        if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetInstrumentEffect(ID, out InstrumentEffectData instrumentEffectData))
        {
            // 描述
            string desc = TextFormater.FormatText(TextFormater.InputTextType.Normal, instrumentEffectData.Desc);
            // Instrument text is formatted with the Normal input type and indented by one em.
            texts.Add(Singleton<LocalizationManager>.Instance.Format("<indent=1em>{0}</indent>", desc));
        }
    }

    /// <summary>
    /// 获取装备额外信息
    /// </summary>
    public void GetEquipmentExtraDetail(List<string> texts)
    {
        // 需要力量等级
        if (IsWeapon())
        {
            // The level requirement is one tenth of Weight, truncated. For example, a weight of 25
            // gives level 2, and a missing weight gives 0.
            int needsLevel = (int)(GetProperty(ItemProperty.Weight) * 0.1f);
            string levelStr = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RequiredLvli, needsLevel.ToString());
            texts.Add(levelStr);
        }

        // 附加属性
        if (AddProperties != null)
        {
            foreach (AdditionalProperty addProp in AddProperties)
            {
                float num = addProp.Value.GetFloatValue(null);
                texts.Add(addProp.GetDetailWithDot(num));
            }
        }

        // 攻击加成效果
        if (AttackEffectList != null)
        {
            var enumerator = AttackEffectList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AttackEffect effect = enumerator.Current;
                if (string.IsNullOrEmpty(effect.Name)) continue;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1760", effect.Name, effect.GetDesc()));
            }
        }
        // 防御加成效果
        if (DefenceEffectList != null)
        {
            var enumerator = DefenceEffectList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DefenceEffect effect = enumerator.Current;
                if (string.IsNullOrEmpty(effect.Name)) continue;
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1761", effect.Name, effect.GetDesc()));
            }
        }
        // 额外效果
        string extraEffect = GetText("EquipEffectText");
        // The free-form equipment effect text is appended last, and only when it is non-empty.
        if (!string.IsNullOrEmpty(extraEffect))
        {
            texts.Add(extraEffect);
        }
    }

    /// <summary>
    /// 获取图鉴额外信息
    /// 图鉴相关的： 功法书、武功秘籍、乐谱 、小说、图纸、视频
    /// </summary>
    public void GetCollectionExtraDetail(List<string> texts)
    {
        // 附加属性
        if (AddProperties != null)
        {
            // Book-type items list their additional properties first, in the same format as the
            // other detail methods.
            foreach (AdditionalProperty addProp in AddProperties)
            {
                float num = addProp.Value.GetFloatValue(null);
                texts.Add(addProp.GetDetailWithDot(num));
            }
        }
        // 功法书
        if (Properties.TryGetValue("PaperMartialType", out int martialType))
        {
            // 武功经验
            int exp = GetProperty(ItemProperty.PaperExp);
            MartialSkillTypeInfo typeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(martialType);
            // 上限等级名称（即需要研读适量武学经验以后才可以提升到这个等级）
            if (!TryGetProperty("PaperMaxGrade", out int gradeLimitID))
            {
                // Without PaperMaxGrade the limit defaults to Wuzhi. The grade ID is then used
                // directly as an index into MartialGradeList.
                gradeLimitID = (int)MartialGrade.Wuzhi;
            }
            MartialGradeInfo gradeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialGradeList[gradeLimitID];
            string gradeName = Singleton<LocalizationManager>.Instance.GetText(gradeInfo.NameID);
            // 功法武学经验
            texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PaperNameText, typeInfo.GetName(), exp.ToString(), gradeName));
            // 每一种功法都有自己的“破限等级”
            if (gradeLimitID < (int)MartialGrade.Itemless)
            {
                // The grade-limit line appears only for grades below Itemless.
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PaperLevel, gradeName));
            }
        }
        // 知识书
        if (TryGetStringField(ItemInfoStringField.ContainKnowledge, out string knowledgeBookID))
        {
            KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeBookID);
            if (knowledgeInfo != null && knowledgeInfo.KnowledgeBooks != null)
            {
                foreach (KnowledgeBook knowledgeBook in knowledgeInfo.KnowledgeBooks)
                {
                    // Only the first knowledge book entry whose InfoID equals this item's ID is
                    // printed.
                    if (knowledgeBook.InfoID == ID)
                    {
                        texts.Add(Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.KnowledgeNameText), knowledgeInfo?.GetName(), knowledgeBook.MinLvl.ToString(), knowledgeBook.MaxLvl.ToString()));
                        break;
                    }
                }
                // The requirement text is added whether or not a matching book entry was found.
                string reqText = knowledgeInfo.GetRequirementsText();
                if (reqText.Length > 0)
                {
                    texts.Add(reqText);
                }
            }
        }
        // 武功秘籍，可研究
        if (TryGetStringField(ItemInfoStringField.ContainMartial, out string martialSkillInfoID))
        {
            MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillInfoID);
            if (martialSkillInfo != null)
            {
                texts.Add(Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.MartialNameText), martialSkillInfo.GetColorName()));
                string reqText = martialSkillInfo.GetRequirementsText();
                if (reqText.Length > 0)
                {
                    texts.Add(reqText);
                }
            }
        }
        // 图纸
        if (TryGetStringField(ItemInfoStringField.ContainerRecipe, out string recipeInfoID))
        {
            RecipeInfo recipeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(recipeInfoID);
            if (recipeInfo != null)
            {
                RecipeTypeInfo recipeTypeInfo = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeTypeInfo(recipeInfo.RecipeType);
                // The product name line is skipped when the recipe's output item cannot be found.
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out ItemInfo itemInfo);
                KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(recipeTypeInfo.RequiredKnowledge);
                if (itemInfo != null)
                {
                    texts.Add(Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.RecipeNameText), itemInfo.GetText("Name")));
                }

                if (recipeInfo.RequiredSkillLevel > 0)
                {
                    // The knowledge info is looked up from the recipe type's RequiredKnowledge and
                    // used for its name.
                    texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("2036", knowledgeInfo.GetName(), recipeInfo.RequiredSkillLevel.ToString()));
                }
                if (recipeInfo.Materials.Count > 0)
                {
                    StringBuilder stringBuilder = Util.GetStringBuilder();
                    stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText("2037"));
                    for (int i = 0; i < recipeInfo.Materials.Count; i++)
                    {
                        RecipeMaterial recipeMaterial = recipeInfo.Materials[i];
                        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(recipeMaterial.InfoID, out ItemInfo materialInfo))
                        {
                            stringBuilder.AppendFormat("{0}×{1}", materialInfo.GetText("Name"), recipeMaterial.Amount.ToString());
                        }
                        else
                        {
                            // An unknown material still shows its amount, but with a fixed
                            // localized placeholder in place of its name.
                            stringBuilder.AppendFormat("{0}×{1}", Singleton<LocalizationManager>.Instance.GetText("2038"), recipeMaterial.Amount.ToString());
                        }
                        if (i < recipeInfo.Materials.Count - 1)
                        {
                            stringBuilder.Append("、");
                        }
                    }
                    texts.Add(stringBuilder.ToString());
                    Util.RecycleStringBuiler(stringBuilder);
                }

                if (recipeInfo.QualityProbabilities != null && recipeInfo.QualityProbabilities.Count > 0)
                {
                    // The pooled list is handed back when the using block ends, so it must not be
                    // kept beyond it.
                    using (ListPool<int>.Block(out List<int> probDescList))
                    {
                        for (int i = 0; i < recipeInfo.QualityProbabilities.Count; i++)
                        {
                            // Only qualities with a positive probability are listed, by index. For
                            // example, probabilities [0, 30, 70] list qualities 1 and 2.
                            if (recipeInfo.QualityProbabilities[i] > 0)
                            {
                                probDescList.Add(i);
                            }
                        }
                        StringBuilder stringBuilder = Util.GetStringBuilder();
                        stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText("2039"));
                        for (int i = 0; i < probDescList.Count; i++)
                        {
                            ItemQualityInfo qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(probDescList[i]);
                            stringBuilder.Append(qualityInfo.GetName());
                            if (i < probDescList.Count - 1)
                            {
                                stringBuilder.Append("、");
                            }
                        }
                        texts.Add(stringBuilder.ToString());
                        Util.RecycleStringBuiler(stringBuilder);
                    }
                }
            }
        }
        // 琴谱
        if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetMusicScore(ID, out MusicScore musicScore))
        { // 乐曲名称
            // Music scores add a title line and a description line, both taken from the score's
            // text IDs.
            texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1868", Singleton<LocalizationManager>.Instance.GetText(musicScore.NameID)));
            // 乐曲简介
            texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1869", Singleton<LocalizationManager>.Instance.GetText(musicScore.DescID)));
        }
    }

    /// <summary>
    /// 获取装饰物品额外信息
    /// </summary>
    public void GetDecorationExtraDetail(List<string> texts)
    {
        if (BuildingProperties != null)
        {
            foreach (KeyValuePair<string, int> item in BuildingProperties)
            {
                string propName = item.Key;
                int value = item.Value;
                // Each building property is printed with its localized name from BuildingModel, in
                // the dictionary's own order.
                texts.Add(Singleton<LocalizationManager>.Instance.Format("·{0}：{1}", SingletonMonoBehaviour<BuildingModel>.Instance.GetPropertyName(propName), value.ToString()));
            }
        }
    }
    #endregion

    public void TriggerEvent(CustomFunctionType eventType, Context context)
    {
        // Items without triggers return at once without touching the context.
        if (TriggerMap == null || TriggerMap.Count == 0)
        {
            return;
        }
        // The trigger key is the event type's enum name, so TriggerMap keys must match
        // CustomFunctionType member names.
        string triggerKey = eventType.FastToString((int)eventType);
        if (TriggerMap.TryGetValue(triggerKey, out Trigger trigger))
        {
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context);
            // The context cache is cleared after the trigger runs.
            context.ClearCache();
        }
    }

    /// <summary>
    /// 收集物品
    /// </summary>
    public bool Collect(bool showFailMsg = true)
    {
        // Collects the first kind of content found, in this order: martial skill, knowledge,
        // recipe, then music. On success a system record is written, and on failure a message is
        // written only when showFailMsg is set.
        if (TryGetStringField(ItemInfoStringField.ContainMartial, out string martialSkillInfoID))
        {
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(martialSkillInfoID))
            {
                MartialSkillInfo martialSkillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillInfoID);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, martialSkillInfo?.GetColorName()));
                return true;
            }
            else
            {
                if (showFailMsg)
                {
                    string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectedMartialExists);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                return false;
            }
        }
        else if (TryGetStringField(ItemInfoStringField.ContainKnowledge, out string knowledgeSkillInfoID))
        {
            // The knowledge branch collects by this item's ID; the string field only decides that
            // this branch is taken.
            if (SingletonMonoBehaviour<KnowledgeModel>.Instance.CollectKnowledgeSkillBook(ID))
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, GetText("Name")));
                return true;
            }
            else
            {
                if (showFailMsg)
                {
                    string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectedMartialExists);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                return false;
            }
        }
        else if (TryGetStringField(ItemInfoStringField.ContainerRecipe, out string reciptInfoID))
        {
            if (SingletonMonoBehaviour<RecipeModel>.Instance.Collect(reciptInfoID))
            {
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, GetText("Name"));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                return true;
            }
            else
            {
                if (showFailMsg)
                {
                    string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectedRecipeExists);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                return false;
            }
        }
        else if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetMusicScore(ID, out MusicScore musicScore))
        {
            // Music is collected by the item ID, after TryGetMusicScore has confirmed that a score
            // exists for it.
            if (SingletonMonoBehaviour<MusicModel>.Instance.CollectMusic(ID))
            {
                string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, GetText("Name"));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                return true;
            }
            else
            {
                if (showFailMsg)
                {
                    string msg = Singleton<LocalizationManager>.Instance.GetText("520");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                }
                return false;
            }
        }
        // An item with no collectable content returns true, so callers see success when there was
        // nothing to collect.
        return true;
    }
}
