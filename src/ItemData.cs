/*
 * Holds one item instance's own state: its numeric ID, the InfoID that resolves its shared
 * definition through ItemModel, stack amount, property overrides, custom string and int values,
 * inlaid gems, rolled random properties and a poison coating. Export writes a compact JSON object
 * with short keys and Convert reads it back, also accepting objects mapped by field name.
 * GetProperty is the central read path: an override in PropertyMap wins, otherwise the definition
 * value or a per-property default is used, then adjusted for equipment and cooked food. Setters
 * report the ID to ItemModel, and gem changes push stat changes onto the wearer.
 */
using JetBrains.Annotations;
using LitJson;
using Obsolete = System.ObsoleteAttribute;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// Public fields let LitJson's ToObject fill an instance by member name in Convert. Most members
/// treat a null collection as empty, and nearly every derived value needs InfoID to resolve through
/// ItemModel.TryGetItemInfo.
/// </summary>
public class ItemData
{
	/// <summary>
	/// Instance ID passed to ItemModel.AddPropertyChangedItem and DeleteItem, broadcast with
	/// ItemNameChanged, set as the TriggerItem context argument and stored as IntID on collected
	/// effect sets.
	/// </summary>
	public int ID;
	/// <summary>
	/// Key for ItemModel.TryGetItemInfo; when it does not resolve, most getters here return 0, an
	/// empty string or false instead of throwing.
	/// </summary>
	public string InfoID;
    /// <summary>
    /// Stack size. Export and Convert raise values of zero or less to 1, while Amount only clamps
    /// negatives to 0, so an in-memory amount of 0 is written out as 1.
    /// </summary>
    private int amount;
    #region 序列化和初始化
    /// <summary>
    /// Name-keyed properties. Both Export and Convert translate each name to a numeric ID with
    /// TryGetPropertyInfo and copy it into PropertyMap; names that do not resolve are dropped.
    /// </summary>
    [Obsolete]
    public Dictionary<string, int> Properties;
    /// <summary>
    /// Read only on Convert's path for objects without key "0": its data is copied into the item
    /// and the field is then set to null.
    /// </summary>
    [Obsolete]
    public SelfMadeData SelfMadeData;
    /// <summary>
    /// Per-instance overrides keyed by (int)ItemProperty, consulted first by GetProperty. Convert
    /// always creates it, and GetProperty, SetProperty, RemoveProperty and OnCollision use it
    /// without a null check, so an instance needs it assigned before any of them run.
    /// </summary>
    public Dictionary<int, int> PropertyMap;
    /// <summary>
    /// Keyed by (int)ItemStringValueType; null means no custom strings. RemoveCustomStringValue
    /// resets it to null once it is emptied.
    /// </summary>
    public Dictionary<int, string> CustomStringValues;
    /// <summary>
    /// Keyed by (int)ItemIntValueType; null means no custom ints, and RemoveCustomIntValue resets
    /// it to null once it is emptied.
    /// </summary>
    public Dictionary<int, int> CustomIntValues;
    /// <summary>
    /// Definition IDs of inlaid gems in insertion order. Each entry is looked up as an item
    /// definition for stats, combat effects, descriptions and reforge cost.
    /// </summary>
    public List<string> EnchaseList;
    /// <summary>
    /// Rolled random properties; each ID resolves through ItemModel.GetRandomProperty, Value is the
    /// rolled number and IsExcellent marks a roll made with GetExcellentValue.
    /// </summary>
    public List<RandomPropertyData> RandomPropertyList;
    /// <summary>
    /// Poison coating. It counts as active only while EmpoisonChrID is not -1, and HitWithPoison
    /// sets it to null once RemainTimes drops to 0.
    /// </summary>
    public MixedPoison ContainPoison;
    /// <summary>
    /// Cache filled lazily by GetColorlessName; SetCustomStringValue clears it when CustomName
    /// changes so the next call recomputes it.
    /// </summary>
    private string m_ColorlessName;

	/// <summary>
	/// Writes one JSON object: key "0" holds the array [ID, InfoID, amount], followed by sections
	/// written only when non-null and non-empty: "p" overrides, "2" custom strings, "3" custom
	/// ints, "4" gem IDs, "5" random properties and "7" poison. Keys "1" and "6" are read by
	/// Convert but never written here. Integer dictionary keys become decimal strings, so
	/// PropertyMap {3: 50} writes "p":{"3":50}.
	/// </summary>
	public static void Export([NotNull] ItemData itemData, JsonStreamWriter writer)
	{
		writer.WriteObjectStart();//大Object
		writer.WritePropertyName("0"); //ArrayStart
		writer.WriteArrayStart();
		writer.Write(itemData.ID);
		writer.Write(itemData.InfoID);
        // Keeps the saved amount at least 1; the assignment changes the field itself, so exporting
        // an item with amount 0 leaves it at 1 in memory too.
        if (itemData.amount <= 0)
        {
            itemData.amount = 1;
        }
		writer.Write(itemData.amount);
		writer.WriteArrayEnd();//ArrayEnd
		#region 属性
		// Name-keyed Properties are merged into PropertyMap before the "p" section is written so
		// they are saved under numeric keys. Dictionary.Add throws if the resolved ID is already
		// present in PropertyMap.
		if (itemData.Properties != null)
		{
			foreach (var kv in itemData.Properties)
			{
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetPropertyInfo(kv.Key, out var info))
				{
					itemData.PropertyMap.Add(info.ID, kv.Value);
				}
			}
		}
		if (itemData.PropertyMap != null && itemData.PropertyMap.Count > 0)
		{
			writer.WritePropertyName("p");
			writer.WriteObjectStart();
			foreach (var kv in itemData.PropertyMap)
			{
				writer.WritePropertyName(kv.Key.ToString());
				writer.Write(kv.Value);
			}
			writer.WriteObjectEnd();
		}
		#endregion
        if (itemData.CustomStringValues != null && itemData.CustomStringValues.Count > 0)
        {
            writer.WritePropertyName("2");      //开始写
            writer.WriteObjectStart();
            foreach (var kv in itemData.CustomStringValues)
            {
                writer.WritePropertyName(kv.Key.ToString());
                writer.Write(kv.Value);
            }
            writer.WriteObjectEnd();
        }
        if (itemData.CustomIntValues != null && itemData.CustomIntValues.Count > 0)
        {
            writer.WritePropertyName("3");
            writer.WriteObjectStart();
            foreach (var kv in itemData.CustomIntValues)
            {
                writer.WritePropertyName(kv.Key.ToString());
                writer.Write(kv.Value);
            }
            writer.WriteObjectEnd();
        }
        if (itemData.EnchaseList != null && itemData.EnchaseList.Count > 0)
        {
            writer.WritePropertyName("4");
            writer.WriteArrayStart();
            foreach (var enchase in itemData.EnchaseList)
			{
				writer.Write(enchase);
			}
            writer.WriteArrayEnd();
        }
        // Each RandomPropertyData writes its own JSON value, in list order, so Convert rebuilds
        // the list with the same indices that RenewRandomProperty addresses.
        if (itemData.RandomPropertyList != null && itemData.RandomPropertyList.Count > 0)
        {
            writer.WritePropertyName("5");
            writer.WriteArrayStart();
            foreach (var property in itemData.RandomPropertyList)
            {
                property.Export(writer);
            }
            writer.WriteArrayEnd();
        }
        // Written whenever the object exists, even when EmpoisonChrID is -1 and IsPoisoned reports
        // false.
        if (itemData.ContainPoison != null)
		{
			writer.WritePropertyName("7");
			itemData.ContainPoison.Export(writer);
		}

