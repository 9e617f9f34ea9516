/*
 * A Unity editor panel for viewing and changing one map entity's stored settings. Show loads the
 * entity by ID and keeps a callback, then ShowInfo fills the widgets and shows only those that fit
 * the entity kind. OnSaveBtn copies widget values back, runs the callback, saves through
 * MapEntityModel and closes the panel. Moving to another region and confirming both end in that
 * same save path.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditMapEntityData : PanelBase
{
    private MapEntityData mEntityData = null;

	public InputField TeamIDInput;
	public InputField UpdateFlagInput;

	private System.Action mCallback;
	private ulong mModID;

	public override void Init(params object[] args)
	{
		TeamIDInput.onEndEdit.AddListener((value) =>
		{
			int result = 0;
			int.TryParse(value, out result);
			if (result > 0)
			{
				result = 0;
			}
			TeamIDInput.text = result.ToString();
		});

		// Text that does not parse leaves TryParse at 0, and negative numbers are raised to 0, so
		// the field always holds a whole number of 0 or more.
		UpdateFlagInput.onEndEdit.AddListener((value) =>
		{
			int result = 0;
			int.TryParse(value, out result);
			if (result < 0)
			{
				result = 0;
			}
			UpdateFlagInput.text = result.ToString();
		});

		mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
		mContainer["MoveBtn"].SetButtonOnClick(OnMoveBtnClick);
		mContainer["CopyIDBtn"].SetButtonOnClick(OnCopyIDBtnClick);
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

		// The five options are added in quality order, so each option's index is the quality value
		// that OnSaveBtn writes back.
		Dropdown dropdown = mContainer["Dropdown"].Dropdown;
		dropdown.ClearOptions();
		for (int i = 0; i < 5; i++)
		{
			ItemQualityInfo qualityData = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(i);
			Dropdown.OptionData optionData = new Dropdown.OptionData(qualityData.GetName());
			dropdown.options.Add(optionData);
		}

        mContainer["UpdateFlag"].Active = false;
	}

	public override void UnInit()
	{
	}

	public override void Show(params object[] args)
	{
		// The arguments are read by position: entity ID string, completion callback, then a boxed
		// ulong. The unboxing cast throws if the third argument is boxed as any other type.
		mEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData((string)args[0]);
		mCallback = args[1] as System.Action;
		mModID = (ulong)(args[2]);
		ShowInfo();
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
	}

	private void OnSaveBtn()
	{
		// Character and item fields are written only for those types. HideOnStartup is written for
		// every entity.
		if (mEntityData is CharacterEntity)
		{
			CharacterEntity characterEntity = mEntityData as CharacterEntity;
			characterEntity.ActiveAttack = mContainer["ActiveAttackToggle"].Toggle.isOn;
			int team = 0;
			int.TryParse(TeamIDInput.text, out team);
			characterEntity.Team = team;
			int flag = 0;
			int.TryParse(UpdateFlagInput.text, out flag);
			characterEntity.UpdateFlag = flag;
		}
		else if (mEntityData is ItemEntity)
		{
			ItemEntity itemEntity = mEntityData as ItemEntity;
			itemEntity.InitialQuality = mContainer["Dropdown"].Dropdown.value;
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemEntity.InfoID, out var itemData))
			{
				int amount;
				int.TryParse(mContainer["AmountInput"].InputField.text, out amount);
				// The count is clamped to between 1 and the item's stack size: unparsable text
				// gives 1, and 150 with MaxStack 99 gives 99.
				itemEntity.InitialCount = Mathf.Clamp(amount, 1, itemData.MaxStack);
			}
		}
		mEntityData.HideOnStartup = mContainer["HideToggle"].Toggle.isOn;
		// The callback runs before the entity is saved and the panel closes.
		mCallback?.Invoke();
		SingletonMonoBehaviour<MapEntityModel>.Instance.SaveEntityDataByEditor(mEntityData);
		SingletonMonoBehaviour<UIManager>.Instance.Close(this);
	}

	public void ShowInfo()
	{
		mContainer["Name"].TextMeshProUGUI.text = mEntityData.GetName();
		mContainer["ID"].TextMeshProUGUI.text = mEntityData.ID;
		mContainer["InfoID"].TextMeshProUGUI.text = mEntityData.InfoID;

		bool qualityActive = false;
		bool amountActive = false;
		if (mEntityData is CharacterEntity)
		{
			CharacterEntity characterEntity = mEntityData as CharacterEntity;
			TeamIDInput.text = characterEntity.Team.ToString();
			UpdateFlagInput.text = characterEntity.UpdateFlag.ToString();

			mContainer["ActiveAttackToggle"].SetActive(true);
			mContainer["TeamRoot"].SetActive(true);
			// The Without Notify setters load stored values without firing change listeners.
			mContainer["ActiveAttackToggle"].Toggle.SetIsOnWithoutNotify((mEntityData as CharacterEntity).ActiveAttack);
		}
		else
		{
			// The update-flag field is reset so no earlier character's value remains.
			UpdateFlagInput.text = "0";
			mContainer["ActiveAttackToggle"].SetActive(false);
			mContainer["TeamRoot"].SetActive(false);
			if (mEntityData is ItemEntity)
			{
				ItemEntity itemEntity = mEntityData as ItemEntity;
				if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemEntity.InfoID, out var data))
				{
					// The quality picker is shown only for equipment and decorations, and the
					// amount field only for stackable items.
					if (data.Type == (int)ItemType.Equipment || data.Type == (int)ItemType.Decoration)
					{
						qualityActive = true;
						mContainer["Dropdown"].Dropdown.SetValueWithoutNotify(itemEntity.InitialQuality);

						mContainer["Dropdown"].Dropdown.RefreshShownValue();
					}
					if (data.MaxStack > 1)
                    {
						amountActive = true;
						mContainer["AmountInput"].InputField.text = itemEntity.InitialCount.ToString();
					}
				}
			}
		}

        mContainer["QualityRoot"].Active = qualityActive;
		mContainer["AmountRoot"].Active = amountActive;

		mContainer["HideToggle"].Toggle.SetIsOnWithoutNotify(mEntityData.HideOnStartup);
	}

	private void OnMoveBtnClick()
	{
		// Only the first selected location and region pair is used. The entity is taken out of its
		// old region's list, its current and origin IDs are set to the new pair, and it is added
		// to the new region before saving.
		System.Action<List<KeyValuePair<string, string>>> action = (list) =>
		{
			var iter = list[0];
			string locationID = iter.Key;
			string regionID = iter.Value;

			RegionInfo originRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mEntityData.LocationID, mEntityData.RegionID);
			originRegionInfo.EntityIDList.Remove(mEntityData.ID);
			mEntityData.LocationID = locationID;
			mEntityData.RegionID = regionID;
			mEntityData.OriginLocationID = locationID;
			mEntityData.OriginRegionID = regionID;

			RegionInfo info = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, regionID);
			info.AddEntityID(mEntityData.ID);

			// Saving here also runs the callback and closes this panel.
			OnSaveBtn();
		};
		SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion, mEntityData.LocationID, 1, action);
	}

	private void OnCopyIDBtnClick()
	{
		// Puts the entity ID on the system clipboard.
		GUIUtility.systemCopyBuffer = mEntityData.ID;
	}

	public override void OnConfirm()
	{
		// Confirming saves in the same way as the Save button.
		OnSaveBtn();
	}

	public override void OnCancel()
	{
		SingletonMonoBehaviour<UIManager>.Instance.Close(this);
	}
}
