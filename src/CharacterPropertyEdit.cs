/*
 * Edits the list of additional properties owned by a modifier, item, characteristic or character
 * setting: Init fixes which kind, and Show picks the record by id. Every method fetches that
 * record's list again from the model singletons, so all edits go straight into the record. Show
 * rebuilds the rows. The dropdown offers only property types not yet in the list, and picking one
 * appends a property. Each row's listeners write changes back through UIItemMap, which is keyed by
 * the row transform's instance id. Init must run before Show, and UnInit returns the pooled map.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable 0169

public class CharacterPropertyEdit : MonoBehaviour
{
	/// <summary>
	/// Chooses which model record the list comes from and which row controls are visible: Modifier
	/// and CharacterSetting show the type dropdown, Item shows the effect dropdown, and
	/// Characteristic shows neither.
	/// </summary>
	public enum Usage
	{
		Modifier,
		Item,
		Characteristic,
		CharacterSetting
	}

	public ItemList PropertyItemList;

	public SearchableDropdown PropertyDropdown;

	/// <summary>
	/// Set once in Init and read by every switch in this class.
	/// </summary>
	private Usage ItemUsage;

	/// <summary>
	/// Kept so that row callbacks fired later fetch the same character setting again.
	/// </summary>
	private int ExtraArg;

	/// <summary>
	/// Callbacks look the record up by this id when they fire, so after a later Show, existing rows
	/// edit the newly shown record.
	/// </summary>
	private string ItemID;

	private TransformContainer Container;

	/// <summary>
	/// Maps a row's transform instance id to the property the row currently shows. Listeners
	/// capture only the id and look the property up when they fire, so a reused row always edits
	/// whatever was bound to it last.
	/// </summary>
	private Dictionary<int, AdditionalProperty> UIItemMap;

	/// <summary>
	/// Order matters: the template is configured before any row is instantiated from it, and
	/// InitPropertyTemplate reads ItemUsage, so the assignment must come first.
	/// </summary>
	public void Init(Usage usage)
	{
		ItemUsage = usage;
		UIItemMap = DictionaryPool<int, AdditionalProperty>.Get();
		PropertyDropdown.Init();
		Container = new TransformContainer(base.transform);
		PropertyItemList.Init(null);
		InitPropertyTemplate();
		PropertyDropdown.onValueChanged.AddListener(OnPropertyDropdown);
	}

	public void UnInit()
	{
		// Returns the map taken from the pool in Init.
		DictionaryPool<int, AdditionalProperty>.Recycle(UIItemMap);
	}

	/// <summary>
	/// extraArg is cast to ChrSettingType and only matters for CharacterSetting. Rows are
	/// reused by index, and rows past the list's length are trimmed away.
	/// </summary>
	public void Show(string id, int extraArg = -1)
	{
		ItemID = id;
		ExtraArg = extraArg;
		// Options are rebuilt from the current list so that types already present are excluded.
		UpdatePropertyDropdownOptions();
		List<AdditionalProperty> list = null;
		switch (ItemUsage)
		{
			case Usage.Modifier:
			{
				ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ItemID);
				list = modifierInfoByID.Properties;
				break;
			}
			case Usage.Item:
			{
				ItemInfo info;
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemID, out info);
				list = info.AddProperties;
				break;
			}
			case Usage.Characteristic:
			{
				Characteristic characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ItemID);
				list = characteristic.Properties;
				break;
			}
			case Usage.CharacterSetting:
			{
				CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting((ChrSettingType)ExtraArg, ItemID);
				list = chrSetting.Properties;
				break;
			}
		}
		// A null list means no properties, and all rows are removed. With 3 rows and a 2-entry
		// list, rows 0 and 1 are rebound and row 2 is trimmed.
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				InitPropertyItem(i, list[i]);
			}
			PropertyItemList.TrimItem(list.Count);
		}
		else
		{
			PropertyItemList.TrimItem(0);
		}
	}

	/// <summary>
	/// Changes only the template, so every row instantiated later inherits which dropdowns are
	/// visible.
	/// </summary>
	private void InitPropertyTemplate()
	{
		TransformContainer transformContainer = Container[PropertyItemList.m_template];
		switch (ItemUsage)
		{
			case Usage.Modifier:
			case Usage.CharacterSetting:
				transformContainer["EffectDropdown"].Active = false;
				transformContainer["TypeDropdown"].Active = true;
				break;
			case Usage.Item:
				transformContainer["EffectDropdown"].Active = true;
				transformContainer["TypeDropdown"].Active = false;
				break;
			case Usage.Characteristic:
				transformContainer["EffectDropdown"].Active = false;
				transformContainer["TypeDropdown"].Active = false;
				break;
		}
	}

	/// <summary>
	/// The value is cast straight to CharacterPropertyType, matching the option IDs written by
	/// UpdatePropertyDropdownOptions.
	/// </summary>
	private void OnPropertyDropdown(int value)
	{
		List<AdditionalProperty> list = null;
		switch (ItemUsage)
		{
			case Usage.Modifier:
			{
				ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ItemID);
				// Unlike Show, this path creates a missing list, since an entry is about to be
				// added; removing the last row sets the list back to null.
				if (modifierInfoByID.Properties == null)
				{
					modifierInfoByID.Properties = new List<AdditionalProperty>();
				}
				list = modifierInfoByID.Properties;
				break;
			}
			case Usage.Item:
			{
				ItemInfo info;
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemID, out info);
				if (info.AddProperties == null)
				{
					info.AddProperties = new List<AdditionalProperty>();
				}
				list = info.AddProperties;
				break;
			}
			case Usage.Characteristic:
			{
				Characteristic characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ItemID);
				if (characteristic.Properties == null)
				{
					characteristic.Properties = new List<AdditionalProperty>();
				}
				list = characteristic.Properties;
				break;
			}
			case Usage.CharacterSetting:
			{
				CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting((ChrSettingType)ExtraArg, ItemID);
				if (chrSetting.Properties == null)
				{
					chrSetting.Properties = new List<AdditionalProperty>();
				}
				list = chrSetting.Properties;
				break;
			}
		}
		// A new property starts with the literal value "0" and default effect type, value type and
		// factor flag.
		AdditionalProperty additionalProperty = new AdditionalProperty
		{
			property = (CharacterPropertyType)value,
			Value = new VariableValue
			{
				value = "0"
			}
		};
		list.Add(additionalProperty);
		// PropertyItemList.Count is one past the last row, so GetItem appends a new row that lines
		// up with the entry just added to the list.
		InitPropertyItem(PropertyItemList.Count, additionalProperty);
		// Refreshing removes the type just added from the choices.
		UpdatePropertyDropdownOptions();
	}

	/// <summary>
	/// Rebuilds the options in place. Each type in SortedPropertyList that is not already used
	/// overwrites the option at position num, or is appended if none exists there, and surplus
	/// options are removed from the end. Example: 5 sorted types with 2 used and 4 old options
	/// gives 3 options overwritten and 1 removed.
	/// </summary>
	private void UpdatePropertyDropdownOptions()
	{
		List<AdditionalProperty> list = null;
		switch (ItemUsage)
		{
			case Usage.Modifier:
			{
				ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ItemID);
				list = modifierInfoByID.Properties;
				break;
			}
			case Usage.Item:
			{
				ItemInfo info;
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemID, out info);
				list = info.AddProperties;
				break;
			}
			case Usage.Characteristic:
			{
				Characteristic characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ItemID);
				list = characteristic.Properties;
				break;
			}
			case Usage.CharacterSetting:
			{
				CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting((ChrSettingType)ExtraArg, ItemID);
				list = chrSetting.Properties;
				break;
			}
		}
		// The pooled set holds the type ids already used and is returned when the using block
		// ends.
		using (HashSetPool<int>.Block(out var hashset))
		{
			if (list != null)
			{
				foreach (AdditionalProperty item in list)
				{
					hashset.Add((int)item.property);
				}
			}
			int num = 0;
			foreach (CharacterPropertyType sortedProperty in SingletonMonoBehaviour<CharacterModel>.Instance.SortedPropertyList)
			{
				CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(sortedProperty);
				if (!hashset.Contains((int)sortedProperty))
				{
					if (PropertyDropdown.options.Count > num)
					{
						PropertyDropdown.options[num].ID = (int)sortedProperty;
						PropertyDropdown.options[num].Text = propertyInfo.GetName();
					}
					else
					{
						PropertyDropdown.options.Add(new SearchableDropdown.OptionData((int)sortedProperty, propertyInfo.GetName()));
					}
					num++;
				}
			}
			if (PropertyDropdown.options.Count > num)
			{
				int num2 = PropertyDropdown.options.Count - num;
				for (int i = 0; i < num2; i++)
				{
					PropertyDropdown.options.RemoveAt(PropertyDropdown.options.Count - 1);
				}
			}
		}
	}

	/// <summary>
	/// Moves the property to targetIndex. If it is already there, the method returns without
	/// redrawing. Otherwise the property is removed first, so targetIndex counts positions after
	/// the removal. Example: moving A to 2 in [A,B,C] gives [B,C] and then [B,C,A]. All rows are
	/// then rebound in order, which also updates their UIItemMap entries.
	/// </summary>
	private void ResortItem(AdditionalProperty property, int targetIndex)
	{
		List<AdditionalProperty> list;
		switch (ItemUsage)
		{
			// The default branch covers Modifier.
			default:
			{
				ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ItemID);
				list = modifierInfoByID.Properties;
				break;
			}
			case Usage.Item:
			{
				ItemInfo info;
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemID, out info);
				list = info.AddProperties;
				break;
			}
			case Usage.Characteristic:
			{
				Characteristic characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ItemID);
				list = characteristic.Properties;
				break;
			}
			case Usage.CharacterSetting:
			{
				CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting((ChrSettingType)ExtraArg, ItemID);
				list = chrSetting.Properties;
				break;
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == property)
			{
				if (i == targetIndex)
				{
					return;
				}
				list.RemoveAt(i);
				break;
			}
		}
		list.Insert(targetIndex, property);
		for (int j = 0; j < list.Count; j++)
		{
			InitPropertyItem(j, list[j]);
		}
		PropertyItemList.TrimItem(list.Count);
	}

	/// <summary>
	/// Reuses the row at index if one exists, otherwise appends a new one. Callers therefore pass
	/// indices in order from 0, or exactly Count.
	/// </summary>
	private TransformContainer GetItem(int index)
	{
		if (PropertyItemList.Count > index)
		{
			return Container[PropertyItemList.GetItem(index)];
		}
		return Container[PropertyItemList.InstantiateItem(-1, true)];
	}

	/// <summary>
	/// Fills a row's controls with the without-notify setters, so binding does not fire the
	/// listeners and write back into the property. Listeners are attached only the first time a
	/// row's instance id is seen; after that, only the map entry is replaced.
	/// </summary>
	private void InitPropertyItem(int index, AdditionalProperty propertyItem)
	{
		CharacterProperty propertyInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetPropertyInfo(propertyItem.property);
		VariableValue value = propertyItem.Value;
		TransformContainer item = GetItem(index);
		item["PropertyNameText"].TextMeshProUGUI.text = propertyItem.GetName();
		string tooltip = propertyInfo.GetTooltip();
		// The tooltip icon appears only when the property type has non-empty tooltip text.
		if (tooltip.Length > 0)
		{
			item["tooltip"].Active = true;
			item["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, tooltip);
		}
		else
		{
			item["tooltip"].Active = false;
		}
		Dropdown dropdown = item["EffectDropdown"].Dropdown;
		dropdown.SetValueWithoutNotify((int)propertyItem.effectType);
		Dropdown dropdown2 = item["TypeDropdown"].Dropdown;
		dropdown2.SetValueWithoutNotify((int)value.Type);
		// The value root is switched by the value-type index just set, so a literal input and a
		// formula picker are never visible together.
		item["ValueRoot"].Switch(dropdown2.value);
		// For the Value type the field holds literal text; otherwise it holds a formula id shown
		// by its name, and the label stays null if no formula matches.
		if (value.Type == VariableValueType.Value)
		{
			item["InputField"].InputField.text = value.value;
		}
		else
		{
			item["FormularIDText"].Text.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(value.value)?.Name;
		}
		Toggle toggle = item["FactorToggle"].Toggle;
		// Percentage properties cannot be factors: the toggle is forced off and disabled, but the
		// stored IsFactor is left untouched.
		if (!propertyInfo.HasFlag(ChrPropertyFlags.Percentage))
		{
			toggle.SetIsOnWithoutNotify(propertyItem.IsFactor);
			toggle.interactable = true;
		}
		else
		{
			toggle.SetIsOnWithoutNotify(false);
			toggle.interactable = false;
		}
		DraggableItem component = item["DragHandle"].GetComponent<DraggableItem>();
		DropTarget component2 = item.GetComponent<DropTarget>();
		// The drag handle and drop target share the list id and row index, so a drop reports the
		// target row's position to ResortItem.
		component.ParentID = (component2.ParentID = PropertyItemList.GetInstanceID());
		component.Index = (component2.Index = index);
		// The transform's instance id stays the same while the row is reused, which makes it the
		// key for the row's listeners.
		int instanceID = item.transform.GetInstanceID();
		if (!UIItemMap.ContainsKey(instanceID))
		{
			// Because of the ContainsKey guard, each row gets exactly one set of these handlers,
			// even though most of them are added rather than assigned.
			component.onEndDrag = delegate(DropTarget target)
			{
				if (UIItemMap.TryGetValue(instanceID, out var value2))
				{
					ResortItem(value2, target.Index);
				}
			};
			dropdown.onValueChanged.AddListener(delegate(int value2)
			{
				if (UIItemMap.TryGetValue(instanceID, out var value3))
				{
					value3.effectType = (PropertyEffectType)value2;
				}
			});
			// Changing the value type clears the stored value, since a literal and a formula id
			// are not interchangeable; the row then shows an empty input or an empty formula
			// lookup.
			dropdown2.onValueChanged.AddListener(delegate(int value2)
			{
				if (UIItemMap.TryGetValue(instanceID, out var value3))
				{
					value3.Value.Type = (VariableValueType)value2;
					item["ValueRoot"].Switch(value2);
					value3.Value.value = string.Empty;
					if (value3.Value.Type == VariableValueType.Value)
					{
						item["InputField"].InputField.text = value3.Value.value;
					}
					else
					{
						item["FormularIDText"].Text.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(value3.Value.value)?.Name;
					}
				}
			});
			item["InputField"].SetInputFieldOnEndEdit(delegate(string text)
			{
				if (UIItemMap.TryGetValue(instanceID, out var value2))
				{
					value2.Value.value = text;
				}
			});
			// The property is looked up at click time, and the chosen formula id is written into
			// that property when the list panel calls back.
			item["FormularIDBtn"].SetButtonOnClick(delegate
			{
				if (UIItemMap.TryGetValue(instanceID, out var item2))
				{
					System.Action<string> selectCallback = delegate(string formularID)
					{
						item2.Value.value = formularID;
						item["FormularIDText"].Text.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(item2.Value.value)?.Name;
					};
					SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, item2.Value.value, selectCallback);
				}
			});
			toggle.onValueChanged.AddListener(delegate(bool isOn)
			{
				if (UIItemMap.TryGetValue(instanceID, out var value2))
				{
					value2.IsFactor = isOn;
				}
			});
			// Removes the property from the owning list and sets the list to null once it is
			// empty, matching the null-means-none handling in Show. It then destroys the row,
			// offers the type again and renumbers the remaining rows.
			item["RemoveBtn"].SetButtonOnClick(delegate
			{
				if (UIItemMap.TryGetValue(instanceID, out var value2))
				{
					switch (ItemUsage)
					{
						case Usage.Modifier:
						{
							ModifierInfo modifierInfoByID = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(ItemID);
							modifierInfoByID.Properties.Remove(value2);
							if (modifierInfoByID.Properties.Count == 0)
							{
								modifierInfoByID.Properties = null;
							}
							break;
						}
						case Usage.Item:
						{
							ItemInfo info;
							SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(ItemID, out info);
							info.AddProperties.Remove(value2);
							if (info.AddProperties.Count == 0)
							{
								info.AddProperties = null;
							}
							break;
						}
						case Usage.Characteristic:
						{
							Characteristic characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(ItemID);
							characteristic.Properties.Remove(value2);
							if (characteristic.Properties.Count == 0)
							{
								characteristic.Properties = null;
							}
							break;
						}
						case Usage.CharacterSetting:
						{
							CharacterSetting chrSetting = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting((ChrSettingType)ExtraArg, ItemID);
							chrSetting.Properties.Remove(value2);
							if (chrSetting.Properties.Count == 0)
							{
								chrSetting.Properties = null;
							}
							break;
						}
					}
				}
				PropertyItemList.RemoveItem(item.transform, true);
				UpdatePropertyDropdownOptions();
				// Rows after the removed one move up by one, so only their drag and drop indices
				// need updating, not their bound properties.
				UpdateItemsIndex();
			});
		}
		// Always overwritten, so a reused row points at the property it was just bound to.
		UIItemMap[instanceID] = propertyItem;
	}

	/// <summary>
	/// Keeps each row's drag and drop index equal to its current position, so that ResortItem
	/// receives correct targets.
	/// </summary>
	private void UpdateItemsIndex()
	{
		for (int i = 0; i < PropertyItemList.Count; i++)
		{
			TransformContainer container = Container[PropertyItemList.GetItem(i)];
			DraggableItem component = container["DragHandle"].GetComponent<DraggableItem>();
			DropTarget component2 = container.GetComponent<DropTarget>();
			component2.Index = (component.Index = i);
		}
	}
}