		writer.WriteObjectEnd();
		}

		/// <summary>
		/// Builds an item from a parsed JSON object. The presence of key "0" selects the layout:
		/// without it the object is mapped onto fields by name, with it the compact layout written
		/// by Export is read section by section, each optional section creating its collection only
		/// when its key exists.
		/// </summary>
		public static ItemData Convert(IJsonWrapper input)
		{
		#region 老存档兼容处理
		IJsonWrapper value;
		// Without the "0" array the object is deserialized by field name, then Properties is
		// resolved into PropertyMap and discarded, and SelfMadeData is folded into the item.
		// Amount is not raised to 1 on this path.
		if (!input.TryGetData("0", out value))
		{
			var ret = input.ToObject<ItemData>();
			ret.PropertyMap = new Dictionary<int, int>();
			foreach (var kv in ret.Properties)
			{
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetPropertyInfo(kv.Key, out var info))
				{
					ret.PropertyMap.Add(info.ID, kv.Value);
				}
			}
			ret.Properties = null;

			//将装备自制数据从存档中分离出来
			if (ret.SelfMadeData != null)
			{
				// CopyDataToItem writes its data into ret; the field is cleared afterwards so the
				// data lives only in the item's own fields.
				ret.SelfMadeData.CopyDataToItem(ret);
				ret.SelfMadeData = null;
			}
			return ret;
		}
		#endregion
		var itemData = new ItemData
		{
			PropertyMap = new Dictionary<int, int>()
		};

		// The "0" value is read positionally in Export's order: index 0 ID, 1 InfoID (the
		// null-conditional allows a null entry), 2 amount.
		var list = (IList)value;
		itemData.ID = ((IJsonWrapper)list[0]).GetInt();
		itemData.InfoID = ((IJsonWrapper)list[1])?.GetString();
        itemData.amount = ((IJsonWrapper)list[2]).GetInt();
        if (itemData.amount <= 0)
        {
            itemData.amount = 1;
        }

		#region 属性
		// Key "1" holds name-keyed properties resolved through TryGetPropertyInfo; "p" holds
		// numeric keys. Because of the else-if, "p" is ignored whenever "1" is present.
		if (input.TryGetData("1", out value))
		{
			var map = (IDictionary)value;
			foreach (DictionaryEntry v in map)
			{
				var key = (string)v.Key;
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetPropertyInfo(key, out var info))
				{
					itemData.PropertyMap.Add(info.ID, ((IJsonWrapper)v.Value).GetInt());
				}
			}
		}
		//自制装备 改为保存 "p"
		else if (input.TryGetData("p", out value))
		{
			var map = (IDictionary)value;
			foreach (DictionaryEntry v in map)
			{
				int key;
				// The return value of int.TryParse is ignored, so a key that is not a number is
				// stored under 0; a second such key would make Add throw. Example: "p":{"12":4}
				// gives PropertyMap[12] = 4.
				int.TryParse((string)v.Key, out key);
				itemData.PropertyMap.Add(key, ((IJsonWrapper)v.Value).GetInt());
			}
		}
		#endregion

        // Keys are accepted as numbers or as ItemStringValueType member names, matched
        // case-sensitively since ignoreCase is false; other keys are skipped. Example:
        // "CustomName" is stored under (int)ItemStringValueType.CustomName, and "7" under 7.
        if (input.TryGetData("2", out value))
        {
            itemData.CustomStringValues = new Dictionary<int, string>();
            var map = value as IDictionary;
            foreach(DictionaryEntry kv in map)
            {
                int key;
                if (int.TryParse((string)kv.Key, out key))
                {
                    itemData.CustomStringValues.Add(key, ((IJsonWrapper)kv.Value)?.GetString());
                }
                else if (System.Enum.TryParse((string)kv.Key, false, out ItemStringValueType type))
                {
                    itemData.CustomStringValues.Add((int)type, ((IJsonWrapper)kv.Value)?.GetString());
                }
            }
        }
        // Same key rules as the string section, using ItemIntValueType names; values are read as
        // ints.
        if (input.TryGetData("3", out value))
        {
            itemData.CustomIntValues = new Dictionary<int, int>();
            var map = value as IDictionary;
            foreach (DictionaryEntry kv in map)
            {
                int key;
                if (int.TryParse((string)kv.Key, out key))
                {
                    itemData.CustomIntValues.Add(key, ((IJsonWrapper)kv.Value).GetInt());
                }
                else if (System.Enum.TryParse((string)kv.Key, false, out ItemIntValueType type))
                {
                    itemData.CustomIntValues.Add((int)type, ((IJsonWrapper)kv.Value).GetInt());
                }
            }
        }
        // Gem IDs are kept in saved order; a null JSON entry becomes a null string in the list.
        if (input.TryGetData("4", out value))
        {
            itemData.EnchaseList = new List<string>();
            var items = value as IEnumerable;
            foreach (IJsonWrapper v in items)
			{
				itemData.EnchaseList.Add(v?.GetString());
			}
        }
        // Each array element is converted by RandomPropertyData.Convert, keeping array order.
        if (input.TryGetData("5", out value))
        {
            itemData.RandomPropertyList = new List<RandomPropertyData>();
            var items = value as IEnumerable;
            foreach (var item in items)
            {
                itemData.RandomPropertyList.Add(RandomPropertyData.Convert(item as IJsonWrapper));
            }
        }
		// Section "6" is parsed and copied straight into the item; the SelfMadeData field itself
		// stays null.
		if (input.TryGetData("6", out value))
		{
			var selfData = SelfMadeData.Convert(value);
			selfData.CopyDataToItem(itemData);
		}
		if (input.TryGetData("7", out value))
		{
			itemData.ContainPoison = MixedPoison.Convert(value);
		}

		return itemData;
	}
    /// <summary>
    /// Negatives are clamped to 0 on both read and write; the getter also repairs the backing field
    /// when it finds a negative value.
    /// </summary>
    public int Amount
    {
        get
        {
            if(amount < 0)
            {
                amount = 0;
            }
            return amount;
        }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            amount = value;
        }
    }

    /// <summary>
    /// Same activity test used by HitWithPoison and GetEmpoisonDetail: a coating exists and
    /// EmpoisonChrID is not -1.
    /// </summary>
    public bool IsPoisoned()
    {
        return ContainPoison != null && ContainPoison.EmpoisonChrID != -1;
    }
    /// <summary>
    /// A null or empty value removes the key but leaves the dictionary allocated. Changing
    /// CustomName clears the colorless-name cache and broadcasts ItemNameChanged with this ID;
    /// every call reports the ID to AddPropertyChangedItem.
    /// </summary>
    public void SetCustomStringValue(ItemStringValueType key, string value)
    {
        if(CustomStringValues == null)
        {
            CustomStringValues = new Dictionary<int, string>();
        }
        if (string.IsNullOrEmpty(value))
        {
            CustomStringValues.Remove((int)key);
        }
        else
        {
            CustomStringValues[(int)key] = value;
        }
        if (key == ItemStringValueType.CustomName)
        {
            m_ColorlessName = null;
            EventDispatcher.Broadcast(Events.EventType.ItemNameChanged, ID);
        }
        SingletonMonoBehaviour<ItemModel>.Instance.AddPropertyChangedItem(ID);
    }
    /// <summary>
    /// Unlike SetCustomStringValue, this neither broadcasts, reports a property change nor clears
    /// m_ColorlessName, so removing CustomName here leaves the cached colorless name in place.
    /// </summary>
    public void RemoveCustomStringValue(ItemStringValueType key)
    {
        if (CustomStringValues != null)
        {
            CustomStringValues.Remove((int)key);
            if(CustomStringValues.Count == 0)
            {
                CustomStringValues = null;
            }
        }
    }
    public bool TryGetCustomStringValue(ItemStringValueType key, out string value)
    {
        if(CustomStringValues == null)
        {
            value = null;
            return false;
        }
        return CustomStringValues.TryGetValue((int)key, out value);
    }

    /// <summary>
    /// Stores any value, including 0, and reports the ID to AddPropertyChangedItem; use
    /// RemoveCustomIntValue to drop a key.
    /// </summary>
    public void SetCustomIntValue(ItemIntValueType type, int value)
    {
        if (CustomIntValues == null)
        {
            CustomIntValues = new Dictionary<int, int>();
        }
        CustomIntValues[(int)type] = value;
        SingletonMonoBehaviour<ItemModel>.Instance.AddPropertyChangedItem(ID);
    }
    public bool TryGetCustomIntValue(ItemIntValueType key, out int value)
    {
        if(CustomIntValues == null)
        {
            value = 0;
            return false;
        }
        return CustomIntValues.TryGetValue((int)key, out value);
    }
    /// <summary>
    /// Resets the dictionary to null when its last key goes, so TryGetCustomIntValue then returns
    /// false with value 0; no change is reported.
    /// </summary>
    public void RemoveCustomIntValue(ItemIntValueType key)
    {
        if (CustomIntValues != null)
        {
            CustomIntValues.Remove((int)key);
            if (CustomIntValues.Count == 0)
            {
                CustomIntValues = null;
            }
        }
    }
    #endregion

    #region 装备类
    #region 镶嵌
    /// <summary>
    /// Free gem slots: the quality tier's EnchaseHoleCount minus gems already inlaid, clamped to
    /// 0..3. Returns 0 for unresolved items and for equipment types that cannot be enchased.
    /// Example: EnchaseHoleCount 4 with 2 gems gives 2; 5 with none gives 3; 2 with 3 gems gives 0.
    /// </summary>
    public int GetAvailableHoleCount()
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return 0;
        }
        EquipmentTypeInfo typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
        if (typeInfo != null && typeInfo.CanEnchase)
        {
            ItemQualityInfo info = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(GetProperty(ItemProperty.Quality));
            int holeCount = EnchaseList != null ? EnchaseList.Count : 0;
            return Mathf.Clamp(info.EnchaseHoleCount - holeCount, 0, 3); ;
        }
        return 0;
    }
    /// <summary>
    /// True for enchase-capable equipment whose quality is above 0; it does not consider how many
    /// slots are already filled.
    /// </summary>
    public bool IsGemSocketable()
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return false;
        }
        EquipmentTypeInfo typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(itemInfo.GetEquipType());
        if (typeInfo != null && typeInfo.CanEnchase)
        {
            int quality = GetProperty(ItemProperty.Quality);
            return quality > 0;
        }
        return false;
    }
    #endregion

    #region 随机属性
    /// <summary>
    /// Rolls random properties for equipment not flagged NoRandomProperty; other items return
    /// before anything changes. The count comes from the grade's [min, max] pair, with 1 added
    /// because the int overload of Random.Range excludes its upper bound: [1, 3] yields 1, 2 or 3.
    /// </summary>
    public void GenerateRandomProperty(string martialID = null, float excellentProbability = 0.0f)
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo)
                || itemInfo.Type != (int)ItemType.Equipment
                || itemInfo.CheckAttributes(ItemInfoAttributes.NoRandomProperty))
        {
            return;
        }
        // Existing random properties are cleared rather than appended to; on the early return
        // above they are left untouched.
        RandomPropertyList?.Clear();

        //随机个数
        List<int> list = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomPropertyCountList(itemInfo.Grade);
        int count = Random.Range(list[0], list[1] + 1);
        if (count > 0)
        {
            // Pooled candidate list, returned to the pool after the rolls.
            List<BaseRandomProperty> plist = ListPool<BaseRandomProperty>.Get();
            SingletonMonoBehaviour<ItemModel>.Instance.GetRandomPropertyList(itemInfo, martialID, plist);
            if (plist.Count > 0)
            {
                int quality = GetProperty(ItemProperty.Quality);
                // Each pick removes every candidate sharing its GroupID, so at most one property
                // per group is kept; the loop also stops when candidates run out, so fewer than
                // count may be produced.
                for (int i = 0; i < count && plist.Count > 0; ++i)
                {
                    BaseRandomProperty property = plist.GetRandomValue();
                    //剔除重名词条
                    for (int j = plist.Count - 1; j >= 0; j--)
                    {
                        var item = plist[j];
                        if (item.GroupID == property.GroupID)
                        {
                            plist.RemoveAt(j);
                        }
                    }
                    RandomPropertyList ??= new List<RandomPropertyData>();
                    RandomPropertyData data = new RandomPropertyData{ ID = property.ID };
                    // Each property is independently excellent with probability
                    // excellentProbability; with the default 0 the test never passes, since
                    // Random.value is never below 0.
                    if (Random.value < excellentProbability)
                    {
                        data.IsExcellent = true;
                        data.Value = property.GetExcellentValue(quality);
                    }
                    else
                    {
                        data.Value = property.GetRandomValue(quality);
                    }
                    RandomPropertyList.Add(data);
                }
            }
            ListPool<BaseRandomProperty>.Recycle(plist);
        }
        //特殊随机属性：有50%机率生成一条
        if (Random.value < 0.5f)
        {
            BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SpecialRandomPropertyList.GetRandomValue();
            RandomPropertyData data = new RandomPropertyData { ID = property.ID };
            RandomPropertyList ??= new List<RandomPropertyData>();
            RandomPropertyList.Add(data);
        }
    }

    /// <summary>
    /// Rerolls the property at index, keeping its excellent flag and inserting the new one at the
    /// same index. Candidates exclude every group still used by the other properties.
    /// RandomPropertyList must be non-null and index in range. If no candidate remains, the old
    /// property stays removed and the list is one shorter.
    /// </summary>
    public void RenewRandomProperty(int index)
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return;
        }
        List<BaseRandomProperty> plist = ListPool<BaseRandomProperty>.Get();
        HashSet<string> set = HashSetPool<string>.Get();

        bool isExcellent = RandomPropertyList[index].IsExcellent;
        RandomPropertyList.RemoveAt(index);
        //排除重名词条
        foreach (RandomPropertyData data in RandomPropertyList)
        {
            BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(data.ID);
            set.Add(property.GroupID);
        }
        //随机生成另一条
        SingletonMonoBehaviour<ItemModel>.Instance.GetRandomPropertyList(itemInfo, null, plist);
        // The existence check runs before filtering so GetRandomValue is only called on a list
        // with at least one candidate left.
        if (plist.Exists(item => !set.Contains(item.GroupID)))
        {
            int quality = GetProperty(ItemProperty.Quality);
            //剔除重名词条
            for (int j = plist.Count - 1; j >= 0; j--)
            {
                var item = plist[j];
                if (set.Contains(item.GroupID))
                {
                    plist.RemoveAt(j);
                }
            }
            BaseRandomProperty property = plist.GetRandomValue();
            RandomPropertyData data = new RandomPropertyData { ID = property.ID };
            if (isExcellent)
            {
                data.IsExcellent = true;
                data.Value = property.GetExcellentValue(quality);
            }
            else
            {
                data.Value = property.GetRandomValue(quality);
            }
            RandomPropertyList.Insert(index, data);
        }
        ListPool<BaseRandomProperty>.Recycle(plist);
        HashSetPool<string>.Recycle(set);
    }
    #endregion

    #region 描述
    /// <summary>
    /// For each resolvable gem, adds two entries: a starred name line, then one indented block
    /// listing its AddProperties details followed by its named attack and defence effects formatted
    /// with texts "1411" and "1412". Effects with empty names are skipped; unresolvable gem IDs add
    /// nothing.
    /// </summary>
    public void GetEnchaseDetail(List<string> texts)
    {
        if (EnchaseList != null)
        {
            foreach (string id in EnchaseList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(id, out var itemInfo))
                {
                    StringBuilder builder = Custom.Util.GetStringBuilder();
                    texts.Add(Singleton<LocalizationManager>.Instance.Format("<color=#FFFF00>★</color>{0}", itemInfo.GetText("Name")));
                    builder.Append("<indent=1em>");
                    if (itemInfo.AddProperties != null)
                    {
                        for(int i = 0; i < itemInfo.AddProperties.Count; i++)
                        {
                            builder.AppendLine(itemInfo.AddProperties[i].GetDetail());
                        }
                    }
                    if(itemInfo.AttackEffectList != null)
                    {
                        for(int i = 0; i < itemInfo.AttackEffectList.Count; i++)
                        {
                            AttackEffect effect = itemInfo.AttackEffectList[i];
                            if (string.IsNullOrEmpty(effect.Name))
                            {
                                continue;
                            }
                            builder.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("1411", effect.Name, effect.GetDesc()));
                        }
                    }
                    if (itemInfo.DefenceEffectList != null)
                    {
                        for (int i = 0; i < itemInfo.DefenceEffectList.Count; i++)
                        {
                            DefenceEffect effect = itemInfo.DefenceEffectList[i];
                            if (string.IsNullOrEmpty(effect.Name))
                            {
                                continue;
                            }
                            builder.AppendLine(Singleton<LocalizationManager>.Instance.FormatTextID("1412", effect.Name, effect.GetDesc()));
                        }
                    }
                    // Drops the builder's last character, which after an AppendLine is the end of
                    // its line break, so the closing indent tag follows the last entry directly.
                    builder.Remove(builder.Length - 1, 1);
                    builder.AppendLine("</indent>");
                    texts.Add(builder.ToString());
                    Custom.Util.RecycleStringBuiler(builder);
                }
            }
        }
    }
    /// <summary>
    /// Sorts a pooled copy by each property definition's Type, so the stored order that
    /// RenewRandomProperty indexes is unchanged. List.Sort is unstable, so properties of equal Type
    /// may appear in either order. Empty descriptions are skipped; normal lines get a bullet and
    /// excellent ones an icon sprite.
    /// </summary>
    public void GetRandomPropertyDetail(List<string> texts)
    {
        if (RandomPropertyList != null && RandomPropertyList.Count > 0)
        {
            using (ListPool<RandomPropertyData>.Block(out var list))
            {
                list.AddRange(RandomPropertyList);//排序
                list.Sort((RandomPropertyData item1, RandomPropertyData item2) =>
                {
                    BaseRandomProperty random1 = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(item1.ID);
                    BaseRandomProperty random2 = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(item2.ID);
                    return ((int)random1.Type).CompareTo((int)random2.Type);
                });
                int quality = GetProperty(ItemProperty.Quality);
                foreach (var v in list)
                {
                    BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(v.ID);
                    string str = property.GetDesc(quality, v.Value, v.IsExcellent);
                    if (str.Length > 0)
                    {
                        if(!v.IsExcellent)
                        {
                            str = Singleton<LocalizationManager>.Instance.Format("·<indent=1em>{0}</indent>", str);
                        }
                        else
                        {
                            str = Singleton<LocalizationManager>.Instance.Format("<sprite=\"custom_icon\" index=0 color=#ff8000><indent=1em>{0}</indent>", str);
                        }
                        texts.Add(str);
                    }
                }
            }
        }
    }
    public bool HasExcellentProperty()
    {
        if(RandomPropertyList != null)
        {
            foreach(var property in RandomPropertyList)
            {
                if(property.IsExcellent)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Resolution order: CustomDesc value, then the definition's "Desc" text, then an empty string.
    /// </summary>
    public string GetDesc()
    {
        if (TryGetCustomStringValue(ItemStringValueType.CustomDesc, out string result))
        {
            return result;
        }
        else if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return itemInfo.GetText("Desc");
        }
        return string.Empty;
    }
    /// <summary>
    /// The base name is CustomName or the definition's "Name"; a custom name is used even when the
    /// definition does not resolve. Only equipment gets decorations: durability 0 prefixes text
    /// "1772", and any excellent property appends an icon sprite. Example: broken equipment with no
    /// excellent property returns that prefix followed by the name.
    /// </summary>
    public string GetName()
    {
        bool isBroken = false;
        bool isExcellent = false;
        string name = string.Empty;
        if (TryGetCustomStringValue(ItemStringValueType.CustomName, out string result))
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo) && itemInfo.Type == (int)ItemType.Equipment)
            {
                isBroken = GetProperty(ItemProperty.Durability) == 0;
                isExcellent = HasExcellentProperty();
            }
            name = result;
        }
        else if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
                isBroken = GetProperty(ItemProperty.Durability) == 0;
                isExcellent = HasExcellentProperty();
            }
            name = itemInfo.GetText("Name");
        }
        // Undecorated names return directly without borrowing a pooled builder.
        if (isBroken == false && isExcellent == false)
        {
            return name;
        }
        StringBuilder builder = Custom.Util.GetStringBuilder();
        if (isBroken)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.GetText("1772"));
        }
        builder.Append(name);
        if (isExcellent)
        {
            builder.Append("<sprite=\"custom_icon\" index=0 color=#ff8000>");
        }
        name = builder.ToString();
        Custom.Util.RecycleStringBuiler(builder);
        return name;
    }
    //返回颜色标签已去除的名字（用于名字排序）
    public string GetColorlessName()
    {
        // Custom names are stripped through StripColorTags, definition names use the definition's
        // ColorlessName. When neither exists the cache stays null, so the lookup repeats on every
        // call and null is returned.
        if (m_ColorlessName == null)
        {
            if (!TryGetCustomStringValue(ItemStringValueType.CustomName, out string name))
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
                {
                    m_ColorlessName = itemInfo.ColorlessName;
                }
            }
            else
            {
                m_ColorlessName = TextFormater.StripColorTags(name);
            }
        }
        return m_ColorlessName;
    }
    #endregion

    #region 堆叠显示
    /// <summary>
    /// Formats Amount into the text component through LocalizationManager's number-with-units
    /// formatting.
    /// </summary>
    public void SetAmountText(TextMeshProUGUI text)
    {
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(text, Amount);
    }
    #endregion

    #region 名称显示(带数量)
    public string GetFullName()
    {
        return GetFullName(Amount);
    }
    /// <summary>
    /// Concatenates amount, the definition's unit name and GetName with no separators; returns
    /// empty when the definition does not resolve. Example: 3 with unit U and name N gives "3UN".
    /// </summary>
    public string GetFullName(int itemAmount)
    {
        if(!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return string.Empty;
        }
        StringBuilder builder = Custom.Util.GetStringBuilder();
        builder.AppendFormat("{0}{1}{2}", itemAmount.ToString(), itemInfo.GetUnitName(), GetName());
        string result = builder.ToString();
        Custom.Util.RecycleStringBuiler(builder);
        return result;
    }
    #endregion

    #region 数据操作
    //释放
    public void Release()
    {
        // Deletion goes through ItemModel by ID with storage type None.
        SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(ID, ItemStorageType.None);
    }
    public void Reset()
    {
    }

    //修正数值往有效值
    private int ValidValue(ItemProperty property, int value)
    {
        // Only Quality is corrected: it is clamped to 0..QualityInfos.Length - 1. With 5 quality
        // tiers, 7 becomes 4 and -1 becomes 0; every other property passes through unchanged.
        switch (property)
        {
            case ItemProperty.Quality:
                value = Mathf.Clamp(value, 0, SingletonMonoBehaviour<ItemModel>.Instance.mGameData.QualityInfos.Length - 1);
                break;
        }
        return value;
    }
    /// <summary>
    /// An unresolved definition yields 1 for MaxDurability and 0 for everything else, so callers
    /// dividing by the maximum get 1 rather than 0.
    /// </summary>
    public int GetProperty(ItemProperty property, bool getActualValue = true)
    {
        //检查物品是否存在
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return property == ItemProperty.MaxDurability ? 1 : 0;
        }
        // A PropertyMap override is returned with only ValidValue applied: the definition lookup,
        // defaults and the equipment and food adjustments below are all skipped, and
        // getActualValue has no effect. Example: an override Value of 100 on equipment returns 100
        // whatever its durability.
        if (!PropertyMap.TryGetValue((int)property, out int value))
        {
            string propName = property.FastToString((int)property);
            // The enum name is the lookup key into the definition's properties; a missing or
            // negative entry falls through to the defaults below.
            if (!itemInfo.TryGetProperty(propName, out value) || value < 0)//若小于0则代替成默认值
            {
                // Properties in the first group return 0 at once, skipping the adjustments and
                // ValidValue; PaperMaxGrade returns 2. MaxDurability becomes 1 and WearerID -1,
                // and both continue below. For any other property a negative definition value is
                // kept as it is.
                switch (property)
                {
                    case ItemProperty.ItemUnit:
                    case ItemProperty.Value:
                    case ItemProperty.Weight:
                    case ItemProperty.Hardness:
                    case ItemProperty.Tenacity:
                    case ItemProperty.Durability:
                    case ItemProperty.Quality:
                    case ItemProperty.PaperExp:
                    case ItemProperty.UseLimitCount:
                    case ItemProperty.Potential:
                    case ItemProperty.Zhenqi:
                    case ItemProperty.RestLevel:
                    case ItemProperty.AvailableTimes:
                        //如果下列属性没设置则默认为0
                        return 0;
                    case ItemProperty.PaperMaxGrade:
                        return 2;
                    case ItemProperty.MaxDurability:
                        value = 1;
                        break;
                    case ItemProperty.WearerID:
                        //如果穿戴者ID没设置，则统一弄成-1
                        value = -1;
                        break;
                }
            }

            //获取实际值
            //装备
            if (getActualValue)
            {
                if (itemInfo.Type == (int)ItemType.Equipment)
                {
                    if (property == ItemProperty.Value)
                    {
                        value = CalcEquipmentValue(value, false);
                    }
                    else if (property == ItemProperty.Weight)
                    {
                        value = CalcEquipmentWeight(value);
                    }
                    else if(property == ItemProperty.MaxDurability)
                    {
                        value = GetEquipmentMaxDurability();
                    }
                }
                else if(itemInfo.Type == (int)ItemType.CookedFood)
                {
                    if(property == ItemProperty.Value)
                    {
                        var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(GetProperty(ItemProperty.Quality, true));
                        value = Mathf.CeilToInt(value * qualityInfo.GetEffectFactor(QualityEffect.Value));
                    }
                }
            }
        }
        //返回
        return ValidValue(property, value);
    }
    /// <summary>
    /// Writes without clamping and reports the ID to ItemModel; ValidValue applies only on read, so
    /// a stored Quality of 9 still reads as the highest tier.
    /// </summary>
    public void SetProperty(ItemProperty property, int value)
    {
        PropertyMap[(int)property] = value;
        SingletonMonoBehaviour<ItemModel>.Instance.AddPropertyChangedItem(ID);
    }
    /// <summary>
    /// Removes the override without reporting a change; later reads fall back to the definition
    /// value and its adjustments.
    /// </summary>
    public void RemoveProperty(ItemProperty property)
    {
        PropertyMap.Remove((int)property);
    }
    /// <summary>
    /// 获取Building属性
    /// </summary>
    /// <param name="propName"></param>
    /// <returns></returns>
    public int GetBuildingProperty(string propName)
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return 0;
        }
        int value = itemInfo.GetBuildingProperty(propName);
        //品质（返回实际值）
        int quality = GetProperty(ItemProperty.Quality);

        float factor = (ItemQuality)quality switch
        {
            ItemQuality.Noraml => 0.9f,//0.9
            ItemQuality.Good => 1.05f,//1.05
            ItemQuality.Perfect => 1.1f,//1.1
            ItemQuality.God => 1.2f,//1.2
            _ => 1f,
        };
        return Mathf.CeilToInt(value * factor);
    }
    public bool CheckCollectable()
    {
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return itemInfo.CheckAttributes(ItemInfoAttributes.Collectable);
        }
        return false;
    }
    /// <summary>
    /// Items carrying RelateMartialID with InfoID "book-summary" or "book-record" are collected
    /// through TrainingRoomModel or MartialSkillModel, with a system record on success and, when
    /// showFailMsg is set, a message on failure. Any other item, or one without RelateMartialID,
    /// defers to the definition's Collect.
    /// </summary>
    public bool Collect(bool showFailMsg = true)
    {
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            if(TryGetCustomStringValue(ItemStringValueType.RelateMartialID, out string martialID))
            {
                if (InfoID == "book-summary")
                {
                    if(SingletonMonoBehaviour<TrainingRoomModel>.Instance.CollectSummary(martialID))
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, GetName()));
                        return true;
                    }
                    else
                    {
                        if (showFailMsg)
                        {
                            string msg = Singleton<LocalizationManager>.Instance.GetText(ConstText.CollectedSummaryExists);
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, msg);
                        }
                        return false;
                    }
                }
                else if(InfoID == "book-record")
                {
                    if (SingletonMonoBehaviour<MartialSkillModel>.Instance.CollectMartialSkill(martialID))
                    {
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.CollectMsg, GetName()));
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
            }
            return itemInfo.Collect(showFailMsg);
        }
        return false;
    }
    /// <summary>
    /// false:未收集 true:已收集
    /// </summary>
    /// <returns></returns>
    public bool CheckCollected()
    {
        // With RelateMartialID set, the two book kinds ask TrainingRoomModel or MartialSkillModel,
        // and any other definition ID returns false. Without it, the definition's own
        // CheckCollected decides. Unresolved items return false.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            if (TryGetCustomStringValue(ItemStringValueType.RelateMartialID, out string martialID))
            {
                if (itemInfo.ID == "book-summary")
                {
                    if(SingletonMonoBehaviour<TrainingRoomModel>.Instance.HasCollectSummary(martialID))
                    {
                        return true;
                    }
                    return false;
                }
                else if (itemInfo.ID == "book-record")
                {
                    if (SingletonMonoBehaviour<MartialSkillModel>.Instance.HasCollectMartial(martialID))
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                return itemInfo.CheckCollected();
            }
        }
        return false;
    }

    #region 装备数据操作
    /// <summary>
    /// 计算装备价值
    /// </summary>
    /// <param name="baseValue"></param>
    /// <param name="ignoreDurability"></param>
    /// <returns></returns>
    public int CalcEquipmentValue(float baseValue, bool ignoreDurability)
    {
        // Multiplies the base by current/max durability unless ignoreDurability, then by the
        // quality Value factor, doubles it once if any property is Valuable, and rounds up.
        // Example: base 100, durability 50/100, factor 1.2, one Valuable property gives 100 × 0.5
        // × 1.2 × 2 = 120. GetDurability may write a clamped durability back.
        if (!ignoreDurability)
        {
            //装备耐久度调整
            (int current, int max) = GetDurability();
            float durabilityfactor = (float)(current) / max;
            baseValue *= durabilityfactor;
        }
        //品质
        var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(GetProperty(ItemProperty.Quality, true));
        baseValue *= qualityInfo.GetEffectFactor(QualityEffect.Value);
        //随机属性
        if (RandomPropertyList != null)
        {
            foreach (RandomPropertyData data in RandomPropertyList)
            {
                BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(data.ID);
                if(property != null && property.IsSpecialRandomPropertyType(SpecialRandomPropertyType.Valuable))
                {
                    baseValue *= 2f;
                    break;
                }
            }
        }
        return Mathf.CeilToInt(baseValue);
    }
    /// <summary>
    /// 计算装备重量
    /// </summary>
    /// <param name="baseWeight"></param>
    /// <returns></returns>
    private int CalcEquipmentWeight(int baseWeight)
    {
        //随机属性
        if(RandomPropertyList != null)
        {
            foreach (RandomPropertyData data in RandomPropertyList)
            {
                BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(data.ID);
                if (property != null)
                {
                    if (property.IsSpecialRandomPropertyType(SpecialRandomPropertyType.Heavry))
                    {
                        return Mathf.CeilToInt(baseWeight * 1.5f);
                    }
                    else if (property.IsSpecialRandomPropertyType(SpecialRandomPropertyType.Light))
                    {
                        return Mathf.CeilToInt(baseWeight * 0.5f);
                    }
                }
            }
        }
        return baseWeight;
    }
    /// <summary>
    /// 装备最大耐久度
    /// </summary>
    /// <returns></returns>
    private int GetEquipmentMaxDurability()
    {
        // Combines tenacity with the quality Durability factor through
        // ItemModel.CalcMaxDurability. Unlike the weight, every Heavry or Light property applies
        // in turn, compounding: two Heavry on 10 give 15 and then 23.
        float factor;
        int resistDurability = GetProperty(ItemProperty.Tenacity);
        int quality = GetProperty(ItemProperty.Quality);
        if (quality >= 0)
        {
            var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(quality);
            factor = qualityInfo.GetEffectFactor(QualityEffect.Durability);
        }
        else
        {
            var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(0);
            factor = qualityInfo.GetEffectFactor(QualityEffect.Durability);
        }
        int t = SingletonMonoBehaviour<ItemModel>.Instance.CalcMaxDurability(resistDurability, factor);
        if (RandomPropertyList != null)
        {
            foreach(RandomPropertyData data in RandomPropertyList)
            {
                var property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(data.ID);
                if(property != null)
                {
                    if (property.IsSpecialRandomPropertyType(SpecialRandomPropertyType.Heavry))
                    {
                        t = Mathf.CeilToInt(t * 1.5f);
                    }
                    else if (property.IsSpecialRandomPropertyType(SpecialRandomPropertyType.Light))
                    {
                        t = Mathf.CeilToInt(t * 0.5f);
                    }
                }
            }
        }
        return t;
    }
    public (int, int) GetDurability()
    {
        // Reading can change state: if current exceeds max, for example after max durability
        // dropped, the clamped value is written back through SetProperty, which also reports a
        // property change.
        int s = GetProperty(ItemProperty.Durability);
        int t = GetProperty(ItemProperty.MaxDurability);
        if (s > t)
        {
            s = t;
            SetProperty(ItemProperty.Durability, s);
        }
        return (s, t);
    }
    //更新耐久（恢复到最大耐久）
    public void UpdateDurability()
    {
        // Restores full durability by storing the current maximum as an override, which
        // GetProperty then returns as is.
        int maxDurability = GetProperty(ItemProperty.MaxDurability);
        SetProperty(ItemProperty.Durability, maxDurability);
    }
    public bool IsDamaged()
    {
        // Only equipment can be damaged; it counts as damaged when current durability is below the
        // maximum.
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            if (itemInfo.Type == (int)ItemType.Equipment)
            {
                (int current, int max) = GetDurability();
                return current < max;
            }
            else
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// 磨损装备，返回是否损坏
    /// </summary>
    /// <returns></returns>
    public bool OnCollision([CanBeNull] ItemData targetItem)
    {
        // Items flagged NoDamaged and the SpecialEquipment subtype never wear, and unresolved
        // items return false as well.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return false;
        }
        if (itemInfo.CheckAttributes(ItemInfoAttributes.NoDamaged))
        {
            return false;
        }
        if (itemInfo.SubType == (int)ItemSubType.SpecialEquipment)
        {
            return false;
        }
        int tenacity = GetProperty(ItemProperty.Tenacity);
        (int current, int max) = GetDurability();
        // Without a target item, a hardness of 10 is assumed.
        int hardness = 10;
        if (targetItem != null)
        {
            hardness = targetItem.GetProperty(ItemProperty.Hardness);
        }
        float durabilityfactor = (float)(current) / max;
        //磨损因子
        float valueFactor = 0.5f * (hardness + 10f) / (tenacity + 10f);
        if (valueFactor < 0.05f)
        {
            valueFactor = 0.05f;
        }
        // The roll is uniform over [0, durability ratio]: at full durability with factor 0.25 it
        // wears about a quarter of the time, and once the ratio falls below the factor every roll
        // wears.
        if (UnityEngine.Random.Range(0f, durabilityfactor) < valueFactor)
        {
            //磨损值
            current -= Mathf.CeilToInt(3.0005f - 3f * durabilityfactor);
            // Durability is written into PropertyMap directly instead of through SetProperty, so
            // no property change is reported; only reaching 0 returns true.
            if (current <= 0)
            {
                //装备损坏
                PropertyMap[(int)ItemProperty.Durability] = 0;
                return true;
            }
            //装备磨损
            else
            {
                PropertyMap[(int)ItemProperty.Durability] = current;
            }
        }
        return false;
    }
    #endregion
    #endregion

    #endregion
    #region 效果
    #region 毒
    /// <summary>
    /// Acts only on an active coating. The victim is poisoned with factor 0.25, and battle text
    /// "1017" for weapons or "1018" otherwise is shown only when AddPoison succeeds. A charge is
    /// used even when it fails, and the coating is dropped once RemainTimes reaches 0: with 1 left,
    /// this hit removes it.
    /// </summary>
    public void HitWithPoison(BattleEntity poisoner, BattleEntity victim, bool isWeapon)
    {
        if (ContainPoison != null && ContainPoison.EmpoisonChrID != -1)
        {
            //下毒
            if (victim.Chr.AddPoison(poisoner.Chr.ID, ContainPoison, 0.25f))
            {
                if (isWeapon)
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText("1017");
                    BattleManager.Instance.AppendBattleDesc(text);
                }
                else
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText("1018");
                    BattleManager.Instance.AppendBattleDesc(text);
                }
            }
            //减少次数
            ContainPoison.RemainTimes--;
            if (ContainPoison.RemainTimes <= 0)
            {
                ContainPoison = null;
            }
        }
    }
    #endregion
    #region 战斗效果
    //攻击效果
    public void GetMatchedAttackEffects(AttackEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context, List<AttackEffectSet> list)
    {
        // Collects attack effects from three sources in order: the definition, each gem, and
        // random properties of type AttackEffectProperty. TriggerItem is set on the context only
        // while conditions are checked. A non-empty set is tagged with Type 1 and this ID and
        // added to list; an empty one goes back to BattleManager.
        Dictionary<ulong, Dictionary<string, int>> indexMapByMod = DictionaryPool<ulong, Dictionary<string, int>>.Get();
        AttackEffectSet effectSet = BattleManager.Instance.GetAttackEffectSet();
        context.SetIntArg(ContextArgType.TriggerItem, ID);
        //物品固有
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo) && itemInfo.AttackEffectList != null && itemInfo.AttackEffectList.Count > 0)
        {
            foreach (var effect in itemInfo.AttackEffectList)
            {
                Execute(effect,  null);
            }
        }
        //镶嵌
        if (EnchaseList != null)
        {
            foreach (var infoID in EnchaseList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info) && info.AttackEffectList != null)
                {
                    // One name-to-index map per gem ModID: named effects from gems of the same mod
                    // collapse to one entry, while definition and random-property effects pass
                    // null and are never merged. Example: two gems of one mod with effect X at
                    // Flag 1 and Flag 3 leave a single X with Flag 3.
                    if(!indexMapByMod.TryGetValue(info.ModID, out var indexMap))
                    {
                        indexMap = DictionaryPool<string, int>.Get();
                        indexMapByMod[info.ModID] = indexMap;
                    }
                    foreach (var effect in info.AttackEffectList)
                    {
                        Execute(effect, indexMap);
                    }
                }
            }
        }
        //随机属性
        if (RandomPropertyList != null)
        {
            int quality = GetProperty(ItemProperty.Quality, true);
            foreach (var v in RandomPropertyList)
            {
                BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(v.ID);
                if (property is AttackEffectProperty p)
                {
                    var effect = p.GetAttackEffect(v.Value);
                    if (effect == null)
                    {
                        continue;
                    }
                    Execute(effect, null);
                }
            }
        }
        // The argument is removed and the pooled maps recycled before the set is handed on; the
        // maps are not touched after recycling.
        context.RemoveIntArg(ContextArgType.TriggerItem);
        //recycle dictionary
        foreach(var indexMap in indexMapByMod.Values)
        {
            DictionaryPool<string, int>.Recycle(indexMap);
        }
        DictionaryPool<ulong, Dictionary<string, int>>.Recycle(indexMapByMod);

        if (effectSet.EffectList.Count > 0)
        {
            effectSet.Type = 1;
            effectSet.IntID = ID;
            list.Add(effectSet);
        }
        else
        {
            BattleManager.Instance.RecycleAttackEffectSet(effectSet);
        }

        // Captures triggerType, triggerFlag, context and effectSet from the enclosing method.
        // Trigger type and flag are checked before CheckCondition, and the context cache is
        // cleared after every effect that reached the condition stage. A named duplicate replaces
        // the stored one only when its Flag is strictly higher, so on equal Flag the first kept
        // wins.
        void Execute(AttackEffect effect, Dictionary<string, int> indexMap)
        {
            if (effect.TriggerType != triggerType)
            {
                return;
            }
            if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
            {
                return;
            }
            if (!string.IsNullOrEmpty(effect.Name) && indexMap != null)
            {
                if (!indexMap.TryGetValue(effect.Name, out int index))
                {
                    if (effect.CheckCondition(context))
                    {
                        indexMap.Add(effect.Name, effectSet.EffectList.Count);
                        effectSet.EffectList.Add(effect);
                    }
                }
                //取优先级较高的一个
                else if (effectSet.EffectList[index].Flag < effect.Flag)
                {
                    if (effect.CheckCondition(context))
                    {
                        effectSet.EffectList[index] = effect;
                    }
                }
            }
            else
            {
                if (effect.CheckCondition(context))
                {
                    effectSet.EffectList.Add(effect);
                }
            }
            context.ClearCache();
        }
    }
    public void GetMatchedDefenceEffects(DefenceEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context, List<DefenceEffectSet> list)
    {
        // Mirrors GetMatchedAttackEffects for defence effects: the same three sources, per-mod
        // merging of named gem effects by highest Flag, the same context handling and pool
        // recycling, and only DefenceEffectProperty random properties.
        Dictionary<ulong, Dictionary<string, int>> indexMapByMod = DictionaryPool<ulong, Dictionary<string, int>>.Get();
        DefenceEffectSet effectSet = BattleManager.Instance.GetDefenceEffectSet();
        context.SetIntArg(ContextArgType.TriggerItem, ID);
        //物品固有
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo) && itemInfo.DefenceEffectList != null)
        {
            foreach (var effect in itemInfo.DefenceEffectList)
            {
                Execute(effect, null);
            }
        }
        //镶嵌
        if (EnchaseList != null)
        {
            foreach (var infoID in EnchaseList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info) && info.DefenceEffectList != null)
                {
                    if (!indexMapByMod.TryGetValue(info.ModID, out var indexMap))
                    {
                        indexMap = DictionaryPool<string, int>.Get();
                        indexMapByMod[info.ModID] = indexMap;
                    }
                    foreach (var effect in info.DefenceEffectList)
                    {
                        Execute(effect, indexMap);
                    }
                }
            }
        }
        //random
        if (RandomPropertyList != null)
        {
            int quality = GetProperty(ItemProperty.Quality, true);
            foreach (var v in RandomPropertyList)
            {
                BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(v.ID);
                if (property is DefenceEffectProperty p)
                {
                    var effect = p.GetDefenceEffect(v.Value);
                    if (effect == null)
                    {
                        continue;
                    }
                    Execute(effect, null);
                }
            }
        }
        context.RemoveIntArg(ContextArgType.TriggerItem);
        //recycle dictionaries
        foreach (var indexMap in indexMapByMod.Values)
        {
            DictionaryPool<string, int>.Recycle(indexMap);
        }
        DictionaryPool<ulong, Dictionary<string, int>>.Recycle(indexMapByMod);
        //check
        if (effectSet.EffectList.Count > 0)
        {
            effectSet.Type = 1;
            effectSet.IntID = ID;
            list.Add(effectSet);
        }
        else
        {
            BattleManager.Instance.RecycleDefenceEffectSet(effectSet);
        }

        void Execute(DefenceEffect effect, Dictionary<string, int> indexMap)
        {
            if (effect.TriggerType != triggerType)
            {
                return;
            }
            if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
            {
                return;
            }
            if (!string.IsNullOrEmpty(effect.Name) && indexMap != null)
            {
                if (!indexMap.TryGetValue(effect.Name, out int index))
                {
                    if (effect.CheckCondition(context))
                    {
                        indexMap.Add(effect.Name, effectSet.EffectList.Count);
                        effectSet.EffectList.Add(effect);
                    }
                }
                else if (effectSet.EffectList[index].Flag < effect.Flag)
                {
                    if (effect.CheckCondition(context))
                    {
                        effectSet.EffectList[index] = effect;
                    }
                }
            }
            else
            {
                if (effect.CheckCondition(context))
                {
                    effectSet.EffectList.Add(effect);
                }
            }
            context.ClearCache();
        }
    }
    #endregion
    #endregion

    #region 描述
    /// <summary>
    /// 基础描述
    /// </summary>
    /// <returns></returns>
    public string GetBaseDetail()
    {
        // Builds the base text block: a mod line when ModID is non-zero, then the type and subtype
        // line with a collection or forge marker, the wearer, a gender line when not every gender
        // is allowed, the value, free gem slots and remaining uses. Returns empty when the
        // definition does not resolve.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var info))
        {
            return string.Empty;
        }
        StringBuilder builder = Custom.Util.GetStringBuilder();
        var typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(info.Type);
        var typeText = Singleton<LocalizationManager>.Instance.GetText(ConstText.ItemTypeText);
        var typeName = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
        var subTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(info.SubType);
        string subTypeName;
        if (subTypeInfo != null)
        {
            subTypeName = Singleton<LocalizationManager>.Instance.GetText(subTypeInfo.NameID);
        }
        else
        {
            // Fixed fallback when the subtype has no info entry.
            subTypeName = "无";
        }
        //mod source
        if(info.ModID != 0)
        {
            var modInfo = Custom.Distribution.ModManager.GetModInfo(info.ModID);
            string modName = modInfo != null ? modInfo.GetName() : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            builder.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1938", modName));
            builder.Append("\n");
        }
        //类型
        builder.AppendFormat("{0}：{1}※{2}", typeText, typeName, subTypeName);
        //collect
        if (info.CheckAttributes(ItemInfoAttributes.Collectable))
        {
            if (CheckCollected())
            {
                builder.Append("(已收藏)");
            }
            else
            {
                builder.Append("(未收藏)");
            }
        }
        else if(TryGetCustomIntValue(ItemIntValueType.SpecialForgeFlag, out var flag) && flag > 0)
        {
            builder.Append("(已熔铸)");
        }
        builder.Append("\n");
        //好友员工
        int chrID = GetProperty(ItemProperty.WearerID);
        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (character != null)
        {
            builder.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1931", character.GetName()));
            builder.Append("\n");
        }
        //性别限制
        if (info.GenderFlag != (GenderRequirement.Male | GenderRequirement.Female | GenderRequirement.Animal | GenderRequirement.Eunuch | GenderRequirement.Robot))
        {
            StringBuilder sb = Custom.Util.GetStringBuilder();
            for(int i = 0; i < (int)GenderType.Count; i++)
            {
                if(info.GenderFlag.IsMatchGender(i))
                {
                    if(sb.Length > 0)
                    {
                        sb.Append("、");
                    }
                    var genderInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(i);
                    sb.Append(Singleton<LocalizationManager>.Instance.GetText(genderInfo.NameID));
                }
            }
            builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.ItemGenderRequirement), sb.ToString());
            builder.Append("\n");
            Custom.Util.RecycleStringBuiler(sb);
        }
        //价值
        int value = GetProperty(ItemProperty.Value, false);
        builder.AppendFormat("{0}：{1}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName("Value"), value.ToString());
        //装备镶嵌
        int holeCount = GetAvailableHoleCount();
        if (holeCount > 0)
        {
            builder.Append("\n");
            builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.AvailableHoleText), holeCount.ToString());
        }
        // The remaining count may be an instance override while the total always comes from the
        // definition; the line appears only when the definition's total is above 0.
        int remainTimes = GetProperty(ItemProperty.AvailableTimes);
        int totalTimes = info.GetProperty(ItemProperty.AvailableTimes);
        if (totalTimes > 0)
        {
            builder.Append("\n");
            builder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.AvailableTimes), remainTimes.ToString(), totalTimes.ToString());
        }
        string result = builder.ToString();
        Custom.Util.RecycleStringBuiler(builder);
        return result;
    }
    //物品材料属性描述
    public string GetMaterialDetail()
    {
        // Starts with a durability line for equipment, then adds one line per ItemProperty flagged
        // for Material usage, in the enum's value order. Values come from GetProperty with
        // adjustments, so equipment weight reflects Heavry or Light properties.
        StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
        //耐久度大小
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo) && itemInfo.Type == (int)ItemType.Equipment)
        {
            (int current, int max) = GetDurability();
            stringBuilder.AppendFormat("·{0}：{1}/{2}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName("Durability"), current.ToString(), max.ToString());
            stringBuilder.Append("\n");
        }

        var enumValues = System.Enum.GetValues(typeof(ItemProperty));

        foreach (ItemProperty value in enumValues)
        {
            if (value.CheckUsage(ItemPropertyType.Material))
            {
                int num = GetProperty(value);
                // Weight is shown even when 0; other material properties only when positive.
                if (value == ItemProperty.Weight || num > 0)
                {
                    StringBuilder stringBuilder2 = Custom.Util.GetStringBuilder();
                    stringBuilder2.Append(num);
                    stringBuilder.AppendFormat("·{0}：{1}", SingletonMonoBehaviour<ItemModel>.Instance.GetPropertyName(value.ToString()), stringBuilder2.ToString());
                    stringBuilder.Append("\n");
                    Custom.Util.RecycleStringBuiler(stringBuilder2);
                }
            }
        }
        string result = stringBuilder.ToString();
        Custom.Util.RecycleStringBuiler(stringBuilder);
        return result;
    }
    //额外描述
    public string GetExtraDetail(int chrID, List<string> texts)
    {
        // Returns the subtype's detail heading text, or empty when the subtype has none, while
        // appending detail lines to texts by item type. Enchase items first get line "1916".
        // Cooked food adds "1929" unless its ResourceType is Food; materials, other items and
        // medicine add poison details when their subtype is Poison. Types not listed add nothing
        // extra.
        string result = string.Empty;
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return string.Empty;
        }
        var subTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(itemInfo.SubType);
        if (subTypeInfo?.DetailNameID != null)
        {
            result = Singleton<LocalizationManager>.Instance.GetText(subTypeInfo.DetailNameID);
        }
        //特殊物品
        if (itemInfo.CheckAttributes(ItemInfoAttributes.Enchase))
        {
            texts.Add(Singleton<LocalizationManager>.Instance.GetText("1916"));
        }
        switch ((ItemType)itemInfo.Type)
        {
            case ItemType.Equipment:
                GetEquipmentExtraDetail(texts);
                break;
            case ItemType.CookedFood:
                if (!itemInfo.Properties.TryGetValue("ResourceType", out int type) || type != (int)ResourceType.Food)
                {
                    texts.Add(Singleton<LocalizationManager>.Instance.GetText("1929"));
                }
                itemInfo.GetCommonExtraDetail(chrID, texts);
                break;
            case ItemType.ProduceMaterial:
            case ItemType.Other:
            case ItemType.Medicine:
                itemInfo.GetCommonExtraDetail(chrID, texts);
                if(itemInfo.SubType == (int)ItemSubType.Poison)
                {
                    GetPoisonDetail(texts);
                }
                break;
            case ItemType.Book:
                itemInfo.GetCollectionExtraDetail(texts);
                break;
            case ItemType.Decoration:
                GetDecorationExtraDetail(texts);
                break;
            default:
                break;
        }
        return result;
    }
    //毒详细
    public void GetEmpoisonDetail(List<string> texts)
    {
        // Only for an active coating: adds the remaining-times line "1019", then the skill level
        // and effect lines.
        if (ContainPoison == null || ContainPoison.EmpoisonChrID == -1)
        {
            return;
        }
        texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1019", ContainPoison.RemainTimes.ToString()));
        GetPoisonDetail(texts);
    }
    private void GetPoisonDetail(List<string> texts)
    {
        // Does not test EmpoisonChrID, so a poison item's own coating is described even when not
        // applied by anyone. Unknown effect IDs are skipped; values use the coating's SkillLevel.
        if (ContainPoison == null)
        {
            return;
        }
        texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1006", ContainPoison.SkillLevel.ToString()));
        //特效
        foreach (var data in ContainPoison.PoisonEffects)
        {
            var effect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(data.EffectID);
            if (effect == null)
            {
                continue;
            }
            texts.Add(effect.GetEffectValueDetail(ContainPoison.SkillLevel, 0, data.Factor));
        }
    }
    public string GetPoisonDetail(int skillLevel)
    {
        // Uses the caller's skill level instead of the coating's, and terminates each effect line
        // with a closing indent tag and a newline; returns empty without a coating.
        if (ContainPoison == null)
        {
            return string.Empty;
        }
        StringBuilder stringBuilder = Custom.Util.GetStringBuilder();
        foreach (var data in ContainPoison.PoisonEffects)
        {
            var effect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(data.EffectID);
            if (effect == null)
            {
                continue;
            }
            stringBuilder.Append(effect.GetEffectValueDetail(skillLevel, 0, data.Factor))
                .Append("</indent>\n");
        }
        string result = stringBuilder.ToString();
        Custom.Util.RecycleStringBuiler(stringBuilder);
        return result;
    }
    //装备
    private void GetEquipmentExtraDetail(List<string> texts)
    {
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return;
        }
        // The required level is weight × 0.1 truncated, using the adjusted weight: weight 37 gives
        // level 3.
        if (itemInfo.IsWeapon())
        {
            int level = (int)(GetProperty(ItemProperty.Weight) * 0.1f);
            string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RequiredLvli, level.ToString());
            texts.Add(content);
        }
        // Beneficial values are scaled by the quality AdditionalProperty factor: positive for
        // ordinary properties, negative for ones flagged Negative. Detrimental values are shown
        // unscaled. Example: with factor 1.2, +10 shows as 12, and −5 on a Negative-flagged
        // property as −6.
        if (itemInfo.AddProperties != null)
        {
            int quality = GetProperty(ItemProperty.Quality, true);
            var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(quality);
            float quantity = qualityInfo.GetEffectFactor(QualityEffect.AdditionalProperty);
            foreach (var p in itemInfo.AddProperties)
            {
                var prop = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(p.property);
                //根据品质调整
                float num = p.Value.GetFloatValue(null);
                if((!prop.HasFlag(ChrPropertyFlags.Negative) && num > 0) 
                    || (prop.HasFlag(ChrPropertyFlags.Negative) && num < 0))
                {
                    num *= quantity;
                }
                texts.Add(p.GetDetailWithDot(num));
            }
        }
        if (itemInfo.AttackEffectList != null)
        {
            foreach (var effect in itemInfo.AttackEffectList)
            {
                if (string.IsNullOrEmpty(effect.Name))
                {
                    continue;
                }
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1760", effect.Name, effect.GetDesc()));
            }
        }
        if (itemInfo.DefenceEffectList != null)
        {
            foreach (var effect in itemInfo.DefenceEffectList)
            {
                if (string.IsNullOrEmpty(effect.Name))
                {
                    continue;
                }
                texts.Add(Singleton<LocalizationManager>.Instance.FormatTextID("1761", effect.Name, effect.GetDesc()));
            }
        }
        if(TryGetEquipEffectText(out string text))
        {
            texts.Add(text);
        }
    }
    /// <summary>
    /// A custom EquipEffectText is returned as stored, even if empty; the definition text counts
    /// only when non-empty, otherwise result is empty and false is returned.
    /// </summary>
    public bool TryGetEquipEffectText(out string result)
    {
        if(TryGetCustomStringValue(ItemStringValueType.EquipEffectText, out result))
        {
            return true;
        }
        else if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            result = itemInfo.GetText("EquipEffectText");
            if (!string.IsNullOrEmpty(result))
            {
                return true;
            }
        }
        result = string.Empty;
        return false;
    }
    //装修信息
    private void GetDecorationExtraDetail(List<string> texts)
    {
        // Lists every building property key of the definition with its quality-scaled value from
        // GetBuildingProperty and the name given by BuildingModel.
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return;
        }
        if (itemInfo.BuildingProperties != null)
        {
            foreach (var kv in itemInfo.BuildingProperties)
            {
                string propName = kv.Key;
                int value = GetBuildingProperty(propName);
                texts.Add(Singleton<LocalizationManager>.Instance.Format("·{0}：{1}", SingletonMonoBehaviour<BuildingModel>.Instance.GetPropertyName(propName), value.ToString()));
            }
        }
    }
    #endregion

    #region 战斗属性
    //装备：响应装备使用/卸下
    public void EquipmentApply(Character character, CharacterStatUtility.StatAction action, bool updateRelateProperty)
    {
        //物品永久属性
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            // Adds or removes stats on the character according to action: definition AddProperties
            // passed with the current quality, gem AddProperties without it, then
            // SimpleRandomProperty properties with their rolled values. The UnUse pass walks the
            // current gems and properties, which is why EnchaseItem, RemoveEnchaseItem and
            // ClearEnchase adjust the wearer themselves.
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(character, itemInfo.AddProperties, action, 
                StatSource.Equip, GetProperty(ItemProperty.Quality, true), updateRelateProperty, null);
        }
        if (EnchaseList != null)
        {
            //镶嵌永久属性
            foreach (var id in EnchaseList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(id, out var collectInfo))
                {
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(character, collectInfo.AddProperties, action, 
                        StatSource.Equip, updateRelateProperty);
                }
            }
        }
        //随机属性
        if(RandomPropertyList != null)
        {
            // Random properties are batched as two parallel pooled lists, properties[i] paired
            // with values[i]; both are returned to their pools when the using blocks end.
            using (ListPool<AdditionalProperty>.Block(out var properties))
            {
                using (ListPool<int>.Block(out var values))
                {
                    foreach (var v in RandomPropertyList)
                    {
                        BaseRandomProperty property = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(v.ID);
                        if (property is SimpleRandomProperty p)
                        {
                            properties.Add(p.AddProperty);
                            values.Add(v.Value);
                        }
                    }
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(character, properties, values, action, 
                        StatSource.Equip, updateRelateProperty);
                }
            }
        }
    }
    //响应镶嵌使用/卸下
    public void EnchaseApply(Character character, CharacterStatUtility.StatAction action, bool updateRelateProperty)
    {
        //镶嵌永久属性
        if (EnchaseList != null)
        {
            // Applies only the gems' stats, with the same call as the gem part of EquipmentApply;
            // ClearEnchase uses it with UnUse.
            foreach (var id in EnchaseList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(id, out var collectInfo))//增益
                {
                    SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(character, collectInfo.AddProperties, action, 
                        StatSource.Equip, updateRelateProperty);
                }
            }
        }
    }
    //获取流派对应的随机属性数值
    public int GetMartialRandomPropertyValue(string martialID)
    {
        // Sums the values of all MartialRandomProperty entries whose MartialID equals martialID;
        // two matching entries of 5 and 7 give 12, and no match gives 0.
        int value = 0;
        if(RandomPropertyList != null)
        {
            foreach (var property in RandomPropertyList)
            {
                BaseRandomProperty info = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(property.ID);
                if (info is MartialRandomProperty p && p.MartialID.Equals(martialID))
                {
                    value += property.Value;
                }
            }
        }
        return value;
    }
    #endregion

    #region 直接使用
    public bool TryGetReadableContent(out string content)
    {
        // Resolution order: a custom ReadContent value as stored, then a non-empty
        // "ReadableContent" text from the definition; otherwise content is empty and false is
        // returned.
        if (TryGetCustomStringValue(ItemStringValueType.ReadContent, out content))
        {
            return true;
        }
        else if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            content = itemInfo.GetText("ReadableContent");
            if (!string.IsNullOrEmpty(content))
            {
                return true;
            }
        }
        content = string.Empty;
        return false;
    }
    #endregion

    #region 建造装备
    public int CalcRepairCost()
    {
        (int current, int max) = GetDurability();
        // Full durability costs nothing. Otherwise the cost is half the value, taken with quality
        // and Valuable scaling but ignoring durability, times the missing fraction, clamped to
        // 10..999999 and truncated. Example: value 200 at 40/100 gives 200 × 0.5 × 60 / 100 = 60;
        // value 100 at 99/100 gives 0.5, raised to 10.
        if (current == max)
        {
            return 0;
        }
        int originValue = GetProperty(ItemProperty.Value, false);
        int value = CalcEquipmentValue(originValue, true);
        //修理代价为价值的50%乘以耐久损耗比例
        return (int)Mathf.Clamp(value * 0.5f * (max - current) / max, 10, 999999);
    }
    public int CalcRepairMaterialCount()
    {
        int value = CalcRepairCost();
        // One material per started 1200 of repair cost: 60 needs 1, 2500 needs 3, and a cost of 0
        // needs none.
        return Mathf.CeilToInt(value / 1200f);
    }
    //重熔代价
    public int CalcResetCost()
    {
        // Gem count times the reforge cost for the item's grade; Grade must be a valid index into
        // ReforgeCostList. Returns 0 with no gems or an unresolved definition.
        if (EnchaseList != null && EnchaseList.Count > 0 && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            return EnchaseList.Count * SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeCostList[itemInfo.Grade];
        }
        return 0;
    }
    public int CalcSpecialForgeCost()
    {
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(InfoID, out var itemInfo))
        {
            // Grade times the fixed SpecialForgeCost, or 0 when the definition does not resolve.
            return itemInfo.Grade * SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.SpecialForgeCost;
        }
        return 0;
    }
    //镶嵌
    public void EnchaseItem(string infoID)
    {
        // Appends without checking free slots; GetAvailableHoleCount reports how many remain. If a
        // wearer exists, the gem's stats are applied right away so a later UnUse removes what was
        // added.
        EnchaseList ??= new List<string>();
        EnchaseList.Add(infoID);
        int chrID = GetProperty(ItemProperty.WearerID);
        Character owner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (owner != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
        {
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(owner, info.AddProperties, CharacterStatUtility.StatAction.Use, 
                StatSource.Equip, true);
        }
    }
    //拆除镶嵌
    public void ClearEnchase()
    {
        // A null or empty list returns at once; otherwise the list is emptied but kept allocated,
        // and Export omits it while empty.
        if (EnchaseList == null || EnchaseList.Count == 0)
        {
            return;
        }
        // The wearer loses the gems' bonuses before the list that EnchaseApply walks is emptied.
        int chrID = GetProperty(ItemProperty.WearerID);
        Character owner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (owner != null)
        {
            EnchaseApply(owner, CharacterStatUtility.StatAction.UnUse, true);
        }
        EnchaseList.Clear();
    }
    public void RemoveEnchaseItem(int index)
    {
        // Out-of-range indices are ignored. Later gems shift down by one, and the removed gem's
        // stats are taken off the wearer when there is one.
        if (EnchaseList == null || EnchaseList.Count <= index || index < 0)
        {
            return;
        }
        string infoID = EnchaseList[index];
        EnchaseList.RemoveAt(index);
        int chrID = GetProperty(ItemProperty.WearerID);
        Character owner = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        if (owner != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(infoID, out var info))
        {
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.SetProperties(owner, info.AddProperties, CharacterStatUtility.StatAction.UnUse, 
                StatSource.Equip, true);
        }
    }
    #endregion
}
